/*
 * Deploys a terminal in a fixed order. The terminal row is inserted first because its generated
 * node id keys every later step. Then come the primary merchant link, the optional VPOS settings
 * and the stock device update. When a phone is given, a terminal user is created with a random
 * password, and the credentials are sent by e-mail, SMS or both. The response carries the node id,
 * the merchant's id and name, and the user name when a user was created.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Message.TerminalMessages;
using Framework.Core;
using Framework.Definitions;
using SOLRANEX.DBHelper;
using SOLRANEX.HostsCommunicatorEngine;
using SOLRANEX.Utilities;
using System;
using System.Linq;

namespace SOLRANEX.TerminalManagement
{
    /// <summary>
    /// Stores the terminal under its primary merchant (with its VPOS settings and stock device), and,
    /// where a phone is given, its user, whose password goes out by e-mail and/or SMS.
    /// </summary>
    public class DeployTerminal : CubeOperationBase<DeployTerminalReq, DeployTerminalRes>
    {
        protected override void Execute(DeployTerminalReq requestParameter, DeployTerminalRes responseParameter)
        {
            var terminal = requestParameter.Terminal;
            // The primary merchant is read first because its MerchantRefId goes into the new user
            // and its id and name into the response.
            var merchant = MerchantDBHelper.GetMerchant(requestParameter.PrimaryMerchantRefId);
            if (requestParameter.MerchantsBranch != null && requestParameter.MerchantsBranch.Any())
            {
                // Only the first branch entry counts, and its branch id is the part after the
                // first dash: "7-345" gives 345. An entry with no dash or a non-numeric part
                // throws.
                terminal.MerchantBranchId = int.Parse(requestParameter.MerchantsBranch[0].Split('-')[1]);
            }
            // The value returned for the NodeId key column is cast to int and used as the
            // terminal's key in every step below.
            int nodeId = (int)RegistrationDBHelper.Insert("Terminal", "TerminalId,Name,TerminalTypeId,BankId,Status,IsCard,IsTahweel,IsMVisa,DigQRNodeId,WT_Domain,"
                + "AcquirerTerminalId,DeployDate,mVisaAccountId,TerminalTemplateId,ApplicationVersionId,MerchantBranchId", terminal, "NodeId");
            DataAccess.Execute("insert into \"TerminalMerchant\" (\"NodeId\", \"MerchantRefId\", \"IsPrimary\") values (@nodeId, @PrimaryMerchantRefId, true)",
                new { nodeId, requestParameter.PrimaryMerchantRefId });
            var vpos = requestParameter.vposTerminalConfig;
            if (vpos != null)
            {
                vpos.NodeId = nodeId;
                // TerminalId is written with the "0" format, a whole number without separators or
                // decimals, so 1234567 gives "1234567".
                vpos.TerminalId = terminal.TerminalId.ToString("0");
                RegistrationDBHelper.Insert("VposTerminalConfig", "NodeId,TerminalId,RefundEnabled,AvailableTabs,DefaultTab,LangaugeOption,DefaultLanguage,ManualEntry,"
                    + "Force3DS,NFCEnabled,PaylinkEnabled,QREnable,VASEnabled,VoidEnabled,YallaServicesEnabled,IsPresent,LinkedAppName", vpos, "NodeId");
            }
            if (requestParameter.InventoryId != null)
            {
                DataAccess.Execute("update \"InventoryTerminal\" set \"StatusId\" = @deployed, \"NodeId\" = @nodeId where \"Id\" = @InventoryId",
                    new { deployed = (int)TerminalStatusEnum.Deployed, nodeId, requestParameter.InventoryId });
            }
            if (!string.IsNullOrWhiteSpace(requestParameter.Phone))
            {
                // With RegisterUserByMobile the user name is the phone with every plus sign
                // removed, so "+123" gives "123". Otherwise it is the terminal id.
                string userName = requestParameter.RegisterUserByMobile ? requestParameter.Phone.Replace("+", string.Empty) : terminal.TerminalId.ToString("0");
                string password = GeneratePassword.GeneratePasswordWithNotRepeat(8);
                RegistrationDBHelper.CreateUser(new UserProfile
                {
                    UserName = userName, UserType = UserTypesEnum.Terminal.ToString(), MerchantRefId = merchant.MerchantRefId, TerminalNodeId = nodeId,
                    BankId = terminal.BankId, Email = requestParameter.Email, Phone = requestParameter.Phone
                }, password);
                string text = string.Format(GetNotificationMessage("NewUserMailBody", RequestLanguage), requestParameter.FullName, userName, password);
                // NotificationMethod 2 means e-mail, 3 means SMS and 4 means both. Any other value
                // creates the user without sending the password anywhere.
                if (requestParameter.NotificationMethod == 2 || requestParameter.NotificationMethod == 4)
                {
                    SendEmail(requestParameter.Email, GetNotificationMessage("NewUserMailSubject", RequestLanguage), text, false, null);
                }
                if (requestParameter.NotificationMethod == 3 || requestParameter.NotificationMethod == 4)
                {
                    SmsCommunicator.Instance.Send(requestParameter.Phone, text);
                }
                responseParameter.TerminalUserName = userName;
            }
            responseParameter.NodeId = nodeId;
            responseParameter.PrimaryMerchantId = merchant.MerchantId.ToString("0");
            responseParameter.PrimaryMerchantName = merchant.MerchantName;
            responseParameter.Success = SuccessEnum.Success;
        }
    }
}
