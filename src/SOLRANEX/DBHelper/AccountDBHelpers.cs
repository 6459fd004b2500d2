/*
 * Static lookups over account, bank, terminal and currency tables, one class per table, each
 * running a single parameterised SQL statement through DataAccess. Single-row getters use
 * QueryFirst and list getters use Query. The double-quoted identifiers and ::text casts are
 * PostgreSQL syntax, where quoting keeps the mixed-case names. Parameters are anonymous objects
 * whose property names match the @ placeholders, so renaming an argument means renaming its
 * placeholder too.
 */
using Common.DbPropertyLayer;
using System.Collections.Generic;

namespace SOLRANEX.DBHelper
{
    public static class WalletAccountDBHelper
    {
        public static WalletAccount GetWalletAccountById(long id)
        {
            return DataAccess.QueryFirst<WalletAccount>("select * from \"WalletAccount\" where \"Id\" = @id", new { id });
        }
    }

    public static class mVisaAccountDBHelper
    {
        public static mVisaAccount GetmVisaAccount(long id)
        {
            return DataAccess.QueryFirst<mVisaAccount>("select * from \"mVisaAccount\" where \"Id\" = @id", new { id });
        }

        public static void SavemVisaAccount(mVisaAccount account)
        {
            // Only IsTemp and IsMerchant are written; other changes on the object are not saved.
            // The placeholders bind to the account's properties of the same names, with Id
            // choosing the row.
            DataAccess.Execute("update \"mVisaAccount\" set \"IsTemp\" = @IsTemp, \"IsMerchant\" = @IsMerchant where \"Id\" = @Id", account);
        }
    }

    public static class UPGAccountDataDBHelper
    {
        public static UPGAccountData GetUPGAccountData(long? id)
        {
            // The id is nullable. A null binds as SQL NULL, and "Id" = NULL matches no row.
            return DataAccess.QueryFirst<UPGAccountData>("select * from \"UPGAccountData\" where \"Id\" = @id", new { id });
        }
    }

    public static class CyberSourceAccountDBHelper
    {
        public static CyberSourceAccount GetCyberSourceAccount(long id)
        {
            return DataAccess.QueryFirst<CyberSourceAccount>("select * from \"CyberSourceAccount\" where \"Id\" = @id", new { id });
        }

        public static List<CyberSourceAccount> GetCyberSourceAccountByMerchantRefId(int merchantRefId, long bankId)
        {
            // Returns every account for that merchant and bank pair, which may be several or none.
            return DataAccess.Query<CyberSourceAccount>(
                "select * from \"CyberSourceAccount\" where \"MerchantRefId\" = @merchantRefId and \"BankId\" = @bankId", new { merchantRefId, bankId });
        }
    }

    public static class MPGSAccountDBHelper
    {
        public static List<MPGSAccountVM> GetMPGSAccountByMerchantRefId(int merchantRefId, int bankId)
        {
            // Same filter as the CyberSource lookup, but on MPGSAccount and with an int bank id.
            return DataAccess.Query<MPGSAccountVM>(
                "select * from \"MPGSAccount\" where \"MerchantRefId\" = @merchantRefId and \"BankId\" = @bankId", new { merchantRefId, bankId });
        }
    }

    public static class MerchantSettlementDBHelper
    {
        public static MerchantSettlement GetMerchantSettlement(int id)
        {
            return DataAccess.QueryFirst<MerchantSettlement>("select * from \"MerchantSettlement\" where \"Id\" = @id", new { id });
        }
    }

    public static class BankDBHelper
    {
        public static Bank GetBank(long bankId)
        {
            return DataAccess.QueryFirst<Bank>("select * from \"Bank\" where \"BankId\" = @bankId", new { bankId });
        }
    }

    public static class VposTerminalConfigDBHelper
    {
        public static VposTerminalConfig GetVposTerminalConfig(int nodeId, decimal terminalId = 0, int? merchantRefId = null, int? bankId = null)
        {
            return DataAccess.QueryFirst<VposTerminalConfig>("select * from \"VposTerminalConfig\" where \"NodeId\" = @nodeId", new { nodeId });
        }

        public static List<VposTerminalConfig> GetVPOSConfigTerminalByMerchant(int merchantRefId)
        {
            // Returns only terminals whose TerminalMerchant link to this merchant is marked
            // primary.
            return DataAccess.Query<VposTerminalConfig>("select c.* from \"VposTerminalConfig\" c join \"TerminalMerchant\" tm on tm.\"NodeId\" = c.\"NodeId\""
                + " where tm.\"MerchantRefId\" = @merchantRefId and tm.\"IsPrimary\"", new { merchantRefId });
        }
    }

    public static class TerminalWithTypeDbHepler
    {
        public static List<TerminalWithType> GetAllMerchantTerminalsWithTypes(int merchantRefId)
        {
            // NodeId and TerminalId are cast to text so they map to string properties. The left
            // join keeps terminals with no matching type, whose TerminalTypeName is then null.
            // Rows come ordered by NodeId.
            return DataAccess.Query<TerminalWithType>("select t.\"NodeId\"::text as \"NodeId\", t.\"TerminalId\"::text as \"TerminalId\", t.\"Name\", t.\"TerminalTypeId\", tt.\"Name\" as \"TerminalTypeName\""
                + " from \"Terminal\" t join \"TerminalMerchant\" tm on tm.\"NodeId\" = t.\"NodeId\" left join \"TerminalType\" tt on tt.\"Id\" = t.\"TerminalTypeId\""
                + " where tm.\"MerchantRefId\" = @merchantRefId and tm.\"IsPrimary\" order by t.\"NodeId\"", new { merchantRefId });
        }
    }
}

namespace SOLRANEX.DBHelper
{
    public static class ApplePayAccountDBHelper
    {
        public static ApplePayAccount GetApplePayAccount(int id)
        {
            return DataAccess.QueryFirst<ApplePayAccount>("select * from \"ApplePayAccount\" where \"Id\" = @id", new { id });
        }
    }

    public static class MomoPayAccountDbHelper
    {
        public static MomoPayAccount GetMomoPayAccount(long id)
        {
            return DataAccess.QueryFirst<MomoPayAccount>("select * from \"MomoPayAccount\" where \"Id\" = @id", new { id });
        }

        public static List<MomoPayAccount> solranex_GetAllLegMerchantsInBank(long bankId)
        {
            // Returns the bank's accounts that have at least one of the four flags set, ordered by
            // Id; accounts with none of them are left out.
            return DataAccess.Query<MomoPayAccount>("select * from \"MomoPayAccount\" where \"BankId\" = @bankId"
                + " and (\"IsDelivery\" or \"IsCommission\" or \"IsLogisticFees\" or \"IsDiscount\") order by \"Id\"", new { bankId });
        }
    }

    public static class BenefitAccountDBHelper
    {
        public static BenefitAccount GetBenefitAccountByMerchantID(decimal merchantId)
        {
            // Looks up by the merchant's MerchantId, reaching BenefitAccount through the shared
            // MerchantRefId.
            return DataAccess.QueryFirst<BenefitAccount>("select b.* from \"BenefitAccount\" b join \"Merchant\" m on m.\"MerchantRefId\" = b.\"MerchantRefId\""
                + " where m.\"MerchantId\" = @merchantId", new { merchantId });
        }
    }

    public static class CurrencyDBHelper
    {
        public static List<Currency> GetAllCurrencies()
        {
            // Reads the whole Currency table ordered by Id. It takes no parameters, so no
            // parameter object is passed.
            return DataAccess.Query<Currency>("select * from \"Currency\" order by \"Id\"");
        }
    }
}
