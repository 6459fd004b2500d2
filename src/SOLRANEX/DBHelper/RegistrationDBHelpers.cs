/*
 * Carries out the writes for registering merchants, terminals and users. It also does lookups that
 * check for duplicate branches, templates and inventory terminals. The generic Insert builds an
 * insert statement from a comma-separated column list. CreateUser chains the profile row, the
 * membership row, a password set through WebSecurity, and a first login-trial record, and does
 * these in that order.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using System;
using System.Collections.Generic;
using WebMatrix.WebData;

namespace SOLRANEX.DBHelper
{
    /// <summary>The statements that register merchants, terminals and their users.</summary>
    public static class RegistrationDBHelper
    {
        /// <summary>Inserts the named properties of args (comma-separated) as a row of the table; returns its generated key.</summary>
        public static long Insert(string table, string columns, object args, string key = "Id")
        {
            // Each name is used verbatim both as a quoted column and as a parameter name, so the
            // list must hold no spaces, and args needs a property of each name.
            var names = columns.Split(',');
            // For example, table "Bank" with columns "Name,Code" gives: insert into "Bank"
            // ("Name", "Code") values (@Name, @Code) returning "Id".
            return Convert.ToInt64(DataAccess.Scalar("insert into \"" + table + "\" (\"" + string.Join("\", \"", names) + "\") values (@"
                + string.Join(", @", names) + ") returning \"" + key + "\"", args));
        }

        /// <summary>Creates the user with a membership account holding the password, hashed by the membership stand-in, and its login trial count.</summary>
        public static int CreateUser(UserProfile user, string password)
        {
            // The generated UserId is written back into the passed user, which the following
            // statements and the caller rely on.
            user.UserId = (int)Convert.ToInt64(DataAccess.Scalar("insert into \"UserProfile\" (\"UserName\", \"UserType\", \"MerchantRefId\", \"TerminalNodeId\", \"BankId\", \"Email\", \"Phone\")"
                + " values (@UserName, @UserType, @MerchantRefId, @TerminalNodeId, @BankId, @Email, @Phone) returning \"UserId\"", user));
            // The membership row starts with an empty password and is already confirmed; the real
            // password is set on the next line.
            DataAccess.Execute("insert into \"webpages_Membership\" (\"UserId\", \"Password\", \"CreateDate\", \"IsConfirmed\") values (@UserId, '', now(), true)", new { user.UserId });
            // This runs only after the membership row exists, because the reset token is issued
            // for that account; resetting with it stores the given password.
            WebSecurity.ResetPassword(WebSecurity.GeneratePasswordResetToken(user.UserName), password);
            // Each new user starts with a login-trial row dated now.
            LoginTrialsDBHelper.SaveLoginTrial(new LoginTrial { UserId = user.UserId, LastLoginDate = DateTime.Now });
            return user.UserId;
        }
    }

    public static class BankHostsDBHelper
    {
        public static BankHost GetBankHostMaster(long hostType, long bankId)
        {
            // Only the host flagged IsMaster for that type and bank is returned.
            return DataAccess.QueryFirst<BankHost>("select * from \"BankHost\" where \"HostType\" = @hostType and \"BankId\" = @bankId and \"IsMaster\"", new { hostType, bankId });
        }
    }

    public static class MerchantBranchDBHelper
    {
        public static MerchantBranch GetMerchantBranchByCodeOrName(long merchantRefId, string code, string name)
        {
            // Either a matching code or a matching name counts as a clash, and deleted branches
            // are ignored.
            return DataAccess.QueryFirst<MerchantBranch>("select * from \"MerchantBranch\" where \"MerchantRefId\" = @merchantRefId and not \"IsDeleted\""
                + " and (\"Code\" = @code or \"Name\" = @name)", new { merchantRefId, code, name });
        }

        public static List<MerchantBranch> GetMerchantBranchesByMerchantRefId(long merchantRefId)
        {
            // Unlike the lookup above, this includes branches flagged as deleted.
            return DataAccess.Query<MerchantBranch>("select * from \"MerchantBranch\" where \"MerchantRefId\" = @merchantRefId", new { merchantRefId });
        }
    }

    public static class InventoryTerminalDBHelper
    {
        public static InventoryTerminal GetInventoryTerminalBySerialNumber(string serialNumber)
        {
            // The serial number must match exactly.
            return DataAccess.QueryFirst<InventoryTerminal>("select * from \"InventoryTerminal\" where \"SerialNumber\" = @serialNumber", new { serialNumber });
        }
    }

    public static class TerminalTemplateDBHelper
    {
        /// <summary>The template of that name, other than the one with the given id.</summary>
        public static TerminalTemplate CheckTerminalTemplateName(int id, string name)
        {
            // Passing the template's own id excludes it, so renaming a template to its current
            // name finds no clash; an id of 0 checks against all templates.
            return DataAccess.QueryFirst<TerminalTemplate>("select * from \"TerminalTemplate\" where \"Name\" = @name and \"Id\" <> @id", new { id, name });
        }
    }

    public static class ApplicationVersionsDBHelper
    {
        public static List<ApplicationVersion> GetAllApplicationVersionsByBank(long bankId)
        {
            // Returns every application version of the bank, in no particular order.
            return DataAccess.Query<ApplicationVersion>("select * from \"ApplicationVersion\" where \"BankId\" = @bankId", new { bankId });
        }
    }
}
