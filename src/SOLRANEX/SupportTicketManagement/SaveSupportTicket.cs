/*
 * Checks that a merchant request names a known request type and a known severity type, records the
 * calling user as its creator and saves it, returning the new request id. FillErrorResponse turns
 * the exception it is given into an error ticket built from the log reference that LogManager
 * returns.
 */
using Common.Constants;
using Common.Message.SupportTicketMessages;
using Framework.Core;
using Framework.Definitions;
using Framework.Manager;
using SOLRANEX.DBHelper;
using System;
using System.Linq;

namespace SOLRANEX.SupportTicketManagement
{
    /// <summary>Opens a support ticket (merchant request) of a known request and severity type, created by the current user.</summary>
    public class SaveSupportTicket : CubeOperationBase<SaveSupportTicketReq, SaveSupportTicketRes>
    {
        protected override void Execute(SaveSupportTicketReq requestParameter, SaveSupportTicketRes responseParameter)
        {
            var request = requestParameter.MerchantRequest;
            // Each check loads the whole type list and looks for the id. A miss in either list
            // adds InvalidRequest and returns before anything is saved, leaving Success unset.
            if (!MerchantRequestTypesDBHelper.GetAllMerchantRequestTypes().Any(t => t.Id == request.RequestTypeId)
                || !SupportTiecktSeverityTypesDBHelper.GetAllSupportTiecktSeverityTypes().Any(t => t.Id == request.SeverityTypeId))
            {
                responseParameter.Errors.Add(MwServerConstants.InvalidRequest);
                return;
            }
            // Any CreatorId sent by the client is always overwritten by the current user.
            request.CreatorId = requestParameter.CurrentUserId;
            responseParameter.MerchantRequestId = MerchantRequestsDBHelper.SaveMerchantRequest(request);
            responseParameter.Success = SuccessEnum.Success;
        }

        protected override void FillErrorResponse(SaveSupportTicketRes responseParameter, Exception ex)
        {
            responseParameter.ErrorTicket = string.Format(MwServerConstants.ErrorTicketFormat, LogManager.LogException(ex, CurrCommunicationLog));
        }
    }
}
