using System;
using WelsaZa.Localization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelsaZa.Localization
{
    // You exclude the 'Extension' suffix when using in Xaml markup
    [ContentProperty(nameof(Text))]
    public class TranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // A null key yields null so XAML shows nothing, rather than failing on the lookup.
            if (Text == null)
            {
                return null;
            }

            // Replaces the App-Title placeholder in the looked-up resource string with the
            // platform title, so one resource text works for every platform build. A key absent
            // from the resources yields null too.
            return AppResources.ResourceManager.GetString(Text)?.Replace("{{App-Title}}", PlatformConstants.Title);
        }
    }
}
