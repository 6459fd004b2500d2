/*
 * Static helpers that read and write login-attempt, membership, password-history, notification and
 * merchant-balance rows through DataAccess, each as one parameterized PostgreSQL statement.
 * Arguments are bound from anonymous objects or from the entity itself, so the helpers share no
 * state and need no call order. Rows that are absent come back as null or false, except the
 * balance lookup. The shadow-balance pair works together: a hold reserves an amount only while the
 * free balance covers it, and a later settle removes the hold and debits the real balance.
 */
using Common.DbPropertyLayer;
using System;
using System.Collections.Generic;

namespace SOLRANEX.DBHelper
{
    public static class LoginTrialsDBHelper
    {
        public static bool CheckLoginTrialExists(int userId)
        {
            // Scalar yields null when no row matches, so any row for the user gives true; the
            // selected 1 itself is never read.
            return DataAccess.Scalar("select 1 from \"LoginTrial\" where \"UserId\" = @userId", new { userId }) != null;
        }

        public static LoginTrial GetLoginTrialByUserId(int userId)
        {
            return DataAccess.QueryFirst<LoginTrial>("select * from \"LoginTrial\" where \"UserId\" = @userId", new { userId });
        }

        public static void SaveLoginTrial(LoginTrial loginTrial)
        {
            // An upsert, so the first save inserts and later saves overwrite TrialCount and
            // LastLoginDate from the proposed (excluded) row; callers need not check for a row
            // first. The conflict target needs a unique index on UserId, so each user has at most
            // one row.
            DataAccess.Execute("insert into \"LoginTrial\" (\"UserId\", \"TrialCount\", \"LastLoginDate\") values (@UserId, @TrialCount, @LastLoginDate)"
                + " on conflict (\"UserId\") do update set \"TrialCount\" = excluded.\"TrialCount\", \"LastLoginDate\" = excluded.\"LastLoginDate\"", loginTrial);
        }
    }

    public static class LoginTrialsDetailsDBHelper
    {
        public static List<LoginTrialsDetails> GetLoginTrialDetailsByUserLoginTrialForLastMinutes(int userId, int minutes)
        {
            // The window is measured against the database's now(), and the comparison is strict:
            // with minutes 15, a row stamped exactly 15 minutes ago is left out.
            return DataAccess.Query<LoginTrialsDetails>("select * from \"LoginTrialsDetails\" where \"UserId\" = @userId"
                + " and \"DateTime\" > now() - make_interval(mins => @minutes)", new { userId, minutes });
        }

        public static void Save(LoginTrialsDetails details)
        {
            // Appends one row per attempt and overwrites nothing, so the table is the history that
            // the minutes window above reads back.
            DataAccess.Execute("insert into \"LoginTrialsDetails\" (\"UserId\", \"DateTime\", \"IpAddress\", \"Notes\") values (@UserId, @DateTime, @IpAddress, @Notes)", details);
        }
    }

    public static class webpages_MembershipDBHelper
    {
        public static WebPagesMembership Getwebpages_Membership(int userId)
        {
            return DataAccess.QueryFirst<WebPagesMembership>("select * from \"webpages_Membership\" where \"UserId\" = @userId", new { userId });
        }
    }

    public static class UserPasswordHistoryDBHelper
    {
        public static DateTime? GetChangeDateForLastPasswordHistory(int userId)
        {
            // max over no rows still returns one row holding SQL null, so a user with no history
            // reaches the null branch below.
            var date = DataAccess.Scalar("select max(\"ChangeDate\") from \"UserPasswordHistory\" where \"UserId\" = @userId", new { userId });
            // Anything that is not a DateTime, such as a missing or null value, becomes null.
            return date is DateTime ? (DateTime?)date : null;
        }

        public static bool PasswordExists(int userId, string passwordHash)
        {
            // Hashes are compared exactly across the user's whole history, with no date limit.
            return DataAccess.Scalar("select 1 from \"UserPasswordHistory\" where \"UserId\" = @userId and \"PasswordHash\" = @passwordHash",
                new { userId, passwordHash }) != null;
        }

        public static void Save(int userId, string passwordHash)
        {
            // ChangeDate comes from the database clock; GetChangeDateForLastPasswordHistory takes
            // the maximum of these.
            DataAccess.Execute("insert into \"UserPasswordHistory\" (\"UserId\", \"PasswordHash\", \"ChangeDate\") values (@userId, @passwordHash, now())",
                new { userId, passwordHash });
        }
    }

    public static class UserNotificationDBHelper
    {
        /// <summary>The number of the user's notifications not seen yet.</summary>
        public static int GetNotificationCount(string userName)
        {
            // count(*) always yields a row, so the conversion gets a number even with no
            // notifications; not IsSeen also leaves out rows whose IsSeen is null.
            return Convert.ToInt32(DataAccess.Scalar("select count(*) from \"UserNotification\" where lower(\"UserName\") = lower(@userName) and not \"IsSeen\"",
                new { userName }));
        }

