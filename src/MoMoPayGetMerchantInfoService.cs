/*
 * Returns the MoMoPay user profile stored by an earlier callback, and only for a mobile number
 * that no merchant uses yet. ValidateRequest requires a mobile number and a reference number and
 * records the outcome in isRequestValid. Execute first refuses numbers that already belong to a
 * merchant. It then reads the callback record named by the reference, checks it against the
 * number, and deserializes its stored response into MerchantData. Every refusal ends with Success
 * false and a message: business errors pass their own text, and other errors are mapped through
 * GetErrorMessage.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message.CubeMessages.PayLink;
using Common.Message.IntegrationMessages.MOMOPay;
using Framework.Core;
using Framework.Manager;
using Newtonsoft.Json;
using SOLRANEX.DBHelper;
using SOLRANEX.Security;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SOLRANEX.PayLinkManagement
{
    public class MoMoPayGetMerchantInfoService : MoMoPayGetMerchantInfoService<MoMoPayGetMerchantInfoReq, MoMoPayGetMerchantInfoRes>
    {
        public MoMoPayGetMerchantInfoService()
        {
        }
    }

    public class MoMoPayGetMerchantInfoService<T, R> : CubeOperationBase<T, R>
    where T : MoMoPayGetMerchantInfoReq, new()
    where R : MoMoPayGetMerchantInfoRes, new()
    {
        protected List<string> errors = new List<string>();
        protected long currCommunicationLog = 0;
        protected bool isRequestValid = false;
        protected Exception validationEx = null;

        protected override void ValidateRequest(T requestParameter)
        {
            try
            {
                if (requestParameter == null)
                {
                    throw new SOLRANEXSystemException(MwServerConstants.InvalidRequest);
                }

                // Both fields are checked before any error is reported, so one logged message can
                // name both.
                if (string.IsNullOrWhiteSpace(requestParameter.MobileNumber))
                {
                    errors.Add(MwServerConstants.MobileNumber);
                }
                if (string.IsNullOrWhiteSpace(requestParameter.ReferenceNumber))
                {
                    errors.Add(MwServerConstants.ReferenceNumber);
                }

                if (errors.Any())
                {
                    var errorFields = new System.Text.StringBuilder();
                    foreach (var f in errors)
                    {
                        errorFields.Append("," + f);
                    }
                    throw new SOLRANEXSystemException(string.Format(MwServerConstants.RequestFieldsRequiredError, errorFields.ToString().Trim(',')));
                }
                isRequestValid = true;
            }
            catch (Exception ex)
            {
                LogManager.LogException(ex, 0);
                isRequestValid = false;
            }
        }

        protected override void Execute(T requestParameter, R responseParameter)
        {
            try
            {
                if (!isRequestValid)
                {
                    throw new Exception(MwServerConstants.InvalidRequest);
                }
                // Check if the number is exist
                var merchant = MerchantDBHelper.GetMerchantByMoMoPayNumber(requestParameter.MobileNumber);
                if (merchant != null)
                {
                    // A business error, so the caller gets the merchant-already-exists message.
                    throw new SOLRANEXBusinessException(MwServerConstants.MerchantIdAlreadyExist);
                }

                Guid callbackReference;
                // Check if ReferenceNumber is exist and is valid GUID
                if (Guid.TryParse(requestParameter.ReferenceNumber, out callbackReference))
                {
                    var mpCallbackModel = MomoPayCallBackRequestDBHelper.GetMomoPayCallBackRequest(callbackReference);
                    // All four conditions must hold: the callback belongs to the same mobile
                    // number, is a user-info callback, has been processed, and carries a stored
                    // response body.
                    if (mpCallbackModel != null && mpCallbackModel.MobileNumber == requestParameter.MobileNumber &&
                        mpCallbackModel.CallBackType == (int)MoMoPayCallBackTypeEum.GetUserInfo &&
                        mpCallbackModel.CallBackStatus == (int)MoMoPayCallBackStatusEum.Processed &&
                        !string.IsNullOrWhiteSpace(mpCallbackModel.ResponseStr))
                    {

                        // Malformed JSON throws and is reported as the InvalidException message; a
                        // JSON null yields null and leaves Success unset.
                        oauth2V1UserinfoRes moMoPayUserInfo = JsonConvert.DeserializeObject<oauth2V1UserinfoRes>(mpCallbackModel.ResponseStr);
                        if (moMoPayUserInfo != null)
                        {
                            responseParameter.MerchantData = moMoPayUserInfo;
                            responseParameter.Success = true;
                        }
                    }
                }
                // No processed user-info callback of this number under the reference.
                if (!responseParameter.Success)
                {
                    // The check above relies on Success staying false unless the profile was
                    // assigned. This is thrown as a business error, so the caller receives the
                    // invalid-request constant itself instead of the text GetErrorMessage would
                    // produce.
                    throw new SOLRANEXBusinessException(MwServerConstants.InvalidRequest);
                }
            }
            catch (SOLRANEXBusinessException ex)
            {
                responseParameter.Message = ex.Message;
                responseParameter.Success = false;
            }
            catch (Exception ex)
            {
                string errorMessage = GetErrorMessage(ex.Message.Equals(MwServerConstants.InvalidRequest) ? ErrorMessagesEnum.InvalidRequest : ErrorMessagesEnum.InvalidException);
                responseParameter.Message = errorMessage;
                responseParameter.Success = false;
            }
        }


    }

}
