// Stand-in for the platform's system resources provider, which Application asks DependencyService
// for: the device styles (Device.Styles) with Android's text sizes.
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace WelsaZa.Platform.Stubs
{
    /// <summary>
    /// Builds a resource dictionary with one Label style per device style key, each setting only
    /// the font size from Device.GetNamedSize.
    /// </summary>
    public class PhoneSystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var dictionary = new ResourceDictionary();
            dictionary[Device.Styles.TitleStyleKey] = LabelStyle(NamedSize.Title);
            dictionary[Device.Styles.SubtitleStyleKey] = LabelStyle(NamedSize.Subtitle);
            dictionary[Device.Styles.BodyStyleKey] = LabelStyle(NamedSize.Body);
            dictionary[Device.Styles.CaptionStyleKey] = LabelStyle(NamedSize.Caption);
            dictionary[Device.Styles.ListItemTextStyleKey] = LabelStyle(NamedSize.Medium);
            dictionary[Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(NamedSize.Small);
            return dictionary;
        }

        static Style LabelStyle(NamedSize size)
        {
            var style = new Style(typeof(Label));
            style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(size, typeof(Label)) });
            return style;
        }
    }
}