        /// <summary>A page (from 1, ten a page) of the user's notifications, newest first, with their transactions.</summary>
        public static List<UserMobileNotification> GetNotificationList(string userName, int page)
        {
            // Left joins keep notifications that have no transaction, with those fields null.
            // Amount goes from minor units by dividing by 10 to the decimal places, 2 when
            // unknown: 12345 with 3 places gives 12.345. Page 0 or below acts as page 1, and page
            // 3 gives offset 20. The Id tiebreak keeps equal dates in a stable order.
            return DataAccess.Query<UserMobileNotification>("select n.*, t.\"ExternalReceiptNo\" as \"ExternalTxnId\", t.\"Amount\" / power(10::numeric, coalesce(c.\"DecimalPlace\", 2)) as \"Amount\", t.\"TxnTypeId\", t.\"CurrencyId\","
                + " c.\"Code\" as \"CurrencyName\", coalesce(c.\"DecimalPlace\", 2) as \"DecimalPlace\" from \"UserNotification\" n"
                + " left join \"Transaction\" t on t.\"ID\" = n.\"TransId\" left join \"Currency\" c on c.\"Id\" = t.\"CurrencyId\""
                + " where lower(n.\"UserName\") = lower(@userName) order by n.\"Date\" desc, n.\"Id\" desc offset @offset limit 10",
                new { userName, offset = Math.Max(page - 1, 0) * 10 });
        }


        /// <summary>Marks the notification seen; returns the number of rows changed.</summary>
        public static int ChangeNotification(int id)
        {
            // Returns 0 when no notification has the id.
            return DataAccess.Execute("update \"UserNotification\" set \"IsSeen\" = true where \"Id\" = @id", new { id });
        }
        /// <summary>Stores the notification for each user of its merchant and returns the ID of the first.</summary>
        public static long SaveNotification(UserNotification notification)
        {
            // One row goes in per UserProfile of the merchant, all sharing the notification's
            // fields. With no such user nothing is inserted and Scalar yields null, which
            // Convert.ToInt64 turns into 0.
            return Convert.ToInt64(DataAccess.Scalar("insert into \"UserNotification\" (\"UserName\", \"Date\", \"MerchantRefId\", \"Message\", \"MessageAr\","
                + " \"From\", \"FromName\", \"To\", \"ToName\", \"TransId\") select u.\"UserName\", @Date, @MerchantRefId, @Message, @MessageAr, @From, @FromName,"
                + " @To, @ToName, @TransId from \"UserProfile\" u where u.\"MerchantRefId\" = @MerchantRefId order by u.\"UserId\" returning \"Id\"", notification));
        }

        public static UserNotification GetUserNotification(long? id)
        {
            // A null id binds as SQL null, and = null matches no row.
            return DataAccess.QueryFirst<UserNotification>("select * from \"UserNotification\" where \"Id\" = @id", new { id });
        }
    }

    public static class AMSBalanceDBHelper
    {
        public static AMSBalance GetMerchantAMSBalance(int merchantRefId)
        {
            // A merchant with no row gets a new, unsaved AMSBalance carrying only its
            // MerchantRefId, so this never returns null.
            return DataAccess.QueryFirst<AMSBalance>("select * from \"AMSBalance\" where \"MerchantRefId\" = @merchantRefId", new { merchantRefId })
                ?? new AMSBalance { MerchantRefId = merchantRefId };
        }

        /// <summary>Adds the amount (minor units) to the merchant's shadow balance if its balance still covers it; false when not.</summary>
        public static bool HoldShadowBalance(int merchantRefId, decimal amount, bool ignoreBalance)
        {
            // The test and the add run in one statement. Example: with Balance 1000 and
            // ShadowBalance 700, an amount of 300 passes and ShadowBalance becomes 1000, while 301
            // changes no row and gives false. A merchant with no row also gives false.
            return DataAccess.Execute("update \"AMSBalance\" set \"ShadowBalance\" = \"ShadowBalance\" + @amount where \"MerchantRefId\" = @merchantRefId"
                + " and (@ignoreBalance or \"Balance\" - \"ShadowBalance\" >= @amount)", new { merchantRefId, amount, ignoreBalance }) == 1;
        }

        /// <summary>Takes the net amount (minor units) from the merchant's balance and the held amount from its shadow balance.</summary>
        public static void SettleShadowBalance(int merchantRefId, decimal heldAmount, decimal netAmount)
        {
            // The two amounts may differ: a hold of 500 settled at a net of 480 lowers
            // ShadowBalance by 500 and Balance by 480. No balance test is made here.
            DataAccess.Execute("update \"AMSBalance\" set \"Balance\" = \"Balance\" - @netAmount, \"ShadowBalance\" = \"ShadowBalance\" - @heldAmount"
                + " where \"MerchantRefId\" = @merchantRefId", new { merchantRefId, heldAmount, netAmount });
        }
    }
}
