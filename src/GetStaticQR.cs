/*
 * Fills a static-QR response with merchant data taken from a nested GetBraroNiaCode operation,
 * keyed by the merchantChannel state that PayLinkOperationBase provides. The lookup runs only when
 * the channel has a wallet account id or an mVisa account id. If neither is present, or the lookup
 * does not succeed, nothing here touches the response, so Success is never set true on those
 * paths.
 */
using Common.Constants;
using Common.Exceptions;
using Framework.Core;
using Framework.Definitions;
using Framework.Manager;
using Common.Message.CubeMessages.PayLink;
using Common.Message.MerchantMessages;
using MeezaDigitalIntegrationAdapter.QRParser;
using Newtonsoft.Json;
using SOLRANEX.HostsCommunicatorEngine;
using SOLRANEX.MerchantManagement;
using System.Runtime.Serialization.Formatters.Binary;

namespace SOLRANEX.PayLinkManagement
{
    public class GetStaticQR<T, R> : PayLinkOperationBase<T, R>
        where T : Common.Message.CubeMessages.PayLink.GetStaticQRReq, new()
        where R : Common.Message.CubeMessages.PayLink.GetStaticQRRes, new()
    {
         protected override void ExecuteInternal(T requestParameter, R responseParameter)
         {
            // Either id is enough to run the lookup. A channel with a wallet id but no mVisa id
            // still gets a QR.
            if(merchantChannel.WalletAccountId.HasValue || merchantChannel.mVisaAccountId.HasValue)
            {
                GetBraroNiaCode getBraroNiaCode = new GetBraroNiaCode();
                getBraroNiaCode.AllowAnonymous = true;
                Common.Message.MerchantMessages.GetBraroNiaCodeRes getBraroNiaCodeRes = getBraroNiaCode.ExecuteOperation(new GetBraroNiaCodeReq
                {
                    MerchantRefId = merchantChannel.MerchantRefIdForSupportServices
                });
                // On any non-Success result, no fields are copied and no error message is set.
                if (getBraroNiaCodeRes.Success == SuccessEnum.Success)
                {
                    // The merchant id comes from the channel and not from the lookup result, and
                    // it is turned into a string.
                    responseParameter.MerchantId = merchantChannel.MerchantIdForSupportServices.ToString();
                    responseParameter.MerchantName = getBraroNiaCodeRes.MerchantName;
                    responseParameter.TahweelMerchantId = getBraroNiaCodeRes.TahweelMerchantId;
                    responseParameter.mVisaMerchantId = getBraroNiaCodeRes.mVisaMerchantId;
                    responseParameter.ISOQR = getBraroNiaCodeRes.ISOQR;
                    responseParameter.Success = true;
                }
            }
        }

    }
}
