/*
 * Holds bank-facing and public sign-up exchanges. GetBankGroupsCategoryCodesReq lists a bank's
 * merchant groups with their MerchantCategoryCode entries. FetchAllMerchantReq lists a bank's
 * merchants with contact phone and coordinates. NewMerchantInquiryReq submits a sign-up inquiry
 * with attached files. LBAnonymousSecureHashReq carries a hash and a date for an anonymous
 * request. The bank requests do not derive from PayLinkRequestBase and carry their own
 * DateTimeLocalTrxn and SecureHash.
 */
using Common.DbPropertyLayer;
using System.Collections.Generic;

namespace Common.Message.CubeMessages.PayLink
{
    /// <summary>A bank's merchant groups with their category codes; signed with the bank's secret key.</summary>
    public class GetBankGroupsCategoryCodesReq
    {
        /// <summary>
        /// A nullable long here, whereas FetchAllMerchantReq.BankId is a non-nullable long.
        /// </summary>
        public long? BankId { get; set; }
        public string DateTimeLocalTrxn { get; set; }
        public string SecureHash { get; set; }
    }

    public class GetBankGroupsCategoryCodesRes : PayLinkResponseBase
    {
        public List<GroupCodes> GroupCodes { get; set; }
    }

    public class GroupCodes
    {
        public int GroupId { get; set; }
        public string GroupName { get; set; }
        public List<MerchantCategoryCode> CategoryCodes { get; set; }
    }

    public class FetchAllMerchantReq
    {
        public long BankId { get; set; }
        public string DateTimeLocalTrxn { get; set; }
        public string SecureHash { get; set; }
    }

    public class FetchAllMerchantRes : PayLinkResponseBase
    {
        public List<MerchantDataModel> Merchants { get; set; }
    }

    public class MerchantDataModel
    {
        /// <summary>
        /// A decimal id. Lat and Lang are nullable, so a merchant may have no stored coordinates.
        /// </summary>
        public decimal MerchantId { get; set; }
        public string MerchantName { get; set; }
        public string ContactPersonPhone { get; set; }
        public decimal? Lat { get; set; }
        public decimal? Lang { get; set; }
    }

    /// <summary>A merchant sign-up inquiry from the public site.</summary>
    public class NewMerchantInquiryReq
    {
        public string Email { get; set; }
        public string DateTimeLocalTrxn { get; set; }
        public string FullName { get; set; }
        public string Country { get; set; }
        public string MobileNumber { get; set; }
        public string BusinessName { get; set; }
        public string BusinessCategory { get; set; }
        public string Website { get; set; }
        public string Address { get; set; }
        /// <summary>
        /// Lat and Long are non-nullable decimals, so an inquiry built without a location reads as
        /// 0 and 0 rather than null.
        /// </summary>
        public decimal Lat { get; set; }
        public decimal Long { get; set; }
        public string Note { get; set; }
        /// <summary>
        /// Each entry pairs a file name with its content, and the list may be null or empty.
        /// </summary>
        public List<MerchantFile> MerchantFiles { get; set; }
    }

    public class MerchantFile
    {
        public string FileName { get; set; }
        /// <summary>Base64.</summary>
        public string FileContent { get; set; }
    }

    public class NewMerchantInquiryRes : PayLinkResponseBase
    {
    }

    public class LBAnonymousSecureHashReq : PayLinkRequestBase
    {
        /// <summary>
        /// SecureHashAnonymous goes with TransactionDateAnonymous. Amount is nullable, so a request
        /// may send no amount.
        /// </summary>
        public string SecureHashAnonymous { get; set; }
        public string TransactionDateAnonymous { get; set; }
        public decimal? Amount { get; set; }
        public string MerchantReference { get; set; }
    }

    /// <summary>
    /// Has no fields of its own, so only the base result fields come back.
    /// </summary>
    public class LBAnonymousSecureHashRes : PayLinkResponseBase
    {
    }
}
