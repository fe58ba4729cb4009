/*
 * A resource dictionary filled from Themes\LightTheme.xaml. App adds it as the only merged
 * dictionary when storage's DarkTheme flag is unset.
 */
using System.CodeDom.Compiler;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelsaZa
{
	[XamlFilePath ("Themes\\LightTheme.xaml")]
	public class LightTheme : global::Xamarin.Forms.ResourceDictionary
	{
		public LightTheme ()
		{
			InitializeComponent ();
		}

		/// <summary>
		/// Parses the light theme markup into this dictionary.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute ("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private void InitializeComponent ()
		{
			global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml (this, typeof (global::WelsaZa.LightTheme));
		}
	}
}
