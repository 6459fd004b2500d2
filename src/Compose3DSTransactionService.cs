/*
 * Prepares the fields a client needs to start a 3-D Secure card payment for a PayLink order. It
 * validates card and amount input, submits a shadow-balance request, picks a host for the bank,
 * and fills the response according to that host's message format. The host comes either from a
 * transaction route matched on the card's first six digits or, for banks configured for ICS
 * e-commerce, from the bank's ordered e-commerce host list. NPS hosts get a configured server URL
 * plus an optional keyed hash, VPC3DS hosts delegate to the Check3DS operation, and VPC hosts get
 * a sorted parameter list signed with HMAC-SHA256. The logging overrides mask card number and
 * security code on the live objects and restore them after serialising.
 */
#region Includes

using Common.Constants;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message.CubeMessages;
using Common.Message.CubeMessages.PayLink;
using Framework.Core;
using Framework.Manager;
using SOLRANEX.HostsCommunicatorEngine;
using SOLRANEX.CubeManagement;
using SOLRANEX.DBHelper;
using SOLRANEX.Utilities;
using SOLRANEX.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Web;
using System.Text;
using Framework.Definitions;
using Common.Message.Framework.core;
using Newtonsoft.Json;
#endregion

namespace SOLRANEX.PayLinkManagement
{
    public class Compose3DSTransactionService : Compose3DSTransactionService<Compose3DSTransactionReq, Compose3DSTransactionRes>
    {
        // Empty Class
    }
    public class Compose3DSTransactionService<T, R> : PayLinkOperationBase<T, R>
        where T : Compose3DSTransactionReq, new()
        where R : Compose3DSTransactionRes, new()
    {
                #region Properties
        /// <summary>
        /// Set only in the VPC3DS branch, from Check3DS's error text; the final check uses it as
        /// the exception message when no payment server URL was produced.
        /// </summary>
        public string ErrorMessage { get; set; }
        public string MPGS3DSecureId { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// Adds one error code per failed field to the inherited errors list instead of throwing,
        /// so all four checks run on every call; a zero or negative amount counts as missing.
        /// </summary>
        protected override void CheckRequiredFields(T requestParameter)
        {
            if (requestParameter.AmountTrxn <= 0)
            {
                errors.Add(MwServerConstants.AmountTrxn);
            }
            if (string.IsNullOrWhiteSpace(requestParameter.PAN))
            {
                errors.Add(MwServerConstants.PAN);
            }

            if (string.IsNullOrWhiteSpace(requestParameter.DateExpiration))
            {
                errors.Add(MwServerConstants.DateExpiration);
            }
            if (string.IsNullOrWhiteSpace(requestParameter.CVV2))
            {
                errors.Add(MwServerConstants.CardSecurityCode);
            }
        }
        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            BalanceManagement balanceManager = new BalanceManagement();
            // The shadow balance request must return a valid result before any host is chosen; a
            // null or invalid result aborts with BalanceViolation. The PayLink method id and a
            // TrxnAction of 1 are fixed here, and the merchant reference is sent as RetRef.
            ShadowBalanceRes shadowBalanceRes = balanceManager.ExecuteOperation(new ShadowBalanceReq
            {
                TrxnAmount = requestParameter.AmountTrxn,
                MerchantRefId = requestMerchant.MerchantRefId,
                MethodId = (int)TrxnTypeMethodEnum.PayLink,
                TrxnAction = 1,
                CurrencyId = requestParameter.CurrencyCodeTrxn,
                BankId = bankId,
                SessionId = requestParameter.SessionId,
                RetRef = requestParameter.MerchantReference
            });
            if (shadowBalanceRes == null || !shadowBalanceRes.IsValid)
            {
                throw new SOLRANEXSystemException(MwServerConstants.BalanceViolation);
            }

            HostsCommunicator host = null;
            // bankId.Value throws if bankId has no value, so a bank must already be resolved
            // before this method runs.
            BankCommunicator bnk = FactoryManager.Instance.BankFactory.GetBank(bankId.Value);
            BankConfiguration bankConfig = CacheManager.Instance.GetBankConfiguration(bankId.Value);

            // A route for the card's IIN takes priority; the ICS e-commerce host list is consulted
            // only when no route matches. A route whose host fails ValidateHostWithBankConfg
            // leaves host null rather than falling back to the list.
            if (bankConfig != null)
            {
                int hostId = CheckTransactionRoutes(requestParameter);
                if (hostId > 0)
                {
                    if (ValidateHostWithBankConfg(hostId, true, bankConfig, requestMerchant))
                    {
                        host = FactoryManager.Instance.HostFactory.GetHost(hostId);
                    }
                }
                else if (bankConfig.IsEcommerce_ICS)
                {
                    if (bnk.HostsOrderEcommerce != null)
                    {
                        // Hosts are tried in list order, and the first NPS or VPC3DS host that
                        // passes validation wins. host is reset to null after each rejected entry,
                        // so an exhausted list leaves it null. A plain VPC host is never picked
                        // from this list, only through a route.
                        foreach (int hId in bnk.HostsOrderEcommerce)
                        {
                            host = FactoryManager.Instance.HostFactory.GetHost(hId);
                            if ((host.MessageFormat == MessageFormat.VPC3DS && ValidateHostWithBankConfg(hId, true, bankConfig, requestMerchant))
                                || (host.MessageFormat == MessageFormat.NPS && ValidateHostWithBankConfg(hId, true, bankConfig, requestMerchant)))
                                break;

                            host = null;
                        }
                    }
                }
            }

            // Reached with null for a missing bank configuration, no matching route or list entry,
            // or a route host that failed validation.
            if (host == null)
            {
                throw new SOLRANEXSystemException(MwServerConstants._3DSHostNotExist);
            }

            // For NPS the client receives the card data, amount, numeric currency id as text,
            // merchant reference, order id, return URL and the configured client id as AccessCode,
            // to post to the configured Meeza3DSServerURL.
            if (host.MessageFormat == MessageFormat.NPS)
            {
                responseParameter.PaymentServerURL = SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.Meeza3DSServerURL);

                string secretKey = SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.Meeza3DSSecretKey);
                string clientId = SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.Meeza3DSClientId);

