// Stand-in for the Microsoft.AppCenter packages (.Analytics, .Crashes), which the registry does not
// serve. There is no analytics service here: errors that would be reported go to standard error.
using System;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        public static void TrackError(Exception exception) => Console.Error.WriteLine($"[error] {exception}");
    }
}
