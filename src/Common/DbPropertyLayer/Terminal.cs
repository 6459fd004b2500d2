/*
 * Holds plain records for payment terminals: the terminal itself, its links to merchants, a list
 * entry that adds the name of its type, and the settings of a VPOS app. TerminalMerchantDetails
 * extends the merchant link with a branch id. TerminalWithType and VposTerminalConfig both carry
 * NodeId and TerminalId, but with other types than Terminal, so code that fills one from another
 * must convert the values. Nullable ids and dates mean the value may be unset.
 */
using System;

namespace Common.DbPropertyLayer
{
    /// <summary>
    /// A terminal record. NodeId (int) and TerminalId (decimal) are separate identifiers. The
    /// nullable type, bank, wallet account, mVisa account, template, application version and branch
    /// ids may be unset.
    /// </summary>
    public class Terminal
    {
        public int NodeId { get; set; }
        public decimal TerminalId { get; set; }
        public string Name { get; set; }
        public int? TerminalTypeId { get; set; }
        public int? BankId { get; set; }
        public int Status { get; set; }
        public bool IsCard { get; set; }
        public bool IsDefaultTerminal { get; set; }
        public bool AllowRefund { get; set; }
        public bool EnableMoto { get; set; }
        public bool IsDigitalQR { get; set; }
        public bool IsTahweel { get; set; }
        /// <summary>
        /// A flag of its own beside IsTahweel, and both can be true at once. Code reading a
        /// terminal must weigh the two together.
        /// </summary>
        public bool SuspendTahweel { get; set; }
        public long? WalletAccountId { get; set; }
        public bool IsMVisa { get; set; }
        /// <summary>
        /// Independent of IsMVisa in the same way as SuspendTahweel is of IsTahweel.
        /// </summary>
        public bool SuspendmVisa { get; set; }
        public int? DigQRNodeId { get; set; }
        public string WT_PublicKey { get; set; }
        public bool IsPayOnDelivery { get; set; }
        public bool YallaPay { get; set; }
        public string WT_Domain { get; set; }
        public string AcquirerTerminalId { get; set; }
        public DateTime? DeployDate { get; set; }
        public long? mVisaAccountId { get; set; }
        public int? TerminalTemplateId { get; set; }
        public int? ApplicationVersionId { get; set; }
        /// <summary>
        /// TerminalMerchantDetails also has a MerchantBranchId. Nothing here keeps the two equal.
        /// </summary>
        public int? MerchantBranchId { get; set; }
    }

    /// <summary>Links a terminal node to a merchant; the primary link is the terminal's owner.</summary>
    public class TerminalMerchant
    {
        public int NodeId { get; set; }
        public int MerchantRefId { get; set; }
        public bool IsPrimary { get; set; }
    }

    /// <summary>
    /// Adds only a nullable branch id, so it can be passed wherever a TerminalMerchant is expected.
    /// </summary>
    public class TerminalMerchantDetails : TerminalMerchant
    {
        public int? MerchantBranchId { get; set; }
    }

    /// <summary>A merchant's terminal with the name of its type.</summary>
    public class TerminalWithType
    {
        /// <summary>
        /// NodeId and TerminalId are strings here, while Terminal holds them as int and decimal.
        /// For example, a NodeId of 17 is carried as "17".
        /// </summary>
        public string NodeId { get; set; }
        public string TerminalId { get; set; }
        public string Name { get; set; }
        public int? TerminalTypeId { get; set; }
        public string TerminalTypeName { get; set; }
    }

    /// <summary>
    /// Settings of one terminal's VPOS app. AvailableTabs, DefaultTab, LangaugeOption and
    /// DefaultLanguage are free strings, and no format is imposed by this type.
    /// </summary>
    public class VposTerminalConfig
    {
        public int NodeId { get; set; }
        public string TerminalId { get; set; }
        public bool RefundEnabled { get; set; }
        public bool PaylinkEnabled { get; set; }
        public string AvailableTabs { get; set; }
        public string DefaultTab { get; set; }
        public string LangaugeOption { get; set; }
        public string DefaultLanguage { get; set; }
        public bool ManualEntry { get; set; }
        public bool Force3DS { get; set; }
        public bool NFCEnabled { get; set; }
        public bool QREnable { get; set; }
        public bool VASEnabled { get; set; }
        public bool VoidEnabled { get; set; }
        public bool YallaServicesEnabled { get; set; }
        public bool IsPresent { get; set; }
        public string LinkedAppName { get; set; }
    }
}
