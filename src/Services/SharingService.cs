/*
 * Shares password entries with other users and takes in entries that others shared with this user,
 * working over ApiService and keeping a sharing journal next to the stored data. An outgoing entry
 * is packed with a new AES key, and that key is RSA-encrypted with the recipient's public key.
 * Incoming items in SettingsService.DataReceived are picked out by their Iv prefix, unpacked with
 * the local RSA private key and offered for acceptance. The journal is one stored entry under
 * SharingJournalEntry.DefaultGuid: its By map records what this user did with received entries,
 * and its With map records per-recipient states of sent ones. Each journal change first reads the
 * journal afresh, then writes it back through DataService.UpdateData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using WelsaZa.Exceptions;
using WelsaZa.Helpers;
using WelsaZa.Models;
using WelsaZa.Models.JsonObjects;
using WelsaZa.Views;
using Xamarin.Forms;

namespace WelsaZa.Services
{
    public class SharingService
    {
        public SharingService(ApiService apiService, DataService dataService, CryptoService cryptoService,
            SettingsService settingsService, DialogsService dialogsService)
        {
            ApiService = apiService;
            DataService = dataService;
            CryptoService = cryptoService;
            SettingsService = settingsService;
            DialogsService = dialogsService;
        }

        private CryptoService CryptoService { get; }
        private SettingsService SettingsService { get; }
        private DataService DataService { get; }
        private ApiService ApiService { get; }
        private DialogsService DialogsService { get; }


        /// <summary>
        /// Возвращает список полученных ссылок
        /// </summary>
        public async Task<List<SharedPasswordEntry>> GetReceivedSharedPasswordEntries()
        {
            // The work runs in a task started with Task.Factory.StartNew, so deserialization and
            // decryption happen away from the caller. ConfigureAwait(true) resumes on the captured
            // context. Each early return below yields an empty list: no received data, unparsable
            // data, or no local private key to decrypt with.
            return await Task<List<SharedPasswordEntry>>.Factory.StartNew(() =>
            {
                var entries = new List<SharedPasswordEntry>();

                if (string.IsNullOrEmpty(SettingsService.DataReceived))
                {
                    return entries;
                }

                var data = JsonObject.DeserializeFromString<DataReceived>(SettingsService.DataReceived);
                if (data == null)
                {
                    return entries;
                }

                if (string.IsNullOrEmpty(SettingsService.RSAPrivateKey))
                {
                    return entries;
                }

                // Only items whose Iv starts with PlatformConstants.Prefix count as shares, and
                // for these Iv carries the sender identity. Items with a null Iv are skipped.
                var items = data.Data.Where(p => p.Iv != null && p.Iv.StartsWith(PlatformConstants.Prefix)).ToList();

                if (items.Count == 0)
                {
                    return entries;
                }

                // An item that fails to decrypt comes back null and is left out, so one bad item
                // does not hide the others.
                foreach (var item in items)
                {
                    var sharedPasswordEntry = ExtractReceivedSharedPasswordEntry(item);
                    if (sharedPasswordEntry != null)
                    {
                        entries.Add(sharedPasswordEntry);
                    }
                }

                return entries;
            }).ConfigureAwait(true);
        }


        /// <summary>
        /// Применить резульат работы страницы SharedPasswordsReceivedPage и вернуть актуальные данные
        /// </summary>
        public async Task<List<SharedPasswordEntry>> ApplyPasswordsReceivedStatus(
            Dictionary<Guid, ShareState> sharePasswordsStatus)
        {
            // The server payload uses the Guid as text for each key and the enum's integer value
            // as text for each state.
            var dict = sharePasswordsStatus.ToDictionary(s => s.Key.ToString(), s => ((int) s.Value).ToString());

            await ApiService.UpdateSharedPasswordsState(new UpdateSharedPasswordsStateSent
            {
                User = SettingsService.User.ToString(),
                Key = SettingsService.TransferKey,
                Data = dict
            });

            var updateSharePasswords = new List<BaseEntry>();

            // Подтверждаем принятые
            var acceptedEntries = (
                    await GetReceivedSharedPasswordEntries()
                )
                .Where(s => sharePasswordsStatus.Any(a => a.Key == s.Guid && a.Value == ShareState.Accepted))
                .ToList();

            // Accepted entries keep the Action Normal set by ExtractReceivedSharedPasswordEntry,
            // which is what ToJournal reads to record them as accepted. Only ids that still
            // decrypt from the received list are included.
            updateSharePasswords.AddRange(acceptedEntries);

            // Помечаем записи на удаление
            var deletedEntries = sharePasswordsStatus
                .Where(s => s.Value == ShareState.Rejected)
                .Select(s => BaseEntry.MakeDeleted(BaseType.Password, s.Key))
                .ToList();
            // Rejected ids become deleted password markers even if they no longer decrypt. States
            // other than Accepted and Rejected only reach the server.
            updateSharePasswords.AddRange(deletedEntries);

            // Журнал
            var journal = await ToJournal(updateSharePasswords);
            // Example: {A: Accepted, B: Rejected} gives [entry A, deleted B, journal], where
            // journal.By[A] is Accepted with A's sender and journal.By[B] is Rejected.
            updateSharePasswords.Add(journal);

            await DataService.UpdateData(updateSharePasswords, "", "");

            // Data is reloaded after the save, and the received list is then built again so the
            // caller gets the current state.
            await DataService.GetData();

            return await GetReceivedSharedPasswordEntries();
        }

        /// <summary>
        /// Проверка доступности полученных по правам доступа записей
        /// </summary>
        public async Task CheckAvailabilitySharedPasswords()
        {
            // не выводим страницу, если нет значений
            if ((await GetReceivedSharedPasswordEntries()).Count == 0)
            {
                return;
            }

            // The page is pushed only when at least one received entry decrypts.
            await Application.Current.MainPage.Navigation.PushAsync(new SharedPasswordsReceivedPage());
        }

        /// <summary>
        /// Преобразует ссылку в запись
        /// </summary>
        private SharedPasswordEntry ExtractReceivedSharedPasswordEntry(DataReceived.Item item)
        {
            // The sender identity comes from item.Iv. Unpack rebuilds the IV from it in the same
            // way the sender built it in EncryptPassword.
            var decryptedPasswordEntry =
                Unpack<SharedPasswordEntry>(item.Data, SettingsService.RSAPrivateKey, new User(item.Iv));

            if (decryptedPasswordEntry == null)
            {
                return null;
            }

            // Values from the transport item override anything in the decrypted JSON, so Guid,
            // sender and the see-password permission come from the item. Action Normal is what
            // later marks the entry as accepted in ToJournal.
            decryptedPasswordEntry.SenderEmail = new User(item.Iv).Email;
            decryptedPasswordEntry.Guid = item.Guid;
            decryptedPasswordEntry.Type = DirItemType.Item;
            decryptedPasswordEntry.Action = BaseAction.Normal;
            decryptedPasswordEntry.CanSeePassword = item.CanSeePassword;

            return decryptedPasswordEntry;
        }


        /// <summary>
        /// Получить записб журнала шаринга
        /// </summary>
        public async Task<SharingJournalEntry> GetSharingJournalEntry()
        {
            // The timestamp is fetched before any check so that every fallback can build a default
            // journal with it. This server call is made even when a stored journal exists.
            var timestamp = await ApiService.GetTimestampSec().ConfigureAwait(true);

            return await Task.Factory.StartNew(() =>
            {
                // With no received data there is no journal yet, so a new default journal is
                // returned, as when it is absent below.
                if (string.IsNullOrEmpty(SettingsService.DataReceived))
                {
                    return SharingJournalEntry.MakeDefault(timestamp);
                }

                var data = JsonObject.DeserializeFromString<DataReceived>(SettingsService.DataReceived);
                if (data == null)
                {
                    return SharingJournalEntry.MakeDefault(timestamp);
                }


                // The journal is found by its fixed Guid among all received items.
                var item = data.Data.FirstOrDefault(p => p.Guid == SharingJournalEntry.DefaultGuid);

                if (item == null)
                {
                    return SharingJournalEntry.MakeDefault(timestamp);
                }

                // The journal is decrypted with the user's own CryptoKey, not the RSA key. An item
                // without an Iv uses the DecryptIt overload that takes no IV.
                var json = string.IsNullOrEmpty(item.Iv)
                    ? CryptoService.DecryptIt(item.Data, SettingsService.CryptoKey)
                    : CryptoService.DecryptIt(item.Data, SettingsService.CryptoKey, item.Iv);

                // An empty decryption result is handled like a missing journal.
                if (string.IsNullOrEmpty(json))
                {
                    return SharingJournalEntry.MakeDefault(timestamp);
                }

                // A stored journal is returned as parsed, without the fresh timestamp.
                return new EntryWrapper<SharingJournalEntry>(json).Data;
            }).ConfigureAwait(true);
        }

        /// <summary>
        /// Возвращает запись журнала шаринга
        /// </summary>
        public async Task<SharingJournalEntry.ReceiverState> GetSharedStatusBy(Guid id)
        {
            var journal = await GetSharingJournalEntry().ConfigureAwait(true);
            // Looks up this user's recorded action for the received entry id in the By map.
            return journal.By.GetOrDefault(id);
        }

        /// <summary>
        /// Возвращает статус доступа
        /// </summary>
        public async Task<List<string>> GetSharedStatusWith(Guid id)
        {
            // При обращении к элементу в памяти через фильтр данные по ссылкам не заполняются
            var entry = await DataService.GetPasswordEntryByGuid(id);
            if (entry == null)
            {
                throw new Exception("Password not found");
            }

            // The recipient list is read from the stored password entry, not from the journal.
            return entry.Recipients; // журнал больше не используется
        }


        public async Task SharePassword(User recipientUser, Guid id, bool showPassword)
        {
            // The key is fetched first, so an unregistered recipient stops the share with
            // UserNotRegisteredException before the entry is touched.
            var sharingPublicKey = await GetSharingPublicKey(recipientUser);

            var passwordEntry = await DataService.GetPasswordEntryByGuid(id);
            if (passwordEntry == null)
            {
                throw new Exception("Internal error");
            }

            // The recipients are copied and then cleared, so the entry packed for the recipient
            // carries no recipient list. The copy is put back after the server call.
            var recipients = new List<string>(passwordEntry.Recipients);
            passwordEntry.Recipients.Clear();
            // CSP is sent as 1 when the recipient may see the password, otherwise 0.
            await ApiService.SharePassword(new SharePasswordSent
            {
                User = SettingsService.User.ToString(),
                Key = SettingsService.TransferKey,
                CSP = showPassword ? 1 : 0,
                Message = "",
                Data = new List<SharePasswordItemSent>
                {
                    new SharePasswordItemSent
                    {
                        Id = id,
                        Recipient = recipientUser.ToString(), // строковый вариант юзера
                        Data = Pack(passwordEntry, sharingPublicKey)
                    }
                }
            });

            // помечаем, как отправленной записи
            await UpdateSharedPasswordState(id, recipientUser, ShareState.Pending);
            
            // The recipient is added only once, compared by User.ToString(), so sharing again with
            // the same user leaves a single entry.
            passwordEntry.Recipients = recipients;
            if (!passwordEntry.Recipients.Any(s => s == recipientUser.ToString()))
            {
                passwordEntry.Recipients.Add(recipientUser.ToString());
            }

            // Saves the password entry. The journal was already saved separately by
            // UpdateSharedPasswordState.
            await DataService.UpdateData(new List<BaseEntry> {passwordEntry});
        }

        public async Task CancelSharePassword(User recipientUser, Guid id)
        {
            await ApiService.CancelSharePassword(new CancelSharePasswordSent
            {
                User = SettingsService.User.ToString(),
                Key = SettingsService.TransferKey,
                Data = new List<CancelSharePasswordItemSent>
                {
                    new CancelSharePasswordItemSent
                    {
                        Id = id,
                        Recipient = recipientUser.ToString()
                    }
                }
            });

            // The Unshared state is saved to the journal first. The journal is then read again
            // below, so that saved state is the base for the next change.
            await UpdateSharedPasswordState(id, recipientUser, ShareState.Unshared);

            var updateSharePasswords = new List<BaseEntry>();

            var passwordEntry = await DataService.GetPasswordEntryByGuid(id);
            if (passwordEntry != null)
            {
                passwordEntry.Recipients.Remove(recipientUser.ToString());
                updateSharePasswords.Add(passwordEntry);
            }

            var journalEntry = await GetSharingJournalEntry();
            // Removing the id drops the whole With list for this entry, for every recipient and
            // not only this one.
            journalEntry.With.Remove(id);
            updateSharePasswords.Add(journalEntry);

            // Saves the updated password entry, if it was found, together with the journal.
            await DataService.UpdateData(updateSharePasswords);
        }

        public async Task<List<SharedPasswordState>> GetEmailsForSharedPassword(Guid id)
        {
            var retSharedPasswordStates = new List<SharedPasswordState>();

            // Data is refreshed first so that the recipient list is current.
            await DataService.GetData();

            // При обращении к элементу в памяти через фильтр данные по ссылкам не заполняются
            var entry = await DataService.GetPasswordEntryByGuid(id);
            if (entry == null)
            {
                return retSharedPasswordStates;
            }

            var recipients = entry.Recipients;

            if (recipients == null || recipients.Count == 0)
            {
                return retSharedPasswordStates;
            }

            // One id is sent with all its recipients, and the reply holds one state per position.
            var sharedPasswordsState = await ApiService.GetSharedPasswordsState(new SharedPasswordsStateSent
            {
                User = SettingsService.User.ToString(),
                Key = SettingsService.TransferKey,
                Data = new List<Guid> {id},
                Emails = recipients
            });
            
            // States are paired with recipients by index and stop at the shorter list. With 3
            // recipients and 2 states there are 2 results; with 1 recipient and 3 states there is
            // 1.
            for (var i = 0; i < sharedPasswordsState.Data.Count; i++)
            {
                if (i >= recipients.Count) break;

                retSharedPasswordStates.Add(new SharedPasswordState
                {
                    Email = new User(recipients[i]).Email,
                    State = (ShareState) sharedPasswordsState.Data[i]
                });
            }

            return retSharedPasswordStates;
        }

        private async Task UpdateSharedPasswordState(Guid id, User recipient, ShareState status)
        {
            var journalEntry = await GetSharingJournalEntry();
            // A new list is started when the id has no entry yet.
            var senderList = journalEntry.With.GetOrDefault(id) ?? new List<SharingJournalEntry.SenderState>();
            // Any earlier state for the same recipient is removed, comparing both sides after
            // normalizing through User. This leaves each recipient with one state per id, the
            // latest.
            senderList.RemoveAll(s => new User(s.User).ToString() == recipient.ToString());
            senderList.Add(new SharingJournalEntry.SenderState
            {
                User = recipient.ToString(),
                State = (int) status
            });
            // Only the journal is saved, and it is saved right away.
            journalEntry.With[id] = senderList;

            await DataService.UpdateData(new List<BaseEntry> {journalEntry});
        }

        /// <summary>
        /// Возвращает открытый ключ для передачи данных
        /// </summary>
        private async Task<string> GetSharingPublicKey(User recipientUser)
        {
            try
            {
                var res = await ApiService.GetSharingPublicKey(new SharingPublicKeySent
                {
                    User = SettingsService.User.ToString(),
                    Key = SettingsService.TransferKey,
                    TargetUsersList = new List<string> {recipientUser.ToString()}
                });
                
                // A reply that holds no key for the recipient also throws here and ends up in the
                // catch below.
                return res.Data[recipientUser.ToString()];
            }
            catch
            {
                // Every failure, whether a network error or a missing key, reaches the caller as
                // UserNotRegisteredException, and the original exception is dropped.
                throw new UserNotRegisteredException();
            }
        }

        /// <summary>
        /// Добавляет записи в журнал шаринга
        /// </summary>
        private async Task<SharingJournalEntry> ToJournal(List<BaseEntry> entries)
        {
            // An existing By record with the same Guid is overwritten.
            var journal = await GetSharingJournalEntry();

            foreach (var entry in entries)
            {
                // принят
                if (entry.Action == BaseAction.Normal)
                {
                    // Entries with Action Normal are cast to SharedPasswordEntry, so only entries
                    // built by ExtractReceivedSharedPasswordEntry should arrive here with that
                    // Action.
                    var sharedPasswordEntry = (SharedPasswordEntry) entry;
                    journal.By[entry.Guid] = new SharingJournalEntry.ReceiverState
                    {
                        AllowSeePwd = sharedPasswordEntry.CanSeePassword,
                        UpdateDate = await ApiService.GetTimestampSec(),
                        Time = await ApiService.GetTimestampSec(),
                        State = (int) ShareState.Accepted,
                        User = new User(sharedPasswordEntry.SenderEmail).ToString()
                    };
                }
                // не принят - удален
                else if (entry.Action == BaseAction.Deleted)
                {
                    // A rejection records no sender and no see-password flag. Actions other than
                    // Normal and Deleted are ignored, and each timestamp is a separate server
                    // call.
                    journal.By[entry.Guid] = new SharingJournalEntry.ReceiverState
                    {
                        UpdateDate = await ApiService.GetTimestampSec(),
                        Time = await ApiService.GetTimestampSec(),
                        State = (int) ShareState.Rejected
                    };
                }
            }

            return journal;
        }

        private T Unpack<T>(string data, string privateKey, User sender)
            where T : PasswordEntry, new()
        {
            try
            {
                // The layout matches Pack: a 24-character header, then 256 characters of
                // RSA-encrypted AES key, then the AES-encrypted entry JSON from index 280 onward.
                var decryptedKey = CryptoService.DecryptRSA(data.Substring(24, 256), privateKey);

                var iv = CryptoService.GenerateIv(sender);
                var json = CryptoService.DecryptIt(data.Substring(280), decryptedKey, iv);
                return new T().PopulateFromJson<T>(json);
            }
            catch (Exception ex)
            {
                // Any failure, including a string too short for the offsets, is reported to
                // analytics and yields null, which callers skip.
                ex.ReportToAnalytics();
                return null;
            }
        }

        private string Pack(PasswordEntry passwordEntry, string publicKey)
        {
            // A new random AES key is made for each share, so each recipient's copy has its own
            // key.
            var cryptKey = CryptoService.CreateRandomAes();

            var encryptedKey = CryptoService.EncryptRSA(cryptKey, publicKey);
            var passwordForRecipient = EncryptPassword(passwordEntry, cryptKey);
            // The fixed 24-character header comes first. Unpack skips exactly 24 characters, so
            // this prefix and the offsets there must stay in step.
            return "000000020000040000010001" + encryptedKey + passwordForRecipient;
        }

        private string EncryptPassword(PasswordEntry passwordEntry, string cryptKey)
        {
            // The IV is derived from the current user, who is the sender. The recipient rebuilds
            // the same IV from the sender identity carried in Iv.
            var iv = CryptoService.GenerateIv(SettingsService.User);
            return CryptoService.EncryptIt(passwordEntry.ToJson(), cryptKey, iv);
        }
    }
}
