/*
 * Serves a request for a merchant's MoMo QR payment link. ValidateRequest looks up the merchant by
 * mobile number and its default terminal, then stores both in the inherited requestMerchant and
 * requestTerminal fields and copies their ids onto the request. ExecuteInternal reads those
 * fields, so it depends on validation having run first. It then checks that QR generation is
 * enabled for both the merchant's bank and its MoMo account, fills the response, and builds a link
 * that carries an encrypted MID/TID token.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message.CubeMessages;
using Common.Message.CubeMessages.PayLink;
using Framework.Core;
using Framework.Manager;
using Framework.Definitions;
using Newtonsoft.Json;
using SOLRANEX.DBHelper;
using SOLRANEX.Security;
using SOLRANEX.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;



namespace SOLRANEX.PayLinkManagement
{
    public class MTNQrGeneratorService<T, R> : PayLinkOperationBase<T, R>
        where T : MtnQrGeneratorReq, new()
        where R : MtnQrGeneratorRes, new()
    {
        /// <summary>
        /// The plus sign is removed from the number before lookup, so "+233…" and "233…" find the
        /// same merchant. If several merchants match, the first one is used.
        /// </summary>
        protected override void ValidateRequest(T requestParameter)
        {
            //validation if merchant exists or not
            requestMerchant = MerchantDBHelper.GetMerchantByMobileAndName(requestParameter.MerchantNumber.ToRemovePlusSignFromMobileNumber())
                .FirstOrDefault();


            if (requestMerchant == null)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.InvalidMobileNumber);
            }

            //get merchant terminal
            requestTerminal = TerminalDBHelper.GetOneDefaultTerminalByMerchantRefId(requestMerchant.MerchantRefId);

            // A missing terminal raises the same error code as a missing merchant, so a caller
            // cannot tell the two apart.
            if(requestTerminal == null)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.InvalidMobileNumber);
            }

            // The "0" format writes the id with no group separators, so 1234 becomes "1234" rather
            // than "1,234".
            requestParameter.MerchantId = requestMerchant.MerchantId.ToString("0");
            requestParameter.TerminalId = requestTerminal.TerminalId.ToString("0");
            // This flag is set only after both the merchant and the terminal have been found.
            AllowAnonymous = true;
        }

        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            // A null BankId becomes 0 here, so only a configuration whose BankId is 0 can match
            // it.
            BankConfiguration bankConfiguration = CacheManager.Instance.BankConfigurationlist.Where(s => s.BankId == requestMerchant.BankId.GetValueOrDefault()).FirstOrDefault();

            // When no configuration exists for the bank, the request fails with the not-allowed error.
            if (bankConfiguration != null)
            {
                if (bankConfiguration.EnableMomoQRGenerator)
                {
                    if (requestMerchant.MomoPayAccountId.HasValue)
                    {
                        MomoPayAccount currentMomoPayAccount = MomoPayAccountDbHelper.GetMomoPayAccount(requestMerchant.MomoPayAccountId.GetValueOrDefault());

                        // The account's own flag is checked as well, so generation must be enabled
                        // at both the bank level and the account level.
                        if (currentMomoPayAccount.EnableMomoQRGenerator)
                        {
                            responseParameter.Success = true;
                            responseParameter.TerminalID = requestParameter.TerminalId;
                            responseParameter.MerchantId = requestParameter.MerchantId;
                            responseParameter.MerchantName = requestMerchant.MerchantName.ToString();
                            responseParameter.MomoAccountNumber = currentMomoPayAccount.Id.ToString("0");

                            if (requestMerchant.Logo != null)
                            {
                                // The logo bytes are embedded inline as a base64 data URI. The
                                // field stays unset when there is no logo.
                                responseParameter.MerchantLogo = $"data:image/gif;base64,{Convert.ToBase64String(requestMerchant.Logo)}";
                            }


                            responseParameter.USSD = bankConfiguration.USSD;

                            responseParameter.IsAllowCard = merchantChannel.IsAllowCard;
                            responseParameter.IsAllowMoMo = true;

                            //url
                            string QrLightBoxUrl = SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.QrLightBoxUrl);

                            MerchantToken token = new MerchantToken
                            {
                                MID = requestParameter.MerchantId,
                                TID = requestParameter.TerminalId
                            };

                            string tokenJson = JsonConvert.SerializeObject(token);

                            string tokenEncrypted = AesGcm256.encrypt(tokenJson);


                            // The token is URL-encoded as UTF-8 so that any query-reserved
                            // characters in the ciphertext survive. The configured base URL is
                            // joined directly to "home/", so it must end with a slash.
                            responseParameter.Url = $"{QrLightBoxUrl}home/QRUniOrder?mtoken={(HttpUtility.UrlEncode(tokenEncrypted, Encoding.UTF8))}";

                        }
                        else
                        {
                            throw new SOLRANEXBusinessException(MtnQrGeneratorConstants.MtnQrGeneratorServiceNotAllowed);
                        }
                    }
                    else
                    {
                        throw new SOLRANEXBusinessException(MtnQrGeneratorConstants.MtnQrGeneratorServiceNotAllowed);
                    }

                }
                else
                {
                    throw new SOLRANEXBusinessException(MtnQrGeneratorConstants.MtnQrGeneratorServiceNotAllowed);
                }
            }
            else
            {
                throw new SOLRANEXBusinessException(MtnQrGeneratorConstants.MtnQrGeneratorServiceNotAllowed);
            }
        }
    }
}
