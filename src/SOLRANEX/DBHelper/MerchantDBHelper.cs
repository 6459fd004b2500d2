/*
 * Lookups and small updates over the merchant, terminal, terminal-merchant link and user-profile
 * tables, each as one statement through DataAccess. Single-row lookups return the first match or
 * null. Several lookups hide soft-deleted rows unless includeDeleted is passed. Terminals reach
 * merchants through TerminalMerchant, and IsPrimary marks the merchant's own terminal.
 */
using Common.DbPropertyLayer;
using System;
using System.Collections.Generic;

namespace SOLRANEX.DBHelper
{
    public static class MerchantDBHelper
    {
        /// <summary>The merchant whose MoMo Pay account has this mobile number.</summary>
        public static Merchant GetMerchantByMoMoPayNumber(string mobileNumber)
        {
            // The inner join drops merchants with no MoMo Pay account. If several merchants share
            // the number, only the first row is returned.
            return DataAccess.QueryFirst<Merchant>("select m.* from \"Merchant\" m join \"MomoPayAccount\" a on a.\"Id\" = m.\"MomoPayAccountId\""
                + " where a.\"MomoPayMobileNumber\" = @mobileNumber and not m.\"IsDeleted\"", new { mobileNumber });
        }

        public static Merchant GetMerchant(long merchantRefId, bool includeDeleted = false)
        {
            // When includeDeleted is true, the or clause is always true, so deleted merchants are
            // also found.
            return DataAccess.QueryFirst<Merchant>(
                "select * from \"Merchant\" where \"MerchantRefId\" = @merchantRefId and (@includeDeleted or not \"IsDeleted\")", new { merchantRefId, includeDeleted });
        }

        public static Merchant GetMerchantByMerchantId(decimal merchantId, bool includeDeleted = false)
        {
            return DataAccess.QueryFirst<Merchant>(
                "select * from \"Merchant\" where \"MerchantId\" = @merchantId and (@includeDeleted or not \"IsDeleted\")", new { merchantId, includeDeleted });
        }

        public static Merchant GetMerchantByAcquirerId(string acquirerId, long bankId)
        {
            // The acquirer id is looked up only within the given bank, and deleted merchants are
            // skipped.
            return DataAccess.QueryFirst<Merchant>("select * from \"Merchant\" where \"AcquirerId\" = @acquirerId and \"BankId\" = @bankId and not \"IsDeleted\"", new { acquirerId, bankId });
        }

        public static List<Merchant> GetAllMerchants(bool includeDeleted)
        {
            // Rows are ordered by MerchantRefId, so repeated calls list merchants in the same
            // order.
            return DataAccess.Query<Merchant>("select * from \"Merchant\" where @includeDeleted or not \"IsDeleted\" order by \"MerchantRefId\"", new { includeDeleted });
        }

        /// <summary>The merchants whose MoMo Pay account or creditor account has this mobile number.</summary>
        public static List<Merchant> GetMerchantByMobileAndName(string mobileNumber)
        {
            // The left join keeps merchants without a MoMo Pay account, so they can still match on
            // CreditorAccountNumber.
            return DataAccess.Query<Merchant>("select m.* from \"Merchant\" m left join \"MomoPayAccount\" a on a.\"Id\" = m.\"MomoPayAccountId\""
                + " where (a.\"MomoPayMobileNumber\" = @mobileNumber or m.\"CreditorAccountNumber\" = @mobileNumber) and not m.\"IsDeleted\" order by m.\"MerchantRefId\"", new { mobileNumber });
        }
    }

    public static class TerminalDBHelper
    {
        /// <summary>The merchant's default terminal.</summary>
        public static Terminal GetOneDefaultTerminalByMerchantRefId(int merchantRefId)
        {
            // Both the primary link and the terminal's default flag are required. With several
            // candidates, the lowest NodeId wins, and the result is null when none qualify.
            return DataAccess.QueryFirst<Terminal>("select t.* from \"Terminal\" t join \"TerminalMerchant\" tm on tm.\"NodeId\" = t.\"NodeId\""
                + " where tm.\"MerchantRefId\" = @merchantRefId and tm.\"IsPrimary\" and t.\"IsDefaultTerminal\" order by t.\"NodeId\" limit 1", new { merchantRefId });
        }

        public static bool IsExistTerminalByTerminalName(string name, long bankId)
        {
            // The name check is scoped to the bank, so the same name under another bank does not
            // count.
            return DataAccess.Scalar("select 1 from \"Terminal\" where \"Name\" = @name and \"BankId\" = @bankId", new { name, bankId }) != null;
        }

