using Common.DbPropertyLayer;
using System.Collections.Generic;

namespace SOLRANEX.DBHelper
{
    public static class MerchantDBHelper
    {
        public static Merchant GetMerchant(long merchantRefId, bool includeDeleted = false)
        {
            return DataAccess.QueryFirst<Merchant>(
                "select * from \"Merchant\" where \"MerchantRefId\" = @merchantRefId and (@includeDeleted or not \"IsDeleted\")", new { merchantRefId, includeDeleted });
        }

        public static Merchant GetMerchantByMerchantId(decimal merchantId, bool includeDeleted = false)
        {
            return DataAccess.QueryFirst<Merchant>(
                "select * from \"Merchant\" where \"MerchantId\" = @merchantId and (@includeDeleted or not \"IsDeleted\")", new { merchantId, includeDeleted });
        }
    }

    public static class TerminalDBHelper
    {
        public static Terminal GetTerminalByTerminalId(decimal terminalId)
        {
            return DataAccess.QueryFirst<Terminal>("select * from \"Terminal\" where \"TerminalId\" = @terminalId", new { terminalId });
        }

        public static Terminal GetTerminal(long nodeId)
        {
            return DataAccess.QueryFirst<Terminal>("select * from \"Terminal\" where \"NodeId\" = @nodeId", new { nodeId });
        }
    }

    public static class TerminalMerchantDBHelper
    {
        public static TerminalMerchant GetTerminalMerchantByNodeId(long nodeId, long merchantRefId)
        {
            return DataAccess.QueryFirst<TerminalMerchant>(
                "select * from \"TerminalMerchant\" where \"NodeId\" = @nodeId and \"MerchantRefId\" = @merchantRefId", new { nodeId, merchantRefId });
        }
    }

    public static class UserProfileDBHelper
    {
        public static UserProfile GetUserProfileByUserName(string userName)
        {
            return DataAccess.QueryFirst<UserProfile>(
                "select * from \"UserProfile\" where lower(\"UserName\") = lower(@userName)", new { userName });
        }

        public static UserProfile GetUserProfileByAuthToken(string authToken)
        {
            return DataAccess.QueryFirst<UserProfile>(
                "select * from \"UserProfile\" where \"AuthToken\" = @authToken and \"AuthTokenExpiration\" > now()", new { authToken });
        }

        public static List<UserProfile> GetMerchantUserProfiles(long merchantRefId)
        {
            return DataAccess.Query<UserProfile>(
                "select * from \"UserProfile\" where \"MerchantRefId\" = @merchantRefId order by \"UserId\"", new { merchantRefId });
        }

        /// <summary>Stores the user's push token; returns the number of rows changed.</summary>
        public static int UpdateUserToken(string userName, string token)
        {
            return DataAccess.Execute(
                "update \"UserProfile\" set \"FBToken\" = @token::text where lower(\"UserName\") = lower(@userName)"
                + " and (@token::text is not null or \"FBToken\" is not null)",
                new { userName, token });
        }
    }
}
