using System.Linq;

namespace SOLRANEX.Security
{
    /// <summary>Scores a password by five rules: eight characters or more, a digit, a lower-case letter, an upper-case letter and a symbol.</summary>
    public static class ValidatePassword
    {
        public enum PasswordScore
        {
            Blank = 0,
            VeryWeak = 1,
            Weak = 2,
            Medium = 3,
            Strong = 4
        }

        public static PasswordScore CheckStrength(string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                return PasswordScore.Blank;
            }
            int rules = (password.Length >= 8 ? 1 : 0) + (password.Any(char.IsDigit) ? 1 : 0) + (password.Any(char.IsLower) ? 1 : 0)
                + (password.Any(char.IsUpper) ? 1 : 0) + (password.Any(c => !char.IsLetterOrDigit(c)) ? 1 : 0);
            return rules == 5 ? PasswordScore.Strong : rules >= 3 ? PasswordScore.Medium : rules == 2 ? PasswordScore.Weak : PasswordScore.VeryWeak;
        }
    }
}
