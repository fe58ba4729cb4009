/*
 * A resource dictionary filled from Themes\DarkTheme.xaml. App adds it as the only merged
 * dictionary when storage's DarkTheme flag is set.
 */
using System.CodeDom.Compiler;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelsaZa
{
	[XamlFilePath ("Themes\\DarkTheme.xaml")]
	public class DarkTheme : global::Xamarin.Forms.ResourceDictionary
	{
		public DarkTheme ()
		{
			InitializeComponent ();
		}

		/// <summary>
		/// Parses the dark theme markup into this dictionary.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute ("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private void InitializeComponent ()
		{
			global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml (this, typeof (global::WelsaZa.DarkTheme));
		}
	}
}
