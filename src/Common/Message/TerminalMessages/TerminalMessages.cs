using Common.DbPropertyLayer;

namespace Common.Message.TerminalMessages
{
    public class NewTerminalIdReq
    {
        public int? CurrentUserBankId { get; set; }
    }

    public class NewTerminalIdRes : ResponseBase
    {
        public decimal Maxvalue { get; set; }
    }

    /// <summary>A terminal to deploy for its primary merchant; a terminal user is created when FullName or Phone is given.</summary>
    public class DeployTerminalReq
    {
        public Terminal Terminal { get; set; }
        public int CurrentUserId { get; set; }
        public int PrimaryMerchantRefId { get; set; }
        public string Email { get; set; }
        public string FullName { get; set; }
        public string Phone { get; set; }
        /// <summary>How the terminal user gets its password: 1 none, 2 e-mail, 3 SMS, 4 both.</summary>
        public int NotificationMethod { get; set; }
        public bool RegisterUserByMobile { get; set; }
        public string AcquirerTerminalId { get; set; }
        /// <summary>"merchantRefId-branchId".</summary>
        public string[] MerchantsBranch { get; set; }
        public int? InventoryId { get; set; }
        public VposTerminalConfig vposTerminalConfig { get; set; }
    }

    public class DeployTerminalRes : ResponseBase
    {
        public int NodeId { get; set; }
        public string PrimaryMerchantId { get; set; }
        public string PrimaryMerchantName { get; set; }
        public string TerminalUserName { get; set; }
    }
}
