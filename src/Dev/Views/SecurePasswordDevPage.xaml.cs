/*
 * Generates a password from user-chosen options on a page bound to itself. PasswordLength holds
 * the length as text, starting at "10". The generate handler parses it, gathers the four
 * character-class switches into a PasswordComplexityOptions, hands them to
 * SecurePassword.GenerateSecurePassword and stores the result in the view model. Any failure
 * becomes a warning toast from the located dialogs service.
 */
using WelsaZa.Localization;
using WelsaZa.Services;
using WelsaZa.Utils;
using Splat;
using System;
using Xamarin.Forms;
using WelsaZa.ViewModels;

namespace WelsaZa.Dev.Views
{
  public partial class SecurePasswordDevPage : ContentPage
  {
    public SecurePasswordDevPage()
    {
      BindingContext = this;
      InitializeComponent();
    }

    string passwordLength = "10";
    public string PasswordLength
    {
      get
      {
        return passwordLength;
      }
      set
      {
        if (string.Equals(passwordLength, value, StringComparison.Ordinal))
        {
          return;
        }

        passwordLength = value;

        OnPropertyChanged(nameof(PasswordLength));
      }
    }

    public SecurePasswordViewModel SecurePasswordViewModel { get; } = new SecurePasswordViewModel();

    /// <summary>
    /// Resolved from Splat's locator when the page is constructed; the catch block in the generate
    /// handler shows its warnings through it.
    /// </summary>
    readonly DialogsService _dialogsService = Splat.Locator.Current.GetService<DialogsService>();

    protected override void OnAppearing()
    {
      base.OnAppearing();
    }

    protected override void OnDisappearing()
    {
      base.OnDisappearing();
    }

    void OnGenerateButtonClick(object sender, EventArgs e)
    {
      try
      {
        // A non-numeric entry such as "ten" fails to parse and throws, so the catch below shows
        // "Length error".
        if(!int.TryParse(PasswordLength, out int length))
        {
          throw new Exception("Length error");
        }

        var options = new PasswordComplexityOptions
        {
          Letters = LettersSwitch.IsToggled,
          Digits = DigitsSwitch.IsToggled,
          Symbols = SymbolsSwitch.IsToggled,
          Capitals = CapitalsSwitch.IsToggled,
          Length = length
        };

        SecurePasswordViewModel.Password = SecurePassword.GenerateSecurePassword(options);
      }
      catch (Exception ex)
      {
        // A generation refused for its options asks for a character range; any other failure,
        // such as the length, shows its own message.
        _dialogsService.ShowWarningToast(ex is ArgumentException ? AppResources.error_must_choose_least_one_range : ex.Message);
      }
    }
  }
}
