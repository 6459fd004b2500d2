namespace Common.Constants
{
    public enum RolesEnum
    {
        Merchant = 1,
        Biller = 2
    }

    /// <summary>The calls the identity server takes; each is posted to {IdentityUrl}/{name}.</summary>
    public enum IdentityCommunicatorActions
    {
        Register,
        UserLogin,
        CheckToken,
        CheckMerchantIsRegisterRequest,
        ResetUserPassword
    }

    public static class MOMOPayConstants
    {
        /// <summary>The MTN MoMo requests; the numbers are those of MomoPayCallBackRequest.CallBackType.</summary>
        public enum MOMOPayTransactionType
        {
            AuthorizePaymentForResetPassword = 3
        }
    }

    public enum MoMoPayCallBackTypeEum
    {
        AuthorizeForResetPassword = 3,
        GetUserInfo = 4
    }

    public enum MoMoPayCallBackStatusEum
    {
        New = 1,
        Processed = 2,
        Failed = 3
    }

    public static class MiGSConstants
    {
        public const string SuccessActionCode = "00";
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
        public const string PasswordNotMatched = "The password does not match the password rules";
    }
}
