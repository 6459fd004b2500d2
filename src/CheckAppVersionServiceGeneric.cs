/*
 * Answers a mobile client whether a newer app version exists for its product, and whether it must
 * update. ValidateRequest checks the request and stores the product id from a request header in a
 * field. Execute then reads that field, so on one instance validation must come before execution.
 * Execute compares the client's version with the last stored one and always serializes the
 * response into InternalResponse, even after a failure. It then always writes a communication log.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message.CubeMessages.PayLink;
using Framework.Core;
using Newtonsoft.Json;
using SOLRANEX.DBHelper;
using System;
using System.Web;

namespace SOLRANEX.PayLinkManagement
{
    public class CheckAppVersionService<T, R> : CubeOperationBase<T, R> where T : CheckAppVersionReq, new() where R : CheckAppVersionRes, new()
    {
        /// <summary>
        /// Null until ValidateRequest reads the header; Execute uses whatever value the last
        /// validation on this instance stored.
        /// </summary>
        private string productId = null;

        public override bool AllowAnonymous
        {
            get
            {
                return true;
            }
        }

        protected override void ValidateRequest(T requestParameter)
        {
            if (requestParameter == null)
            {
                throw new SOLRANEXSystemException(MwServerConstants.InvalidRequest);
            }
            if (string.IsNullOrWhiteSpace(requestParameter.AppVersion))
            {
                throw new SOLRANEXSystemException(string.Format(MwServerConstants.RequestFieldsRequiredError, "AppVersion is not valid"));
            }
            // A missing or blank header rejects the request before any database lookup.
            productId = HttpContext.Current.Request.Headers[GenericConstants.ProductId];
            if (String.IsNullOrWhiteSpace(productId))
            {
                throw new SOLRANEXSystemException(string.Format(MwServerConstants.RequestFieldsRequiredError, "AppTheme is not valid"));
            }
        }

        protected override void BeforeExecute(T requestParameter, R responseParameter)
        {
            base.FillInternalRequest(requestParameter);
        }

        protected override void Execute(T requestParameter, R responseParameter)
        {
            try
            {
                var lastAppVersion = AppVersionDBHelper.GetLastAppVersion(productId);
                if (lastAppVersion != null)
                {
                    // Any difference counts as new, not only an older client: with last version
                    // "2.1", a request for "2.0" or "3.0" both set NewAppVersion. ForceUpdate then
                    // comes from the stored row of the client's own version and keeps its default
                    // when that version isn't found.
                    if (lastAppVersion != null && requestParameter.AppVersion != lastAppVersion.VersionNo)
                    {
                        responseParameter.NewAppVersion = true;
                        var requestedAppVersion = AppVersionDBHelper.GetAppVersionByVersion(requestParameter.AppVersion, productId);
                        if (requestedAppVersion != null)
                        {
                            responseParameter.ForceUpdate = requestedAppVersion.ForceUpdate;
                        }
                    }
                    else
                    {
                        responseParameter.NewAppVersion = false;
                        responseParameter.ForceUpdate = false;
                    }
                    responseParameter.Success = true;
                }
                InternalResponse = JsonConvert.SerializeObject(responseParameter);
            }
            catch (Exception)
            {
                InternalResponse = JsonConvert.SerializeObject(responseParameter);
            }
            finally
            {
                long generatedLogId = 0;
                SaveCommunicationLogsAndExceptionLogs(new CommunicationLog()
                {
                    RequestDateTime = DateTime.Now.ToString()
                }, out generatedLogId);
            }
        }
    }
}
