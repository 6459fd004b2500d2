/*
 * Queries a mobile money host for the status of a transfer identified by the request's
 * ReferenceId. BeforeExecute records the incoming request as JSON and rejects a null request.
 * ExecuteInternal finds the stored callback record for that reference, picks the host communicator
 * it names, and sends a status query built from the record and the host's API credentials. When
 * the record, the host or the host's reply is missing, the response is returned unchanged.
 */
using Common.Constants;
using Common.Exceptions;
using Common.Message.IntegrationMessages;
using Common.Message.IntegrationMessages.MOMOPay;
using Common.Message.MoMoPayManagement;
using Framework.Manager;
using Newtonsoft.Json;
using SOLRANEX.DBHelper;
using SOLRANEX.HostsCommunicatorEngine;
using SOLRANEX.Utilities;
using System;
using System.Linq;

namespace Framework.Core
{

    /// <summary>
    /// Binds the generic service to the concrete status request and response types.
    /// </summary>
    public class MomoPayGetTransferStatusService : MomoPayGetTransferStatusService<MomoPayCheckStatusReq, MomoPayCheckStatusRes>
    {

    }

    public class MomoPayGetTransferStatusService<T, R> : PayLinkOperationBase<T, R>
        where T : MomoPayCheckStatusReq, new()
        where R : MomoPayCheckStatusRes, new()
    {
        private long currCommunicationLogId = 0;

        protected override void BeforeExecute(T requestParameter, R responseParameter)
        {
            // Serialized before validation, so even a rejected request is captured.
            InternalRequest = JsonConvert.SerializeObject(requestParameter);

            try
            {
                //Validations
                if (requestParameter == null)
                {
                    throw new SOLRANEXBusinessException(MwServerConstants.InvalidRequest);
                }
            }
            catch (Exception ex)
            {
                LogManager.LogException(ex, currCommunicationLogId, null);
                throw ex;
            }
        }

        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            // A null result means no callback was stored for this reference, and nothing is sent.
            Common.DbPropertyLayer.MomoPayCallBackRequest callBackRequest = MomoPayCallBackRequestDBHelper.GetMomoPayCallBackRequest(requestParameter.ReferenceId);
            if (callBackRequest != null)
            {
                // Uses the first registered host whose HostRefId matches the one stored with the
                // callback.
                HostsCommunicator host = MWServer.Instance.HostsFactory.HostsList.FirstOrDefault(x => x.HostRefId == callBackRequest.HostRefId);
                if (host != null)
                {
                    // The stored callback type is cast directly to the transaction type enum, so
                    // both must use the same numbering.
                    MOMOPayConfigurations hostConfigurations = new MOMOPayConfigurations()
                    {
                        TransactionType = (MOMOPayConstants.MOMOPayTransactionType)callBackRequest.CallBackType,
                        RequestReferenceId = requestParameter.ReferenceId.ToString(),
                        MomoPayApiUser = host.APIUserId,
                        MomoPayApiPassword = host.APIUserPassword
                    };

                    ExternalRequest = JsonConvert.SerializeObject(hostConfigurations);
                    // The configuration object carries everything the host needs, so no message is
                    // passed.
                    ExternalResponseBase momoPayRes = host.SendMessage(null, hostConfigurations);
                    ExternalResponse = JsonConvert.SerializeObject(momoPayRes);
                    if (momoPayRes != null)
                    {
                        // Assumes the host replies with MOMOPayExternalRes; any other response
                        // type throws InvalidCastException here.
                        MOMOPayExternalRes responseData = (MOMOPayExternalRes)momoPayRes;
                        responseParameter.ResponseCode = responseData.ResponseCode;
                        responseParameter.ResponseStr = responseData.ResponseStr;
                        // Success only means a reply arrived; the transfer's outcome is in
                        // ResponseCode.
                        responseParameter.Success = true;
                    }
                }
            }
        }
    }
}
