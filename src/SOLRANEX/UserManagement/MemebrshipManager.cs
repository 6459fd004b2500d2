using SOLRANEX.DBHelper;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SOLRANEX.UserManagement
{
    /// <summary>The history of users' passwords, kept as SHA-256 hashes so that an old password is not given again.</summary>
    public static class MemebrshipManager
    {
        public static string GenerateHashedSHA256(string password)
        {
            using (var sha = SHA256.Create())
            {
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(password)).Select(b => b.ToString("x2")));
            }
        }

        public static bool IsNewPasswordExistInPasswordsHistory(string newPasswordHashed, int userId)
        {
            return UserPasswordHistoryDBHelper.PasswordExists(userId, newPasswordHashed);
        }
    }
}
