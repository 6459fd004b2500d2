using System.Collections.Generic;

namespace Framework.Core
{
    /// <summary>A bank the middleware serves, as its Bank row describes it.</summary>
    public class BankCommunicator
    {
        public int BankId { get; set; }
        public string BankName { get; set; }
        public bool IsActive { get; set; }
        /// <summary>The hosts that take e-commerce card payments, in the order they are tried.</summary>
        public List<int> HostsOrderEcommerce { get; set; }

        public int Id
        {
            get { return BankId; }
        }
    }
}
