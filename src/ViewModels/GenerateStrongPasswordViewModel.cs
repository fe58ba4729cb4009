/*
 * Drives a password generator screen: four toggles choose the character ranges and Length sets the
 * size, with PasswordLength giving the picker the values 1 to 20. Generating packs the toggles and
 * the length into PasswordComplexityOptions and stores the result of SecurePassword in Password.
 * Saved settings go through PasswordGeneratorService: LoadPasswordGeneratorSettings keeps the
 * fetched entry and copies its fields into the bindable properties.
 * UpdatePasswordGeneratorSettings writes them back into that same entry before saving, so it needs
 * a load first. Service and clipboard failures are reported to analytics rather than thrown.
 */
using Acr.UserDialogs;
using WelsaZa.Helpers;
using WelsaZa.Localization;
using WelsaZa.Models.JsonObjects;
using WelsaZa.Platform;
using WelsaZa.Services;
using WelsaZa.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Splat;

namespace WelsaZa.ViewModels
{
    public class GenerateStrongPasswordViewModel : BaseViewModel
    {
        /// <summary>
        /// Starts at 1, the smallest value in the picker list, until loaded settings replace it.
        /// </summary>
        int length = 1;
        /// <summary>
        /// Range(1, 20) gives twenty values starting at 1, so the picker offers lengths 1 through
        /// 20.
        /// </summary>
        List<int> passwordLength = Enumerable.Range(1, 20).ToList();
        string password = String.Empty;
        public string Password
        {
            get => password;
            set
            {
                // An ordinal comparison, so any change to the exact characters notifies the
                // binding.
                if (String.Equals(password, value, StringComparison.Ordinal))
                {
                    return;
                }
                password = value;
                 RaisePropertyChanged(nameof(Password));
            }
        }

        bool letters;
        public bool Letters
        {
            get => letters;
            set
            {
                if (letters == value)
                {
                    return;
                }
                letters = value;
                 RaisePropertyChanged(nameof(Letters));
            }
        }

        bool symbols;
        public bool Symbols
        {
            get => symbols;
            set
            {
                if (symbols == value)
                {
                    return;
                }
                symbols = value;
                 RaisePropertyChanged(nameof(Symbols));
            }
        }

        bool digits;
        public bool Digits
        {
            get => digits;
            set
            {
                if (digits == value)
                {
                    return;
                }
                digits = value;
                 RaisePropertyChanged(nameof(Digits));
            }
        }

        bool capitals;
        public bool Capitals
        {
            get => capitals;
            set
            {
                if (capitals == value)
                {
                    return;
                }
                capitals = value;
                 RaisePropertyChanged(nameof(Capitals));
            }
        }

        public int Length
        {
            get => length;
            set
            {
                if (length == value)
                {
                    return;
                }
                length = value;
                 RaisePropertyChanged(nameof(Length));
            }
        }

        PasswordGeneratorSettingsEntry passwordGeneratorSettingsEntry;
        public PasswordGeneratorSettingsEntry PasswordGeneratorSettingsEntry
        {
            get => passwordGeneratorSettingsEntry;
            set
            {
                if (Equals(passwordGeneratorSettingsEntry, value))
                {
                    return;
                }
                passwordGeneratorSettingsEntry = value;
                 RaisePropertyChanged(nameof(PasswordGeneratorSettingsEntry));
            }
        }

        public List<int> PasswordLength
        {
            get => passwordLength;
            set
            {
                if (Equals(PasswordLength, value))
                {
                    return;
                }
                passwordLength = value;
                 RaisePropertyChanged(nameof(PasswordLength));
            }
        }

        /// <summary>
        /// Get-only and set once in the constructor, so the bound commands never change.
        /// </summary>
        public Command GeneratePasswordCommand { get; }
        public Command CopyPasswordToClipboardCommand { get; }

        DataService DataService { get; } = Locator.Current.GetService<DataService>();
        DialogsService DialogsService { get; } = Locator.Current.GetService<DialogsService>();

        /// <summary>
        /// Resolved once, at construction, from Splat's Locator like the other services.
        /// </summary>
        PasswordGeneratorService PasswordGeneratorService { get; } = Locator.Current.GetService<PasswordGeneratorService>();

        public GenerateStrongPasswordViewModel()
        {
            GeneratePasswordCommand = new Command(() => ExecuteGenerateCommand());
            CopyPasswordToClipboardCommand = new Command(() => ExecuteCopyPasswordToClipboardCommand());

            return;
        }

        public void ExecuteGenerateCommand()
        {
            try
            {
                // The options are a snapshot of the toggles when the user generates; a later
                // toggle change has no effect until the next generate.
                var passwordOptions = new PasswordComplexityOptions()
                {
                    Letters = Letters,
                    Digits = Digits,
                    Symbols = Symbols,
                    Capitals = Capitals,
                    Length = Length,
                };
                Password = SecurePassword.GenerateSecurePassword(passwordOptions);
            }
            catch
            {
                // Any exception from generation is shown as the "choose at least one range"
                // warning whatever its cause, and Password keeps its previous value.
                DialogsService.ShowWarningToast(AppResources.error_must_choose_least_one_range);
            }
        }

        public async Task LoadPasswordGeneratorSettings()
        {
            try
            {
                // The fetched entry is kept so UpdatePasswordGeneratorSettings can write back into
                // the same object.
                PasswordGeneratorSettingsEntry = await PasswordGeneratorService.GetPasswordGeneratorSettingsEntry();
                // Assigning through the properties raises change notifications, so the toggles and
                // the picker on screen follow the loaded values.
                Letters = PasswordGeneratorSettingsEntry.Letters;
                Symbols = PasswordGeneratorSettingsEntry.Symbols;
                Digits = PasswordGeneratorSettingsEntry.Digits;
                Capitals = PasswordGeneratorSettingsEntry.Capitals;
                Length = PasswordGeneratorSettingsEntry.Length;
            }catch(Exception e)
            {
                // On failure the properties keep their current values.
                e.ReportToAnalytics();
            }
        }

        public async Task UpdatePasswordGeneratorSettings()
        {
            try
            {
                // Needs LoadPasswordGeneratorSettings to have run; with no entry loaded, the
                // exception that follows is caught below and nothing is saved.
                PasswordGeneratorSettingsEntry.Letters = Letters;
                PasswordGeneratorSettingsEntry.Symbols = Symbols;
                PasswordGeneratorSettingsEntry.Digits = Digits;
                PasswordGeneratorSettingsEntry.Capitals = Capitals;
                PasswordGeneratorSettingsEntry.Length = Length;

                await PasswordGeneratorService.UpdatePasswordGeneratorSettings(PasswordGeneratorSettingsEntry);
            }
            catch (Exception e)
            {
                e.ReportToAnalytics();
            }
        }

        public void ExecuteCopyPasswordToClipboardCommand()
        {
            try
            {
                // Copies whatever Password holds, which is the empty string before the first
                // generation.
                DependencyService.Get<IPlatform>().CopyToClipboard(Password);
                DialogsService.ShowSuccessToast(AppResources.password_copied_to_clipboard);
            }
            catch (Exception e)
            {
                // A failure goes to analytics only; the user sees no toast.
                e.ReportToAnalytics();
            }
        }

      
    }
}
