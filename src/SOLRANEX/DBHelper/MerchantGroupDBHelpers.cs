/*
 * Reads and writes the rows behind merchant category-code groups and single-use anonymous secure
 * hashes. Each method runs one parameterised SQL statement through DataAccess and maps the result
 * columns onto the named types. The hash helpers are meant as a pair: the select checks whether a
 * hash was seen for a merchant and terminal, and the insert records it.
 */
using Common.DbPropertyLayer;
using System;
using System.Collections.Generic;

namespace SOLRANEX.DBHelper
{
    public static class GroupCategoryCodeRelationDbHelper
    {
        public static List<GroupCategoryCodeRelation> GetBankGroupsWithCategoryCodes(long bankId)
        {
            // Inner joins mean a group with no linked category codes does not appear; one row
            // comes back per group and code pair, ordered by group and then code, so rows of the
            // same group are next to each other.
            return DataAccess.Query<GroupCategoryCodeRelation>("select g.\"Id\" as \"GroupId\", g.\"GroupName\", c.\"Id\" as \"CategoryCodeId\", c.\"CatName\" as \"CategoryCodeName\""
                + " from \"GroupCategoryCodeAccounts\" g join \"GroupCategoryCodeRelation\" r on r.\"GroupId\" = g.\"Id\" join \"MerchantCategoryCode\" c on c.\"Id\" = r.\"CategoryCodeId\""
                + " where g.\"BankId\" = @bankId order by g.\"Id\", c.\"Id\"", new { bankId });
        }
    }

    public static class GroupCategoryCodeAccountsDbHelper
    {
        public static GroupCategoryCodeAccounts GetGroupCategoryCodeAccounts(int groupId, long bankId)
        {
            // A group matches only when it also belongs to the given bank, so a valid group id of
            // another bank does not match.
            return DataAccess.QueryFirst<GroupCategoryCodeAccounts>(
                "select * from \"GroupCategoryCodeAccounts\" where \"Id\" = @groupId and \"BankId\" = @bankId", new { groupId, bankId });
        }
    }

    public static class AnonymousSecureHashDBHelper
    {
        public static bool AnonymousSecureHashSelect(string secureHash, int merchantRefId, int terminalNodeId)
        {
            // The hash comparison ignores letter case on both sides; Scalar yields null when no
            // row matches, which the comparison turns into false.
            return DataAccess.Scalar("select 1 from \"AnonymousSecureHash\" where upper(\"SecureHash\") = upper(@secureHash) and \"MerchantRefId\" = @merchantRefId"
                + " and \"TerminalNodeId\" = @terminalNodeId", new { secureHash, merchantRefId, terminalNodeId }) != null;
        }

        /// <summary>Stores the hash; false when it is stored already for this merchant and terminal.</summary>
        public static bool AnonymousSecureHashInsert(string secureHash, int merchantRefId, int terminalNodeId)
        {
            // The insert goes through any unique constraint on the table, and a conflicting row
            // leaves the affected count at 0.
            return DataAccess.Execute("insert into \"AnonymousSecureHash\" (\"SecureHash\", \"MerchantRefId\", \"TerminalNodeId\", \"CreationDate\")"
                + " values (@secureHash, @merchantRefId, @terminalNodeId, now()) on conflict do nothing", new { secureHash, merchantRefId, terminalNodeId }) > 0;
        }
    }
}
