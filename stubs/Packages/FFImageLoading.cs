// Stand-in for the FFImageLoading packages (.Work, .Transformations, .Forms), which the registry does
// not serve: a CachedImage that is a plain Xamarin.Forms Image with the properties the app sets.
using System.Collections.Generic;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace FFImageLoading.Work
{
    public interface ITransformation
    {
    }
}

namespace FFImageLoading.Transformations
{
    public class TintTransformation : ITransformation
    {
        public bool EnableSolidColor { get; set; }
        public string HexColor { get; set; }
    }
}

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public static readonly BindableProperty TransformationsProperty =
            BindableProperty.Create(nameof(Transformations), typeof(List<ITransformation>), typeof(CachedImage));

        public List<ITransformation> Transformations
        {
            get => (List<ITransformation>)GetValue(TransformationsProperty);
            set => SetValue(TransformationsProperty, value);
        }

        public ImageSource LoadingPlaceholder { get; set; }
        public bool DownsampleUseDipUnits { get; set; }
        public double DownsampleHeight { get; set; }
        public double DownsampleWidth { get; set; }
    }
}
