/*
 * Defines an outgoing message derived from ExternalRequestBase. It carries an amount, an external
 * id and a payer message as strings, while currency, payer and payee note are untyped objects
 * whose shape the caller supplies.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message.IntegrationMessages;
using Framework.Core;
using Framework.Manager;
using Newtonsoft.Json;
using SOLRANEX.HostsCommunicatorEngine;
using SOLRANEX.Utilities;

namespace SOLRANEX.PayLinkManagement
{
  public class SendR2PReqMoMo : ExternalRequestBase
  {
    public string amount { get; set; }

    public object currency { get; set; }

    public string externalId { get; set; }

    public object payer { get; set; }

    public string payerMessage { get; set; }

    public object payeeNote { get; set; }
  }
}
