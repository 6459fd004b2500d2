/*
 * Binds the generic Process3DSTransactionService operation to the Process3DSTransactionReq and
 * Process3DSTransactionRes message types as a concrete class.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message;
using Common.Message.CubeMessages.PayLink;
using Framework.Core;
using SOLRANEX.HostsCommunicatorEngine;
using SOLRANEX.Utilities;

namespace SOLRANEX.PayLinkManagement
{
    public class Process3DSTransactionService : Process3DSTransactionService<Process3DSTransactionReq, Process3DSTransactionRes>
    {
    }
}
