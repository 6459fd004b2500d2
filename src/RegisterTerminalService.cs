/*
 * Closes the generic RegisterTerminalService base over the PayLink RegisterTerminalReq and
 * RegisterTerminalRes message types.
 */
namespace SOLRANEX.PayLinkManagement
{
    public class RegisterTerminalService : RegisterTerminalService<
        Common.Message.CubeMessages.PayLink.RegisterTerminalReq,
        Common.Message.CubeMessages.PayLink.RegisterTerminalRes>
    {
        /// <summary>
        /// Adds no setup beyond the base constructor.
        /// </summary>
        public RegisterTerminalService()
        {

        }
    }
}
