/*
 * Exposes the generic MTNQrGeneratorService closed over MtnQrGeneratorReq and MtnQrGeneratorRes,
 * so all of its behaviour comes from the generic class.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message.CubeMessages;
using Common.Message.CubeMessages.PayLink;
using Common.Message.IntegrationMessages;
using Framework.Core;
using Framework.Manager;
using SOLRANEX.Adapters;
using SOLRANEX.DBHelper;
using SOLRANEX.HostsCommunicatorEngine;

namespace SOLRANEX.PayLinkManagement
{
    public class MTNQrGeneratorService : MTNQrGeneratorService<MtnQrGeneratorReq, MtnQrGeneratorRes> { }
}
