/*
 * Backs a page bound to itself: CardNumber starts as "10", and its setter skips unchanged or null
 * values, stores the rest with every "1" replaced by "3", then raises a change notice; selecting a
 * list item clears the selection.
 */
using System;
using Xamarin.Forms;

namespace WelsaZa.Dev.Views
{
  public partial class DraftDevPage : ContentPage
  {
    string _cardNumber = "10";
    public string CardNumber
    {
      get
      {
        return _cardNumber;
      }
      set
      {
        if (string.Equals(_cardNumber, value, StringComparison.Ordinal))
        {
          return;
        }

        if (value is null)
        {
          return;
        }

        // For example, setting "110" stores "330".
        _cardNumber = value.Replace(oldValue: "1",
            newValue: "3",
            comparisonType: StringComparison.Ordinal);

        OnPropertyChanged(nameof(CardNumber));
      }
    }

    public DraftDevPage()
    {
      BindingContext = this;
      InitializeComponent();
    }

    protected override void OnAppearing()
    {
      base.OnAppearing();
    }

    protected override void OnDisappearing()
    {
      base.OnDisappearing();
    }

    void OnMenuItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
      ((ListView)sender).SelectedItem = null;
    }
  }
}
