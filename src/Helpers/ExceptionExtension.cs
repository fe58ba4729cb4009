/*
 * Sends any exception to App Center Crashes as a handled error, without rethrowing it.
 */
using System;
using Microsoft.AppCenter.Crashes;

namespace WelsaZa.Helpers
{
    public static class ExceptionExtension
    {
        public static void ReportToAnalytics(this Exception e)
        {
            Crashes.TrackError(e);
        }
    }
}
