// Stand-in for the app's backend API server (the real one is not available): runs it from the command line.
// Address: --urls <url>, else the environment variable WELSAZA_API_URL, else http://127.0.0.1:5080/.
// Two-factor accounts: the setting TwoFactorAccounts (environment variable or --TwoFactorAccounts a@b.c,c@d.e).

using WelsaZa.Server;

string url = null;
for (var i = 0; i < args.Length; i++)
{
    if (args[i] == "--urls" && i + 1 < args.Length) url = args[i + 1];
    else if (args[i].StartsWith("--urls=")) url = args[i].Substring("--urls=".Length);
}
url ??= Environment.GetEnvironmentVariable("WELSAZA_API_URL") ?? StandInServer.DefaultUrl;

var app = StandInServer.Build(url, null, args);
await app.StartAsync();
Console.WriteLine($"stand-in API server on {url}; two-factor accounts: {string.Join(", ", StandInServer.StateOf(app).TwoFactorAccounts)}");
await app.WaitForShutdownAsync();
