using System;
using System.Collections.Generic;
using System.Linq;

namespace SOLRANEX.HostsCommunicatorEngine
{
    /// <summary>A bank the middleware serves, as its Bank row describes it.</summary>
    public class BankCommunicator
    {
        public int BankId { get; set; }
        public string BankName { get; set; }
        public bool IsActive { get; set; }

        /// <summary>The bank's e-commerce hosts in the order they are tried, as a comma-separated list of HostRefIds.</summary>
        public string HostsOrderEcommerceIds { get; set; }

        public List<int> HostsOrderEcommerce
        {
            get { return (HostsOrderEcommerceIds ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList(); }
        }
    }
}
