// Stand-in replacement for WebMatrix.WebData (the original assembly is not available on NuGet),
// working over the project's user tables "UserProfile" and "webpages_Membership" in PostgreSQL.
using System;
using System.Security.Cryptography;

namespace WebMatrix.WebData
{
    public static class WebSecurity
    {
        /// <summary>
        /// Resolved again on every call, so unlike the WebMatrix class no
        /// InitializeDatabaseConnection call is needed first.
        /// </summary>
        private static string ConnectionString => UserStore.ResolveConnectionString(UserStore.DefaultConnectionStringName);

        public static int GetUserId(string userName)
        {
            if (string.IsNullOrEmpty(userName)) return -1;
            var v = UserStore.Scalar(ConnectionString,
                "select \"UserId\" from \"UserProfile\" where lower(\"UserName\")=lower(@u) limit 1", userName);
            return v == null ? -1 : Convert.ToInt32(v);
        }

        public static bool UserExists(string userName) => GetUserId(userName) != -1;

        public static DateTime GetPasswordChangedDate(string userName)
        {
            if (string.IsNullOrEmpty(userName)) return DateTime.MinValue;
            var v = UserStore.Scalar(ConnectionString,
                "select m.\"PasswordChangedDate\" from \"UserProfile\" u join \"webpages_Membership\" m on m.\"UserId\"=u.\"UserId\" where lower(u.\"UserName\")=lower(@u) limit 1",
                userName);
            return v == null ? DateTime.MinValue : Convert.ToDateTime(v);
        }
    
        public static bool ChangePassword(string userName, string currentPassword, string newPassword)
        {
            var stored = UserStore.Scalar(ConnectionString,
                "select m.\"Password\" from \"UserProfile\" u join \"webpages_Membership\" m on m.\"UserId\"=u.\"UserId\" where lower(u.\"UserName\")=lower(@u)", userName);
            return UserStore.VerifyPassword(currentPassword, stored as string) && SetPassword("m.\"UserId\" = u.\"UserId\" and lower(u.\"UserName\") = lower(@k)", userName, newPassword);
        }

        /// <summary>A one-time token, valid for the given minutes, that ResetPassword takes instead of the current password.</summary>
        public static string GeneratePasswordResetToken(string userName, int tokenExpirationInMinutesFromNow = 1440)
        {
            // Always writes a new token over any unexpired one, whereas the WebMatrix provider
            // hands back a token that is still valid.
            var token = Convert.ToBase64String(Guid.NewGuid().ToByteArray()).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            var rows = UserStore.Execute(ConnectionString,
                "update \"webpages_Membership\" m set \"PasswordVerificationToken\" = @t, \"PasswordVerificationTokenExpirationDate\" = now() + make_interval(mins => @e)"
                + " from \"UserProfile\" u where m.\"UserId\" = u.\"UserId\" and lower(u.\"UserName\") = lower(@u)",
                ("t", token), ("e", tokenExpirationInMinutesFromNow), ("u", userName));
            if (rows == 0) throw new InvalidOperationException("No membership account for " + userName);
            return token;
        }

        public static bool ResetPassword(string passwordResetToken, string newPassword)
        {
            return !string.IsNullOrEmpty(passwordResetToken) && SetPassword(
                "m.\"UserId\" = u.\"UserId\" and m.\"PasswordVerificationToken\" = @k and m.\"PasswordVerificationTokenExpirationDate\" > now()",
                passwordResetToken, newPassword);
        }

        private static bool SetPassword(string where, string key, string newPassword)
        {
            var salt = new byte[16];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(salt);
            return UserStore.Execute(ConnectionString,
                "update \"webpages_Membership\" m set \"Password\" = @p, \"PasswordChangedDate\" = now(), \"PasswordVerificationToken\" = null"
                + " from \"UserProfile\" u where " + where, ("p", UserStore.HashPassword(newPassword, salt)), ("k", key)) > 0;
        }
    }
}
