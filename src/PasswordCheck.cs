using System.Linq;
using TMPro;
using UnityEngine.Events;

public static class PasswordCheck {

    private static TextMeshProUGUI txtStrength;
    private static TextMeshProUGUI txtMatch;
    private static TMP_InputField inputPassword;
    private static TMP_InputField inputConfirmation;
    
    
    /// <summary>
    /// Replaces the static references; listeners are added on every call, so calling this twice on
    /// the same fields fires handlers twice.
    /// </summary>
    public static void SetupInputs(TMP_InputField inputPwd, TMP_InputField inputCnf, TextMeshProUGUI txtStr, TextMeshProUGUI txtMat) {
        inputPassword = inputPwd;
        inputConfirmation = inputCnf;
        inputPassword.onValueChanged.AddListener(OnPasswordChanged);
        inputConfirmation.onValueChanged.AddListener(OnConfirmationChanged);
        txtStrength = txtStr;
        txtMatch = txtMat;
        // Primes the strength label and match text with the empty state.
        OnPasswordChanged("");
    }

    public static string password => inputPassword.text;
    public static string confirmation => inputConfirmation.text;
    public static bool match => ComparePasswords();

    private static void OnPasswordChanged(string value) {
        txtStrength.text = GetPasswordStrengthLabel(value);
        ComparePasswords();
    }

    public static string GetPasswordStrengthLabel(string value) {
        PasswordStrength ps = GetPasswordStrength(value);
        // The enum name is lowercased to build the translation key.
        return Translator.Translate("$register_password_" + ps.ToString().ToLower());
    }
    

    private static void OnConfirmationChanged(string value) {
        ComparePasswords();
    }
    
    /// <summary>
    /// Writes the match label as a side effect, so reading match also updates the UI. It is empty
    /// until both fields have text.
    /// </summary>
    private static bool ComparePasswords() {
        string passwordText = inputPassword.text;
        string confirmationText = inputConfirmation.text;
        string matchText = "";
        if (passwordText != "" && confirmationText != "") {
            matchText = passwordText == confirmationText ? "Match" : "Wrong";
        }
        txtMatch.text = matchText;
        return matchText == "Match";
    }
    
    /// <summary>
    /// Each check adds one point, and a bonus point needs at least 3 points plus 8 characters. For
    /// example, "Abcdef1!" scores 1+1+1+1+1 = 5. The result is cast straight to the enum, so its
    /// values must cover 0 to 5.
    /// </summary>
    public static PasswordStrength GetPasswordStrength(string password)
    {
        int score = 0;

        // Check if the password is blank
        if (string.IsNullOrEmpty(password) || string.IsNullOrEmpty(password.Trim()))
        {
            return PasswordStrength.Blank;
        }

        // Check for minimum requirements
        if (HasUpperCaseLetter(password) && HasLowerCaseLetter(password))
        {
            score++;
        }

        if (HasDigit(password))
        {
            score++;
        }

        if (HasSpecialChar(password))
        {
            score++;
        }

        if (HasMinimumLength(password, 5))
        {
            score++;
        }

        // Add bonus score for passwords that have at least 8 characters and meet minimum requirements
        if (score >= 3 && HasMinimumLength(password, 8))
        {
            score++;
        }
		
        return (PasswordStrength)score;
    }

    /// <summary>
    /// Independent of the score above; it requires 8 characters, both cases, and a digit or a
    /// special character.
    /// </summary>
    public static bool IsStrongPassword(string password)
    {
        return HasMinimumLength(password, 8) &&
               HasUpperCaseLetter(password) &&
               HasLowerCaseLetter(password) &&
               (HasDigit(password) || HasSpecialChar(password));
    }

    public class PasswordOptions {
        public int RequiredLength;
        public int RequiredUniqueChars;
        public bool RequireNonAlphanumeric;
        public bool RequireLowercase;
        public bool RequireUppercase;
        public bool RequireDigit;
    }

    public static bool IsValidPassword(string password, PasswordOptions opts) {
        return IsValidPassword(password, opts.RequiredLength, opts.RequiredUniqueChars, opts.RequireNonAlphanumeric,
            opts.RequireLowercase, opts.RequireUppercase, opts.RequireDigit);
    }

    /// <summary>
    /// Null input throws in the first length check.
    /// </summary>
    public static bool IsValidPassword(string password, int requiredLength, int requiredUniqueChars, bool requireNonAlphanumeric, bool requireLowercase, bool requireUppercase, bool requireDigit)
    {
        // Check each condition and return early if any condition is not met

        if (!HasMinimumLength(password, requiredLength))
            return false;

        // Distinct is case-sensitive, so "aA" counts as 2 unique characters.
        if (!HasMinimumUniqueChars(password, requiredUniqueChars))
            return false;

        if (requireNonAlphanumeric && !HasSpecialChar(password))
            return false;

        if (requireLowercase && !HasLowerCaseLetter(password))
            return false;

        if (requireUppercase && !HasUpperCaseLetter(password))
            return false;

        if (requireDigit && !HasDigit(password))
            return false;

        // The password is valid if it hasn't failed any checks
        return true;
    }

    public static bool HasMinimumLength(string password, int minLength)
    {
        // Check if password length is greater than or equal to the specified minimum length
        return password.Length >= minLength;
    }

    public static bool HasMinimumUniqueChars(string password, int minUniqueChars)
    {
        // Check if the number of unique characters in the password is greater than or equal to the specified minimum
        return password.Distinct().Count() >= minUniqueChars;
    }

    public static bool HasDigit(string password)
    {
        // Check if the password contains at least one digit
        return password.Any(c => char.IsDigit(c));
    }

    public static bool HasSpecialChar(string password)
    {
        // Check if the password contains at least one special character
        char[] specialChars = {'!', '@', '#', '$', '%', '^', '&', '*', '?', '_', '~', '-', '£', '(', ')', '.', ',' };
        return password.IndexOfAny(specialChars) != -1;
    }

    public static bool HasUpperCaseLetter(string password)
    {
        // Check if the password contains at least one uppercase letter
        return password.Any(c => char.IsUpper(c));
    }

    public static bool HasLowerCaseLetter(string password)
    {
        // Check if the password contains at least one lowercase letter
        return password.Any(c => char.IsLower(c));
    }
}
