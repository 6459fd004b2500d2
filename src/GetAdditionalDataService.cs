/*
 * Gathers extra data for a merchant: a notification count for a user and, for SVA accounts, a
 * formatted balance. ExecuteInternal loads the merchant and takes the user name from the request
 * user, or from the merchant's first user profile when there is no request user. It then reads the
 * notification count for that name. Any exception on the way is logged and replaced by a generic
 * system exception.
 */
using System;
using System.Linq;
using Framework.Core;
using SOLRANEX.DBHelper;
using Framework.Manager;
using Common.Constants;
using Common.Message.CubeMessages.PayLink;
using Common.Message.CubeMessages;
using SOLRANEX.Utilities;
using Common.Exceptions;
using Common.DbPropertyLayer;

namespace SOLRANEX.PayLinkManagement
{
    public class GetAdditionalDataService : GetAdditionalDataService<GetAdditionalDataReq, GetAdditionalDataRes>
    {
    }
    public class GetAdditionalDataService<T, R> : PayLinkOperationBase<T, R>
              where T : Common.Message.CubeMessages.PayLink.GetAdditionalDataReq, new()
              where R : Common.Message.CubeMessages.PayLink.GetAdditionalDataRes, new()
    {
        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            try
            {
                var merchant = MerchantDBHelper.GetMerchantByMerchantId(Convert.ToDecimal(requestParameter.MerchantId));
                // Without a request user, the name comes from the merchant's first user profile.
                // If FirstOrDefault finds none, reading UserName on null throws, and the catch
                // below turns that into the generic error.
                var username = RequestUser != null ? RequestUser.UserName : string.Empty;
                if (RequestUser == null)
                    username = UserProfileDBHelper.GetMerchantUserProfiles(merchant.MerchantRefId).FirstOrDefault().UserName;
                var notifications = UserNotificationDBHelper.GetNotificationCount(username);
                responseParameter.NotificationCount = notifications;

                if (merchant.IsSVAAccount)
                {
                    var merchantBalance = AMSBalanceDBHelper.GetMerchantAMSBalance(merchant.MerchantRefId);
                    var decimalFraction = CurrencyManagement.GetDecimalFraction(Convert.ToInt32(SysConfigurationManager.GetDefaultCurrency((long)merchant.BankId.Value).ParamValue));
                    // The balance is converted with the decimal fraction of the bank's default
                    // currency. It is then printed with that many decimals and group separators,
                    // so a fraction of 2 gives text like 1,234.50 under an English culture.
                    responseParameter.MerchantBalance = AmountConverter.ConvertFromPiaster(merchantBalance.Balance, decimalFraction).ToString("N" + decimalFraction);
                }
                responseParameter.Success = true;
            }
            catch (Exception ex)
            {
                // Success and the count are reset before the rethrow, so the caller sees the same
                // generic request error whatever step failed.
                LogManager.LogException(ex);
                responseParameter.Success = false;
                responseParameter.NotificationCount = 0;
                throw new SOLRANEXSystemException(MwServerConstants.RequestError);

            }
        }
    }
}
