/*
 * Enumerations shared across the services for languages, statuses, user and terminal kinds,
 * environments, transaction channels and message formats. Many declare several names with one
 * value. Such a value compares equal under every alias, and ToString of it may return any one of
 * those names.
 */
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

    /// <summary>
    /// Every spelling maps to 0 for English or 1 for Arabic, so parsing any of these names works,
    /// and CheckPaymentMethodService's test for AR matches ar, Ar and Arabic too.
    /// </summary>
    public enum CUBELang
    {
        en = 0,
        eng = 0,
        EN = 0,
        En = 0,
        ar = 1,
        AR = 1,
        Ar = 1,
        Arabic = 1,
        English = 0
    }

    /// <summary>
    /// Numbering starts at 1, so an unset SystemMode, 0, matches no name.
    /// </summary>
    public enum SystemMode
    {
        Production = 1,
        Testing = 2
    }

    /// <summary>Keys of the texts in the ErrorMessage table.</summary>
    public enum ErrorMessagesEnum
    {
        /// <summary>
        /// Members take 0 upwards in order of declaration; inserting one moves every number after
        /// it, so new keys belong at the end if any code keeps the numbers.
        /// </summary>
        InvalidRequest,
        InternalServerError,
        LoginFailed,
        invalidLoginSession,
        InvalidSecureHashValue,
        GeneralTechnicalError,
        UserNameIsIncorrect,
        UserBlocked,
        UserExpired,
        UserDormant,
        UserLocked,
        LoginInvalidUserType,
        TerminalsActiveFalse,
        TerminalDisabled,
        TerminalNotLinked,
        NoTerminalAssigned,
        UnAuthorized,
        USER_IS_BLOCKED_MORE_THAN_NUUMBER_OF_TRIES,
        InvalidOldPassword,
        LoginFailedExceededTrialsNumber,
        UserNotExist,
        PMUserLocked,
        PMUserInactive,
        PMUserPending,
        PMUserDeleted,
        NotSupported,
        TerminalsNotActve,
        NotMerchantTerminalAvaible,
        MerchantRequestAlreay_Exist,
        MerchantNotExist,
        MerchantActiveTerminalNotFound,
        EmailOrPhoneNotIsCorrect,
        CanOnlyResetEvery30Min,
        PasswordUsedBefore,
        InvalidException,
        MISSING_REQUIRED_FIELDS,
        BACKEND_ERROR,
        inavlidRequestFormat,
        OperationFailure,
        InvalidRequestPayLink,
        INTERNAL_ERROR,
        INVALID_PAYLINK_REQUEST,
        INVALID_REQUEST_USER_NOT_ALLOWED,
        InvalidJSONPayLinkFormat,
        RegisterTerminalUnhandledException,
        PushedOrderIdNotFound,
        PushOrderExpired,
        OrderNotExist,
        HostNotDefaultForBank,
        Meeza3DSSecureHashEmpty,
        Meeza3DSSecureHashWrong,
        Meeza3DSVerificationStatusFailed,
        NoAvailableOrder,
        ExceedingMaxAllowedLimit,
        InvalidRequestError,
        UnexpectedError,
        InvalidQRField,
        CommonMessagePartOne,
        inactiveMerchantOrTerminal,
        CombinationServerNeverReady,
        TransactionNotExist,
        ProcessorNotAvilable,
        InvalidPayoutProvider
    }

    /// <summary>The statuses of a user; the same numbers as Status and UserProfileStatus.</summary>
    public enum UserStatusEnum
    {
        /// <summary>
        /// Value 1 is unused, so casting 1 yields an unnamed status.
        /// </summary>
        Active = 0,
        Blocked = 2,
        Locked = 3,
        Expired = 4,
        Dormant = 5
    }

    public enum UserProfileStatus
    {
        Active = 0,
        Blocked = 2
    }

    /// <summary>The statuses of users and terminals.</summary>
    public enum Status
    {
        Active = 0,
        Locked = 3,
        Inactive = 6,
        Pending = 7,
        Deleted = 8
    }

    public enum ETerminalType
    {
        TerminalManagementTypes = 101
    }

    public enum NotificationMethodTypes
    {
        /// <summary>
        /// Numbering starts at 1, so 0 names no method.
        /// </summary>
        SMS = 1,
        EMail = 2
    }

    /// <summary>
    /// False is 0, so a default ThreeState reads as False rather than Unknown.
    /// </summary>
    public enum ThreeState
    {
        False = 0,
        True = 1,
        Unknown = 2
    }

    /// <summary>The kinds of users, as UserProfile.UserType names them.</summary>
    public enum UserTypesEnum
    {
        Terminal,
        Merchant,
        AggregatorMerchantAdmin
    }

    public enum SystemUserType
    {
        Merchant,
        MerchantAdmin,
        MarketingUser,
        MarketingAgent,
        BankAdmin,
        Channels,
        SuperMerchant,
        SuperMerchantTerminal,
        BankMerchantAdmin
    }

    public enum TerminalTypes
    {
        /// <summary>
        /// The values are not in declaration order: STATIC is 104 and VPOS 105, with 103 unused.
        /// </summary>
        StandAloneTerminal = 101,
        LinkedTerminal = 102,
        VPOS = 105,
        STATIC = 104
    }

    public enum TerminalStatus
    {
        /// <summary>
        /// Enable and Active are both 0, so either matches an active terminal;
        /// CheckPaymentMethodService treats every other status as inactive.
        /// </summary>
        Enable = 0,
        Active = 0,
        Disable = 1
    }

    /// <summary>
    /// The environments the EnvironmentName setting names. Members naming one environment share its value; the code
    /// compares the setting with ToString(), which under Mono gives "Development" and "Production" for these members
    /// (check it again when a member is added).
    /// </summary>
    public enum EnvironmentName
    {
        Development,
        Production,
        Prod = Production,
        DEV = Development,
        LocalForServer,
        PROD = Production,
        PRD = Production
    }

    public enum TransactionChannel
    {
        /// <summary>
        /// Two numbering schemes share this enum: CreditCard, Meeza, E_Voucher, SmsPay, REWARD and
        /// Dispute reuse the numbers of Card, Tahweel, mVisa, Cash, Point and PayByApp. Because
        /// aliases are equal, a switch cannot list both names of one number as separate cases.
        /// </summary>
        Card = 1,
        Tahweel = 2,
        mVisa = 3,
        Cash = 4,
        Point = 6,
        PayByApp = 7,
        PayLink = 8,
        CreditCard = 1,
        Meeza = 2,
        E_Voucher = 3,
        SmsPay = 4,
        QR = 5,
        REWARD = 6,
        Dispute = 7,
        P2P = mVisa,
        Coupon = Card,
        CashIn = 9
    }

    public enum LookupEntities
    {
        TerminalList,
        MerchantRequestType,
        ServeityType,
        Merchants
    }

    /// <summary>The message a host adapter composes.</summary>
    public enum MessageFormat
    {
        /// <summary>
        /// MoMoPay, MOMOPay and MomoPay are all 2; the low numbers run from 1 to 15 and the rest
        /// from 111 to 121.
        /// </summary>
        GetStaticQR = 1,
        MoMoPay = 2,
        MOMOPay = 2,
        ApplePay = 111,
        Generic = 112,
        RENMETECTouchPoints = 113,
        CyberSource = 114,
        NPG = 3,
        NPS = 4,
        VPC3DS = 5,
        VPC = 6,
        Benefit = 7,
        UPG = 8,
        MomoPay = 2,
        HSM_QActive = 115,
        HSM_QActiveAMS = 116,
        HSM_QActiveFWS = 117,
        HSM_A2A = 118,
        WBS_FW_PREAUTH = 119,
        WBS_FW_PREAUTH_VOID = 120,
        POINTS_REDEMPTION = 121,
        NBD_ISO = 9,
        LYWD_ISO = 10,
        AcquireChinaUnion_SOLRANEX = 11,
        Acquire_China_Union = 12,
        Acquire_China_UnionPOS = 13,
        INVA_Russia = 14,
        mVisa = 15
    }
}
