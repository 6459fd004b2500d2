/*
 * Turns an ISO QR payment string into a PayLink parse response that describes the payment for the
 * app. ValidateRequest settles which QR to parse, optionally loading it from a stored user
 * notification held in the notification field, which ExecuteInternal then checks for an
 * already-paid order. ExecuteInternal decodes the QR and has CheckQRData enforce the required
 * tags. It then copies merchant, amount, currency and recipient data into the response and builds
 * an ordered list of input fields from the additional-data template. TrimCode strips a leading
 * prefix from long merchant IDs.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message.CubeMessages.PayLink;
using Framework.Core;
using MeezaDigitalIntegrationAdapter.QRParser;
using SOLRANEX.DBHelper;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Framework.Manager;

namespace SOLRANEX.PayLinkManagement
{
    /// <summary>
    /// Generic over request and response so derived services can supply their own ISOQRParseReq and
    /// ISOQRParseRes subtypes; both constraints require parameterless constructors.
    /// </summary>
    public class ParseISOQRService<T, R> : PayLinkOperationBase<T, R> where R : ISOQRParseRes, new() where T : ISOQRParseReq, new()
    {
        /// <summary>
        /// Starts as an empty record and is replaced only when a request carries a positive
        /// NotificationId; as an instance field it carries that record from ValidateRequest to
        /// ExecuteInternal on the same service object.
        /// </summary>
        private UserNotification notification = new UserNotification();
        protected override void ValidateRequest(T requestParameter)
        {
            if (requestParameter == null)
            {
                throw new SOLRANEXBusinessException(Common.Constants.MwServerConstants.InvalidRequest);
            }
            // A positive NotificationId makes the stored notification the source of the QR,
            // overwriting any ISOQR the client sent; a null or zero id keeps the request's own QR.
            if (requestParameter.NotificationId != null && requestParameter.NotificationId > 0)
            {
                notification = UserNotificationDBHelper.GetUserNotification(requestParameter.NotificationId);
                if(notification == null)
                {
                    throw new SOLRANEXBusinessException(Common.Constants.MwServerConstants.NotificationIdError);
                }
                requestParameter.ISOQR = notification.ISOQR;
            }
            // Checked after the notification lookup, so a notification whose stored QR is empty is
            // rejected the same way as a request that sent none.
            if (string.IsNullOrEmpty(requestParameter.ISOQR))
            {
                throw new SOLRANEXBusinessException(Common.Constants.MwServerConstants.InvalidQRField);
            }
        }
        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            //When we send it from notification meanes we check if already paid if yes we reject it
            if(notification != null && notification.IsPaid)
            {
                // This check sits outside the try, so it keeps its own OrderAlreadyPaid code, and
                // a paid order is refused even when its QR would also fail validation.
                throw new SOLRANEXBusinessException(Common.Constants.MwServerConstants.OrderAlreadyPaid);
            }
            try
            {
                // The parser returns the decoded tag values; CheckQRData throws on a null result
                // or any missing required tag before anything is copied to the response.
                var qrData = Parser.ComposeQrData(requestParameter.ISOQR);
                CheckQRData(qrData);
                responseParameter.MName = !string.IsNullOrWhiteSpace(qrData.MerchantName) ? qrData.MerchantName.Trim() : string.Empty;
                // The QR's amount has a '.' decimal point whatever the server's culture. A null
                // amount gives 0, and text that cannot be parsed throws into the catch below.
                responseParameter.Amount = Convert.ToDecimal(qrData.TransactionAmount, CultureInfo.InvariantCulture);
                responseParameter.Currency = qrData.TransactionCurrency;
                // CheckQRData compares the currency as text; here it is parsed to a number only to
                // find a display name in the cached currency list, and an id with no match leaves
                // CurrencyName unset.
                int currencyId = 0;
                if (!string.IsNullOrWhiteSpace(qrData.TransactionCurrency)
                    && int.TryParse(qrData.TransactionCurrency, out currencyId))
                {
                    Currency currency = CacheManager.Instance.CurrencyList.FirstOrDefault(s => s.Id == currencyId);
                    if (currency != null)
                    {
                        responseParameter.CurrencyName = currency.Describtion;
                    }
                }
                // isP2P marks a QR with no merchant ID. It later suppresses the mobile-number
                // input field, because for such QRs the mobile number is returned in To instead.
                bool isP2P = false;
                if (qrData.MerchantAccountTahweelInfo != null)
                {
                    if (!string.IsNullOrWhiteSpace(qrData.MerchantAccountTahweelInfo.MerchantID))
                    {
                        // TrimCode may drop a leading 002 from long IDs.
                        responseParameter.MID = TrimCode(qrData.MerchantAccountTahweelInfo.MerchantID.Trim());
                    }
                    else
                    {
                        // With no merchant ID the QR is handled as person-to-person, and its
                        // mobile number becomes the recipient unless it is masked as ***.
                        isP2P = true;
                        if(qrData.AdditionalDataFieldTemplate != null)
                        {
                            if (!string.IsNullOrWhiteSpace(qrData.AdditionalDataFieldTemplate.MobileNumber) 
                                && !qrData.AdditionalDataFieldTemplate.MobileNumber.Equals("***"))
                                responseParameter.To = qrData.AdditionalDataFieldTemplate.MobileNumber.Trim();
                        }
                    }
                }
                else
                {
                    // The same person-to-person handling applies when the QR carries no merchant
                    // account template at all.
                    isP2P = true;
                    if (qrData.AdditionalDataFieldTemplate != null)
                    {
                        if (!string.IsNullOrWhiteSpace(qrData.AdditionalDataFieldTemplate.MobileNumber)
                                && !qrData.AdditionalDataFieldTemplate.MobileNumber.Equals("***"))
                            responseParameter.To = qrData.AdditionalDataFieldTemplate.MobileNumber.Trim();
                    }
                }
                
                // Input fields are built only when the QR has an additional-data template, so
                // without one AdditionalDataFields is left unset rather than empty. Each field's
                // Id is feeFields.Count + 1 at the moment it is added, giving 1-based ids in the
                // order of the blocks below; e.g. a tip field followed by a loyalty field get 1
                // and 2.
                if (qrData.AdditionalDataFieldTemplate != null)
                {
                    List<FeesField> feeFields = new List<FeesField>();
                    // The tip or convenience indicator is read only inside the template check, so
                    // a QR without the template gets no tip or fee field even when it sets the
                    // indicator.
                    if (!string.IsNullOrWhiteSpace(qrData.TipOrConvenienceIndicator))
                    {
                        // 01 asks the payer to type a tip, so the field starts empty and enabled.
                        if (qrData.TipOrConvenienceIndicator.Equals("01"))
                        {
                            FeesField tipFeeField = new FeesField
                            {
                                Name = QRConstants.Tips,
                                DataType = QRConstants.EditText,
                                SubType = QRConstants.Number,
                                PlaceHolder = GetNotificationMessage(NotificationMessagesEnum.TipFeePlaceHolder, CUBELang.En),
                                PlaceHolderAr = GetNotificationMessage(NotificationMessagesEnum.TipFeePlaceHolder, CUBELang.Ar),
                                IsDisplay = true,
                                Value = string.Empty,
                                IsDisabled = false,
                                Id = feeFields.Count + 1
                            };
                            feeFields.Add(tipFeeField);
                        }
                        else if (qrData.TipOrConvenienceIndicator.Equals("02") || qrData.TipOrConvenienceIndicator.Equals("03"))
                        {
                            // 02 carries a fixed fee that is copied as given. 03 carries a
                            // percentage applied to the Amount set above, so that assignment must
                            // stay before this one; 2.5 percent of 200 is 2.5 / 100 * 200, written
                            // as 5.000. The field is disabled and marked IsAmount, and a
                            // percentage that cannot be parsed throws into the catch.
                            FeesField convenienceFeeField = new FeesField
                            {
                                Name = QRConstants.ConvenienceFee,
                                DataType = QRConstants.EditText,
                                SubType = QRConstants.Number,
                                PlaceHolder = GetNotificationMessage(NotificationMessagesEnum.ConvenienceFeePlaceholder, CUBELang.En),
                                PlaceHolderAr = GetNotificationMessage(NotificationMessagesEnum.ConvenienceFeePlaceholder, CUBELang.Ar),
                                IsDisplay = true,
                                Value = qrData.TipOrConvenienceIndicator.Equals("02") ? qrData.ValueOfConvenienceFeeFixed : Convert.ToString(Convert.ToDecimal(qrData.ValueOfConvenienceFeePercentage, CultureInfo.InvariantCulture) / 100 * responseParameter.Amount, CultureInfo.InvariantCulture),
                                IsDisabled = true,
                                Id = feeFields.Count + 1,
                                IsAmount = true
                            };
                            feeFields.Add(convenienceFeeField);
                        }
                    }

                    // The mobile field is built only for merchant QRs and is fixed at 11 digits;
                    // in the person-to-person case the number has already gone to To.
                    if (!isP2P)
                    {
                        if (!string.IsNullOrWhiteSpace(qrData.AdditionalDataFieldTemplate.MobileNumber))
                        {
                            FeesField mobileFeeField = new FeesField
                            {
                                Name = QRConstants.MobileNumber,
                                DataType = QRConstants.EditText,
                                SubType = QRConstants.Number,
                                PlaceHolder = GetNotificationMessage(NotificationMessagesEnum.MobileNumberPlaceHolder, CUBELang.En),
                                PlaceHolderAr = GetNotificationMessage(NotificationMessagesEnum.MobileNumberPlaceHolder, CUBELang.Ar),
                                IsDisplay = true,
                                MaxLength = 11,
                                MinLength = 11
                            };
                            // A value of *** in a tag, here and in the loyalty, customer, purpose,
                            // bill and store blocks, means the payer must supply it, so the field
                            // is left empty and editable. Any other value is shown prefilled and
                            // locked.
                            if (!qrData.AdditionalDataFieldTemplate.MobileNumber.Equals("***"))
                            {
                                mobileFeeField.Value = qrData.AdditionalDataFieldTemplate.MobileNumber;
                                mobileFeeField.IsDisabled = true;
                            }
                            else
                            {
                                mobileFeeField.Value = string.Empty;
                                mobileFeeField.IsDisabled = false;
                            }
                            mobileFeeField.Id = feeFields.Count + 1;
                            feeFields.Add(mobileFeeField);
                        }
                    }
                    if (!string.IsNullOrWhiteSpace(qrData.AdditionalDataFieldTemplate.LoyaltyNumber))
                    {
                        FeesField loyaltyNumberFeeField = new FeesField
                        {
                            Name = QRConstants.LoyaltyNumber,
                            DataType = QRConstants.EditText,
                            SubType = QRConstants.Number,
                            PlaceHolder = GetNotificationMessage(NotificationMessagesEnum.LoyaltyPlaceHolder, CUBELang.En),
                            PlaceHolderAr = GetNotificationMessage(NotificationMessagesEnum.LoyaltyPlaceHolder, CUBELang.Ar),
                            IsDisplay = true,
                        };
                        if (!qrData.AdditionalDataFieldTemplate.LoyaltyNumber.Equals("***"))
                        {
                            loyaltyNumberFeeField.Value = qrData.AdditionalDataFieldTemplate.LoyaltyNumber;
                            loyaltyNumberFeeField.IsDisabled = true;
                        }
                        else
                        {
                            loyaltyNumberFeeField.Value = string.Empty;
                            loyaltyNumberFeeField.IsDisabled = false;
                        }
                        loyaltyNumberFeeField.Id = feeFields.Count + 1;
                        feeFields.Add(loyaltyNumberFeeField);
                    }
                    if (!string.IsNullOrWhiteSpace(qrData.AdditionalDataFieldTemplate.CustomerLabel))
                    {
                        FeesField customerLabelFeeField = new FeesField
                        {
                            Name = QRConstants.CustomerLabel,
                            DataType = QRConstants.EditText,
                            SubType = QRConstants.Text,
                            PlaceHolder = GetNotificationMessage(NotificationMessagesEnum.CustomerLabelPlaceHolder, CUBELang.En),
                            PlaceHolderAr = GetNotificationMessage(NotificationMessagesEnum.CustomerLabelPlaceHolder, CUBELang.Ar),
                            IsDisplay = true,
                        };
                        if (!qrData.AdditionalDataFieldTemplate.CustomerLabel.Equals("***"))
                        {
                            customerLabelFeeField.Value = qrData.AdditionalDataFieldTemplate.CustomerLabel;
                            customerLabelFeeField.IsDisabled = true;
                        }
                        else
                        {
                            customerLabelFeeField.Value = string.Empty;
                            customerLabelFeeField.IsDisabled = false;
                        }
                        customerLabelFeeField.Id = feeFields.Count + 1;
                        feeFields.Add(customerLabelFeeField);
                    }
                    if (!string.IsNullOrWhiteSpace(qrData.AdditionalDataFieldTemplate.PurposeOfTransaction))
                    {
                        FeesField purposeFeeField = new FeesField
                        {
                            Name = QRConstants.PurposeOfTransaction,
                            DataType = QRConstants.EditText,
                            SubType = QRConstants.Text,
                            PlaceHolder = GetNotificationMessage(NotificationMessagesEnum.PurposePlaceHolder, CUBELang.En),
                            PlaceHolderAr = GetNotificationMessage(NotificationMessagesEnum.PurposePlaceHolder, CUBELang.Ar),
                            IsDisplay = true,
                        };
                        if (!qrData.AdditionalDataFieldTemplate.PurposeOfTransaction.Equals("***"))
                        {
                            purposeFeeField.Value = qrData.AdditionalDataFieldTemplate.PurposeOfTransaction;
                            purposeFeeField.IsDisabled = true;
                            // Only a real purpose value also becomes the transfer message,
                            // trimmed.
                            responseParameter.ToMessage = qrData.AdditionalDataFieldTemplate.PurposeOfTransaction.Trim();
                        }
                        else
                        {
                            purposeFeeField.Value = string.Empty;
                            purposeFeeField.IsDisabled = false;
                        }
                        purposeFeeField.Id = feeFields.Count + 1;
                        feeFields.Add(purposeFeeField);
                    }
                    if (!string.IsNullOrWhiteSpace(qrData.AdditionalDataFieldTemplate.BillNumber))
                    {
                        FeesField billFeeField = new FeesField
                        {
                            Name = QRConstants.BillNumber,
                            DataType = QRConstants.EditText,
                            SubType = QRConstants.Number,
                            PlaceHolder = GetNotificationMessage(NotificationMessagesEnum.BillNumberPlaceHolder, CUBELang.En),
                            PlaceHolderAr = GetNotificationMessage(NotificationMessagesEnum.BillNumberPlaceHolder, CUBELang.Ar),
                            IsDisplay = true,
                        };
                        if (!qrData.AdditionalDataFieldTemplate.BillNumber.Equals("***"))
                        {
                            billFeeField.Value = qrData.AdditionalDataFieldTemplate.BillNumber;
                            billFeeField.IsDisabled = true;
                            // A real bill number is also returned as OrderId in trimmed form,
                            // while the field keeps the untrimmed text.
                            responseParameter.OrderId = qrData.AdditionalDataFieldTemplate.BillNumber.Trim();
                        }
                        else
                        {
                            billFeeField.Value = string.Empty;
                            billFeeField.IsDisabled = false;
                        }
                        billFeeField.Id = feeFields.Count + 1;
                        feeFields.Add(billFeeField);
                    }

                    if (!string.IsNullOrWhiteSpace(qrData.AdditionalDataFieldTemplate.StoreLabel))
                    {
                        // The store, reference and terminal fields are built with IsDisplay false,
                        // so they travel with the response without being shown.
                        FeesField storeFeeField = new FeesField
                        {
                            Name = QRConstants.StoreLabel,
                            DataType = QRConstants.EditText,
                            SubType = QRConstants.Text,
                            PlaceHolder = GetNotificationMessage(NotificationMessagesEnum.StorePlaceHolder, CUBELang.En),
                            PlaceHolderAr = GetNotificationMessage(NotificationMessagesEnum.StorePlaceHolder, CUBELang.Ar),
                            IsDisplay = false,
                        };
                        if (!qrData.AdditionalDataFieldTemplate.StoreLabel.Equals("***"))
                        {
                            // The store label also fills MerchantId in the same assignment.
                            storeFeeField.Value = responseParameter.MerchantId = qrData.AdditionalDataFieldTemplate.StoreLabel;
                            storeFeeField.IsDisabled = true;
                        }
                        else
                        {
                            storeFeeField.Value = string.Empty;
                            storeFeeField.IsDisabled = false;
                        }
                        storeFeeField.Id = feeFields.Count + 1;
                        feeFields.Add(storeFeeField);
                    }
                    if (!string.IsNullOrWhiteSpace(qrData.AdditionalDataFieldTemplate.ReferenceLabel))
                    {
                        // Unlike the blocks above, the reference and terminal fields always keep
                        // the QR's text and stay enabled, with no *** handling.
                        FeesField referenceFeeField = new FeesField
                        {
                            Name = QRConstants.ReferenceLabel,
                            DataType = QRConstants.EditText,
                            SubType = QRConstants.Number,
                            PlaceHolder = GetNotificationMessage(NotificationMessagesEnum.ReferenceLabelPlaceHolder, CUBELang.En),
                            PlaceHolderAr = GetNotificationMessage(NotificationMessagesEnum.ReferenceLabelPlaceHolder, CUBELang.Ar),
                            IsDisplay = false,
                            Value = qrData.AdditionalDataFieldTemplate.ReferenceLabel,
                            IsDisabled = false
                        };
                        int refNo;
                        // A reference that is not a whole number within int range leaves refNo at
                        // 0, so TxnId becomes 0 and the parse does not fail.
                        int.TryParse(qrData.AdditionalDataFieldTemplate.ReferenceLabel, out refNo);
                        responseParameter.TxnId = refNo;
                        referenceFeeField.Id = feeFields.Count + 1;
                        feeFields.Add(referenceFeeField);
                    }
                    if (!string.IsNullOrWhiteSpace(qrData.AdditionalDataFieldTemplate.TerminalLabel))
                    {
                        FeesField terminalLabelFeeField = new FeesField
                        {
                            Name = QRConstants.TerminalLabel,
                            DataType = QRConstants.EditText,
                            SubType = QRConstants.Text,
                            PlaceHolder = GetNotificationMessage(NotificationMessagesEnum.TerminalLabelPlaceHolder, CUBELang.En),
                            PlaceHolderAr = GetNotificationMessage(NotificationMessagesEnum.TerminalLabelPlaceHolder, CUBELang.Ar),
                            IsDisplay = false,
                            Value = qrData.AdditionalDataFieldTemplate.TerminalLabel,
                            IsDisabled = false,
                            Id = feeFields.Count + 1
                        };
                        feeFields.Add(terminalLabelFeeField);
                    }
                    responseParameter.AdditionalDataFields = feeFields;
                }
                // Looks the country up by the QR's country code; when none is found,
                // ReceiverCountryId keeps its default.
                Country country = CountryDBHelper.GetCountry(0, qrData.CountryCode);
                if (country != null)
                    responseParameter.ReceiverCountryId = country.Id;

                // Set only after every earlier step has passed, because any exception skips it.
                responseParameter.Success = true;
            }
            catch (Exception ex)
            {
                // Every failure in the try is rethrown as InvalidQRField with the original
                // exception kept as the inner exception, including the specific codes thrown by
                // CheckQRData and by the fee-field blocks.
                throw new SOLRANEXBusinessException(ErrorMessagesEnum.InvalidQRField.ToString(), ex);
            }
        }
        /// <summary>
        /// Throws on the first missing or wrong required value, in this order: currency, city,
        /// name, country code, category code, network id, merchant id. The currency must equal the
        /// EGP code constant exactly, and the network id must match the configured Tahweel network
        /// id as a case-sensitive string. A missing merchant account template fails at the network
        /// id check.
        /// </summary>
        private static void CheckQRData(QRData qrData)
        {
            if (qrData == null)
            {
                throw new SOLRANEXBusinessException(Common.Constants.MwServerConstants.InvalidQRField);
            }
            if (string.IsNullOrWhiteSpace(qrData.TransactionCurrency)
                || qrData.TransactionCurrency != SOLRANEXConstants.EGPCurrencyCode)
            {
                throw new SOLRANEXBusinessException(Common.Constants.MwServerConstants.InvalidCurrency);
            }
            if (string.IsNullOrWhiteSpace(qrData.MerchantCity))
            {
                throw new SOLRANEXBusinessException(Common.Constants.MwServerConstants.InvalidMerchantCity);
            }
            if (string.IsNullOrWhiteSpace(qrData.MerchantName))
            {
                throw new SOLRANEXBusinessException(Common.Constants.MwServerConstants.InvalidMerchantName);
            }
            if (string.IsNullOrWhiteSpace(qrData.CountryCode))
            {
                throw new SOLRANEXBusinessException(Common.Constants.MwServerConstants.InvalidCountryCode);
            }
            if (string.IsNullOrWhiteSpace(qrData.MerchantCategoryCode))
            {
                throw new SOLRANEXBusinessException(Common.Constants.MwServerConstants.InvalidMerchantCategoryCode);
            }
            if (qrData.MerchantAccountTahweelInfo == null 
                || string.IsNullOrWhiteSpace(qrData.MerchantAccountTahweelInfo.NetworkID))
            {
                throw new SOLRANEXBusinessException(Common.Constants.MwServerConstants.InvalidNetworkId);
            }
            string networkId = SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.TahweelNetworkID);
            if (qrData.MerchantAccountTahweelInfo.NetworkID != networkId)
            {
                throw new SOLRANEXBusinessException(Common.Constants.MwServerConstants.InvalidNetworkId);
            }
            if (qrData.MerchantAccountTahweelInfo == null 
                || string.IsNullOrWhiteSpace(qrData.MerchantAccountTahweelInfo.MerchantID))
            {
                throw new SOLRANEXBusinessException(Common.Constants.MwServerConstants.InvalidMerchantId);
            }
        }
        /// <summary>
        /// Removes a leading 002 only when the ID is at least 14 characters long. For example,
        /// 00212345678901 (14 characters) becomes 12345678901, while the 13-character 0021234567890
        /// is returned unchanged. The length is measured on the input including the prefix, and a
        /// null argument throws.
        /// </summary>
        public static string TrimCode(string str)
        {
            //Check "002"'s existence
            if (str.Length >= 14 && str.StartsWith("002"))
            {
                str = str.Substring(3);
            }
            return str;
        }
    }
}
