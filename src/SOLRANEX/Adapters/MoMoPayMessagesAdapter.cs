/*
 * Reads an MTN MoMo reply into the middleware response. The HTTP status decides success, and the
 * JSON body supplies the reference and the error text.
 */
using Common.Constants;
using Common.Message.CubeMessages;
using Common.Message.IntegrationMessages;
using Common.Message.IntegrationMessages.MOMOPay;
using Newtonsoft.Json.Linq;

namespace SOLRANEX.Adapters
{
    /// <summary>Reads MTN MoMo replies: a 2xx status is success, the reference is the reply's auth_req_id.</summary>
    public class MoMoPayMessagesAdapter : MessagesAdapter
    {
        public override void ConvertFromExternalResponse(ExternalResponseBase externalResponse, ExecuteTransactionRes response)
        {
            var momoResponse = (MOMOPayExternalRes)externalResponse;
            // An empty or whitespace body becomes an empty JObject, so the lookups below give null
            // instead of throwing. A body that is not JSON throws.
            var body = string.IsNullOrWhiteSpace(momoResponse.ResponseStr) ? new JObject() : JObject.Parse(momoResponse.ResponseStr);
            bool success = (int)momoResponse.ResponseCode >= 200 && (int)momoResponse.ResponseCode < 300;
            // Any 2xx status gives the shared success code. Any other status is sent as its
            // number, so 404 becomes "404".
            response.ActionCode = success ? MiGSConstants.SuccessActionCode : ((int)momoResponse.ResponseCode).ToString();
            response.UniqueReferenceNumber = (string)body["auth_req_id"];
            response.Message = success ? null : (string)body["message"];
        }
    }
}
