using System.Collections.Generic;

namespace Common.Message.CubeMessages.PayLink
{
    /// <summary>Checks a user's online PIN; Password is 3DES-encrypted, or AES-GCM when Version is 2.</summary>
    public class CheckOnlinePinReq : PayLinkRequestBase
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public int Version { get; set; }
    }

    public class CheckOnlinePinRes : PayLinkResponseBase
    {
        public bool IsValidOnlinePin { get; set; }
        public bool IsBlocked { get; set; }
    }

    /// <summary>Changes a user's password; both passwords 3DES-encrypted, or AES-GCM when Version is 2.</summary>
    public class ForceUpdatePasswordReq : PayLinkRequestBase
    {
        public int UserId { get; set; }
        public string OldPassword { get; set; }
        public string NewPassword { get; set; }
        public int Version { get; set; }
    }

    public class ForceUpdatePasswordRes : PayLinkResponseBase
    {
        public bool IsBlocked { get; set; }
    }

    /// <summary>A forgotten password: reset at once when the e-mail or mobile matches and the bank allows it, else a request to the bank.</summary>
    public class ForgotPasswordReq
    {
        public string UserName { get; set; }
        public string UserEmail { get; set; }
        public string UserMobileNumber { get; set; }
        public string DateTimeLocalTrxn { get; set; }
    }

    public class ForgotPasswordRes : PayLinkResponseBase
    {
        public long MerchantRequestId { get; set; }
        public bool IsSendEmail { get; set; }
        public bool IsSendSMS { get; set; }
    }

    public class GetAdditionalDataReq : PayLinkRequestBase
    {
    }

    public class GetAdditionalDataRes : PayLinkResponseBase
    {
        public int NotificationCount { get; set; }
        public string MerchantBalance { get; set; }
    }

    /// <summary>A user's answers to the survey questions that LoginService hands out.</summary>
    public class SaveUserSurveyReq : PayLinkRequestBase
    {
        public List<SurveyAnswer> Answers { get; set; }
    }

    public class SurveyAnswer
    {
        public int QuestionId { get; set; }
        public string Answer { get; set; }
    }

    public class SaveUserSurveyRes : PayLinkResponseBase
    {
    }
}
