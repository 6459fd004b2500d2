/*
 * Holds records of a user's account and sign-in history: the profile with its tokens and its links
 * to a merchant, terminal or bank, a failed-login counter, one row per login attempt, and
 * membership dates. All four are keyed by an int UserId. That key ties a profile to its
 * LoginTrial, its LoginTrialsDetails rows and its WebPagesMembership.
 */
using System;

namespace Common.DbPropertyLayer
{
    public class UserProfile
    {
        public int UserId { get; set; }
        public string UserName { get; set; }
        public string UserType { get; set; }
        public int Status { get; set; }
        /// <summary>
        /// MerchantRefId, TerminalNodeId and BankId are all nullable, so a user may be tied to
        /// none, one or several of them.
        /// </summary>
        public int? MerchantRefId { get; set; }
        public int? TerminalNodeId { get; set; }
        public int? BankId { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Lang { get; set; }
        public bool? ForceChangePassword { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public DateTime? LastActivityDate { get; set; }
        public string LastIpAddress { get; set; }
        public string FBToken { get; set; }
        public string AuthToken { get; set; }
        public DateTime? AuthTokenExpiration { get; set; }
        public string SecureHashKey { get; set; }
        /// <summary>
        /// A flag separate from Status. A deleted user can still hold any Status value.
        /// </summary>
        public bool IsDeleted { get; set; }
    }

    /// <summary>The failed-login counter of a user.</summary>
    public class LoginTrial
    {
        public int UserId { get; set; }
        public int TrialCount { get; set; }
        /// <summary>
        /// Unlike the dates on UserProfile, this one is not nullable, so a new LoginTrial holds
        /// DateTime.MinValue until it is set.
        /// </summary>
        public DateTime LastLoginDate { get; set; }
    }

    /// <summary>One login attempt.</summary>
    public class LoginTrialsDetails
    {
        public int UserId { get; set; }
        public DateTime DateTime { get; set; }
        public string IpAddress { get; set; }
        public string Notes { get; set; }
    }

    public class WebPagesMembership
    {
        public int UserId { get; set; }
        public DateTime? CreateDate { get; set; }
        public DateTime? PasswordChangedDate { get; set; }
    }
}