        public static Terminal GetMerchantDigitalQRTerminalByTerminalID(long merchantRefId, decimal terminalId)
        {
            // IsPrimary sits in the join condition, so only the merchant's own terminal can match,
            // and it must also be of terminal type 104.
            return DataAccess.QueryFirst<Terminal>("select t.* from \"Terminal\" t join \"TerminalMerchant\" tm on tm.\"NodeId\" = t.\"NodeId\" and tm.\"IsPrimary\""
                + " where tm.\"MerchantRefId\" = @merchantRefId and t.\"TerminalId\" = @terminalId and t.\"TerminalTypeId\" = 104", new { merchantRefId, terminalId });
        }

        public static Terminal GetTerminalByAcquirerTerminalId(string acquirerTerminalId, int bankId)
        {
            // The acquirer terminal id is looked up only within the given bank.
            return DataAccess.QueryFirst<Terminal>("select * from \"Terminal\" where \"AcquirerTerminalId\" = @acquirerTerminalId and \"BankId\" = @bankId", new { acquirerTerminalId, bankId });
        }

        public static List<Terminal> GetAllTerminalsByMerchantRefId(int merchantRefId)
        {
            // Every linked terminal is returned, primary or not, ordered by NodeId.
            return DataAccess.Query<Terminal>("select t.* from \"Terminal\" t join \"TerminalMerchant\" tm on tm.\"NodeId\" = t.\"NodeId\""
                + " where tm.\"MerchantRefId\" = @merchantRefId order by t.\"NodeId\"", new { merchantRefId });
        }

        public static Terminal GetTerminalByTerminalId(decimal terminalId)
        {
            // The match is on TerminalId, not on NodeId as in GetTerminal, and the first row is
            // returned.
            return DataAccess.QueryFirst<Terminal>("select * from \"Terminal\" where \"TerminalId\" = @terminalId", new { terminalId });
        }

        public static Terminal GetTerminal(int nodeId)
        {
            // Returns null when no terminal has this NodeId.
            return DataAccess.QueryFirst<Terminal>("select * from \"Terminal\" where \"NodeId\" = @nodeId", new { nodeId });
        }

        /// <summary>The merchant's own digital-QR terminal.</summary>
        public static Terminal GetMerchantDigitalQRTerminal(int merchantRefId)
        {
            // Selection here uses the IsDigitalQR flag, while
            // GetMerchantDigitalQRTerminalByTerminalID uses the terminal type.
            return DataAccess.QueryFirst<Terminal>("select t.* from \"Terminal\" t join \"TerminalMerchant\" tm on tm.\"NodeId\" = t.\"NodeId\""
                + " where tm.\"MerchantRefId\" = @merchantRefId and tm.\"IsPrimary\" and t.\"IsDigitalQR\" order by t.\"NodeId\" limit 1", new { merchantRefId });
        }
    }

    public static class TerminalMerchantDBHelper
    {
        /// <summary>Whether the sub-merchant is a MoMo Pay merchant of the bank and the terminal is its own.</summary>
        public static bool MomoPayValidateMerchantWithMasterMerchant(long merchantId, long terminalId, long bankId)
        {
            // The merchant must belong to the bank, be flagged MoMo Pay with an account, not be
            // deleted, and own the terminal through a primary link. Any missing condition gives no
            // row, so Scalar returns null and the result is false.
            return DataAccess.Scalar("select 1 from \"Merchant\" m join \"TerminalMerchant\" tm on tm.\"MerchantRefId\" = m.\"MerchantRefId\" and tm.\"IsPrimary\""
                + " join \"Terminal\" t on t.\"NodeId\" = tm.\"NodeId\" where m.\"MerchantId\" = @merchantId and t.\"TerminalId\" = @terminalId and m.\"BankId\" = @bankId"
                + " and m.\"IsMoMoPay\" and m.\"MomoPayAccountId\" is not null and not m.\"IsDeleted\"", new { merchantId, terminalId, bankId }) != null;
        }

        public static TerminalMerchant GetTerminalMerchantByNodeId(int nodeId, int merchantRefId)
        {
            // Returns the single link between this terminal and this merchant, or null when there
            // is none.
            return DataAccess.QueryFirst<TerminalMerchant>(
                "select * from \"TerminalMerchant\" where \"NodeId\" = @nodeId and \"MerchantRefId\" = @merchantRefId", new { nodeId, merchantRefId });
        }

