using System;

namespace Common.DbPropertyLayer
{
    public class UserProfile
    {
        public int UserId { get; set; }
        public string UserName { get; set; }
        public string UserType { get; set; }
        public long? MerchantRefId { get; set; }
        public long? TerminalNodeId { get; set; }
        public int? BankId { get; set; }
        public string FBToken { get; set; }
        public string AuthToken { get; set; }
        public DateTime? AuthTokenExpiration { get; set; }
    }
}
