/*
 * Checks the result a 3-D Secure gateway returns after cardholder authentication and copies the
 * verification data into the response. For MPGS, ExecuteInternal checks that the merchant has an
 * MPGS account and hands the raw data to the Process3DS operation. For MiGS and Meeza it decodes
 * the Base64 JSON fields, sets aside the hash fields and recomputes a hash over the rest. It
 * compares that hash with the one sent, then checks the gateway's status codes.
 * CheckRequiredFields first asks for the response data and a gateway type. GenerateSecureHash and
 * the two hex helpers build the MiGS hash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using Framework.Core;
using Framework.Manager;
using SOLRANEX.CubeManagement;
using Common.Message.CubeMessages;
using Common.Exceptions;
using Common.Constants;
using Common.Message.CubeMessages.PayLink;
using Newtonsoft.Json;
using SOLRANEX.Utilities;
using Common.DbPropertyLayer;
using SOLRANEX.Security;
using SOLRANEX.DBHelper;

namespace SOLRANEX.PayLinkManagement
{
    public class Process3DSTransactionService<T, R> : PayLinkOperationBase<T, R>
           where T : Common.Message.CubeMessages.PayLink.Process3DSTransactionReq, new()
           where R : Common.Message.CubeMessages.PayLink.Process3DSTransactionRes, new()
    {

        /// <summary>
        /// Missing fields are added to errors rather than thrown, so both problems can be collected
        /// in one pass.
        /// </summary>
        protected override void CheckRequiredFields(T requestParameter)
        {
            if (string.IsNullOrWhiteSpace(requestParameter.ThreeDSResponseData))
            {
                errors.Add(MwServerConstants.ThreeDSResponseData);
            }
            if (requestParameter.GatewayType == ThreeDSGatewayType.None)
            {
                errors.Add(MwServerConstants.GatewayType);
            }
        }

        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            // MPGS data is passed unparsed to the Process3DS operation, and its result fields are
            // copied back.
            if (requestParameter.GatewayType == ThreeDSGatewayType.MPGS)
            {
                string paRes = requestParameter.ThreeDSResponseData;
                string threeDSId = requestParameter.ThreeDSId;

                // A channel with no MPGS account ids, or with no MPGS account rows for its support
                // merchant ref and bank, is refused as not MPGS.
                if (merchantChannel.MPGSAccountId == null || !merchantChannel.MPGSAccountId.Any())
                {
                    throw new SOLRANEXSystemException(MPGSConstants.MerchantNotMPGS);
                }
                List<MPGSAccountVM> MPGSAccountList = MPGSAccountDBHelper.GetMPGSAccountByMerchantRefId(merchantChannel.MerchantRefIdForSupportServices, requestMerchant.BankId.GetValueOrDefault());
                MPGSAccountVM TerminalAccount = MPGSAccountList.FirstOrDefault();
                if (TerminalAccount == null)
                {
                    throw new SOLRANEXSystemException(MPGSConstants.MerchantNotMPGS);
                }
                // The inner operation runs with AllowAnonymous set and its own local timestamp as
                // yyyyMMddHHmmss. Any result other than Success throws that operation's first
                // error.
                Process3DSRes response = new Process3DS() { AllowAnonymous = true }.ExecuteOperation(new Process3DSReq()
                {
                    MerchantId = requestParameter.MerchantId,
                    TerminalId = requestParameter.TerminalId,
                    GatewayId = (int)requestParameter.GatewayType,
                    PaRes = paRes,
                    ThreeDSId = threeDSId,
                    DateTimeLocalTrxn = DateTime.Now.ToString("yyyyMMddHHmmss"),
                    SecureHash = requestParameter.SecureHash,
                });
                if (response.Success != Framework.Definitions.SuccessEnum.Success)
                {
                    throw new SOLRANEXSystemException(response.Errors.FirstOrDefault());
                }

                responseParameter.ThreeDSECI = response.AcsEci;
                responseParameter.VerToken = response.AuthenticationToken;
                responseParameter.ThreeDSXID = response.Xid;
                responseParameter.ThreeDSenrolled = response.VeResEnrolled;
                responseParameter.ThreeDSstatus = response.Status;
            }
            else
            {
                // ThreeDSResponseData must be Base64 of a JSON object of string fields; invalid
                // Base64 or JSON makes Convert or JsonConvert throw.
                string strResponseData = Encoding.ASCII.GetString(Convert.FromBase64String(requestParameter.ThreeDSResponseData ));
                SortedList<string, string> responseFields = JsonConvert.DeserializeObject<SortedList<string, string>>(strResponseData);
                // responses holds every field except the hash fields, ordered by
                // VPCStringComparer, and is the input to both MiGS and Meeza hashing.
                // responseFields still holds the sent hash for comparison.
                SortedList<string, string> responses = new SortedList<string, string>(new VPCStringComparer());
                foreach (string key in responseFields.Keys)
                {
                    if (!key.Equals(MiGSConstants.vpc_SecureHash) && !key.Equals(MiGSConstants.vpc_SecureHashType) && !key.Equals("SecureHash"))
                    {
                        responses.Add(key, responseFields[key]);
                    }
                }

                if (requestParameter.GatewayType == ThreeDSGatewayType.MiGS)
                {
                    string secureHash = string.Empty;
                    if (merchantChannel.MiGSAccountId == null || !merchantChannel.MiGSAccountId.Any())
                    {
                        throw new SOLRANEXSystemException(MiGSConstants.MerchantNotMiGS);
                    }
                    List<MiGSAccountVM> MiGSAccountList = MiGSAccountDBHelper.GetMiGSAccountByMerchantRefId(merchantChannel.MerchantRefIdForSupportServices, requestMerchant.BankId.GetValueOrDefault());

                    MiGSAccountVM TerminalAccount = MiGSAccountList.FirstOrDefault();
                    // Without an account row or a non-empty AMA key, secureHash stays empty. The
                    // key is decrypted with RC4DataEncryption just before hashing.
                    if (TerminalAccount != null)
                    {
                        if (!string.IsNullOrWhiteSpace(TerminalAccount.AMASecretHashKey))
                        {
                            secureHash = GenerateSecureHash(responses, RC4DataEncryption.DecryptData(TerminalAccount.AMASecretHashKey));
                        }
                    }

                    // A sent hash must equal the computed one exactly, letter case included. An
                    // empty computed hash always fails here.
                    if (responseFields.ContainsKey(MiGSConstants.vpc_SecureHash))
                    {
                        if (string.IsNullOrEmpty(secureHash) || !secureHash.Equals(responseFields[MiGSConstants.vpc_SecureHash]))
                        {
                            throw new SOLRANEXSystemException("3DS Response Hash Error");
                        }
                    }
                    string strTxnResponseCode = null;
                    string strVerStatus = null;
                    if (responseFields.ContainsKey(MiGSConstants.vpc_TxnResponseCode))
                    {
                        strTxnResponseCode = responseFields[MiGSConstants.vpc_TxnResponseCode];
                    }
                    if (responseFields.ContainsKey(MiGSConstants.vpc_VerStatus))
                    {
                        strVerStatus = responseFields[MiGSConstants.vpc_VerStatus];
                    }
                    // The transaction code must be "0" or N in either case. Otherwise the
                    // VerStatus description is used as the error when present, falling back to the
                    // code's own description. For example, code "1" with VerStatus "U" reports the
                    // description for "U".
                    if (string.IsNullOrWhiteSpace(strTxnResponseCode) || (!strTxnResponseCode.Equals("0") && !strTxnResponseCode.Equals("N", StringComparison.InvariantCultureIgnoreCase)))
                    {
                        if (!string.IsNullOrWhiteSpace(strVerStatus))
                        {
                            throw new SOLRANEXSystemException(PaymentCodesHelper.GetVerStatusDescription(strVerStatus));
                        }
                        throw new SOLRANEXSystemException(PaymentCodesHelper.GetTxnResponseCodeDescription(strTxnResponseCode));
                    }
                    // VerStatus must then be Y, M or E in either case; a missing VerStatus, or any
                    // other value such as "N", fails.
                    if (string.IsNullOrWhiteSpace(strVerStatus) || (!strVerStatus.Equals("Y", StringComparison.InvariantCultureIgnoreCase) && !strVerStatus.Equals("M", StringComparison.InvariantCultureIgnoreCase) && !strVerStatus.Equals("E", StringComparison.InvariantCultureIgnoreCase)))
                    {
                        throw new SOLRANEXSystemException(PaymentCodesHelper.GetVerStatusDescription(strVerStatus));
                    }

                    // The hash comparison above runs only when a hash is present. This check makes
                    // a response without vpc_SecureHash fail too, after the status checks.
                    if (!responseFields.ContainsKey(MiGSConstants.vpc_SecureHash))
                    {
                        throw new SOLRANEXSystemException("3DS Response Hash Error");
                    }

                    // Result fields that are missing come back as empty strings, not null.
                    responseParameter.VerType = responseFields.ContainsKey(MiGSConstants.vpc_VerType) ? responseFields[MiGSConstants.vpc_VerType] : string.Empty;
                    responseParameter.VerToken = responseFields.ContainsKey(MiGSConstants.vpc_VerToken) ? responseFields[MiGSConstants.vpc_VerToken] : string.Empty;
                    responseParameter.ThreeDSXID = responseFields.ContainsKey(MiGSConstants.vpc_3DSXID) ? responseFields[MiGSConstants.vpc_3DSXID] : string.Empty;
                    responseParameter.ThreeDSECI = responseFields.ContainsKey(MiGSConstants.vpc_3DSECI) ? responseFields[MiGSConstants.vpc_3DSECI] : string.Empty;
                    responseParameter.ThreeDSenrolled = responseFields.ContainsKey(MiGSConstants.vpc_3DSenrolled) ? responseFields[MiGSConstants.vpc_3DSenrolled] : string.Empty;
                    responseParameter.ThreeDSstatus = responseFields.ContainsKey(MiGSConstants.vpc_3DSstatus) ? responseFields[MiGSConstants.vpc_3DSstatus] : string.Empty;

                }
                else if (requestParameter.GatewayType == ThreeDSGatewayType.Meeza)
                {
                    // Meeza must send a non-empty SecureHash. It is compared with ComposeData of
                    // the remaining fields hashed with the configured secret key.
                    if (!responseFields.ContainsKey("SecureHash") || string.IsNullOrEmpty(responseFields["SecureHash"]))
                    {
                        throw new SOLRANEXSystemException(GetErrorMessage(ErrorMessagesEnum.Meeza3DSSecureHashEmpty));
                    }

                    string secureHash = string.Empty;
                    var secretKey = SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.Meeza3DSSecretKey);
                    // With no secret key configured, secureHash stays empty. It can then never
                    // equal the non-empty sent hash, so the response is refused.
                    if (!string.IsNullOrWhiteSpace(secretKey))
                    {
                        secureHash = SecureHash.GenerateSecureHash(SecureHash.ComposeData(responses), secretKey);
                    }
                    if (!secureHash.Equals(responseFields["SecureHash"]))
                    {
                        throw new SOLRANEXSystemException(GetErrorMessage(ErrorMessagesEnum.Meeza3DSSecureHashWrong));
                    }

                    string verificationStatus = null;
                    if (responseFields.ContainsKey("VerificationStatus"))
                    {
                        verificationStatus = responseFields["VerificationStatus"];
                    }
                    // Only Y or N passes, in either case; a missing status fails.
                    if (verificationStatus == null || (!verificationStatus.Equals("Y", StringComparison.InvariantCultureIgnoreCase) && !verificationStatus.Equals("N", StringComparison.InvariantCultureIgnoreCase)))
                    {
                        throw new SOLRANEXSystemException(GetErrorMessage(ErrorMessagesEnum.Meeza3DSVerificationStatusFailed));
                    }

                    responseParameter.VerToken = responseFields.ContainsKey("VerificationToken") ? responseFields["VerificationToken"] : string.Empty;
                }
                else
                {
                    // No other gateway's result can be verified here, so it is refused.
                    throw new SOLRANEXSystemException(MwServerConstants.InvalidRequest);
                }
            }
            // Reached only when no check above threw.
            responseParameter.Success = true;
        }

        /// <summary>
        /// Builds key=value pairs in the list's own order. It keeps only non-blank values whose
        /// keys start with the strVpc or strUser prefix, and skips the two MiGS hash keys. The
        /// pairs are joined with &amp; and hashed with HMAC-SHA256 over UTF-8 text, keyed with the
        /// hex-decoded secret, and the result is returned as upper-case hex. For example, accepted
        /// keys K1=1 and K2=2 are hashed as "K1=1&amp;K2=2". A null list or any exception gives an
        /// empty string, which the MiGS check treats as a mismatch.
        /// </summary>
        public static string GenerateSecureHash(SortedList<string, string> requestParameters, string merchantSecretKey)
        {
            try
            {
                if (requestParameters == null)
                    return string.Empty;
                string secureHash = string.Empty;
                string queryString = string.Empty;
                foreach (KeyValuePair<string, string> kp in requestParameters)
                {
                    if (kp.Key == MiGSConstants.vpc_SecureHash || kp.Key == MiGSConstants.vpc_SecureHashType)
                    {
                        continue;
                    }
                    if ((kp.Value != null) && (!string.IsNullOrWhiteSpace(kp.Value)))
                    {
                        if (kp.Key.StartsWith(MiGSConstants.strVpc) || (kp.Key.StartsWith(MiGSConstants.strUser)))
                        {
                            // The "&" goes before every entry but the first one taken, so the
                            // string never ends with "&", whichever entries are skipped.
                            if (queryString.Length > 0)
                            {
                                queryString += string.Format("&{0}={1}", kp.Key, kp.Value);
                            }
                            else
                            {
                                queryString += string.Format("{0}={1}", kp.Key, kp.Value);
                            }
                        }
                    }

                }
                // The secret must be a hex string of even length; HexStringToByteArray turns it
                // into the HMAC key bytes.
                using (HMACSHA256 hasher = new HMACSHA256(HexStringToByteArray(merchantSecretKey)))
                {
                    byte[] hashValue = hasher.ComputeHash(System.Text.Encoding.UTF8.GetBytes(queryString));
                    secureHash = ByteArrayToHexString(hashValue);
                }
                return secureHash;
            }
            catch (Exception exp)
            {
                LogManager.LogException(exp);
                return string.Empty;
            }
        }

        /// <summary>
        /// BitConverter gives upper-case pairs joined by dashes, such as "0A-FF"; removing the
        /// dashes gives "0AFF".
        /// </summary>
        public static string ByteArrayToHexString(byte[] ba)
        {
            string hex = BitConverter.ToString(ba);
            return hex.Replace("-", string.Empty);
        }

        /// <summary>
        /// Reads two hex digits per byte in either case, so "0aff" gives {0x0A, 0xFF}. An odd
        /// length makes the last Substring throw, and a non-hex digit makes Convert.ToByte throw.
        /// </summary>
        public static byte[] HexStringToByteArray(string hex)
        {
            int numberChars = hex.Length;
            byte[] bytes = new byte[numberChars / 2];
            for (int i = 0; i < numberChars; i += 2)
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            return bytes;
        }
    }
}
