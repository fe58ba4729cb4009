using Xamarin.Forms;

namespace WelsaZa.Controls
{
    /// <summary>
    /// The bar at the top of a page that shows the page's title.
    /// </summary>
    public class NavigationBar : ContentView
    {
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(NavigationBar), string.Empty);

        public NavigationBar()
        {
            var label = new Label { FontAttributes = FontAttributes.Bold, Margin = new Thickness(10) };
            label.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: this));
            Content = label;
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }
    }
}
