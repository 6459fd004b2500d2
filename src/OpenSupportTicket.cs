/*
 * Opens a support ticket in two steps through nested operations. First a MerchantRequest is saved,
 * built from the inherited requestTerminal and requestMerchant state and the request's type and
 * severity ids. Then its first message, holding the caller's Details text, is saved under the id
 * that the first step returned. The second step runs only if the first succeeds. The response ids
 * are set only when both steps succeed. Any failure sets Success false.
 */
using Common.Constants;
using Common.Exceptions;
using Framework.Core;
using Framework.Definitions;
using Framework.Manager;
using Common.Message.CubeMessages.PayLink;
using Common.Message.MerchantMessages;
using Common.DbPropertyLayer;
using Common.Message.SupportTicketMessages;
using Newtonsoft.Json;
using SOLRANEX.HostsCommunicatorEngine;
using SOLRANEX.SupportTicketManagement;
using System;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Common.Message.LookupMessages;
using Common.Constants.Resources;

namespace SOLRANEX.PayLinkManagement
{
    public class OpenSupportTicket<T, R> : PayLinkOperationBase<T, R>
        where T : Common.Message.CubeMessages.PayLink.OpenSupportTicketReq, new()
        where R : Common.Message.CubeMessages.PayLink.OpenSupportTicketRes, new()
    {
         protected override void ExecuteInternal(T requestParameter, R responseParameter)
         {
            // Comments and Details stay null on the request record, because the caller's Details
            // text is stored in the message saved in the second step. RequestDateTime uses local
            // server time, and the ticket starts as not handled.
            MerchantRequest merchantRequest = new MerchantRequest()
            {
                TerminalNodeId = requestTerminal.NodeId,
                MerchantRefId = requestMerchant.MerchantRefId,
                Comments = null,
                Details = null,
                RequestTypeId = requestParameter.RequestTypeId,
                SeverityTypeId = requestParameter.SeverityTypeId,
                RequestDateTime = DateTime.Now,
                CreatorId = requestParameter.UserId,
                IsHandled = false
            };

            SaveSupportTicket supportTicket = new SaveSupportTicket();
            supportTicket.AllowAnonymous = true;

            SaveSupportTicketRes saveSupportTicketRes = supportTicket.ExecuteOperation(new SaveSupportTicketReq()
            {
                MerchantRequest=merchantRequest,
                
                CurrentUserId=requestParameter.UserId
            });
            // Success is set true first and then cleared on each failure path below.
            responseParameter.Success = true;
            if (saveSupportTicketRes.Success != SuccessEnum.Success)
            {
                // An ErrorTicket, when present, is put before the generic text. For example,
                // ticket "E1" gives "E1: " followed by ErrorOccured.
                if (!string.IsNullOrEmpty(saveSupportTicketRes.ErrorTicket))
                    responseParameter.Message = saveSupportTicketRes.ErrorTicket + ": " + ErrorMessages.ErrorOccured;
                else
                    responseParameter.Message = ErrorMessages.ErrorOccured;

                responseParameter.Success = false;
            }
            else if (saveSupportTicketRes.Success == SuccessEnum.Success)
            {
                // The request id comes back as a long. MerchantRequestMessage takes it as an int,
                // so it is cast below.
                long merchantRequestId = saveSupportTicketRes.MerchantRequestId;
         
                SaveTicketMessage saveTicketMessage = new SaveTicketMessage();
                saveTicketMessage.AllowAnonymous = true;

                // IsFromMerchantApp is true only when the caller authenticated with
                // AuthType.LoginIntegrationSystem.
                SaveTicketMessageRes saveTicketMessageRes = saveTicketMessage.ExecuteOperation(new SaveTicketMessageReq()
                {
                    MerchantRequestMessage = new MerchantRequestMessage()
                    {
                        MerchantRequestId = (int)merchantRequestId,
                        MessageDate = DateTime.Now,
                        MessageDetails = requestParameter.Details,
                        UserId = requestParameter.UserId,
                    },
                    IsFromMerchantApp = RequestAuthType == AuthType.LoginIntegrationSystem
                });

                // The MerchantRequest saved above stays saved; this method makes no call to remove
                // it when the message step fails.
                if (saveTicketMessageRes.Success != SuccessEnum.Success)
                {
                    // Message is set only when the failed result lists errors. With a null or
                    // empty Errors list, Success is false and Message is left unset.
                    if (saveTicketMessageRes.Errors != null && saveTicketMessageRes.Errors.Any())
                    {

                        if (!string.IsNullOrEmpty(saveTicketMessageRes.ErrorTicket))
                            responseParameter.Message = saveTicketMessageRes.ErrorTicket + ": " + ErrorMessages.ErrorOccured;
                        else
                            responseParameter.Message = ErrorMessages.ErrorOccured;
                       
                    }
                    responseParameter.Success = false;
                }
                else
                {
                    // Both ids are returned only when the request and its first message were both
                    // saved.
                    responseParameter.MerchantRequestId = merchantRequestId;
                    responseParameter.MerchantRequestMessageId = saveTicketMessageRes.MerchantRequestMessageId;
                }

            }

        }
    }
}