                responseParameter.Amount = requestParameter.AmountTrxn;
                responseParameter.CardExp = requestParameter.DateExpiration;
                responseParameter.CardNum = requestParameter.PAN;
                responseParameter.CardSecurityCode = requestParameter.CVV2;
                responseParameter.Currency = requestParameter.CurrencyCodeTrxn.ToString();
                responseParameter.MerchTxnRef = requestParameter.MerchantReference;
                responseParameter.OrderInfo = requestParameter.OrderId;
                responseParameter.ReturnURL = requestParameter.ReturnURL;
                responseParameter.AccessCode = clientId;
                responseParameter.MerchantName = requestMerchant.MerchantName;


                // The hash is produced only when a secret key is configured; otherwise SecureHash
                // stays unset. It covers merchant name, currency, card number, amount and client
                // id, with currency and amount in their ToString form.
                if (!string.IsNullOrWhiteSpace(secretKey))
                {
                    responseParameter.SecureHash = SecureHash.GenerateSecureHash(SecureHash.ComposeData(new Dictionary<string, string>
                        {
                            { NPSConstants.nps_MerchantName, requestMerchant.MerchantName },
                            { NPSConstants.nps_Currency, requestParameter.CurrencyCodeTrxn.ToString() },
                            { NPSConstants.nps_CardNumber, requestParameter.PAN },
                            { NPSConstants.nps_Amount, requestParameter.AmountTrxn.ToString() },
                            { NPSConstants.nps_ClientId, clientId }
                        }), secretKey);
                }

