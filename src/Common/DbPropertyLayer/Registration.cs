using System;

namespace Common.DbPropertyLayer
{
    public class MerchantMDRExpTemplate
    {
    }

    public class TransactionLimit
    {
        public decimal? MinTxnAmount { get; set; }
        public decimal? MaxTxnLimit { get; set; }
        public decimal? DailyLimitAmount { get; set; }
        public decimal? MonthlyLimitAmount { get; set; }
        public int? MaxTxnCountDay { get; set; }
    }

    /// <summary>A merchant's EPG account; Password is stored RC4-encrypted.</summary>
    public class EPGAccount
    {
        public long Id { get; set; }
        public string Customer { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    /// <summary>The master account of a gateway type (BankHostTypes) at a bank, under which merchants' accounts are opened.</summary>
    public class BankHost
    {
        public int? Id { get; set; }
    }

    public class MerchantBranch
    {
        public int Id { get; set; }
        public int MerchantRefId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public bool IsDeleted { get; set; }
    }

    /// <summary>A POS device in the bank's stock, by serial number.</summary>
    public class InventoryTerminal
    {
        public int Id { get; set; }
        public int? BankId { get; set; }
        public int TerminalTypeId { get; set; }
        public int StatusId { get; set; }
    }

    public class TerminalTemplate
    {
        public int Id { get; set; }
        public int? BankId { get; set; }
        public int TerminalType_Id { get; set; }
    }

    public class ApplicationVersion
    {
        public int Id { get; set; }
        public string VersionNo { get; set; }
        public int TerminalType_Id { get; set; }
    }
}
