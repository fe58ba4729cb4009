/*
 * Loads and saves the password generator settings, which are kept as an encrypted entry among the
 * data stored as JSON in SettingsService.DataReceived. Reading deserializes that JSON, finds the
 * entry whose Guid is PasswordGeneratorSettingsEntry.DefaultGuid, and decrypts it with the stored
 * crypto key. Saving hands the entry to DataService.UpdateData. The three services are supplied
 * through the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WelsaZa.Models.JsonObjects;
using WelsaZa.Services;

namespace WelsaZa.Services
{
    public class PasswordGeneratorService
    {
        #region PrivateProperty
		private CryptoService CryptoService { get; }
		private SettingsService SettingsService { get; }
		private DataService DataService { get; }
        #endregion



        public PasswordGeneratorService(DataService dataService, CryptoService cryptoService, SettingsService settingsService)
        {
            this.DataService = dataService;
            this.CryptoService = cryptoService;
            this.SettingsService = settingsService;
        }

        #region GetPasswordGeneratorSettingsEntry

        public async Task<PasswordGeneratorSettingsEntry> GetPasswordGeneratorSettingsEntry()
        {
	        return await Task.Factory.StartNew(() => 
	        {
		        // Returns null when no data is stored or it deserializes to null. It returns a
		        // default settings entry when the data exists but lacks this entry, or when the
		        // entry decrypts to an empty string.
		        if (string.IsNullOrEmpty(this.SettingsService.DataReceived))
			        return null;

		        var dataReceived = JsonObject.DeserializeFromString<DataReceived>(this.SettingsService.DataReceived);
		        if (dataReceived == null)
			        return null;

		        var dataSettings = dataReceived.Data.FirstOrDefault(p => p.Guid == PasswordGeneratorSettingsEntry.DefaultGuid);
		        if (dataSettings == null)
			        return PasswordGeneratorSettingsEntry.MakeDefault();

		        // An empty Iv selects the two-argument DecryptIt; otherwise the stored Iv is
		        // passed as well.
		        var decryptedData = string.IsNullOrEmpty(dataSettings.Iv) 

			        ? this.CryptoService.DecryptIt(dataSettings.Data, this.SettingsService.CryptoKey) 

			        : this.CryptoService.DecryptIt(dataSettings.Data, this.SettingsService.CryptoKey, dataSettings.Iv);

		        if (string.IsNullOrEmpty(decryptedData))
			        return PasswordGeneratorSettingsEntry.MakeDefault();

		        return new EntryWrapper<PasswordGeneratorSettingsEntry>(decryptedData).Data;
	        }).ConfigureAwait(true);
        }

        #endregion



        #region UpdatePasswordGeneratorSettings

        public async Task UpdatePasswordGeneratorSettings(PasswordGeneratorSettingsEntry passwordGeneratorSettingsEntry)
        {
	        // Wrapped in a one-item list because UpdateData takes a list of BaseEntry.
	        await this.DataService.UpdateData(new List<BaseEntry>{ passwordGeneratorSettingsEntry });
        }
        #endregion
    }
}
