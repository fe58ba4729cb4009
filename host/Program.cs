// Does what the phone's head project does: points the app at its API, sets up the platform
// stand-ins, starts the app and shows the page on top, printing its visible texts (dialogs and
// toasts print themselves). With --lifecycle the app is then put to sleep and resumed.
// Settings: WELSAZA_API_URL (default http://127.0.0.1:5080/), and those of the stand-ins
// (WELSAZA_STORAGE_FILE, WELSAZA_DEVICE_ID, WELSAZA_OS, WELSAZA_PHONE_MODEL, WELSAZA_ALERT_ANSWER).
using System;
using System.Linq;
using System.Threading;
using WelsaZa.Constants;
using WelsaZa.Platform.Stubs;
using Xamarin.Forms;

ApiConstants.BaseAddress = Environment.GetEnvironmentVariable("WELSAZA_API_URL") ?? "http://127.0.0.1:5080/";
Console.WriteLine($"[host] API at {ApiConstants.BaseAddress}");

Phone.Setup();
var app = Phone.CreateApp();

Phone.WaitForPage<Page>();
// Pages load their data after they appear: give them a moment before reading the screen.
Thread.Sleep(TimeSpan.FromSeconds(1));
Console.WriteLine(Phone.Describe(Phone.TopPage));

if (args.Contains("--lifecycle"))
{
    Console.WriteLine("[host] sleep");
    app.SendSleep();
    Console.WriteLine("[host] resume");
    app.SendResume();
    Thread.Sleep(TimeSpan.FromSeconds(1));
    Console.WriteLine(Phone.Describe(Phone.TopPage));
}
return 0;
