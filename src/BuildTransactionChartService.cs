/*
 * Binds the generic chart service to its concrete request and response messages.
 */
using Common.Message.CubeMessages.PayLink;

namespace SOLRANEX.PayLinkManagement
{
    public class BuildTransactionChartService : BuildTransactionChartService<BuildTransactionChartReq, BuildTransactionChartRes>
    {
    }
}
