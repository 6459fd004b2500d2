// Stand-in replacement for WebMatrix.WebData (the original assembly is not available on NuGet),
// working over the project's user tables "UserProfile" and "webpages_Membership" in PostgreSQL.
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;
using System.Web.Security;
using Npgsql;

namespace WebMatrix.WebData
{
    internal static class UserStore
    {
        internal const string DefaultConnectionStringName = "PayLinkDB";

        internal static string ResolveConnectionString(string name)
        {
            var cs = ConfigurationManager.ConnectionStrings[string.IsNullOrEmpty(name) ? DefaultConnectionStringName : name];
            if (cs != null && !string.IsNullOrEmpty(cs.ConnectionString)) return cs.ConnectionString;
            var env = Environment.GetEnvironmentVariable("PAYLINK_DB");
            if (!string.IsNullOrEmpty(env)) return env;
            throw new InvalidOperationException("No connection string: set connectionStrings/" + (name ?? DefaultConnectionStringName) + " or PAYLINK_DB.");
        }

        internal static object Scalar(string connectionString, string sql, string userName)
        {
            using (var conn = new NpgsqlConnection(connectionString))
            using (var cmd = new NpgsqlCommand(sql, conn))
            {
                cmd.Parameters.Add(new NpgsqlParameter("u", (object)userName ?? DBNull.Value));
                conn.Open();
                var v = cmd.ExecuteScalar();
                return v == DBNull.Value ? null : v;
            }
        }

        internal static int Execute(string connectionString, string sql, params (string Name, object Value)[] args)
        {
            using (var conn = new NpgsqlConnection(connectionString))
            using (var cmd = new NpgsqlCommand(sql, conn))
            {
                foreach (var a in args) cmd.Parameters.Add(new NpgsqlParameter(a.Name, a.Value ?? DBNull.Value));
                conn.Open();
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>Base64(salt(16) || PBKDF2-HMAC-SHA1(UTF-8 password, salt, 1000, 32)).</summary>
        internal static string HashPassword(string password, byte[] salt)
        {
            // Holds salt and subkey only, 48 bytes; the System.Web.Helpers Crypto.HashPassword
            // used by the WebMatrix provider puts a zero version byte first, 49 bytes in all, so a
            // hash written by the library fails the length check in VerifyPassword.
            using (var kdf = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(password), salt, 1000))
            {
                var buf = new byte[48];
                Buffer.BlockCopy(salt, 0, buf, 0, 16);
                Buffer.BlockCopy(kdf.GetBytes(32), 0, buf, 16, 32);
                return Convert.ToBase64String(buf);
            }
        }

        internal static bool VerifyPassword(string password, string stored)
        {
            if (password == null || string.IsNullOrEmpty(stored)) return false;
            byte[] buf;
            try { buf = Convert.FromBase64String(stored); } catch (FormatException) { return false; }
            if (buf.Length != 48) return false;
            var salt = new byte[16];
            Buffer.BlockCopy(buf, 0, salt, 0, 16);
            byte[] actual;
            using (var kdf = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(password), salt, 1000))
                actual = kdf.GetBytes(32);
            int diff = 0;
            for (int i = 0; i < 32; i++) diff |= actual[i] ^ buf[16 + i];
            return diff == 0;
        }
    }

    public class SimpleMembershipProvider : MembershipProvider
    {
        private string _connectionString;
        private string _applicationName = "/";

        public override void Initialize(string name, NameValueCollection config)
        {
            if (config == null) config = new NameValueCollection();
            var csName = config["connectionStringName"];
            config.Remove("connectionStringName");
            base.Initialize(string.IsNullOrEmpty(name) ? "SimpleMembershipProvider" : name, config);
            _connectionString = UserStore.ResolveConnectionString(csName);
        }

        private string ConnectionString => _connectionString ?? (_connectionString = UserStore.ResolveConnectionString(null));

        /// <summary>
        /// Only the password is compared: the WebMatrix provider also refuses accounts that are not
        /// confirmed and records failed attempts, neither of which happens here.
        /// </summary>
        public override bool ValidateUser(string username, string password)
        {
            if (string.IsNullOrEmpty(username) || password == null) return false;
            var stored = UserStore.Scalar(ConnectionString,
                "select m.\"Password\" from \"UserProfile\" u join \"webpages_Membership\" m on m.\"UserId\"=u.\"UserId\" where lower(u.\"UserName\")=lower(@u)",
                username) as string;
            return UserStore.VerifyPassword(password, stored);
        }

        public override string ApplicationName { get => _applicationName; set => _applicationName = value; }
        public override bool EnablePasswordReset => false;
        public override bool EnablePasswordRetrieval => false;
        public override int MaxInvalidPasswordAttempts => int.MaxValue;
        public override int MinRequiredNonAlphanumericCharacters => 0;
        public override int MinRequiredPasswordLength => 0;
        public override int PasswordAttemptWindow => 0;
        public override MembershipPasswordFormat PasswordFormat => MembershipPasswordFormat.Hashed;
        public override string PasswordStrengthRegularExpression => string.Empty;
        public override bool RequiresQuestionAndAnswer => false;
        public override bool RequiresUniqueEmail => false;

        public override bool ChangePassword(string username, string oldPassword, string newPassword) => throw new NotSupportedException();
        public override bool ChangePasswordQuestionAndAnswer(string username, string password, string newPasswordQuestion, string newPasswordAnswer) => throw new NotSupportedException();
        public override MembershipUser CreateUser(string username, string password, string email, string passwordQuestion, string passwordAnswer, bool isApproved, object providerUserKey, out MembershipCreateStatus status) => throw new NotSupportedException();
        public override bool DeleteUser(string username, bool deleteAllRelatedData) => throw new NotSupportedException();
        public override MembershipUserCollection FindUsersByEmail(string emailToMatch, int pageIndex, int pageSize, out int totalRecords) => throw new NotSupportedException();
        public override MembershipUserCollection FindUsersByName(string usernameToMatch, int pageIndex, int pageSize, out int totalRecords) => throw new NotSupportedException();
        public override MembershipUserCollection GetAllUsers(int pageIndex, int pageSize, out int totalRecords) => throw new NotSupportedException();
        public override int GetNumberOfUsersOnline() => throw new NotSupportedException();
        public override string GetPassword(string username, string answer) => throw new NotSupportedException();
        public override MembershipUser GetUser(object providerUserKey, bool userIsOnline) => throw new NotSupportedException();
        public override MembershipUser GetUser(string username, bool userIsOnline) => throw new NotSupportedException();
        public override string GetUserNameByEmail(string email) => throw new NotSupportedException();
        public override string ResetPassword(string username, string answer) => throw new NotSupportedException();
        public override bool UnlockUser(string userName) => throw new NotSupportedException();
        public override void UpdateUser(MembershipUser user) => throw new NotSupportedException();
    }
}
