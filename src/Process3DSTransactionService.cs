using Common.Constants;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message;
using Common.Message.CubeMessages.PayLink;
using Common.Message.IntegrationMessages.CubepayAutomationEngine;
using Common.Message.IntegrationMessages.Emv3DSecurity;
using Common.Message.TransactionMessages;
using Framework.Core;
using Framework.Definitions.Transform;
using SOLRANEX.Adapters.Requests;
using SOLRANEX.Adapters.Response;
using SOLRANEX.Adapters.Transaction;
using SOLRANEX.HostsCommunicatorEngine;
using SOLRANEX.Utilities;

namespace SOLRANEX.PayLinkManagement
{
    public class Process3DSTransactionService : Process3DSTransactionService<Process3DSTransactionReq, Process3DSTransactionRes>
    {
    }
}
