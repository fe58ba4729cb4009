/*
 * Backs a design test screen with bindable state: a date held as a yyyy-MM-dd string and exposed
 * as a DateTime, a picker item list, a theme switch and a refresh command. The theme switch writes
 * the choice through StorageService and swaps the application's merged resource dictionaries in
 * the same setter. Services come from the Splat locator as the instance is constructed. The
 * refresh command only holds IsBusy true around a one-second delay.
 */
using WelsaZa.Services;
using WelsaZa.ViewModels;
using Splat;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace WelsaZa.Dev.ViewModels
{
    public class DesignViewModel : BaseViewModel
    {
        private string _testDate;
        private Command _tileListItemsRefreshCommand;

        public DateTime TestDateForBind
        {
            // An empty or null string falls back to the current time. Otherwise the text must
            // match yyyy-MM-dd exactly or ParseExact throws FormatException, and the null provider
            // means the current culture is used.
            get => string.IsNullOrEmpty(TestDate) ? DateTime.Now : DateTime.ParseExact(TestDate, "yyyy-MM-dd", null);
            set
            {
                // The comparison goes through the getter, so while TestDate is unset the incoming
                // value is compared with DateTime.Now, time of day included.
                if (Equals(TestDateForBind, value)) return;
                // Only the date part is kept. Any time of day is dropped here, and the getter
                // later returns midnight of that day.
                TestDate = value.ToString("yyyy-MM-dd", CultureInfo.CurrentCulture);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Raises change notifications for both itself and TestDateForBind, so bindings on the
        /// DateTime form refresh even when the string is set directly.
        /// </summary>
        string TestDate
        {
            get => _testDate;
            set
            {
                // Ordinal comparison, so only a character-for-character change raises
                // notifications.
                if (string.Equals(_testDate, value, StringComparison.Ordinal)) return;
                _testDate = value;
                OnPropertyChanged(nameof(TestDateForBind));
                OnPropertyChanged();
            }
        }

        public List<string> CustomPickerItems
        {
            get => _customPickerItems;
            set
            {
                if (Equals(CustomPickerItems, value)) return;
                _customPickerItems = value;
                OnPropertyChanged();
            }
        }

        private List<string> _customPickerItems = new List<string> { "1", "2", "3", "4" };

        /// <summary>
        /// IsDarkTheme reads and writes its flag through this service, so it must resolve before
        /// that property is used.
        /// </summary>
        private StorageService _storageService { get; } = Splat.Locator.Current.GetService<StorageService>();

        private DialogsService _dialogsService { get; } = Splat.Locator.Current.GetService<DialogsService>();

        private DevelopmentService _developmentService { get; } = Splat.Locator.Current.GetService<DevelopmentService>();

        /// <summary>
        /// The setter stores the new flag before applying it, so the stored choice and the loaded
        /// dictionaries change together.
        /// </summary>
        public bool IsDarkTheme
        {
            get => _storageService.DarkTheme;
            set
            {
                if (IsDarkTheme == value) return;
                _storageService.DarkTheme = value;
                SetDarkTheme(value);
                OnPropertyChanged();
            }
        }

        public Command TileListItemsRefreshCommand
        {
            get => _tileListItemsRefreshCommand;
            set
            {
                if (Equals(_tileListItemsRefreshCommand, value)) return;
                _tileListItemsRefreshCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// ctor
        /// </summary>
        public DesignViewModel()
        {
            // ConfigureAwait(true) resumes on the captured context, so IsBusy is reset there after
            // the delay.
            TileListItemsRefreshCommand = new Command(async () => await ExecuteTileListItemsRefreshCommand().ConfigureAwait(true));
        }

        public void SetDarkTheme(bool value)
        {
            // Clears every merged dictionary, not only a previous theme, then adds one theme
            // dictionary. If MergedDictionaries is null, nothing changes.
            var mergedDictionaries = Application.Current.Resources.MergedDictionaries;
            if (mergedDictionaries != null)
            {
                mergedDictionaries.Clear();
                if (value)
                {
                    mergedDictionaries.Add(new DarkTheme());
                }
                else
                {
                    mergedDictionaries.Add(new LightTheme());
                }
            }
        }

        public async Task ExecuteTileListItemsRefreshCommand()
        {
            // Prevents overlapping runs: a call made while IsBusy is true returns at once.
            if (IsBusy)
                return;
            IsBusy = true;
            await Task.Delay(TimeSpan.FromSeconds(1)).ConfigureAwait(true);
            IsBusy = false;
        }
    }
}
