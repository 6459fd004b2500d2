namespace Common.Constants
{
    /// <summary>How the caller of an operation proved who it is.</summary>
    public enum AuthType
    {
        Anonymous = 0,
        LoginIntegrationSystem = 1,
        BasicAuth = 2,
        ApiKey = 3
    }

    public enum CUBELang
    {
        en = 0,
        eng = 0,
        EN = 0,
        En = 0,
        ar = 1,
        AR = 1,
        Ar = 1,
        Arabic = 1
    }

    public enum SystemMode
    {
        Production = 1,
        Testing = 2
    }

    /// <summary>Keys of the texts in the ErrorMessage table.</summary>
    public enum ErrorMessagesEnum
    {
        InvalidRequest,
        InternalServerError,
        LoginFailed,
        invalidLoginSession,
        InvalidSecureHashValue
    }
}