        public static List<TerminalMerchantDetails> GetTerminalMerchantByNodeId(int nodeId)
        {
            // Returns every merchant linked to the terminal, each row carrying the terminal's
            // MerchantBranchId.
            return DataAccess.Query<TerminalMerchantDetails>("select m.*, t.\"MerchantBranchId\" from \"TerminalMerchant\" m join \"Terminal\" t on t.\"NodeId\" = m.\"NodeId\""
                + " where m.\"NodeId\" = @nodeId", new { nodeId });
        }
    }

    public static class UserProfileDBHelper
    {
        public static UserProfile GetUserProfileByUserName(string userName)
        {
            // The user name is compared case-insensitively, and deleted users are included.
            return DataAccess.QueryFirst<UserProfile>(
                "select * from \"UserProfile\" where lower(\"UserName\") = lower(@userName)", new { userName });
        }

        /// <summary>The user asking for a new password; deleted users are not found.</summary>
        public static UserProfile GetUserProfileByUserNameForgotPassword(string userName)
        {
            return DataAccess.QueryFirst<UserProfile>(
                "select * from \"UserProfile\" where lower(\"UserName\") = lower(@userName) and not \"IsDeleted\"", new { userName });
        }

        public static UserProfile GetUserProfileByAuthToken(string authToken)
        {
            // An expired or unknown token returns null, so a token stops working as soon as its
            // expiration passes the database clock.
            return DataAccess.QueryFirst<UserProfile>(
                "select * from \"UserProfile\" where \"AuthToken\" = @authToken and \"AuthTokenExpiration\" > now()", new { authToken });
        }

        public static UserProfile GetUserProfile(int userId, bool includeDeleted)
        {
            // With includeDeleted false, soft-deleted users return null.
            return DataAccess.QueryFirst<UserProfile>("select * from \"UserProfile\" where \"UserId\" = @userId and (@includeDeleted or not \"IsDeleted\")",
                new { userId, includeDeleted });
        }

        public static void SaveUserProfile(UserProfile user)
        {
            // The whole user object is passed as args, so its property names must match the @
            // names. Only the listed columns change; the token, hash key and activity fields are
            // left as they are.
            DataAccess.Execute("update \"UserProfile\" set \"Status\" = @Status, \"Lang\" = @Lang, \"Email\" = @Email, \"Phone\" = @Phone,"
                + " \"ForceChangePassword\" = @ForceChangePassword, \"ExpirationDate\" = @ExpirationDate where \"UserId\" = @UserId", user);
        }

        /// <summary>Stores the token that the Bearer scheme accepts until it expires, and the user's secure-hash key.</summary>
        public static void UserApiLogin(int userId, string token, DateTime tokenExpirationDate, string secureHashKey)
        {
            // The token, its expiry and the secure-hash key are overwritten together, so the
            // previous token is no longer found by GetUserProfileByAuthToken.
            DataAccess.Execute("update \"UserProfile\" set \"AuthToken\" = @token, \"AuthTokenExpiration\" = @tokenExpirationDate, \"SecureHashKey\" = @secureHashKey"
                + " where \"UserId\" = @userId", new { userId, token, tokenExpirationDate, secureHashKey });
        }

        /// <summary>Records a login: the user's last activity and address.</summary>
        public static void SaveUserProfileLoginData(int userProfileId, string ipAddress, bool isLogin, string apiToken, bool isApiToken)
        {
            // The activity time comes from the database clock through now(), not from the caller.
            DataAccess.Execute("update \"UserProfile\" set \"LastActivityDate\" = now(), \"LastIpAddress\" = @ipAddress where \"UserId\" = @userProfileId",
                new { userProfileId, ipAddress });
        }

        public static List<UserProfile> GetMerchantUserProfiles(long merchantRefId)
        {
            // Deleted users are included, in UserId order.
            return DataAccess.Query<UserProfile>(
                "select * from \"UserProfile\" where \"MerchantRefId\" = @merchantRefId order by \"UserId\"", new { merchantRefId });
        }

        /// <summary>Stores the user's push token; returns the number of rows changed.</summary>
        public static int UpdateUserToken(string userName, string token)
        {
            // The ::text cast types a null token. The extra condition means clearing a token
            // changes only rows that already have one, so clearing an already-empty token returns
            // 0, while setting a new token on a matching user returns 1.
            return DataAccess.Execute(
                "update \"UserProfile\" set \"FBToken\" = @token::text where lower(\"UserName\") = lower(@userName)"
                + " and (@token::text is not null or \"FBToken\" is not null)",
                new { userName, token });
        }
    }
}
