/*
 * Holds the bank and host lists the process works with, loaded by Start from the Bank and Host
 * tables. Until Start runs, both factories are null, so any lookup throws. Each lookup scans its
 * list and returns the first match, or null when there is none.
 */
using Common.Constants;
using SOLRANEX.HostsCommunicatorEngine;
using SOLRANEX.DBHelper;
using System.Collections.Generic;
using System.Linq;

namespace Framework.Core
{
    /// <summary>The middleware server: the banks and the outside hosts it talks to, built from their tables at start.</summary>
    public class MWServer
    {
        public static MWServer Instance { get; } = new MWServer();

        public BankFactory BankFactory { get; private set; }

        public HostsFactory HostsFactory { get; private set; }

        /// <summary>
        /// Another name for HostsFactory; both return the same instance.
        /// </summary>
        public HostsFactory HostFactory
        {
            get { return HostsFactory; }
        }

        /// <summary>
        /// Each call replaces both lists with fresh reads from the tables.
        /// </summary>
        public void Start()
        {
            BankFactory = new BankFactory { BankList = DataAccess.Query<BankCommunicator>("select * from \"Bank\" order by \"BankId\"") };
            HostsFactory = new HostsFactory { HostsList = DataAccess.Query<HostsCommunicatorWithVariables>("select * from \"Host\" order by \"HostRefId\"") };
        }
    }

    public class BankFactory
    {
        public List<BankCommunicator> BankList { get; set; }

        public BankCommunicator GetBank(long? bankId)
        {
            return BankList.FirstOrDefault(b => b.BankId == bankId);
        }
    }

    public class HostsFactory
    {
        public List<HostsCommunicatorWithVariables> HostsList { get; set; }

        public HostsCommunicatorWithVariables GetHost(int hostRefId)
        {
            return HostsList.FirstOrDefault(h => h.HostRefId == hostRefId);
        }

        /// <summary>
        /// Hosts are loaded in HostRefId order, so when several share a format the one with the
        /// lowest HostRefId wins.
        /// </summary>
        public HostsCommunicatorWithVariables GetHostByMessageFormat(MessageFormat messageFormat)
        {
            return HostsList.FirstOrDefault(h => h.MessageFormat == messageFormat);
        }
    }
}
