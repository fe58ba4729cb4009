/*
 * Keeps the user's encrypted vault entries in step with a remote API. GetData downloads every
 * item, stores the raw response JSON in SettingsService.DataReceived, decrypts each item into a
 * typed entry through ParseItem, and fills RowItemsService with list rows. Writes go through
 * UpdateData, which stamps times, wraps each entry as JSON, encrypts it with a fresh IV and
 * uploads the batch. The getters re-read the stored DataReceived string, so they return null or
 * empty results until GetData has stored a response. Deletions upload a marker entry; ParseItem
 * drops entries whose Action is Deleted.
 */
using WelsaZa.Helpers;
using WelsaZa.Models;
using WelsaZa.Models.JsonObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace WelsaZa.Services
{
	/// <summary>
	/// Holds no state of its own beyond the five injected services; the shared state the methods
	/// rely on is the DataReceived string kept in SettingsService.
	/// </summary>
	public class DataService
	{
		public DataService(RowItemsService rowItemsService, ApiService apiService, CryptoService cryptoService, SettingsService settingsService, StorageService storageService)
		{
			RowItemsService = rowItemsService;
			ApiService = apiService;
			CryptoService = cryptoService;
			SettingsService = settingsService;
			StorageService = storageService;
		}

		/// <summary>
		/// Created comes from ApiService.GetTimestampSec rather than the device clock;
		/// UpdatePassword below leaves Created as it was.
		/// </summary>
		public async Task CreatePassword(PasswordEntry passwordEntry)
		{
			passwordEntry.Created = await ApiService.GetTimestampSec().ConfigureAwait(true);
			passwordEntry.Type = BaseType.Password;
			passwordEntry.Action = BaseAction.Normal;
			await UpdateData(new List<PasswordEntry> { passwordEntry }).ConfigureAwait(true);
		}

		public async Task UpdatePassword(PasswordEntry passwordEntry)
		{
			passwordEntry.Type = BaseType.Password;
			passwordEntry.Action = BaseAction.Normal;
			await UpdateData(new List<PasswordEntry> { passwordEntry }).ConfigureAwait(true);
		}

		/// <summary>
		/// Cnt is incremented on the caller's object, and GetData later copies it into the password
		/// row's Cnt.
		/// </summary>
		public async Task UpdatePasswordUsed(PasswordEntry passwordEntry)
		{
			passwordEntry.LastUsed = await ApiService.GetTimestampSec().ConfigureAwait(true);
			passwordEntry.Cnt++;
			passwordEntry.Type = BaseType.Password;
			passwordEntry.Action = BaseAction.Normal;
			await UpdateData(new List<PasswordEntry> { passwordEntry });
		}

		/// <summary>
		/// Unlike UpdatePassword, this overwrites Created on every save; Created and LastUsed come
		/// from two separate timestamp calls, so they can differ if a second passes between them.
		/// </summary>
		public async Task UpdateCreditCard(CreditCardEntry creditCardEntry)
		{
			creditCardEntry.Created = await ApiService.GetTimestampSec().ConfigureAwait(true);
			creditCardEntry.LastUsed = await ApiService.GetTimestampSec().ConfigureAwait(true);
			creditCardEntry.Type = BaseType.CreditCard;
			creditCardEntry.Action = BaseAction.Normal;
			await UpdateData(new List<CreditCardEntry> { creditCardEntry });
		}

		public async Task UpdateBankAccount(BankAccountEntry bankAccountEntry)
		{
			bankAccountEntry.Created = await ApiService.GetTimestampSec().ConfigureAwait(true);
			bankAccountEntry.LastUsed = await ApiService.GetTimestampSec().ConfigureAwait(true);
			bankAccountEntry.Type = BaseType.BankAccount;
			bankAccountEntry.Action = BaseAction.Normal;
			await UpdateData(new List<BankAccountEntry> { bankAccountEntry }).ConfigureAwait(true);
		}

		public async Task UpdatePersonalIDs(PersonalIDsEntry personalIDsEntry)
		{
			personalIDsEntry.Created = await ApiService.GetTimestampSec().ConfigureAwait(true);
			personalIDsEntry.LastUsed = await ApiService.GetTimestampSec().ConfigureAwait(true);
			personalIDsEntry.Type = BaseType.PersonalIDs;
			personalIDsEntry.Action = BaseAction.Normal;
			await UpdateData(new List<PersonalIDsEntry> { personalIDsEntry }).ConfigureAwait(true);
		}

		/// <summary>
		/// Each Delete method uploads a new entry built by MakeDeleted with only the type and the
		/// original Guid; when read back, ParseItem returns null for it because its Action is
		/// Deleted, so it drops out of rows and lists.
		/// </summary>
		public async Task DeletePassword(PasswordEntry passwordEntry)
		{
			await UpdateData(new List<BaseEntry> { BaseEntry.MakeDeleted(BaseType.Password, passwordEntry.Guid) }).ConfigureAwait(true);
		}

		public async Task DeleteCreditCard(CreditCardEntry creditCardEntry)
		{
			await UpdateData(new List<BaseEntry> { BaseEntry.MakeDeleted(BaseType.CreditCard, creditCardEntry.Guid) }).ConfigureAwait(true);
		}

		public async Task DeleteBankAccount(BankAccountEntry bankAccountEntry)
		{
			await UpdateData(new List<BaseEntry> { BaseEntry.MakeDeleted(BaseType.BankAccount, bankAccountEntry.Guid) }).ConfigureAwait(true);
		}

		public async Task DeletePersonalIDs(PersonalIDsEntry personalIDsEntry)
		{
			await UpdateData(new List<BaseEntry> { BaseEntry.MakeDeleted(BaseType.PersonalIDs, personalIDsEntry.Guid) }).ConfigureAwait(true);
		}

		/// <summary>
		/// Decrypts every stored item with the current SettingsService.CryptoKey through ParseItem,
		/// then re-encrypts the results with CryptoKey and sends transferKey as the new key. Items
		/// ParseItem skips (deleted, unreadable, filtered by IV prefix, or of an unknown type) are
		/// not re-uploaded. It relies on GetData having filled DataReceived.
		/// </summary>
		public async Task ReencryptDataItems(string CryptoKey, string transferKey)
		{
			var DataReceivedObject = JsonObject.DeserializeFromString<DataReceived>(SettingsService.DataReceived);

			List<BaseEntry> entriesList = new List<BaseEntry>();
			foreach (var item in DataReceivedObject.Data)
			{
				var entry = await ParseItem(item).ConfigureAwait(true);
				if (entry != null)
				{
					entriesList.Add(entry);
				}
			}

			// A non-empty transferKey makes UpdateData send a DataUpdatePasswordSent instead of a
			// plain update.
			await UpdateData<BaseEntry>(entriesList, CryptoKey, transferKey).ConfigureAwait(true);
		}

		public async Task GetData()
		{
			// Counters are reset to zero before loading, so the UI shows 0 while the fetch runs.
			MessagingCenter.Send(Application.Current, "UpdatePasswordsCounter", 0);
			MessagingCenter.Send(Application.Current, "UpdateWalletCounter", 0);

			// Clearing the stored data and the row cache first means the getters return null or
			// empty during the fetch, and stay that way if the fetch throws.
			SettingsService.DataReceived = string.Empty;
			RowItemsService.ClearItemsCache();

			DataReceived DataReceivedObject;
			// With the dev cache on, the first run fetches and stores the serialized response in
			// DevDataCache; later runs rebuild it from that string with no network call until
			// DevDataCache is emptied.
			if (StorageService.DevCacheEnabled)
			{
				if (string.IsNullOrEmpty(StorageService.DevDataCache))
				{
					DataReceivedObject = await ApiService.GetData(new DataSent { User = SettingsService.User.ToString(), Key = SettingsService.TransferKey, Timestamp = 0 }).ConfigureAwait(true);
					StorageService.DevDataCache = DataReceivedObject.SerializeToString();
				}
				else
				{
					DataReceivedObject = new DataReceived().PopulateFromJson(StorageService.DevDataCache);
				}
			}
			else
			{
				DataReceivedObject = await ApiService.GetData(new DataSent { User = SettingsService.User.ToString(), Key = SettingsService.TransferKey, Timestamp = 0 }).ConfigureAwait(true);
			}

			// This JSON string is what every getter and ReencryptDataItems deserialize later.
			SettingsService.DataReceived = DataReceivedObject.SerializeToString();


			// Items are decrypted one at a time; null results (deleted, unreadable or unknown) are
			// skipped.
			foreach (var item in DataReceivedObject.Data)
			{
				var entry = await ParseItem(item).ConfigureAwait(true);


				if (entry != null)
				{
					if (entry is PasswordEntry passwordEntry)
					{
						// Only password rows carry Cnt and Created; the image URL is built with
						// SetSize(40).ToUrl().
						var row = new RowItem { Guid = passwordEntry.Guid, Title = passwordEntry.Title, ImageUrl = passwordEntry.Image.SetSize(40).ToUrl(), Visible = true, ItemType = RowItemType.Password, Cnt = passwordEntry.Cnt, Created = passwordEntry.Created };
						RowItemsService.AddRowItem(row.Guid, row);
					}
					else if (entry is CreditCardEntry creditCardEntry)
					{
						// The card image name comes from CardTypeInt, e.g. 2 gives "wallet_2.png".
						var row = new RowItem { Guid = creditCardEntry.Guid, Title = creditCardEntry.Title, ImageUrl = $"wallet_{creditCardEntry.CardTypeInt}.png", Visible = true, ItemType = RowItemType.CreditCard };
						RowItemsService.AddRowItem(row.Guid, row);
					}
					else if (entry is UserSettingsEntry userSettingsEntry)
					{
						// The settings entry produces no row; only its PrivateKey is kept, in
						// SettingsService.RSAPrivateKey.
						SettingsService.RSAPrivateKey = userSettingsEntry.PrivateKey;
					}
					else if (entry is BankAccountEntry bankAccountEntry)
					{
						// Bank rows use BankName as the title.
						var row = new RowItem { Guid = bankAccountEntry.Guid, Title = bankAccountEntry.BankName, ImageUrl = bankAccountEntry.Image, Visible = true, ItemType = RowItemType.BankAccount };
						RowItemsService.AddRowItem(row.Guid, row);
					}
					else if (entry is PersonalIDsEntry personalIDsEntry)
					{
						var row = new RowItem { Guid = personalIDsEntry.Guid, Title = personalIDsEntry.Title, ImageUrl = personalIDsEntry.Image, Visible = true, ItemType = RowItemType.PersonalIDs };
						RowItemsService.AddRowItem(row.Guid, row);
					}
				}
			}
			// Counts are sent only after every row has been added.
			MessagingCenter.Send(Application.Current, "UpdatePasswordsCounter", RowItemsService.GetPasswordsCount());
			MessagingCenter.Send(Application.Current, "UpdateWalletCounter", RowItemsService.GetWalletItemsCount());
		}

		/// <summary>
		/// Empty cryptoKey means SettingsService.CryptoKey is used; empty transferKey selects the
		/// plain update request instead of the key-change request.
		/// </summary>
		public async Task UpdateData<T>(List<T> entries, string cryptoKey="", string transferKey="") where T : BaseEntry
		{
			// Each entry's Time is set on the caller's object by its own timestamp call.
			foreach (var e in entries)
			{
				e.Time = await ApiService.GetTimestampSec().ConfigureAwait(true);
			}

			// One timestamp is shared by every DataUpdateItem in the batch.
			var timestamp = await ApiService.GetTimestampSec().ConfigureAwait(true);

			var DataList = entries.Select(e =>
			{
				// Every entry is wrapped as EntryWrapper<BaseEntry>, and the item's Guid is read
				// from the wrapper.
				var entryWrapper = new EntryWrapper<BaseEntry>(e);

				var writer = new System.IO.StringWriter();
				var serializer = new Newtonsoft.Json.JsonSerializer();
				serializer.Serialize(writer, entryWrapper);
				var entryWrapperSerialized = writer.ToString();

				// A fresh IV from GenerateRandomHex(16) per item is stored beside the ciphertext
				// so ParseItem and the getters can pass it back to DecryptIt.
				var iv = CryptoService.GenerateRandomHex(16);

				return new DataUpdateItem
				{
					Guid = entryWrapper.Guid,
					Timestamp = timestamp,
					Data = CryptoService.EncryptIt(entryWrapperSerialized, string.IsNullOrEmpty(cryptoKey) ? SettingsService.CryptoKey : cryptoKey, iv),
					Iv = iv
				};
			}).ToList();

			// An empty input list sends no request, though the timestamp calls above have already
			// run.
			if (DataList.Count == 0)
				return;

			if (string.IsNullOrEmpty(transferKey))
			{
				var dataUpdateRequest = new DataUpdateSent
				{
					User = SettingsService.User.ToString(),
					Key = SettingsService.TransferKey,
					DataList = DataList
				};

				await ApiService.UpdateData(dataUpdateRequest).ConfigureAwait(true);
			}
			else
			{
				// Key carries the current transfer key and NewKey the replacement.
				var dataUpdatePasswordRequest = new DataUpdatePasswordSent()
				{
					User = SettingsService.User.ToString(),
					Key = SettingsService.TransferKey,
					NewKey = transferKey,
					DataList = DataList
				};

				await ApiService.UpdateData(dataUpdatePasswordRequest).ConfigureAwait(true);
			}
		}

		/// <summary>
		/// Bypasses UpdateData: Data is the PublicKey string as given, with no EntryWrapper and no
		/// CryptoService call, and Iv is the literal "0".
		/// </summary>
		public async Task UpdatePublicKey(PublicKeyEntry publicKeyEntry)
		{
			var timestamp = await ApiService.GetTimestampSec();
			var dataUpdateRequest = new DataUpdateSent
			{
				User = SettingsService.User.ToString(),
				Key = SettingsService.TransferKey,
				DataList = new List<DataUpdateItem> { new DataUpdateItem { Timestamp = timestamp, Iv = "0", Guid = publicKeyEntry.Guid, Data = publicKeyEntry.PublicKey } }
			};

			await ApiService.UpdateData(dataUpdateRequest);
		}

		/// <summary>
		/// Runs on a task from Task.Factory and returns null for any item it cannot or should not
		/// turn into an entry. It deserializes twice: first as BaseEntry to read Type and Action,
		/// then again as the concrete type chosen by Type. Types outside the five listed return
		/// null. Only the deserialization is inside the try, so a failure there returns null.
		/// </summary>
		private async Task<BaseEntry> ParseItem(DataReceived.Item item)
		{
			return await Task<BaseEntry>.Factory.StartNew(() =>
			{
				if (string.IsNullOrEmpty(item.Iv)) { return null; }

				// Items whose IV starts with one of these prefixes are skipped before any
				// decryption.
				if (item.Iv.StartsWith("pp") || item.Iv.StartsWith("pel") || item.Iv.StartsWith("adw"))
				{
					return null;
				}

				var decrypted = string.IsNullOrEmpty(item.Iv) ? CryptoService.DecryptIt(item.Data, SettingsService.CryptoKey) : CryptoService.DecryptIt(item.Data, SettingsService.CryptoKey, item.Iv);
				if (string.IsNullOrEmpty(decrypted)) { return null; }

				try
				{
					// The first pass reads only the shared base fields needed to pick the concrete
					// type.
					var baseEntry = new EntryWrapper<BaseEntry>(decrypted).Data;
					if (baseEntry == null || baseEntry.Action == BaseAction.Deleted) { return null; }

					if (baseEntry.Type == BaseType.Password)
					{
						return new EntryWrapper<PasswordEntry>(decrypted).Data;
					}
					else if (baseEntry.Type == BaseType.CreditCard)
					{
						return new EntryWrapper<CreditCardEntry>(decrypted).Data;
					}
					else if (baseEntry.Type == BaseType.SettingsUser)
					{
						return new EntryWrapper<UserSettingsEntry>(decrypted).Data;
					}
					else if (baseEntry.Type == BaseType.BankAccount)
					{
						return new EntryWrapper<BankAccountEntry>(decrypted).Data;
					}
					else if (baseEntry.Type == BaseType.PersonalIDs)
					{
						return new EntryWrapper<PersonalIDsEntry>(decrypted).Data;
					}
				}
				catch
				{
					return null;
				}

				return null;
			}).ConfigureAwait(true);
		}

		/// <summary>
		/// Finds the raw item by Guid in the stored JSON and decrypts it directly, without
		/// ParseItem, so no type, prefix or Action check is applied. Returns null when nothing is
		/// stored, no item matches, or decryption yields an empty string.
		/// </summary>
		public async Task<PasswordEntry> GetPasswordEntryByGuid(Guid guid)
		{
			return await Task.Factory.StartNew(() =>
			{
				if (string.IsNullOrEmpty(SettingsService.DataReceived)) { return null; }
				var DataReceivedObject = JsonObject.DeserializeFromString<DataReceived>(SettingsService.DataReceived);
				if (DataReceivedObject == null) { return null; }

				var item = DataReceivedObject.Data.FirstOrDefault(p => p.Guid == guid);
				if (item == null) { return null; }

				var decrypted = string.IsNullOrEmpty(item.Iv) ? CryptoService.DecryptIt(item.Data, SettingsService.CryptoKey) : CryptoService.DecryptIt(item.Data, SettingsService.CryptoKey, item.Iv);

				if (string.IsNullOrEmpty(decrypted)) { return null; }

				return new EntryWrapper<PasswordEntry>(decrypted).Data;
			}).ConfigureAwait(true);
		}

		/// <summary>
		/// Uses ParseItem, so deleted and unparsable items are excluded; returns an empty list when
		/// nothing is stored.
		/// </summary>
		public async Task<List<PasswordEntry>> GetPasswordEntries()
		{
			var passwordsEntries = new List<PasswordEntry>();

			if (string.IsNullOrEmpty(SettingsService.DataReceived)) { return passwordsEntries; }
			var DataReceivedObject = JsonObject.DeserializeFromString<DataReceived>(SettingsService.DataReceived);
			if (DataReceivedObject == null) { return passwordsEntries; }

			foreach (var item in DataReceivedObject.Data)
			{
				var entry = await ParseItem(item).ConfigureAwait(true);

				if (entry != null && entry is PasswordEntry passwordEntry)
				{
					passwordsEntries.Add(passwordEntry);
				}
			}

			return passwordsEntries;
		}

		/// <summary>
		/// Same lookup as GetPasswordEntryByGuid, deserialized as a credit card.
		/// </summary>
		public async Task<CreditCardEntry> GetCreditCardEntryByGuid(Guid guid)
		{
			return await Task.Factory.StartNew(() =>
			{
				if (string.IsNullOrEmpty(SettingsService.DataReceived)) { return null; }
				var DataReceivedObject = JsonObject.DeserializeFromString<DataReceived>(SettingsService.DataReceived);
				if (DataReceivedObject == null) { return null; }

				var item = DataReceivedObject.Data.FirstOrDefault(p => p.Guid == guid);
				if (item == null) { return null; }

				var decrypted = string.IsNullOrEmpty(item.Iv) ? CryptoService.DecryptIt(item.Data, SettingsService.CryptoKey) : CryptoService.DecryptIt(item.Data, SettingsService.CryptoKey, item.Iv);

				if (string.IsNullOrEmpty(decrypted)) { return null; }

				return new EntryWrapper<CreditCardEntry>(decrypted).Data;
			}).ConfigureAwait(true);
		}

		/// <summary>
		/// Same as GetPasswordEntries, keeping only credit card entries.
		/// </summary>
		public async Task<List<CreditCardEntry>> GetCreditCardEntries()
		{
			var creditCardsEntries = new List<CreditCardEntry>();

			if (string.IsNullOrEmpty(SettingsService.DataReceived)) { return creditCardsEntries; }
			var DataReceivedObject = JsonObject.DeserializeFromString<DataReceived>(SettingsService.DataReceived);
			if (DataReceivedObject == null) { return creditCardsEntries; }

			foreach (var item in DataReceivedObject.Data)
			{
				var entry = await ParseItem(item).ConfigureAwait(true);

				if (entry != null && entry is CreditCardEntry creditCardEntry)
				{
					creditCardsEntries.Add(creditCardEntry);
				}
			}

			return creditCardsEntries;
		}

		/// <summary>
		/// Same lookup pattern, deserialized as a bank account.
		/// </summary>
		public async Task<BankAccountEntry> GetBankAccountEntryByGuid(Guid guid)
		{
			return await Task.Factory.StartNew(() =>
			{
				if (string.IsNullOrEmpty(SettingsService.DataReceived)) { return null; }
				var DataReceivedObject = JsonObject.DeserializeFromString<DataReceived>(SettingsService.DataReceived);
				if (DataReceivedObject == null) { return null; }

				var item = DataReceivedObject.Data.FirstOrDefault(p => p.Guid == guid);
				if (item == null) { return null; }

				var decrypted = string.IsNullOrEmpty(item.Iv) ? CryptoService.DecryptIt(item.Data, SettingsService.CryptoKey) : CryptoService.DecryptIt(item.Data, SettingsService.CryptoKey, item.Iv);

				if (string.IsNullOrEmpty(decrypted)) { return null; }

				return new EntryWrapper<BankAccountEntry>(decrypted).Data;
			}).ConfigureAwait(true);
		}

		/// <summary>
		/// Same lookup pattern, deserialized as a personal IDs entry.
		/// </summary>
		public async Task<PersonalIDsEntry> GetPersonalIDsEntryByGuid(Guid guid)
		{
			return await Task.Factory.StartNew(() =>
			{
				if (string.IsNullOrEmpty(SettingsService.DataReceived)) { return null; }
				var DataReceivedObject = JsonObject.DeserializeFromString<DataReceived>(SettingsService.DataReceived);
				if (DataReceivedObject == null) { return null; }

				var item = DataReceivedObject.Data.FirstOrDefault(p => p.Guid == guid);
				if (item == null) { return null; }

				var decrypted = string.IsNullOrEmpty(item.Iv) ? CryptoService.DecryptIt(item.Data, SettingsService.CryptoKey) : CryptoService.DecryptIt(item.Data, SettingsService.CryptoKey, item.Iv);

				if (string.IsNullOrEmpty(decrypted)) { return null; }

				return new EntryWrapper<PersonalIDsEntry>(decrypted).Data;
			}).ConfigureAwait(true);
		}

		/// <summary>
		/// Looks up the fixed UserSettingsEntry.DefaultGuid. A missing or undecryptable item gives
		/// MakeDefault(), but an empty or unreadable stored response gives null.
		/// </summary>
		public async Task<UserSettingsEntry> GetUserSettingsEntry()
		{
			return await Task.Factory.StartNew(() =>
			{
				if (string.IsNullOrEmpty(SettingsService.DataReceived)) { return null; }
				var DataReceivedObject = JsonObject.DeserializeFromString<DataReceived>(SettingsService.DataReceived);
				if (DataReceivedObject == null) { return null; }

				var item = DataReceivedObject.Data.FirstOrDefault(p => p.Guid == UserSettingsEntry.DefaultGuid);
				if (item == null) { return UserSettingsEntry.MakeDefault(); }

				var decrypted = string.IsNullOrEmpty(item.Iv) ? CryptoService.DecryptIt(item.Data, SettingsService.CryptoKey) : CryptoService.DecryptIt(item.Data, SettingsService.CryptoKey, item.Iv);

				if (string.IsNullOrEmpty(decrypted)) { return UserSettingsEntry.MakeDefault(); }

				return new EntryWrapper<UserSettingsEntry>(decrypted).Data;
			}).ConfigureAwait(true);
		}

		/// <summary>
		/// These properties are assigned only in the constructor.
		/// </summary>
		private RowItemsService RowItemsService { get; set; }
		private ApiService ApiService { get; set; }
		private CryptoService CryptoService { get; set; }
		private SettingsService SettingsService { get; set; }
		private StorageService StorageService { get; set; }
	}
}
