using Common.Constants;
using Common.DbPropertyLayer;
using Common.Message.MoMoPayManagement;
using Framework.Core;
using Framework.Core.BackgroundJobs;
using Framework.Manager;
using Newtonsoft.Json.Linq;
using SOLRANEX.DBHelper;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;

namespace SOLRANEX.HostsCommunicatorEngine
{
    /// <summary>The MTN MoMo requests whose outcome is still to be fetched, by their reference id.</summary>
    public static class MoMoPayCallBackManager
    {
        public static ConcurrentDictionary<Guid, PendingRequest> PendingRequests { get; } = new ConcurrentDictionary<Guid, PendingRequest>();

        /// <summary>
        /// Takes each request to pay, transfer and refund (a MomoPayCallBackTypes request) whose RunTime has come: asks MTN for its
        /// status, as MomoPayGetTransferStatusService does, and, once it is no longer pending, sets its callback row Processed or Failed
        /// with the reply. A paid request to pay approves its master transaction, a refund by transfer is recorded on the share and a
        /// transfer of a share settles it or leaves it Failed. A refund by transfer that is through takes its amount and commission off the
        /// share's payout held for it, and lifts the hold once no other refund of the share waits. The other requests (authorisations) stay as they are.
        /// </summary>
        public static void Run()
        {
            lock (PendingRequests)
            {
                foreach (var pending in PendingRequests.Where(p => p.Value.RunTime <= DateTime.Now && Enum.IsDefined(typeof(MomoPayCallBackTypes), p.Value.CallBackType)).ToList())
                {
                    try
                    {
                        var status = new MomoPayGetTransferStatusService().ExecuteOperation(new MomoPayCheckStatusReq { ReferenceId = pending.Key });
                        string state = status.ResponseCode == HttpStatusCode.OK ? (string)JObject.Parse(status.ResponseStr)["status"] : null;
                        if (!status.Success || state == "PENDING")
                        {
                            continue;
                        }
                        bool done = state == "SUCCESSFUL";
                        var callBack = MomoPayCallBackRequestDBHelper.GetMomoPayCallBackRequest(pending.Key);
                        callBack.CallBackStatus = (int)(done ? MomoPayCallBackStatuses.Processed : MomoPayCallBackStatuses.Failed);
                        callBack.ResponseStr = status.ResponseStr;
                        MomoPayCallBackRequestDBHelper.SaveMomoPayCallBackRequest(callBack);
                        if (done && callBack.CallBackType == (int)MomoPayCallBackTypes.PayToMerchant)
                        {
                            TransactionDBHelper.ApproveMasterTransaction(callBack.TransactionId.Value);
                        }
                        else if (callBack.CallBackType == (int)MomoPayCallBackTypes.TransferCallback)
                        {
                            if (done)
                            {
                                var share = MomoPaySettelmentAfterDeliveryDbHelper.GetAllMasterTransactionSubMerchantsData(callBack.MasterTransactionId.Value)
                                    .First(x => !x.IsRefund && x.TransactionId == callBack.TransactionId);
                                MomoPaySettelmentAfterDeliveryDbHelper.SaveRefund(share.Id, callBack.TransactionAmount ?? 0, callBack.TransactionDeliveryAmount ?? 0,
                                    callBack.TransactionLogisticFees ?? 0, callBack.TransactionCommissionAmount ?? 0, callBack.TransactionDiscountAmount ?? 0);
                            }
                            var transfer = MomoPayTransferAfterDeliveryStatusDbHelper.GetByTxnId(callBack.TransactionId);
                            if (transfer != null && transfer.HoldReason == (int)MomoPayTransferAfterDeliveryHoldReasons.Refund)
                            {
                                if (done)
                                {
                                    transfer.RefundAmount += callBack.TransactionAmount ?? 0;
                                    transfer.RefundedCommissionAmount = transfer.RefundedCommissionAmount.GetValueOrDefault() + (callBack.TransactionCommissionAmount ?? 0);
                                }
                                // Lifted once no other refund of the share in the same request is still waiting.
                                if (!PendingRequests.Any(p => p.Key != pending.Key && p.Value.CallBackType == (int)MomoPayCallBackTypes.TransferCallback && p.Value.TransactionId == callBack.TransactionId))
                                {
                                    transfer.HoldReason = null;
                                }
                                MomoPayTransferAfterDeliveryStatusDbHelper.SaveMomoPayTransfetAfterDeliveryStatus(transfer);
                            }
                        }
                        else if (callBack.CallBackType == (int)MomoPayCallBackTypes.MerchantTransfer)
                        {
                            var transfer = MomoPayTransferAfterDeliveryStatusDbHelper.GetByTxnId(callBack.TransactionId);
                            MomoPayTransferAfterDeliveryBgJob.Finish(transfer, done);
                            MomoPayTransferAfterDeliveryStatusDbHelper.SaveMomoPayTransfetAfterDeliveryStatus(transfer);
                        }
                        PendingRequests.TryRemove(pending.Key, out _);
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogException(ex);
                    }
                }
            }
        }
    }
}
