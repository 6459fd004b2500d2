/*
 * Saves the given message to a support ticket as it arrives, with no check here of the ticket or
 * its sender, and returns the new message id. On error, the logged exception's reference becomes
 * the error ticket.
 */
using Common.Constants;
using Common.Message.SupportTicketMessages;
using Framework.Core;
using Framework.Definitions;
using Framework.Manager;
using SOLRANEX.DBHelper;
using System;

namespace SOLRANEX.SupportTicketManagement
{
    /// <summary>Adds a message to a support ticket.</summary>
    public class SaveTicketMessage : CubeOperationBase<SaveTicketMessageReq, SaveTicketMessageRes>
    {
        protected override void Execute(SaveTicketMessageReq requestParameter, SaveTicketMessageRes responseParameter)
        {
            responseParameter.MerchantRequestMessageId = MerchantRequestMessageDBHelper.SaveMerchantRequestMessage(requestParameter.MerchantRequestMessage);
            responseParameter.Success = SuccessEnum.Success;
        }

        protected override void FillErrorResponse(SaveTicketMessageRes responseParameter, Exception ex)
        {
            responseParameter.ErrorTicket = string.Format(MwServerConstants.ErrorTicketFormat, LogManager.LogException(ex, CurrCommunicationLog));
            // The ticket is also added to Errors, which SaveSupportTicket does not do.
            responseParameter.Errors.Add(responseParameter.ErrorTicket);
        }
    }
}
