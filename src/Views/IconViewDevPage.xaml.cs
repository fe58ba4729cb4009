using FFImageLoading.Transformations;
using FFImageLoading.Work;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelsaZa.Views
{
    public partial class IconViewDevPage : ContentPage
    {
        /// <summary>
        /// CachedImage.Transformations on MonkeyCacheImage is bound to this property by name in the
        /// constructor.
        /// </summary>
        public List<ITransformation> TintTransformatons_property
        {
            get { return tintTransformatons_property; }

            set
            {
                // This is a reference check, so Add on the current list raises no change. Only
                // assigning a new list makes the image reapply its tint.
                if (tintTransformatons_property == value)
                {
                    return;
                }

                tintTransformatons_property = value;

                OnPropertyChanged();
            }
        }

        private List<ITransformation> tintTransformatons_property = new List<ITransformation>();

        public Command SwapIconViewCommand
        {
            get { return swapIconViewCommand; }

            set
            {
                if (object.Equals(swapIconViewCommand, value))
                {
                    return;
                }

                swapIconViewCommand = value;

                OnPropertyChanged();
            }
        }

        private Command swapIconViewCommand;

        public IconViewDevPage()
        {
            BindingContext = this;

            InitializeComponent();

            // The first tint is added to the existing list before the binding is created, so it is
            // present when the binding first reads the property.
            TintTransformatons_property.Add(new TintTransformation { EnableSolidColor = true, HexColor = "#FF6700FF" });

            // The path string must match the property name exactly. The source is the page itself,
            // set as BindingContext above.
            MonkeyCacheImage.SetBinding(FFImageLoading.Forms.CachedImage.TransformationsProperty, "TintTransformatons_property");

            SwapIconViewCommand = new Command(async () =>
            {
                await ExecuteSwapIconViewCommand().ConfigureAwait(true);
            });
        }

        private async Task ExecuteSwapIconViewCommand()
        {
            // A fresh list is needed here; changing the old list in place would pass the reference
            // check and never notify the image.
            var tint_transofrmations = new List<ITransformation>() { new TintTransformation { EnableSolidColor = true, HexColor = "#FF1313" } };

            TintTransformatons_property = tint_transofrmations;

            await Task.CompletedTask;
        }
    }
}
