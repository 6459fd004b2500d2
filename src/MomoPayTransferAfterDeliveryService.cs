/*
 * Records a payout request for a child merchant's share of a MoMoPay master transaction after
 * delivery. The base-class hooks split the checks. CheckRequiredFields demands a positive master
 * transaction id, and ValidateRequest refuses a master transaction already flagged settled.
 * ExecuteInternal checks ownership and settlement state, then writes a Ready transfer-status row
 * carrying the summed refunds. When a non-held transfer already exists for the same transaction
 * and merchant, no row is written, yet the call still reports success. The request, the response
 * and any exception go to the communication log through FillCommunicationLogObj.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message.CubeMessages.PayLink;
using Framework.Core;
using Newtonsoft.Json;
using SOLRANEX.DBHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using Transaction = Common.DbPropertyLayer.Transaction;

namespace SOLRANEX.PayLinkManagement
{
    public class MomoPayTransferAfterDeliveryService : MomoPayTransferAfterDeliveryService<MomoPayTransferAfterDeliveryServiceReq, MomoPayTransferAfterDeliveryServiceRes>
    {
        public MomoPayTransferAfterDeliveryService()
        {
        }
    }

    public class MomoPayTransferAfterDeliveryService<T, R> : PayLinkOperationBase<T, R>
    where T : MomoPayTransferAfterDeliveryServiceReq, new()
    where R : MomoPayTransferAfterDeliveryServiceRes, new()
    {

        /// <summary>
        /// طريقة التحقق من وجود خطأ في الحقول المطلوبة التي تم إرسالها في الطلب
        /// </summary>
        protected override void CheckRequiredFields(T requestParameter)
        {
            InternalRequest = JsonConvert.SerializeObject(requestParameter);
            // Zero and negative ids are both rejected; the error is added to the inherited errors
            // list.
            if (requestParameter.MasterTransactionId <= 0)
            {
                errors.Add(MwServerConstants.InvalidTransaction);
            }
        }

        protected override void ValidateRequest(T requestParameter)
        {
            // Check if transaction has been already settled
            AMSTransactions masterAmsTransaction = AMSTransactionsDBHelper.GetAMSTransactionByTxnId(requestParameter.MasterTransactionId);
            // A null master record passes, since comparing null with true gives false; only a
            // record flagged settled is refused.
            if (masterAmsTransaction?.IsSettled == true)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.TransactionAlreadySetteled);
            }
        }

        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            try
            {
                InternalRequest = JsonConvert.SerializeObject(requestParameter);
                //checking if request merchant is the masteris moMoPay Merchant
                if (!requestMerchant.IsMoMoPay || requestMerchant.MomoPayAccountId == null)
                {
                    throw new SOLRANEXBusinessException(MwServerConstants.InvalidMasterMerchant);
                }
                //getting the transaction by the MasterTransactionId
                Transaction transaction = TransactionDBHelper.GetTransaction(requestParameter.MasterTransactionId);
                //checking if found transaction null or the transaction don't belong to the master
                if (transaction == null || requestMerchant.MerchantRefId != transaction.MerchantRefId)
                {
                    throw new SOLRANEXBusinessException(MwServerConstants.InvalidTransaction);
                }
                //getting the merchant by the ChildMerchantId
                Merchant childMerchant = MerchantDBHelper.GetMerchantByMerchantId(requestParameter.ChildMerchantId);
                //checking if found childMerchant  null
                if (childMerchant == null)
                {
                    throw new SOLRANEXBusinessException(MwServerConstants.InvalidMerchant);
                }
                //getting the momo pay settlement after delivery record by the MasterTransactionId and the child merchants refId
                //which have DeliveryOriginalId
                MomoPaySettelmentAfterDelivery momoPaySettlementAfterDelivery =
                    MomoPaySettelmentAfterDeliveryDbHelper.GetByMasterTxnIdAndMerchantRefId(
                        requestParameter.MasterTransactionId,
                        childMerchant.MerchantRefId)
                        .FirstOrDefault(x => x.DeliveryOriginalId != null);
                //checking if found momoPaySettlementAfterDelivery  null
                if (momoPaySettlementAfterDelivery == null)
                {
                    throw new SOLRANEXBusinessException(MwServerConstants.InvalidTransaction);
                }
                //checking if the found momoPaySettlementAfterDelivery is already settled
                if (momoPaySettlementAfterDelivery.IsSettled)
                {
                    throw new SOLRANEXBusinessException(MwServerConstants.TransactionAlreadySetteled);
                }
                //getting transaction from the AMSTransaction using the txn from the momoPaySettlementAfterDelivery
                AMSTransactions childAmsTransaction = AMSTransactionsDBHelper.GetAMSTransactionByTxnId(momoPaySettlementAfterDelivery.TransactionId ?? 0);
                //cheching if txn not found or it's already settled
                if (childAmsTransaction == null || childAmsTransaction.IsSettled)
                {
                    // A null TransactionId on the settlement record is looked up as 0, and a
                    // missing child transaction is refused just like a settled one.
                    throw new SOLRANEXBusinessException(MwServerConstants.InvalidTransaction);
                }
                // Null MerchantRefID and TxnId fall back to 0, and these values feed both the
                // status lookup and the new row below.
                int merchantRefId = childAmsTransaction.MerchantRefID ?? 0;
                long txnId = childAmsTransaction.TxnId ?? 0;
                // doAction decides whether a new transfer-status row is written; it starts true
                // and is cleared only by a matching, non-held existing row.
                bool doAction = true;
                //getting the moMoPayTransfer object using the txnId
                MomoPayTransferAfterDeliveryStatus moMoPayTransfer =
                    MomoPayTransferAfterDeliveryStatusDbHelper.GetByTxnId(txnId);
                //checking if moMoPayTransfer it's not null and the merchant is match and the transfer status is not hold
                if (moMoPayTransfer != null && moMoPayTransfer.MerchantRefId == merchantRefId &&
                    moMoPayTransfer.Status != MomoPayTransferAfterDeliveryStatusEum.Hold)
                {
                    // An existing non-Hold row for this transaction and merchant blocks a
                    // duplicate; a Hold row, or one for another merchant, lets a new row be
                    // written.
                    doAction = false;
                }
                //checking if doAction true
                if (doAction)
                {
                    //initializing the refundAmount
                    long refundAmount = 0;
                    //initializing the refundDeliveryAmount
                    long refundDeliveryAmount = 0;
                    //initializing the refundLogisticFeesAmount
                    long refundLogisticFeesAmount = 0;
                    long refundCommissionAmount = 0;

                    var refundTransactions = MomoPaySettelmentAfterDeliveryDbHelper
                        .GetByMasterTxnIdAndMerchantRefId(requestParameter.MasterTransactionId, childMerchant.MerchantRefId)
                        .Where(x => x.IsRefund);

                    // Each total sums the refund rows of this master transaction and child
                    // merchant, with null logistic fees and commission counted as 0: refunds of
                    // 500 and 300 give RefundAmount 800.
                    if (refundTransactions?.Any() == true)
                    {
                        refundAmount = refundTransactions.Sum(x => x.Amount);
                        refundDeliveryAmount = refundTransactions.Sum(x => x.DeliveryAmount);
                        refundLogisticFeesAmount = refundTransactions.Sum(x => x.LogisticFeesAmount ?? 0);
                        refundCommissionAmount = refundTransactions.Sum(x => x.CommissionAmount ?? 0);
                    }
                    // The new row starts Ready. BankId comes from the calling merchant, or 0 when
                    // it has none, and CurrencyId comes from the master transaction, or its
                    // default when unset. NetAmount goes through its string form, so it must print
                    // as a whole number for long.Parse to succeed; otherwise the exception goes to
                    // the catch below.
                    var newMoMoPayTransferStatus = new MomoPayTransferAfterDeliveryStatus()
                    {
                        BankId = requestMerchant.BankId ?? 0,
                        CallBackRequestURL = requestParameter.CallBackRequestURL,
                        CurrencyId = transaction.CurrencyId.GetValueOrDefault(),
                        MerchantRefId = merchantRefId,
                        Status = MomoPayTransferAfterDeliveryStatusEum.Ready,
                        TransactionId = childAmsTransaction.TxnId ?? 0,
                        TransferDateTime = DateTime.Now,
                        NetAmount = long.Parse(childAmsTransaction.NetAmount.ToString()),
                        RefundAmount = refundAmount,
                        RefundDeliveryAmount = refundDeliveryAmount,
                        RefundedLogisticFees = refundLogisticFeesAmount,
                        RefundedCommissionAmount = refundCommissionAmount
                    };

                    // Any held transfer for the child merchant gives the new row the charge-back
                    // hold reason, while its status stays Ready.
                    var transfers = MomoPayTransferAfterDeliveryStatusDbHelper.solranex_GetTransferRequests(childMerchant.MerchantRefId, null, null, (int)MomoPayTransferAfterDeliveryStatusEum.Hold);
                    if (transfers.Any())
                        newMoMoPayTransferStatus.HoldReason = (int)MomoPayTransferAfterDeliveryStatusHoldReasonEum.ChargeBackMerchant;
                    MomoPayTransferAfterDeliveryStatusDbHelper.SaveMomoPayTransfetAfterDeliveryStatus(newMoMoPayTransferStatus);
                }
                //serialize the response parameter
                InternalResponse = JsonConvert.SerializeObject(responseParameter);
                //save the communication logs
                SaveCommunicationLogsAndExceptionLogs(FillCommunicationLogObj(requestParameter), out currCommunicationLog);
                //set the response as success
                responseParameter.Success = true;
            }
            catch (Exception ex)
            {
                // On any failure, including the business errors above, the response and the
                // exception details are logged first, and then the exception is rethrown
                // unchanged.
                InternalResponse = JsonConvert.SerializeObject(responseParameter);
                ListExceptionDetails.Add(new ExceptionDetails(ex, null));
                SaveCommunicationLogsAndExceptionLogs(FillCommunicationLogObj(requestParameter), out currCommunicationLog);
                throw;
            }
        }
        /// <summary>
        /// Receives the value written out by SaveCommunicationLogsAndExceptionLogs in both the
        /// success and the failure path.
        /// </summary>
        long currCommunicationLog = 0;

        public override CommunicationLog FillCommunicationLogObj(T request)
        {
            // RequestDateTime is local time, formatted with the current culture's default format.
            CommunicationLog objCommLogs = new CommunicationLog
            {
                RequestDateTime = DateTime.Now.ToString()
            };
            // The merchant and terminal fields stay null when no merchant or terminal was resolved
            // for the request.
            objCommLogs.MerchantRefId = requestMerchant == null ? (Int32?)null : requestMerchant.MerchantRefId;
            objCommLogs.TerminalNodeId = requestTerminal == null ? (Int32?)null : requestTerminal.NodeId;

            // The master transaction id goes into TransactionLogId, tying the log entry to the
            // transaction being paid out.
            objCommLogs.TransactionLogId = request.MasterTransactionId;
            return objCommLogs;
        }
    }
}
