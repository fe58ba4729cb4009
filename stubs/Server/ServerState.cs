// Stand-in for the app's backend API server (the real one is not available): the state it keeps in memory.
// Handlers lock the ServerState object itself; readers on other threads should do the same.

namespace WelsaZa.Server
{
    public class Account
    {
        public string User;          // "prefix%email", exactly as sent at signup
        public string Salt;          // 64 hex
        public string Key;           // transfer key, 64 hex
        public string PublicKey;     // hex modulus from the public-key data_update item
        public HashSet<string> TrustedDevices = new HashSet<string>();
    }

    public class Item
    {
        public string Guid;          // lowercase hyphenated
        public string Data;
        public string Iv;            // own items: hex IV; pending incoming shares: the sender's user string
        public long Timestamp;       // sent back as update_date
        public int Csp;
        public string SharedBy;      // non-null while this is a pending incoming share
    }

    public static class ShareState
    {
        public const int Pending = 0, Accepted = 1, Rejected = 2, Unshared = 3, Exists = 4;
    }

    public class Share
    {
        public string Sender, Guid, Recipient;
        public int State;
        public int Csp;
    }

    public class ServerState
    {
        public const string PublicKeyGuid = "62198f3c-7d4c-48fa-93a6-468ce6034a73";

        // users are matched without regard to case (e-mail addresses); the stored strings are kept as first sent
        public Dictionary<string, Account> Accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        // user -> (guid -> item): one item per user and guid
        public Dictionary<string, Dictionary<string, Item>> Items = new Dictionary<string, Dictionary<string, Item>>(StringComparer.OrdinalIgnoreCase);
        public List<Share> Shares = new List<Share>();
        // user -> the last two-factor code sent and not yet used
        public Dictionary<string, string> TwoFactorCodes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        // e-mails (or full user strings) of the accounts with two-factor on; case-insensitive
        public HashSet<string> TwoFactorAccounts = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // users that asked for the extension links, in order
        public List<string> ExtensionLinkRequests = new List<string>();

        public bool HasTwoFactor(string user)
        {
            var at = user.IndexOf('%');
            return TwoFactorAccounts.Contains(user) || (at >= 0 && TwoFactorAccounts.Contains(user.Substring(at + 1)));
        }

        public Dictionary<string, Item> ItemsOf(string user)
        {
            if (!Items.TryGetValue(user, out var items))
                Items[user] = items = new Dictionary<string, Item>();
            return items;
        }
    }
}