                responseParameter.GatewayType = ThreeDSGatewayType.IPG;
            }
            else if (host.MessageFormat == MessageFormat.VPC3DS)
            {
                #region VPC3DS

                // Check3DS runs as a separate operation with AllowAnonymous set. Its ACS URL,
                // PaReq, MD and TermUrl become PaymentServerURL, Command, MerchTxnRef and
                // ReturnURL in the response.
                Check3DS check3DSManagement = new Check3DS
                {
                    AllowAnonymous = true
                };

                var result = check3DSManagement.ExecuteOperation(new Check3DSReq()
                {
                    MerchantId = requestParameter.MerchantId,
                    TerminalId = requestParameter.TerminalId,
                    PAN = requestParameter.PAN,
                    Expiry = requestParameter.DateExpiration,
                    ResponseUrl = requestParameter.ReturnURL,
                    TotalAmount = requestParameter.AmountTrxn,
                    DateTimeLocalTrxn = DateTime.Now.ToString("yyyyMMddHHmmss"),
                    MD = requestParameter.OrderId,
                    CurrencyCodeTrxn = requestParameter.CurrencyCodeTrxn,
                    SecureHash = requestParameter.SecureHash,
                    OrderId = requestParameter.OrderId
                });

                responseParameter.Amount = requestParameter.AmountTrxn;

                responseParameter.ReturnURL = result.TermUrl;
                responseParameter.PaymentServerURL = result.AcsUrl;
                responseParameter.Command = result.PaReq;
                responseParameter.MerchTxnRef = result.MD;
                responseParameter.GatewayType = ThreeDSGatewayType.VPC;

                // Kept so that, if Check3DS returns no ACS URL, the final check throws Check3DS's
                // own message instead of the generic one.
                ErrorMessage = result.ErrorMessage;

                #endregion
            }
            else if (host.MessageFormat == MessageFormat.VPC)
            {
                // The VPC branch requires the merchant channel to hold at least one MiGS account
                // id; null and empty are rejected alike.
                if (merchantChannel.MiGSAccountId == null || !merchantChannel.MiGSAccountId.Any())
                {
                    throw new SOLRANEXSystemException(MiGSConstants.MerchantNotMiGS);
                }

                responseParameter.PaymentServerURL = string.Format(MiGSConstants._3DSPaymentServerURLFormat, host.ServerIP);

                // InitRequest seeds every key the code later reads, including fixed version,
                // command, gateway and hash-type values, so the indexer reads that fill the
                // response below always find their key.
                SortedList<string, string> vpcParams = InitRequest();

                // A merchant reference longer than 40 characters is cut to its first 40, e.g. a
                // 45-character reference keeps characters 1 to 40. Shorter, empty or null
                // references pass through unchanged.
                if (!string.IsNullOrWhiteSpace(requestParameter.MerchantReference) && requestParameter.MerchantReference.Length > 40)
                    vpcParams[MiGSConstants.vpc_MerchTxnRef] = requestParameter.MerchantReference.Substring(0, 40);
                else
                    vpcParams[MiGSConstants.vpc_MerchTxnRef] = requestParameter.MerchantReference;

                vpcParams[MiGSConstants.vpc_Amount] = requestParameter.AmountTrxn.ToString();
                vpcParams[MiGSConstants.vpc_CardNum] = requestParameter.PAN;
                vpcParams[MiGSConstants.vpc_CardExp] = requestParameter.DateExpiration;
                vpcParams[MiGSConstants.vpc_CardSecurityCode] = requestParameter.CVV2;
                vpcParams[MiGSConstants.vpc_ReturnURL] = requestParameter.ReturnURL;
                // vpc_OrderInfo keeps its empty seed when no order id is given, and empty values
                // are left out of the hash.
                if (!string.IsNullOrWhiteSpace(requestParameter.OrderId))
                {
                    vpcParams[MiGSConstants.vpc_OrderInfo] = requestParameter.OrderId;
                }

                // The card label follows the PAN's first digit: 4 and 5 map to the two scheme
                // names, and any other digit maps to PrivateLabelCard.
                if (requestParameter.PAN.StartsWith("4"))
                {
                    vpcParams[MiGSConstants.vpc_Card] = "Visa";
                }
                else if (requestParameter.PAN.StartsWith("5"))
                {
                    vpcParams[MiGSConstants.vpc_Card] = "Mastercard";
                }
                else
                {
                    vpcParams[MiGSConstants.vpc_Card] = "PrivateLabelCard";
                }

                // The currency must be in the cached list. Its Describtion text, not the numeric
                // id, is sent, and an unknown id aborts with the Currency error.
                Currency curr = CacheManager.Instance.CurrencyList.FirstOrDefault(s => s.Id == requestParameter.CurrencyCodeTrxn);
                if (curr != null)
                {
                    vpcParams[MiGSConstants.vpc_Currency] = curr.Describtion;
                }
                else
                {
                    throw new SOLRANEXSystemException(MwServerConstants.Currency);
                }

                // Merchant id, access code and hash key are stored RC4-encrypted and are decrypted
                // here. With no account found, merchant and access code keep their empty seeds and
                // no hash is set.
                MiGSAccountVM migsAccount = MiGSAccountDBHelper.GetMiGSAccountByMerchantRefIdTxn(merchantChannel.MerchantRefIdForSupportServices, requestMerchant.BankId.GetValueOrDefault(), host.HostRefId);
                if (migsAccount != null)
                {
                    vpcParams[MiGSConstants.vpc_Merchant] = !string.IsNullOrWhiteSpace(migsAccount.AMAMerchantId) ? RC4DataEncryption.DecryptData(migsAccount.AMAMerchantId) : string.Empty;
                    vpcParams[MiGSConstants.vpc_AccessCode] = !string.IsNullOrWhiteSpace(migsAccount.AMAAccessCode) ? RC4DataEncryption.DecryptData(migsAccount.AMAAccessCode) : string.Empty;

                    if (!string.IsNullOrWhiteSpace(migsAccount.AMASecretHashKey))
                    {
                        // The hash is computed after every other vpcParams value is in place, so
                        // it covers the final merchant, access code and card fields.
                        vpcParams[MiGSConstants.vpc_SecureHash] = GenerateSecureHash(vpcParams, RC4DataEncryption.DecryptData(migsAccount.AMASecretHashKey));
                    }
                }

                // The response mirrors the final vpcParams, so the client receives exactly the
                // values that went into the hash.
                responseParameter.AccessCode = vpcParams[MiGSConstants.vpc_AccessCode];
                responseParameter.Amount = requestParameter.AmountTrxn;
                responseParameter.CardType = vpcParams[MiGSConstants.vpc_Card];
                responseParameter.CardExp = vpcParams[MiGSConstants.vpc_CardExp];
                responseParameter.CardNum = vpcParams[MiGSConstants.vpc_CardNum];
                responseParameter.CardSecurityCode = vpcParams[MiGSConstants.vpc_CardSecurityCode];
                responseParameter.Command = vpcParams[MiGSConstants.vpc_Command];
                responseParameter.Currency = vpcParams[MiGSConstants.vpc_Currency];
                responseParameter.Gateway = vpcParams[MiGSConstants.vpc_Gateway];
                responseParameter.MerchTxnRef = vpcParams[MiGSConstants.vpc_MerchTxnRef];
                responseParameter.MerchantAccount = vpcParams[MiGSConstants.vpc_Merchant];
                responseParameter.OrderInfo = vpcParams[MiGSConstants.vpc_OrderInfo];
                responseParameter.ReturnURL = vpcParams[MiGSConstants.vpc_ReturnURL];
                responseParameter.Version = vpcParams[MiGSConstants.vpc_Version];

                responseParameter.SecureHash = vpcParams[MiGSConstants.vpc_SecureHash];
                responseParameter.SecureHashType = vpcParams[MiGSConstants.vpc_SecureHashType];
                responseParameter.GatewayType = ThreeDSGatewayType.MiGS;
            }

            // Whatever branch ran, an empty PaymentServerURL means no usable gateway data. The
            // message prefers Check3DS's captured error text. For NPS this check also catches an
            // unset Meeza3DSServerURL.
            if (string.IsNullOrWhiteSpace(responseParameter.PaymentServerURL))
            {
                throw new SOLRANEXSystemException
                    (!string.IsNullOrWhiteSpace(ErrorMessage) ? ErrorMessage : MwServerConstants.GateayNotResponding);
            }

            responseParameter.Success = true;
        }
        /// <summary>
        /// Returns the host id of the first route found for the card's first six digits, the bank
        /// and the merchant's support-services reference. It returns 0 when the PAN is empty, no
        /// route exists or the first route has no positive host id. Only the first route is
        /// considered, even if several match.
        /// </summary>
        protected int CheckTransactionRoutes(T requestParameter)
        {
            string iin = string.Empty;
            if (!string.IsNullOrEmpty(requestParameter.PAN))
            {
                iin = requestParameter.PAN.Substring(0, 6);
            }

            if (!string.IsNullOrWhiteSpace(iin))
            {
                var transactionRoutes = TransactionRouteDBHelper.GetTransactionRoutes(iin, bankId, merchantChannel.MerchantRefIdForSupportServices);
                if (transactionRoutes != null && transactionRoutes.Any())
                {
                    var transactionRoute = transactionRoutes.FirstOrDefault();
                    if (transactionRoute != null && transactionRoute.HostId > 0)
                    {
                        return transactionRoute.HostId.GetValueOrDefault();
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Masks the PAN and replaces each CVV2 character with X on the live request object,
        /// serialises it, then puts the original values back. The restore must follow the
        /// serialisation, or the operation would continue with masked card data.
        /// </summary>
        protected override string GetRequestForLog(T requestParameter)
        {
            string maskedPAN = string.Empty;
            string tmpPAN = requestParameter.PAN;
            string tmpCVV = requestParameter.CVV2;
            if (!string.IsNullOrEmpty(requestParameter.PAN))
            {
                maskedPAN = SOLRANEX.Utilities.GlobalExtensions.MaskCard(requestParameter.PAN);
                requestParameter.PAN = maskedPAN;
            }

            if (!string.IsNullOrWhiteSpace(requestParameter.CVV2))
            {
                requestParameter.CVV2 = new String('X', requestParameter.CVV2.Length);
            }

            string requestLog = JsonConvert.SerializeObject(requestParameter);
            requestParameter.PAN = tmpPAN;
            requestParameter.CVV2 = tmpCVV;
            return requestLog;
        }
        /// <summary>
        /// Keeps the first eight and last two digits of CardNum and fills the rest with X; e.g. a
        /// 16-digit number becomes 8 digits, 6 X and 2 digits, since 16 minus 10 is 6. Like the
        /// request version, it masks in place and restores the originals after serialising.
        /// </summary>
        protected override string GetResponseForLog(R responseParameter)
        {
            string maskedPAN = string.Empty;
            string tmpPAN = responseParameter.CardNum;
            string tmpCVV = responseParameter.CardSecurityCode;
            if (!string.IsNullOrEmpty(responseParameter.CardNum))
            {
                maskedPAN = responseParameter.CardNum.Substring(0, 8) + string.Empty.PadLeft(responseParameter.CardNum.Length - 10, 'X') + responseParameter.CardNum.Substring(responseParameter.CardNum.Length - 2);
                responseParameter.CardNum = maskedPAN;
            }

            if (!string.IsNullOrWhiteSpace(responseParameter.CardSecurityCode))
            {
                responseParameter.CardSecurityCode = new String('X', responseParameter.CardSecurityCode.Length);
            }

            string responseLog = JsonConvert.SerializeObject(responseParameter);
            responseParameter.CardNum = tmpPAN;
            responseParameter.CardSecurityCode = tmpCVV;
            return responseLog;
        }


        #region VPC 3DS Methods

        #region VPC Methods

        /// <summary>
        /// The list is ordered by VPCStringComparer, so iteration order, and with it the order of
        /// the hash input, is set by that comparer rather than by insertion order. Every field
        /// starts empty, then version, hash type, command and gateway get their fixed constants.
        /// </summary>
        private SortedList<string, string> InitRequest()
        {
            SortedList<string, string> vpcParams = new SortedList<string, string>(new VPCStringComparer())
            {
                { MiGSConstants.vpc_Version, string.Empty },
                { MiGSConstants.vpc_Command, string.Empty },
                { MiGSConstants.vpc_AccessCode, string.Empty },
                { MiGSConstants.vpc_MerchTxnRef, string.Empty },
                { MiGSConstants.vpc_Merchant, string.Empty },
                { MiGSConstants.vpc_OrderInfo, string.Empty },
                { MiGSConstants.vpc_Amount, string.Empty },
                { MiGSConstants.vpc_CardNum, string.Empty },
                { MiGSConstants.vpc_CardExp, string.Empty },
                { MiGSConstants.vpc_Currency, string.Empty },
                { MiGSConstants.vpc_SecureHash, string.Empty },
                { MiGSConstants.vpc_SecureHashType, string.Empty },
                { MiGSConstants.vpc_ReturnAuthResponseData, string.Empty },
                { MiGSConstants.vpc_TransNo, string.Empty },
                { MiGSConstants.vpc_TxSource, string.Empty },
                { MiGSConstants.vpc_CardSecurityCode, string.Empty },
                { MiGSConstants.vpc_Card, string.Empty },
                { MiGSConstants.vpc_Gateway, string.Empty },
                { MiGSConstants.vpc_ReturnURL, string.Empty },
            };

            vpcParams[MiGSConstants.vpc_Version] = MiGSConstants.MiGS_Version;
            vpcParams[MiGSConstants.vpc_SecureHashType] = MiGSConstants.MiGS_SecureHashType;
            vpcParams[MiGSConstants.vpc_Command] = MiGSConstants.pay;
            vpcParams[MiGSConstants.vpc_Gateway] = MiGSConstants.threeDSecure;
            return vpcParams;
        }

        /// <summary>
        /// Joins key=value pairs in the list's sorted order, skipping the two hash fields, blank
        /// values and keys without the vpc or user prefix. It then computes HMAC-SHA256 keyed with
        /// the hex-decoded secret and returns it as uppercase hex. A null list returns an empty
        /// string; any exception, such as a non-hex key, is logged and also yields an empty string.
        /// </summary>
        public static string GenerateSecureHash(SortedList<string, string> requestParameters, string merchantSecretKey)
        {
            try
            {
                if (requestParameters == null)
                    return string.Empty;

                string hexHashData = string.Empty;
                string rawHashData = string.Empty;
                int attrspos = 0;
                foreach (KeyValuePair<string, string> kvp in requestParameters)
                {
                    if (kvp.Key == MiGSConstants.vpc_SecureHash || kvp.Key == MiGSConstants.vpc_SecureHashType)
                    {
                        attrspos++;
                        continue;
                    }

                    if (kvp.Value != null && !string.IsNullOrWhiteSpace(kvp.Value))
                    {
                        if (kvp.Key.StartsWith(MiGSConstants.strVpc) || kvp.Key.StartsWith(MiGSConstants.strUser))
                        {
                            // An ampersand follows each pair except one sitting at the last
                            // position of the whole list. The position counter also advances for
                            // skipped entries, so position counts every key, not only the included
                            // ones.
                            if (attrspos < requestParameters.Count - 1)
                            {
                                rawHashData += string.Format("{0}={1}&", kvp.Key, kvp.Value);
                            }
                            else
                            {
                                rawHashData += string.Format("{0}={1}", kvp.Key, kvp.Value);
                            }
                        }
                    }
                    attrspos++;
                }

                // The using block disposes the HMAC instance once the digest is computed.
                using (HMACSHA256 hmac = new HMACSHA256(HexStringToByteArray(merchantSecretKey)))
                {
                    byte[] hashValue = hmac.ComputeHash(Encoding.UTF8.GetBytes(rawHashData));
                    hexHashData = ByteArrayToHexString(hashValue);
                }

                return hexHashData;
            }
            catch (Exception ex)
            {
                LogManager.LogException(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// BitConverter produces dash-separated uppercase pairs such as 0A-FF; removing the dashes
        /// yields 0AFF.
        /// </summary>
        public static string ByteArrayToHexString(byte[] ba)
        {
            string hex = BitConverter.ToString(ba);
            return hex.Replace("-", "");
        }

        /// <summary>
        /// Reads two hex digits per byte, e.g. "0AFF" becomes the bytes 0x0A and 0xFF.
        /// Convert.ToByte throws on non-hex characters, which GenerateSecureHash catches.
        /// </summary>
        public static byte[] HexStringToByteArray(String hex)
        {
            int NumberChars = hex.Length;
            byte[] bytes = new byte[NumberChars / 2];
            for (int i = 0; i < NumberChars; i += 2)
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            return bytes;
        }

        #endregion

        #endregion
        #endregion
    }
}
