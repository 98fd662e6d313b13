/*
 * Drives the registration panel: live labels show whether each email pair and password pair match
 * and how strong the password is, and submit sends the account plus the appearance chosen in
 * SpriteCreator to ExecRegister. When SplashController holds upgrade data from a failed legacy
 * login, AutoFill prefills the character name and password from it and the request carries that
 * player's id. On success the returned auth is applied through Client.
 */
using System.Collections;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

class RegisterController : ImprovedMonoBehavior {
    [SerializeField] private TMP_InputField inputEmail, inputEmailConfirmation, inputPassword, inputPasswordConfirmation, inputCharname;
    [SerializeField] private Button btnSubmit,btnClose;
    [SerializeField] private TextMeshProUGUI txtTitle, txtEmailMatch, txtPasswordStrength, txtPasswordMatch;

    private void Awake() {
        AddListeners();
    }

    public override void OnEnable() {
        base.OnEnable();
        // Refreshes the strength and match labels each time the panel is shown.
        OnPasswordChanged(inputPassword.text);
    }

    private void Start() {
        RequestTranslate();
        AutoFill();
    }

    private void OnDisable() {
    }

    private void OnDestroy() {
    }

    private void AddListeners() {
        btnClose.onClick.AddListener(() => { SplashController.Get().HidePanel(this.gameObject); });
        this.gameObject.GetComponent<FormFlow>().SetSubmit(SubmitForm);
        inputEmail.onValueChanged.AddListener(OnEmailChanged);
        inputEmailConfirmation.onValueChanged.AddListener(OnEmailConfirmationChanged);
        // Called once with an empty string so the labels start in their blank state before any
        // typing.
        OnEmailChanged("");
        inputPassword.onValueChanged.AddListener(OnPasswordChanged);
        inputPasswordConfirmation.onValueChanged.AddListener(OnPasswordConfirmationChanged);
        OnPasswordChanged("");
        btnSubmit.onClick.AddListener(() => { SubmitForm(); });
    }

    private void AutoFill() {
        Debug.Log("Register.AutoFill()");

        txtTitle.text = "$register";
        WsPlayerUpgradeData data = SplashController.GetUpgrade();
        // Upgrade data comes from LoginController after a failed login; the email fields are
        // cleared so a new address is entered.
        if(data != null && data.username != null) {
            txtTitle.text = "$register_upgrade@" + data.username;
            inputEmail.text = "";
            inputEmailConfirmation.text = "";
            inputPassword.text = data.password;
            inputPasswordConfirmation.text = data.password;
            inputCharname.text = data.username;
            SpriteCreator.Get().SetValues(data.body, data.hair_style, data.hair_color, data.hair_shade);
        }
        else {
            Debug.Log($"IsLocal? {Client.IsLocal()}");
            // Only a local client gets the fixed test account values.
            if(Client.IsLocal()) {
                inputEmail.text = "tester@demo.example";
                inputEmailConfirmation.text = "tester@demo.example";
                inputPassword.text = "123";
                inputPasswordConfirmation.text = "123";
                inputCharname.text = "Syvoza";
            }
        }
    }

    private void OnEmailChanged(string value) {
        CompareEmails();
    }

    private void OnEmailConfirmationChanged(string value) {
        CompareEmails();
    }

    private bool CompareEmails() {
        string v1 = inputEmail.text;
        string v2 = inputEmailConfirmation.text;
        return CompareValues(v1, v2, txtEmailMatch);
    }

    private void OnPasswordChanged(string value) {
        txtPasswordStrength.text = PasswordCheck.GetPasswordStrengthLabel(value);
        ComparePasswords();
    }

    private void OnPasswordConfirmationChanged(string value) {
        ComparePasswords();
    }

    private bool ComparePasswords() {
        string v1 = inputPassword.text;
        string v2 = inputPasswordConfirmation.text;
        return CompareValues(v1, v2, txtPasswordMatch);
    }

    private bool CompareValues(string v1, string v2, TextMeshProUGUI tmp) {
        var value = "";
        // The label stays empty until both fields have text, and only a non-empty identical pair
        // returns true, so two empty passwords fail the submit check.
        if(v1 != "" && v2 != "") {
            value = v1 == v2 ? "$match_ok" : "$match_wrong";
        }
        tmp.text = Translator.Translate(value);
        return value == "$match_ok";
    }

    private async Task<bool> SubmitForm() {
        // always unset, so Auto goes back false until requested again
        GameData.SetBool(DataPrefix.CONNECTION, "auto", false);
        
        // check input data
        string email = inputEmail.text.Trim();
        if(email == "") { return false; }

        string password = inputPassword.text;
        // Requires a non-empty password that matches its confirmation; the raw text is used,
        // without trimming.
        if(!ComparePasswords()) { return false; }

        string charname = inputCharname.text.Trim();
        if(charname == "") { return false; }

        // feedback to user
        Overlay overlay = CanvasController.Overlay();
        overlay.FadeSemiOverlay("$registering_account...");

        SpriteCreator sc = SpriteCreator.Get();
        WsPlayerUpgradeData upgrade = SplashController.GetUpgrade();
        Hashtable body = new Hashtable() {
            ["player_id"] = upgrade?.id,
            ["email"] = email,
            ["password"] = password,
            ["charname"] = charname,
            ["body"] = sc.swBodyType.value,
            ["hair_style"] = sc.swHairStyle.value,
            ["hair_color"] = sc.swHairColor.value,
            ["hair_shade"] = sc.swHairShade.value,
        };

        // try to Register!
        WsPlayerAuthData result = new WsPlayerAuthData();
        try {
            result = await Client.Get().ExecRegister(body);
        }
        catch (System.Exception e) {
            // A thrown error is only logged, leaving result as a fresh WsPlayerAuthData for the
            // status check below.
            Debug.LogError(e);
        }

        if(!result.status) {
            await ModalController.Get().WaitAlert("$register_failed", result.error);
            overlay.HideOverlay();
            return false;
        }

        await Client.ApplyPlayerAuth(result);
        return true;
    }
}
