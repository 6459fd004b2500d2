/*
 * Searches stored transactions for a merchant and returns them grouped by calendar day, with
 * refund options and display fields worked out for each row. ExecuteInternal builds a
 * SearchTransactionByDateReq from the request's dates, references, terminal, paging, sorting and
 * channel, then runs the search through TransactionDBHelper. The summary totals are read from the
 * first result row. MapTransaction then turns the rows into per-day groups, using host message
 * formats, cached transaction types and configuration to set statuses, refund buttons and icons.
 * GetCardType is public and static, and guesses a card brand from the card number prefix and the
 * host's message format.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Message;
using Common.Message.CubeMessages.PayLink;
using Common.Message.TransactionMessages;
using Framework.Core;
using Framework.Definitions.Action;
using Framework.Manager;
using SOLRANEX.DBHelper;
using SOLRANEX.HostsCommunicatorEngine;
using SOLRANEX.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace SOLRANEX.PayLinkManagement
{
  public partial class FilterTransactionsService<T, R> : PayLinkOperationBase<T, R>
      where T : FilterTransactionReq, new()
      where R : FilterTransactionRes, new()
  {
    /// <summary>
    /// An empty or null search result is still a success: it returns an empty list with the
    /// TransactionNotExist message rather than failing.
    /// </summary>
    protected override void ExecuteInternal(T requestParameter, R responseParameter)
    {
      var merchantTransactions = new List<CommonTransactionDataList>();
      var searchRequest = ComposeSearchTxnRequest(requestParameter);
      var merchantSearchTransactionsObject = TransactionDBHelper.SearchTransactionsByDate(searchRequest);

      if (merchantSearchTransactionsObject != null && merchantSearchTransactionsObject.Any())
      {
        // The aggregate figures (count, amount, fees) are taken from the first row only, so every
        // row is expected to carry the same totals for the whole search, not just for its own
        // page.
        var merchantSearchTransactions = merchantSearchTransactionsObject.FirstOrDefault();
        if (merchantSearchTransactions != null)
        {
          // FetchType "0" forces the reported total count to 1 instead of using the row's
          // TotalCount.
          if (requestParameter.FetchType == "0")
          {
            responseParameter.TotalCountAllTransaction = 1;
          }
          else
          {
            responseParameter.TotalCountAllTransaction = merchantSearchTransactions.TotalCount;
          }
          responseParameter.TotalAmountAllTransaction = merchantSearchTransactions.TotalAmount;
          responseParameter.TotalAmountTipsTransaction = merchantSearchTransactions.TotalFeesAmount;
        }

        // A merchant with no BankId is looked up as bank 0. The resulting flag is passed to every
        // row's refund-eligibility check.
        var isEnableRefund = SysConfigurationManager.EnableMultiRefundTransactionPerBank(requestMerchant.BankId ?? 0);
        merchantTransactions = MapTransaction(requestParameter, merchantSearchTransactionsObject, isEnableRefund);
      }
      else
      {
        responseParameter.Message = GetErrorMessage(ErrorMessagesEnum.TransactionNotExist);
        responseParameter.Transactions = new List<CommonTransactionDataList>();
        responseParameter.Success = true;

        return;
      }
      responseParameter.Transactions = merchantTransactions;
      responseParameter.Success = true;
    }

    /// <summary>
    /// Each filter is copied only when it is supplied. Paging, sorting, merchant and bank are
    /// always set.
    /// </summary>
    private SearchTransactionByDateReq ComposeSearchTxnRequest(T requestParameter)
    {
      var searchRequest = new SearchTransactionByDateReq();
      if (!string.IsNullOrWhiteSpace(requestParameter.DateFrom))
      {
        // The full "yyyyMMddHHmmss" format is tried first. If it fails, the value is parsed as
        // "yyyyMMdd", giving midnight of that day. If that also fails, the exception propagates to
        // the caller.
        try
        {
          searchRequest.startDate = DateTime.ParseExact(requestParameter.DateFrom, "yyyyMMddHHmmss", null);
        }
        catch
        {
          searchRequest.startDate = DateTime.ParseExact(requestParameter.DateFrom, "yyyyMMdd", null);
        }
      }

      if (!string.IsNullOrWhiteSpace(requestParameter.DateTo))
      {
        try
        {
          searchRequest.endDate = DateTime.ParseExact(requestParameter.DateTo, "yyyyMMddHHmmss", null);
        }
        catch
        {
          searchRequest.endDate = DateTime.ParseExact(requestParameter.DateTo, "yyyyMMdd", null);
          // A day-only end date is moved from 00:00:00 to 23:59:59 so the whole end day is
          // included. Values given with a time are kept exactly as sent.
          searchRequest.endDate = searchRequest.endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
        }
      }

      if (!string.IsNullOrWhiteSpace(requestParameter.NetworkReference))
        searchRequest.ExternalReceiptNumber = requestParameter.NetworkReference;

      int trxnID = 0;
      // Only a TrxnId that parses to a positive int is used. "abc", "0" or "-5" leave TransId
      // unset.
      if (!string.IsNullOrWhiteSpace(requestParameter.TrxnId))
      {
        if (int.TryParse(requestParameter.TrxnId, out trxnID))
        {
          if (trxnID > 0)
          {
            searchRequest.TransId = trxnID;
            // A valid transaction id overrides NetworkReference: the receipt-number filter set
            // above is cleared, so the search runs by id alone.
            searchRequest.ExternalReceiptNumber = null;
          }
        }
      }

      searchRequest.MerchantRefID = requestMerchant.MerchantRefId;
      searchRequest.BankId = requestMerchant.BankId;
      // A primary merchant may filter by any terminal, and only a positive numeric
      // FilterTerminalId is applied. Otherwise every terminal is searched. A non-primary request
      // is always limited to the request's own terminal.
      if (requestParameter.IsPrimaryMerchant)
      {
        if (decimal.TryParse(requestParameter.FilterTerminalId, out decimal terminalID) && terminalID > 0)
        {
          searchRequest.TerminalID = terminalID;
        }
      }
      else
      {
        searchRequest.TerminalID = requestTerminal.TerminalId;
      }

      if (!string.IsNullOrWhiteSpace(requestParameter.ConsumerMobile))
      {
        searchRequest.Mobile = requestParameter.ConsumerMobile;
      }

      if (!string.IsNullOrWhiteSpace(requestParameter.MerchantReference))
      {
        searchRequest.URN = requestParameter.MerchantReference;
      }

      searchRequest.DisplayLength = requestParameter.DisplayLength;
      searchRequest.DisplayStart = requestParameter.DisplayStart;
      searchRequest.SortCol = requestParameter.SortCol;
      searchRequest.SortDir = requestParameter.SortDir;

      MapChannelTransactionType(requestParameter, searchRequest);

      return searchRequest;
    }

    /// <summary>
    /// Translates the request's Channel into a list of message type ids for the search. AllTypes
    /// stays true when no channel is given or the channel number matches no case. In that case the
    /// table is left with no rows.
    /// </summary>
    private void MapChannelTransactionType(T requestParameter, SearchTransactionByDateReq searchRequest)
    {
      bool isAllTypes = true;

      // The table has a single long "ID" column, and its rows are the message type ids the search
      // should include.
      DataTable dtTypes = new DataTable("MerchantIDList");
      dtTypes.Columns.Add("ID", typeof(long));

      if (!string.IsNullOrWhiteSpace(requestParameter.Channel))
      {
        isAllTypes = false;

        // The TryParse result is ignored. Text that is not a number becomes 0 and goes through the
        // switch like any other value.
        int.TryParse(requestParameter.Channel, out int intChannelID);

        switch (intChannelID)
        {
          case (int)TransactionChannel.CreditCard:
            dtTypes.Rows.Add(MessageTypeConstants.MT200);
            dtTypes.Rows.Add(MessageTypeConstants.MT100);
            // MT900 is listed under CreditCard and again under QR, so choosing either channel
            // includes those rows.
            dtTypes.Rows.Add(MessageTypeConstants.MT900);
            break;
          case (int)TransactionChannel.Meeza:
            dtTypes.Rows.Add(MessageTypeConstants.MT700);
            break;
          case (int)TransactionChannel.E_Voucher:
            dtTypes.Rows.Add(MessageTypeConstants.MT600);
            dtTypes.Rows.Add(MessageTypeConstants.MT610);
            break;
          case (int)TransactionChannel.SmsPay:
            dtTypes.Rows.Add(MessageTypeConstants.MT300);
            break;
          case (int)TransactionChannel.QR:
            dtTypes.Rows.Add(MessageTypeConstants.MT900);
            break;
          case (int)TransactionChannel.REWARD:
            dtTypes.Rows.Add(MessageTypeConstants.MT220);
            break;
          default:
            isAllTypes = true;
            break;
        }
      }

      searchRequest.AllTypes = isAllTypes;
      searchRequest.dtTypesIDs = dtTypes;
    }

    /// <summary>
    /// Rows are grouped by day. Each group gets a "dd/MM/yyyy" date label, a net total computed by
    /// TransactionTypeUtility.SumTotalNet, and one CommonTransactionData per row. Inside each row,
    /// refund eligibility is decided first, then refund mode, channel-specific fields and the icon.
    /// </summary>
    private List<CommonTransactionDataList> MapTransaction(T requestParameter,
        List<SearchTransactionByDate> merchantTransactions, bool isEnableRefund)
    {
      List<CommonTransactionDataList> listTransactionDataList = new List<CommonTransactionDataList>();

      if (merchantTransactions != null)
      {
        // Rows with a null Date are grouped under today's date, here and in the filter below.
        var txnDates = merchantTransactions.Select(d => d.Date.HasValue ? d.Date.Value.Date : DateTime.Now.Date).Distinct();

        foreach (var txnDate in txnDates)
        {
          var tScaleDataList = new CommonTransactionDataList();

          // This query is deferred and is enumerated twice, once for the Sum and once for the loop
          // below.
          var groupedTransactions = merchantTransactions.Where(d => (d.Date.HasValue ? d.Date.Value.Date : DateTime.Now.Date) == txnDate);

          tScaleDataList.Date = txnDate.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
          tScaleDataList.DateTotalAmount = groupedTransactions.Sum(t => TransactionTypeUtility.SumTotalNet(t.Amount, t.FeeAmount, t.TipAmount, t.TxnTypeId, t.ResponseCode, t.IsRefund)).ToString();

          var tScaleDataLists = new List<CommonTransactionData>();

          foreach (var transactionData in groupedTransactions)
          {
            MessageFormat? messageFormat = null;
            // The host is matched by HostRefId. With no match, messageFormat stays null, so none
            // of the format-based branches below apply.
            HostsCommunicator hostConfigObj = MWServer.Instance.HostsFactory.HostsList.FirstOrDefault(x => x.HostRefId == transactionData.HostRefId);
            if (hostConfigObj != null)
            {
              messageFormat = hostConfigObj.MessageFormat;
            }

            var tScaleData = new CommonTransactionData();
            tScaleData.Amnt = Convert.ToString(transactionData.Amount ?? 0);
            tScaleData.FeeAmnt = Convert.ToString(transactionData.FeeAmount ?? 0);
            tScaleData.AmountTrxn = Convert.ToString(transactionData.Amount ?? 0);
            tScaleData.TipAmnt = Convert.ToString(transactionData.TipAmount ?? 0);
            // Only ResponseCode 0 is "Approved". Any other code, including a null one, is
            // "Declined".
            tScaleData.Status = transactionData.ResponseCode == 0 ? "Approved" : "Declined";
            tScaleData.ResCodeDesc = CacheManager.Instance.GetTransactionResponse(transactionData.ResponseCode.ToString(), false);
            tScaleData.Currency = transactionData.CurrencyId != null ? CurrencyHelper.GetCurrency(transactionData.CurrencyId.ToString()) : transactionData.Currency;
            tScaleData.SenderName = !String.IsNullOrWhiteSpace(transactionData.CardHolderName) ? transactionData.CardHolderName : String.Empty;
            tScaleData.TxnDateTime = transactionData.Date.GetValueOrDefault().ToString("dd/MM/yy  HH:mm");
            tScaleData.HasToken = transactionData.HasToken;
            tScaleData.AuthCode = transactionData.AuthCode;

            var txnType = CacheManager.Instance.TransactionTypesList.Where(x => x.TransactionTypeId == transactionData.TxnTypeId).FirstOrDefault();

            // For these host formats HasToken is forced to true, whatever the stored flag says.
            if (messageFormat == MessageFormat.HSM_QActive || messageFormat == MessageFormat.WBS_FW_PREAUTH
                || messageFormat == MessageFormat.HSM_A2A)
            {
              tScaleData.HasToken = true;
            }

            // A points-redemption row shows the card-paid counterpart amount, and any other row
            // shows the points-paid counterpart. Either one is set only when it is above zero.
            if (messageFormat == MessageFormat.POINTS_REDEMPTION)
            {
              tScaleData.IsPointTrasnaction = true;
              if (transactionData.TotalAmountByCard > 0)
              {
                tScaleData.RelatedTxnTotalAmount = Convert.ToString(transactionData.TotalAmountByCard);
              }
            }
            else
            {
              if (transactionData.TotalAmountByPoint > 0)
              {
                tScaleData.RelatedTxnTotalAmount = Convert.ToString(transactionData.TotalAmountByPoint);
              }
            }
            tScaleData.TransType = CacheManager.Instance.WrapTransactionTypeName(transactionData.TxnTypeId, RequestLanguage);
            tScaleData.TransactionChannel = ((TransactionChannel)txnType.TransactionChannel).ToString();

            // Refund-type transaction types count as outgoing (IsSend). All other types count as
            // incoming.
            var action = txnType.IsRefund ? TransactionAction.Send : TransactionAction.Receive;
            tScaleData.IsSend = (action == TransactionAction.Send);
            tScaleData.MerchantReference = transactionData.URN;
            tScaleData.TerminalId = transactionData.TerminalId;
            tScaleData.TransactionId = transactionData.ID.ToString();
            tScaleData.OriginalTxnId = transactionData.OriginalTxnId.HasValue ? transactionData.OriginalTxnId.GetValueOrDefault().ToString() : string.Empty;
            tScaleData.RefundReason = string.Empty;
            tScaleData.RefundSource = string.Empty;
            tScaleData.RefundUserCreator = string.Empty;
            // The card is treated as present whenever TransactionMethodId is above zero.
            tScaleData.IsCardPresent = transactionData.TransactionMethodId > 0;

            if (transactionData.IsRefund)
            {
              tScaleData.IsRefund = true;
              tScaleData.RefundReason = transactionData.RefundReason;
              if (transactionData.RefundSource != null)
              {
                tScaleData.RefundSource = ((RefundSource)transactionData.RefundSource).ToString();
              }
              tScaleData.RefundUserCreator = transactionData.RefundUserCreatorName;
            }

            // Missing parts count as zero. For example, amount 100, tip 5 and no fee give 105.
            var txnTotalAmount = (transactionData.Amount ?? 0) + (transactionData.TipAmount ?? 0) + (transactionData.FeeAmount ?? 0);
            // Refund eligibility is checked only for rows whose response code equals the success
            // action code. Other rows keep IsRefundEnabled at its default, so they get no refund
            // amount or button.
            if (transactionData.ResponseCode != null && transactionData.ResponseCode == int.Parse(MiGSConstants.SuccessActionCode))
            {
              tScaleData.IsRefundEnabled = TransactionTypeUtility.RefundEnabled(transactionData.TxnTypeId, transactionData.IsRefunded, isEnableRefund,
                  txnTotalAmount, transactionData.TotalAmountRefunded, messageFormat.GetValueOrDefault(), transactionData.Date);
            }

            if (tScaleData.IsRefundEnabled)
            {
              // For example, a total of 105 with 40 already refunded leaves 65 refundable.
              tScaleData.RemainingRefundAmount = Convert.ToString(txnTotalAmount - transactionData.TotalAmountRefunded);

              // The branches are tested in order and the first match sets the mode. The type-id
              // checks therefore take priority over the message-format checks further down.
              var btnGroup = RefundMode.DefaultRefundMode;

              // txnType was looked up by this row's TxnTypeId, so this condition holds for types
              // 17, 21 and 34.
              if (!(txnType.TransactionTypeId != 17
                  && transactionData.TxnTypeId != 21)
                  || transactionData.TxnTypeId == 34)
              {
                btnGroup = RefundMode.AuthorizeRefundMode;

                if (txnType.TransactionTypeId == 21)
                {
                  btnGroup = RefundMode.DefaultRefundMode;
                }
                else
                {
                  // The setting is read only on this path. bool.Parse throws a FormatException for
                  // any text other than "true" or "false", ignoring case and surrounding
                  // whitespace.
                  bool isEnableOfflineRefund = bool.Parse(SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.IsEnableOfflineRefundNPS, requestMerchant.BankId ?? 0));
                  if (transactionData.NPSSettlementLastTransactionId != null)
                  {
                    // A transaction whose ID is at or below the last NPS-settled id is already
                    // settled. It gets the switch refund mode when offline refund is enabled, and
                    // the offline mode otherwise.
                    if (!(transactionData.ID > transactionData.NPSSettlementLastTransactionId))
                    {
                      btnGroup = isEnableOfflineRefund ? RefundMode.SwitchRefundMode : RefundMode.OfflineRefundMode;
                    }
                  }
                }
              }
              else if (txnType.TransactionTypeId == 23 || txnType.TransactionTypeId == 33)
              {
                btnGroup = RefundMode.SpecialForceRefundMode;
              }
              else if (txnType.TransactionTypeId == 24)
              {
                btnGroup = RefundMode.DefaultRefundMode;
              }
              else if (txnType.TransactionTypeId == 37)
              {
                btnGroup = RefundMode.AuthorizeRefundMode;
                tScaleData.IsMustVoidTotalAmount = true;
              }
              else if (messageFormat == MessageFormat.HSM_QActiveAMS && (transactionData.ResponseCode == 0) && transactionData.TxnTypeId == 1)
              {
                // A type-1 approved transaction on the AMS format needs a database lookup. Only an
                // unsettled AMS record switches it to authorize mode with a full-amount void.
                var amsTxn = AMSTransactionsDBHelper.GetAMSTransactionByTxnId(transactionData.ID);
                if (amsTxn != null && !amsTxn.IsSettled)
                {
                  btnGroup = RefundMode.AuthorizeRefundMode;
                  tScaleData.IsMustVoidTotalAmount = true;
                }
              }
              else if (messageFormat == MessageFormat.WBS_FW_PREAUTH)
              {
                // A pre-auth gets the special mode only if it was approved, has nothing refunded,
                // and was made today. The end of its day (midnight plus one day minus one tick)
                // must still be later than now.
                if (transactionData.ResponseCode == 0 &&
                    transactionData.TxnTypeId == 1 &&
                    transactionData.TotalAmountRefunded == 0 &&
                    transactionData.Date.GetValueOrDefault().Date.AddTicks(-1).AddDays(1) > DateTime.Now)
                {
                  btnGroup = RefundMode.SpecialWBSPreAuthRefundMode;
                }
              }

              tScaleData.RefundButton = (int)btnGroup;
            }

            // The channel is compared through enum names, because TransactionChannel was stored as
            // a string above.
            if (tScaleData.TransactionChannel == TransactionChannel.CreditCard.ToString() || tScaleData.TransactionChannel == TransactionChannel.REWARD.ToString())
            {
              tScaleData.CardNo = transactionData.CardNo;
              if (!string.IsNullOrEmpty(transactionData.CardNo) && transactionData.HostRefId != null)
              {
                tScaleData.CardType = GetCardType(transactionData.CardNo, transactionData.HostRefId);
              }

              // When RRN renders as empty text, the fields shift: ReceiptNo takes the STAN and RRN
              // takes the external receipt number.
              if (!String.IsNullOrWhiteSpace(transactionData.RRN.ToString()))
              {
                tScaleData.ReceiptNo = transactionData.ExternalReceiptNo;
                tScaleData.STAN = transactionData.STAN;
                tScaleData.RRN = transactionData.RRN.ToString();
              }
              else
              {
                tScaleData.ReceiptNo = transactionData.STAN;
                tScaleData.RRN = transactionData.ExternalReceiptNo;
              }

              // A refundable card transaction of type 1 is marked so that the refund must send the
              // CVC.
              if (tScaleData.IsRefundEnabled && txnType.TransactionTypeId == 1)
              {
                tScaleData.ISForceSendCVCForRefund = true;
              }
            }
            else if (tScaleData.TransactionChannel == TransactionChannel.Meeza.ToString())
            {
              tScaleData.MobileNumber = transactionData.Mobile;
              tScaleData.ExternalTxnId = transactionData.ExternalReceiptNo;
            }
            else if (tScaleData.TransactionChannel == TransactionChannel.SmsPay.ToString())
            {
              tScaleData.MobileNumber = transactionData.Mobile;
              tScaleData.ExternalTxnId = null;
            }
            else
            {
              tScaleData.CardNo = transactionData.CardNo;
              tScaleData.MobileNumber = transactionData.Mobile;
              tScaleData.ExternalTxnId = transactionData.ExternalReceiptNo;
            }

            //Transaction Icon mapping
            if (transactionData.ResponseCode == 0)
            {
              if (tScaleData.IsSend)
              {
                tScaleData.TxnIcon = TxnIcon.OutgoingTransaction;
              }
              else
              {
                // && binds tighter than ||, so a row counts as refunded if it is flagged
                // IsRefunded, or if a positive total has been refunded in full (105 of 105).
                if (transactionData.IsRefunded || txnTotalAmount > 0 && txnTotalAmount == transactionData.TotalAmountRefunded)
                {
                  tScaleData.TxnIcon = TxnIcon.RefundedSent;
                }
                else if (transactionData.IsCaptured.GetValueOrDefault())
                {
                  tScaleData.TxnIcon = TxnIcon.AuthSent;
                }
                else
                {
                  tScaleData.TxnIcon = TxnIcon.IncomingTransaction;
                }
              }
            }
            else
            {
              // Any response other than 0, including null, gets the canceled icon.
              tScaleData.TxnIcon = TxnIcon.CanceledSent;
            }

            // MobileNumber is set here for every channel, replacing any value assigned in the
            // channel branches above.
            tScaleData.MobileNumber = transactionData.Mobile;

            tScaleDataLists.Add(tScaleData);
          }

          tScaleDataList.DateTransactions = tScaleDataLists;
          listTransactionDataList.Add(tScaleDataList);
        }
      }
      return listTransactionDataList;
    }

    /// <summary>
    /// Prefix 4 gives "VISA" and prefixes 5 or 2 give "MASTERCARD". This holds unless the host uses
    /// HSM_QActiveFWS or WBS_FW_PREAUTH_VOID, in which case the result is "Meeza" whatever the
    /// prefix. Any other prefix, or a blank number, returns an empty string.
    /// </summary>
    public static string GetCardType(string cardNo, int? hostRefId)
    {
      var cardType = string.Empty;

      if (!string.IsNullOrWhiteSpace(cardNo))
      {
        HostsCommunicator hostConfigObj = MWServer.Instance.HostsFactory.HostsList.FirstOrDefault(x => x.HostRefId == hostRefId);
        // With no matching host the format is an empty string, so only the card prefix decides the
        // result.
        string messageFormat = hostConfigObj != null ? hostConfigObj.MessageFormat.ToString() : string.Empty;

        if (cardNo.StartsWith("4") && !messageFormat.Equals(MessageFormat.HSM_QActiveFWS.ToString()) && !messageFormat.Equals(MessageFormat.WBS_FW_PREAUTH_VOID.ToString()))
        {
          cardType = "VISA";
        }
        else if ((cardNo.StartsWith("5") || cardNo.StartsWith("2")) && !messageFormat.Equals(MessageFormat.HSM_QActiveFWS.ToString()) && !messageFormat.Equals(MessageFormat.WBS_FW_PREAUTH_VOID.ToString()))
        {
          cardType = "MASTERCARD";
        }
        else if (messageFormat.Equals(MessageFormat.HSM_QActiveFWS.ToString()) || messageFormat.Equals(MessageFormat.WBS_FW_PREAUTH_VOID.ToString()))
        {
          cardType = "Meeza";
        }
      }

      return cardType;
    }
  }
}
