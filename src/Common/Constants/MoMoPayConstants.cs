/*
 * Holds MoMo Pay request and callback enums, identity server actions, MiGS gateway constants and
 * one business exception text. Several enums number the same CallBackType field, so a callback
 * number is read through whichever enum fits its kind.
 */
namespace Common.Constants
{
    public enum RolesEnum
    {
        /// <summary>
        /// Numbering starts at 1, so 0 names no role.
        /// </summary>
        Merchant = 1,
        Biller = 2
    }

    /// <summary>The calls the identity server takes; each is posted to {IdentityUrl}/{name}.</summary>
    public enum IdentityCommunicatorActions
    {
        /// <summary>
        /// Each name is used as the path segment itself, so renaming a member changes the URL
        /// called.
        /// </summary>
        Register,
        UserLogin,
        CheckToken,
        CheckMerchantIsRegisterRequest,
        ResetUserPassword
    }

    public static partial class MOMOPayConstants
    {
        /// <summary>The MTN MoMo requests; the numbers are those of MomoPayCallBackRequest.CallBackType.</summary>
        public enum MOMOPayTransactionType
        {
            /// <summary>
            /// Transfer and MerchantToCustomerTransfer are both 5, so either name matches a
            /// callback of type 5.
            /// </summary>
            AuthorizePaymentForResetPassword = 3,
            R2P = 2,
            Transfer = 5,
            MerchantToCustomerTransfer = 5,
            Refund = 6,
            MerchantTransfer = 7,
            Light = 8
        }

        /// <summary>The kinds of MomoPayCallBackRequest, as its CallBackType numbers them.</summary>
        public enum MOMOPayCallBackRequestType
        {
            Registration = 8
        }

        public enum MOMOPayCallBackRequestStatus
        {
            /// <summary>
            /// Pending is 0, the enum's default, so an unset status reads as Pending.
            /// </summary>
            Pending = 0
        }
    }

    public enum MoMoPayCallBackTypeEum
    {
        /// <summary>
        /// AuthorizeForResetPassword is 3, the same number as
        /// MOMOPayTransactionType.AuthorizePaymentForResetPassword.
        /// </summary>
        AuthorizeForResetPassword = 3,
        GetUserInfo = 4
    }

    public enum MoMoPayCallBackStatusEum
    {
        /// <summary>
        /// Statuses start at 1, so an unset 0 is none of them.
        /// </summary>
        New = 1,
        Processed = 2,
        Failed = 3
    }

    public static class MiGSConstants
    {
        /// <summary>
        /// Action codes are compared as two-character strings.
        /// </summary>
        public const string SuccessActionCode = "00";
        /// <summary>The message type and the ISO processing code of a card refund.</summary>
        public const int MTID = MessageTypeConstants.MT200;
        /// <summary>
        /// Kept as text so all six digits, zeros included, stay as written.
        /// </summary>
        public const string refundPC = "200000";
        public const string MerchantNotMiGS = "The merchant has no MiGS account";
        /// <summary>
        /// {0} takes the gateway base address; the result ends in /vpcpay.
        /// </summary>
        public const string _3DSPaymentServerURLFormat = "{0}/vpcpay";
        public const string MiGS_Version = "1";
        /// <summary>
        /// The hash algorithm name paired with the vpc_SecureHashType key.
        /// </summary>
        public const string MiGS_SecureHashType = "SHA256";
        public const string pay = "pay";
        public const string threeDSecure = "threeDSecure";
        /// <summary>
        /// Prefixes that gateway field names begin with, as every vpc_ key below shows.
        /// </summary>
        public const string strVpc = "vpc_";
        public const string strUser = "user_";
        public const string vpc_Version = "vpc_Version";
        public const string vpc_Command = "vpc_Command";
        public const string vpc_AccessCode = "vpc_AccessCode";
        public const string vpc_MerchTxnRef = "vpc_MerchTxnRef";
        public const string vpc_Merchant = "vpc_Merchant";
        public const string vpc_OrderInfo = "vpc_OrderInfo";
        public const string vpc_Amount = "vpc_Amount";
        public const string vpc_CardNum = "vpc_CardNum";
        public const string vpc_CardExp = "vpc_CardExp";
        public const string vpc_Currency = "vpc_Currency";
        public const string vpc_SecureHash = "vpc_SecureHash";
        public const string vpc_SecureHashType = "vpc_SecureHashType";
        public const string vpc_ReturnAuthResponseData = "vpc_ReturnAuthResponseData";
        public const string vpc_TransNo = "vpc_TransNo";
        public const string vpc_TxSource = "vpc_TxSource";
        public const string vpc_CardSecurityCode = "vpc_CardSecurityCode";
        public const string vpc_Card = "vpc_Card";
        public const string vpc_Gateway = "vpc_Gateway";
        public const string vpc_ReturnURL = "vpc_ReturnURL";
        public const string vpc_TxnResponseCode = "vpc_TxnResponseCode";
        public const string vpc_VerStatus = "vpc_VerStatus";
        public const string vpc_VerType = "vpc_VerType";
        public const string vpc_VerToken = "vpc_VerToken";
        public const string vpc_3DSXID = "vpc_3DSXID";
        public const string vpc_3DSECI = "vpc_3DSECI";
        public const string vpc_3DSenrolled = "vpc_3DSenrolled";
        public const string vpc_3DSstatus = "vpc_3DSstatus";
        // The placeholders of the transaction SMS template.
        public const string CRD = "{CRD}";
        public const string CUR = "{CUR}";
        public const string AMT = "{AMT}";
        public const string MN = "{MN}";
        public const string MID = "{MID}";
        public const string RN = "{RN}";
        public const string DT = "{DT}";
        public const string RL = "{RL}";
    }

    public static class BusinessExceptionConstants
    {
        /// <summary>
        /// Text of the business exception raised when a new password breaks the password rules.
        /// </summary>
        public const string PasswordNotMatched = "The password does not match the password rules";
    }
}
