/*
 * Confirms that a MoMoPay settlement after delivery has been settled for a child merchant under a
 * given master transaction. It sets Success only in that case and otherwise throws a business
 * exception.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message.CubeMessages.PayLink;
using Framework.Core;
using Framework.Manager;
using SOLRANEX.DBHelper;
using System.Linq;

namespace SOLRANEX.PayLinkManagement
{
    public class MomoPayCheckTransferStatusService : MomoPayCheckTransferStatusService<MomoPayCheckTransferStatusReq, MomoPayCheckTransferStatusRes> { }

    public class MomoPayCheckTransferStatusService<T, R> : PayLinkOperationBase<T, R>
        where T : MomoPayCheckTransferStatusReq, new()
        where R : MomoPayCheckTransferStatusRes, new()
    {

        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            var isSuccess = false;
            var childMerchant = MerchantDBHelper.GetMerchantByMerchantId(requestParameter.ChildMerchantId, false);
            // An unknown child merchant leaves isSuccess false and ends in the not-settled
            // exception.
            if (childMerchant != null)
            {
                var settlements = MomoPaySettelmentAfterDeliveryDbHelper.GetByMasterTxnIdAndMerchantRefId(requestParameter.MasterTransactionId, childMerchant.MerchantRefId);

                if (settlements != null && settlements.Any())
                {
                    // Only the first returned record's IsSettled is used, and any further records
                    // for the same pair are ignored.
                    isSuccess = settlements.FirstOrDefault().IsSettled;
                }
            }
            if (!isSuccess)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.TransactionNotSetteled);
            }
            responseParameter.Success = true;
        }
    }
}
