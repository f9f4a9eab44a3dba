/*
 * Sends a crash report for an exception to the web service and, when it differs from the current
 * server, also to a reserve crash-report address.
 */
using System;
using System.Diagnostics;
using Common.CoreStandard.Interfaces;
using Common.CoreStandard.Model;
using Xamarin.Forms;

namespace Common.CoreStandard.Helpers
{
    public static class CrashReportHelper
    {
        private static string _reserveUrl => Settings.CrashReportUrl;
        /// <summary>
        /// Returns whether the send to the default target succeeded; the reserve copy's outcome is
        /// ignored. With a debugger attached, or for reports whose stack trace mentions
        /// ContentDialog or SignalR in any case, it returns true without sending.
        /// </summary>
        public static bool SendReport(Exception exception)
        {
            if (Settings.IsLoggingEnabled)
            {
                LogHelper.WriteToLog("CrashReport", exception.Message, exception.StackTrace);
                AsyncHelpers.RunSync<string>(LogHelper.SaveInFile);
            }
            if (Debugger.IsAttached)
            {
                return true;
            }
            // On UWP the chain is followed to the innermost exception; elsewhere only while the
            // current exception has no stack trace.
            while ((Device.RuntimePlatform == Device.UWP || exception.StackTrace == null) && exception.InnerException != null)
            {
                exception = exception.InnerException;
            }

            var crashReportProvider = DependencyService.Get<ICrashReportProvider>();
            var report = crashReportProvider.CreateReport(exception);
            if (report.StackTrace.IndexOf("ContentDialog", StringComparison.OrdinalIgnoreCase) != -1 ||
                report.StackTrace.IndexOf("SignalR", StringComparison.OrdinalIgnoreCase) != -1)
            {
                return true;
            }
            bool isSentToBaseUrl = AsyncHelpers.RunSync(() => WebServiceHelper.ExecuteBool(
                activity: "CRASHREPORT.ADD",
                postData: new PostData<CrashReport>(report),
                executeParameters: new ExecuteParameters
                {
                    IsAnonymous = true
                }));

            // When the reserve address is already the active server, no second copy is sent;
            // otherwise the reserve is pinged first and gets a copy only on PingStatus.Success.
            if (Settings.Url == _reserveUrl)
            {
                return isSentToBaseUrl;
            }

            PingStatus pingStatus = AsyncHelpers.RunSync(() => ConnectionHelper.Ping(_reserveUrl));
            if (pingStatus == PingStatus.Success)
            {
                AsyncHelpers.RunSync(() => WebServiceHelper.ExecuteBool(
                    activity: "CRASHREPORT.ADD",
                    postData: new PostData<CrashReport>(report),
                    executeParameters: new ExecuteParameters
                    {
                        IsAnonymous = true,
                        CustomUrl = _reserveUrl
                    }));
            }

            return isSentToBaseUrl;
        }
    }
}
