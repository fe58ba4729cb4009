/*
 * Stores session settings in an in-memory dictionary, with each value encrypted through
 * CryptoService under KeyMaterial. Typed properties map to string keys through SetValue and
 * GetValue. ClearAllSettings empties the dictionary and creates new KeyMaterial, and the
 * constructor calls it so the material exists before the first read or write.
 */
using WelsaZa.Models;
using System;
using System.Collections.Generic;

namespace WelsaZa.Services
{
    public class SettingsService
    {
        public SettingsService(CryptoService cryptoService)
        {
            CryptoService = cryptoService;
            // Without this call KeyMaterial would still be null when the first property is set or
            // read.
            ClearAllSettings();
        }

        private Dictionary<string, string> Settings = new Dictionary<string, string>();

        public string TransferKey
        {
            get => GetValue("TransferKey");
            set => SetValue("TransferKey", value);
        }

        public string CryptoKey
        {
            get => GetValue("CryptoKey");
            set => SetValue("CryptoKey", value);
        }

        public string DataReceived
        {
            get => GetValue("DataReceived");
            set => SetValue("DataReceived", value);
        }

        /// <summary>
        /// A new User is built from Login on every read, so it follows later changes to Login.
        /// </summary>
        public User User => new User(Login);

        public string Login
        {
            get => GetValue("Login");
            set => SetValue("Login", value);
        }

        public bool IsRegisteredUser
        {
            // A missing key gives an empty string, which TryParse rejects, so the result is false.
            get => bool.TryParse(GetValue("IsRegisteredUser"), out var result) && result;
            // It is stored as "True" or "False", which bool.TryParse reads back.
            set => SetValue("IsRegisteredUser", value.ToString());
        }

        public string RSAPrivateKey
        {
            get => GetValue("RSAPrivateKey");
            set => SetValue("RSAPrivateKey", value);
        }

        public string PasswordSortMode
        {
            get => GetValue("PasswordSortMode");
            set => SetValue("PasswordSortMode", value);
        }

        public void ClearAllSettings()
        {
            lock (Settings)
            {
                Settings.Clear();
                // The key material is replaced together with the values, so later settings are
                // encrypted under new material.
                KeyMaterial = CryptoService.CreateKeyMaterial((Guid.NewGuid().ToString("N")
                + "<KEY_MATERIAL_SUFFIX>"), CryptoService.GenerateRandomHex(32), 1);
            }
        }

        private void SetValue(string propertyName, string propertyValue)
        {
            // Settings are read and written by worker tasks and cleared at sign-in, so each use
            // holds the lock.
            lock (Settings)
            {
                if (!Settings.ContainsKey(propertyName))
                {
                    Settings.Add(propertyName, "");
                }

                Settings[propertyName] = CryptoService.EncryptIt(propertyValue, KeyMaterial);
            }
        }

        private string GetValue(string PropertyName)
        {
            lock (Settings)
            {
                // A missing key returns an empty string without calling DecryptIt.
                return !Settings.ContainsKey(PropertyName) ? string.Empty : CryptoService.DecryptIt(Settings[PropertyName], KeyMaterial);
            }
        }

        /// <summary>
        /// It is assigned only in ClearAllSettings, under the Settings lock.
        /// </summary>
        private string KeyMaterial { get; set; }

        private CryptoService CryptoService { get; set; }
    }
}
