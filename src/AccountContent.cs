/*
 * Lets the player change their account password. The new-password and confirmation inputs are
 * wired to PasswordCheck, which tracks strength and match. Both the update button and the form
 * flow's submit call SubmitFormPassword, which validates, sends the change request and passes the
 * result to OnPasswordResult through AfterSend.
 */
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AccountContent : SettingsContent {
  [SerializeField] TMP_InputField inputPassword;
  [SerializeField] TMP_InputField inputNewPassword;
  [SerializeField] TMP_InputField inputConfirmation;
  [SerializeField] Button btnUpdateAccount;
  [SerializeField] FormFlow flow;
  [SerializeField] TextMeshProUGUI txtStrength;
  [SerializeField] TextMeshProUGUI txtMatch;

  void Awake() {
    this.code = SettingsSectionCode.ACCOUNT;

    PasswordCheck.SetupInputs(
      this.inputNewPassword,
      this.inputConfirmation,
      this.txtStrength,
      this.txtMatch
    );

    this.btnUpdateAccount.onClick.AddListener(() => {
      this.SubmitFormPassword();
    });

    this.flow.SetSubmit(this.SubmitFormPassword);
  }

  /// <summary>
  /// Returns false without sending when the trimmed current password is blank or PasswordCheck
  /// reports no match; otherwise it returns the server's status. The new password and confirmation
  /// are read from PasswordCheck, not from the input fields.
  /// </summary>
  private async Task<bool> SubmitFormPassword() {
    Debug.Log("SubmitFormPassword()");

    string oldPassword = this.inputPassword.text.Trim();

    if (oldPassword == "") {
      Debug.Log("password is empty. cant send it");
      return false;
    }

    if (!PasswordCheck.match) {
      Debug.Log("password dont match. cant send it");
      return false;
    }

    string newPassword = PasswordCheck.password;
    string confirmation = PasswordCheck.confirmation;

    WsHelper.BeforeSend("$changing_password...");

    WsGenericData result = await PlayerService.ChangePassword(
      oldPassword,
      newPassword,
      confirmation
    );

    await result.AfterSend(
      () => this.OnPasswordResult(result),
      "$failed_to_change_password"
    );

    return result.status;
  }

  /// <summary>
  /// The three fields are cleared only on success. OnDisplay runs in both cases, hiding the
  /// overlay, unblocking the form and focusing the current-password input, so the player can try
  /// again.
  /// </summary>
  private async void OnPasswordResult(WsGenericData result) {
    if (result.status) {
      this.inputPassword.text = "";
      this.inputNewPassword.text = "";
      this.inputConfirmation.text = "";
      await ModalController.Get().WaitAlert("$changing_password", "$password_changed");
    }

    this.OnDisplay();
  }

  protected override void OnDisplay() {
    CanvasController.Overlay().HideOverlay();
    this.flow.Unblock();
    this.flow.Focus(this.inputPassword);
  }
}
