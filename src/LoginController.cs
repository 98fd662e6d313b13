/*
 * Handles the login panel: it fills the fields from stored connection data, and on submit
 * validates them, saves the email, waits for the client connection, calls ExecLogin and applies
 * the returned auth. A failed login that comes back with upgrade data hands that data to
 * SplashController, which switches to the register form. The static instance set in Awake is what
 * SplashController uses to run AutoFill once the client is ready.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class LoginController : ImprovedMonoBehavior {
    [SerializeField] public TMP_InputField inputEmail,inputPassword;
    [SerializeField] private Button btnSubmit,btnClose;
    private static LoginController _this;
    public static LoginController Get() { return _this; }
    
    private void Awake() {
        _this = this;
        AddListeners();
    }

    public override void OnEnable() {
        base.OnEnable();
    }

    private void Start() {
        RequestTranslate();
    }

    private void OnDestroy() {
        _this = null;
    }

    private void AddListeners() {
        btnClose.onClick.AddListener(() => { SplashController.Get().HidePanel(this.gameObject); });
        // The form's own submit and the button both route to SubmitForm.
        this.gameObject.GetComponent<FormFlow>().SetSubmit(() => SubmitForm());
        btnSubmit.onClick.AddListener(() => { SubmitForm(); });
    }

    public void SetUsername(string value) {
        inputEmail.text = value;
    }

    public void SetPassword(string value) {
        inputPassword.text = value;
    }

    public void AutoFill() {
        inputEmail.text = GameData.GetString(DataPrefix.CONNECTION, "usermail");
        if(Application.isEditor) {
            inputPassword.text = GameData.GetString(DataPrefix.CONNECTION, "password");
        }
        else {
            // Outside the editor a stored password is removed from the cache only; it leaves the
            // file on the next save of CONNECTION.
            GameData.DeleteKey(DataPrefix.CONNECTION, "password");
        }
        // The auto flag submits at once; SubmitForm clears it again first, so auto-login happens
        // once per request.
        if(GameData.GetBool(DataPrefix.CONNECTION, "auto")) {
            SubmitForm();
        }
    }

    public async Task<bool> SubmitForm(Action<bool> callback = null) {
        // always unset, so Auto goes back false until requested again
         GameData.SetBool(DataPrefix.CONNECTION, "auto", false);

        // check login data
        string usermail = inputEmail.text.Trim();
        GameData.SetString(DataPrefix.CONNECTION, "usermail", usermail);
        // The email is stored before this check, so even an empty entry replaces the remembered
        // one.
        if(usermail == "") { callback?.Invoke(false); return false; }

        string password = inputPassword.text.Trim();
        if(Application.isEditor) {
            GameData.SetString(DataPrefix.CONNECTION, "password", password);
        }
        // In the editor an empty password is let through and both fields are remembered for
        // AutoFill.
        if(password == "" && !Application.isEditor) { callback?.Invoke(false); return false; }
        
        // await client to open
        await Client.Get().WaitOpen();

        // feedback to user
        Overlay overlay = CanvasController.Overlay();
        overlay.FadeSemiOverlay("$checking_credentials...");

        // try to login
        Hashtable body = new Hashtable() {
            ["usermail"] = usermail,
            ["password"] = password,
        };
        WsPlayerAuthData result = new WsPlayerAuthData();
        try {
            UIX.SetLoadingDebug("ExecLogin");
            result = await Client.Get().ExecLogin(body);
        }
        catch (Exception e) {
            Debug.LogError(e);
            overlay.HideOverlay();
            callback?.Invoke(false);
            return false;
        }

        if(!result.status) {
            // The alert is started before the callback so callers learn of the failure while the
            // modal is still open; the overlay is hidden after it closes.
            Task alert = ModalController.Get().WaitAlert("$login_failed", result.error);
            callback?.Invoke(false);
            await alert;
            overlay.HideOverlay();
            // if this was an legacy account, update the session data to allow the new Register form to get called next
            if(result.upgrade != null) {
                // The typed password is copied into the upgrade data so
                // RegisterController.AutoFill can prefill both password fields.
                result.upgrade.password = password;
                SplashController.SetUpgrade(result.upgrade);
            }
            return false;
        }

        await Client.ApplyPlayerAuth(result);
        callback?.Invoke(true);
        return true;
    }
}
