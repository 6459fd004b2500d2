/*
 * Builds the public receipt link for one of the calling merchant's transactions. ExecuteInternal
 * loads the transaction by id and refuses it unless it belongs to the requesting merchant. It then
 * formats the configured root URL together with the transaction's ReceiptToken.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message;
using Common.Message.CubeMessages.PayLink;
using Framework.Core;
using Framework.Manager;
using SOLRANEX.DBHelper;
using SOLRANEX.Utilities;

namespace SOLRANEX.PayLinkManagement
{
    public class GetReceiptLinkService : GetReceiptLinkService<GetReceiptLinkReq, GetReceiptLinkRes>
    {
    }

    public class GetReceiptLinkService<T, R> : PayLinkOperationBase<T, R> where T : GetReceiptLinkReq, new() where R : GetReceiptLinkRes, new()
    {
        /// <summary>
        /// Filled by ExecuteInternal from the database and kept on the instance for the rest of the
        /// request.
        /// </summary>
        private Common.DbPropertyLayer.Transaction txn = null;

        protected override void CheckRequiredFields(T requestParameter)
        {
            // A zero or negative id throws at once instead of being added to the errors list.
            if (requestParameter.TransactionId <= 0)
            {
                throw new SOLRANEXSystemException(MwServerConstants.InvalidRequest);
            }
        }

        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            txn = TransactionDBHelper.GetTransaction(requestParameter.TransactionId);

            if (txn == null)
            {
                throw new SOLRANEXSystemException(MwServerConstants.InvalidRequest);
            }

            // A transaction is refused when its MerchantRefId differs from the requesting
            // merchant's.
            if (txn != null && txn.MerchantRefId != requestMerchant.MerchantRefId)
            {
                throw new SOLRANEXSystemException($"Transaction not related to this merchant");
            }

            var partnerRootUrl = SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.BraroNiaRoot);

            // The root URL is passed as format argument 0 and the receipt token as argument 1.
            responseParameter.ReceiptLink = string.Format(MwServerConstants.ReceiptLongURLFormat, partnerRootUrl, txn.ReceiptToken);

            responseParameter.Success = true;
        }
    }
}
