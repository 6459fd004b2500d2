using Common.Message.SupportTicketMessages;
using Framework.Core;
using Framework.Definitions;
using SOLRANEX.DBHelper;

namespace SOLRANEX.SupportTicketManagement
{
    /// <summary>Adds a message to a support ticket.</summary>
    public class SaveTicketMessage : CubeOperationBase<SaveTicketMessageReq, SaveTicketMessageRes>
    {
        protected override void Execute(SaveTicketMessageReq requestParameter, SaveTicketMessageRes responseParameter)
        {
            responseParameter.MerchantRequestMessageId = MerchantRequestMessageDBHelper.SaveMerchantRequestMessage(requestParameter.MerchantRequestMessage);
            responseParameter.Success = SuccessEnum.Success;
        }
    }
}
