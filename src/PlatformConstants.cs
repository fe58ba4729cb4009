using WelsaZa.Localization;
using WelsaZa.Services;
using WelsaZa.Utils;
using Xamarin.Forms;

namespace WelsaZa
{
  /// <summary>
  /// Platform brand based constants.
  /// </summary>
  public class BrandConstants
  {
    /// <summary>
    /// Help Url.
    /// </summary>
    public string Help { get; set; }

    /// <summary>
    /// Support Url.
    /// </summary>
    public string Support { get; set; }

    /// <summary>
    /// App Title.
    /// </summary>
    public string Title { get; set; }

    /// <summary>
    /// Feedback Url.
    /// </summary>
    public string Feedback { get; set; }

    /// <summary>
    /// Urls platform prefix.
    /// </summary>
    public string Prefix { get; set; }

    /// <summary>
    /// Terms of use Url.
    /// </summary>
    public string Tou { get; set; }

    /// <summary>
    /// User data encryption mode.
    /// </summary>
    public bool UserNewEncrypt { get; set; }

    /// <summary>
    /// Xamarin Insights Api Key.
    /// </summary>
    public string XamarinApiKey { get; set; }

    /// <summary>
    /// Global data version match.
    /// </summary>
    public int GlobalDataVersion { get; set; }

    /// <summary>
    /// Global sharing feature flag.
    /// </summary>
    public bool SharingEnabled { get; set; }

    /// <summary>
    /// Logo Image source.
    /// </summary>
    public string LogoSource { get; set; }
  }

  /// <summary>
  /// Platform brand constants
  /// </summary>
  public static class PlatformConstants
  {
    /// <summary>
    /// Runs once, on first access to any member, and copies the brand values from the platform
    /// service into the read-only properties below.
    /// </summary>
    static PlatformConstants()
    {
      // Usually, a service will only be available on one of the platforms.
      var service = DependencyService.Get<Platform.IPlatform>();

      // With no platform service registered, every property keeps its default: null strings, false
      // flags and a GlobalDataVersion of 0.
      if (service != null)
      {
        // If this returns null, the next line throws inside the static constructor, and every
        // later access to this class fails with TypeInitializationException.
        BrandConstants instance = service.GetBrandConstants();

        // Values are copied once, so later changes to the brand instance are not seen here.
        Help = instance.Help;
        Support = instance.Support;
        Title = instance.Title;
        Feedback = instance.Feedback;
        Prefix = instance.Prefix;
        Tou = instance.Tou;
        UserNewEncrypt = instance.UserNewEncrypt;
        XamarinApiKey = instance.XamarinApiKey;
        GlobalDataVersion = instance.GlobalDataVersion;
        SharingEnabled = instance.SharingEnabled;
        // LogoSource is the only property with a setter, so it can be replaced after loading.
        LogoSource = instance.LogoSource;
      }
    }

    /// <summary>
    /// Help Url.
    /// </summary>
    public static string Help { get; }

    /// <summary>
    /// Support Url.
    /// </summary>
    public static string Support { get; }

    /// <summary>
    /// App Title.
    /// </summary>
    public static string Title { get; }

    /// <summary>
    /// Feedback Url.
    /// </summary>
    public static string Feedback { get; }

    /// <summary>
    /// Urls platform prefix.
    /// </summary>
    public static string Prefix { get; }

    /// <summary>
    /// Terms of use Url.
    /// </summary>
    public static string Tou { get; }

    /// <summary>
    /// User data encryption mode.
    /// </summary>
    public static bool UserNewEncrypt { get; }

    /// <summary>
    /// Xamarin Insights Api Key.
    /// </summary>
    public static string XamarinApiKey { get; }

    /// <summary>
    /// Global data version match.
    /// </summary>
    public static int GlobalDataVersion { get; }

    /// <summary>
    /// Global sharing feature flag.
    /// </summary>
    public static bool SharingEnabled { get; }
    /// <summary>
    /// Logo Image source.
    /// </summary>
    public static string LogoSource { get; set; }
  }
}
