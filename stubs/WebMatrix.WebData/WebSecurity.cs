// Stand-in replacement for WebMatrix.WebData (the original assembly is not available on NuGet),
// working over the project's user tables "UserProfile" and "webpages_Membership" in PostgreSQL.
using System;

namespace WebMatrix.WebData
{
    public static class WebSecurity
    {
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
    }
}
