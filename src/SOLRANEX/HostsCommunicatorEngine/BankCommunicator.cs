using System.Collections.Generic;

namespace SOLRANEX.HostsCommunicatorEngine
{
    /// <summary>A bank the middleware serves, as its Bank row describes it.</summary>
    public class BankCommunicator
    {
        public int BankId { get; set; }
        public string BankName { get; set; }
        public bool IsActive { get; set; }
        public IEnumerable<int> HostsOrderEcommerce { get; set; }
    }
}
