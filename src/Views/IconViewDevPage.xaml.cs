/*
 * Shows tinting of a cached image, with the page as its own binding context. It starts with one
 * tint in TintTransformations and binds the image's Transformations property to that list in code.
 * The swap command replaces the whole list with one holding a different color. Because a new
 * instance is assigned, the setter's reference check passes and a property change is raised, so
 * the binding pushes the new list to the image.
 */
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
        public List<ITransformation> TintTransformations
        {
            get { return tintTransformations; }

            set
            {
                if (tintTransformations == value)
                {
                    return;
                }

                tintTransformations = value;

                OnPropertyChanged();
            }
        }

        private List<ITransformation> tintTransformations = new List<ITransformation>();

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

            // This in-place add raises no change notification. It still takes effect because the
            // binding is only created on the next line, when the list already holds the tint.
            TintTransformations.Add(new TintTransformation { EnableSolidColor = true, HexColor = "#FF6700FF" });

            MonkeyCacheImage.SetBinding(FFImageLoading.Forms.CachedImage.TransformationsProperty, "TintTransformations");

            SwapIconViewCommand = new Command(async () =>
            {
                await ExecuteSwapIconViewCommand().ConfigureAwait(true);
            });
        }

        private async Task ExecuteSwapIconViewCommand()
        {
            TintTransformations = new List<ITransformation>() { new TintTransformation { EnableSolidColor = true, HexColor = "#FF1313" } };

            // Awaiting a completed task does no asynchronous work; the method just satisfies the
            // async signature.
            await Task.CompletedTask;
        }
    }
}
