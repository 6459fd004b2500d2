/*
 * Closes the generic refund service over the pay-link confirm-refund request and response types,
 * so it can be used without type arguments.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message.CubeMessages;
using Common.Message.CubeMessages.PayLink;
using Common.Message.IntegrationMessages;
using Framework.Core;
using Framework.Definitions;
using Framework.Manager;
using SOLRANEX.Adapters;
using SOLRANEX.DBHelper;
using SOLRANEX.HostsCommunicatorEngine;
namespace SOLRANEX.PayLinkManagement
{
    public class RefundTransactionService : RefundTransactionService<ConfirmRefundTransferPayLinkReq, ConfirmRefundTransferPayLinkRes>
    {

    }
}
