/*
 * Starts the process-wide services when the web application starts, and stops the background parts
 * when it ends. These are the MW server, a Hangfire job server on in-memory storage, and a timer
 * that runs MoMoPayCallBackManager.Run every five seconds.
 */
using Framework.Core;
using Framework.Manager;
using Hangfire;
using Hangfire.InMemory;
using SOLRANEX.HostsCommunicatorEngine;
using System;
using System.Threading;
using System.Web;

namespace SOLRANEX.PayLinkManagement
{
    /// <summary>The class behind Global.asax: starts what the services expect to be running.</summary>
    public class Global : HttpApplication
    {
        /// <summary>
        /// These are static fields so the job server and the timer stay referenced for the
        /// application's lifetime and can be disposed in Application_End.
        /// </summary>
        private static BackgroundJobServer backgroundJobServer;
        private static Timer pendingRequestsTimer;

        protected void Application_Start(object sender, EventArgs e)
        {
            MWServer.Instance.Start();
            var cache = CacheManager.Instance;
            // Storage must be configured before the BackgroundJobServer is created. In-memory
            // storage keeps no jobs across restarts.
            GlobalConfiguration.Configuration.UseStorage(new InMemoryStorage());
            backgroundJobServer = new BackgroundJobServer();
            // The first run comes after five seconds, then one every five seconds.
            pendingRequestsTimer = new Timer(_ => MoMoPayCallBackManager.Run(), null, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(5));
        }

        protected void Application_End(object sender, EventArgs e)
        {
            // The null checks cover an application whose start failed before these were assigned.
            backgroundJobServer?.Dispose();
            pendingRequestsTimer?.Dispose();
        }
    }
}
