/*
 * Lays a ListView out as a grid, where each list item is one row and its RowItems are drawn as
 * square tiles side by side. A width change comes from SizeChanged or from
 * ManualListViewSizeChanged. It is handled on a thread-pool task under sizeLock, which works out
 * how many tiles fit and how wide each grows, and then the main thread sets RowHeight and rebuilds
 * ItemTemplate. The template binds tile i of each row to RowItems[i], and a tap raises
 * OnItemTapped with that tile's Guid. RowItemWidth must hold the wanted starting tile width before
 * the first layout, since the first run copies it into startRowItemWidth.
 */
using System;
using System.Threading.Tasks;
using FFImageLoading.Transformations;
using Xamarin.Forms;

namespace WelsaZa.Controls
{
    public class TileView_old : ListView
    {
        /// <summary>
        /// Number of tiles per row, written by each layout and read by the template factory; it
        /// stays 0 until a layout fits at least one tile.
        /// </summary>
        public static BindableProperty RowItemsCountProperty = BindableProperty.Create("RowItemsCount", typeof(int), typeof(ListView), 0, BindingMode.TwoWay);

        public int RowItemsCount
        {
            get { return (int)GetValue(RowItemsCountProperty); }
            set
            {
                // Returns early on an unchanged value, so no change notification is raised for it.
                if (RowItemsCount == value)
                {
                    return;
                }
                SetValue(RowItemsCountProperty, value);
                OnPropertyChanged("RowItemsCount");
            }
        }

        /// <summary>
        /// Read once as the starting tile width, then overwritten by each layout with the grown
        /// width the tiles are drawn at.
        /// </summary>
        public static BindableProperty RowItemWidthProperty = BindableProperty.Create("RowItemWidth", typeof(int), typeof(ListView), 0, BindingMode.TwoWay);

        public int RowItemWidth
        {
            get { return (int)GetValue(RowItemWidthProperty); }
            set
            {
                if (RowItemWidth == value)
                {
                    return;
                }
                SetValue(RowItemWidthProperty, value);
                OnPropertyChanged("RowItemWidth");
            }
        }

        /// <summary>
        /// The last width laid out; a new width equal to it is ignored by both size methods.
        /// </summary>
        public static BindableProperty RowWidthProperty = BindableProperty.Create("RowWidth", typeof(double), typeof(ListView), 0d, BindingMode.TwoWay);
        public double RowWidth
        {
            get { return (double)GetValue(RowWidthProperty); }
            set
            {
                if (RowWidth == value)
                {
                    return;
                }
                SetValue(RowWidthProperty, value);
                OnPropertyChanged("RowWidth");
            }
        }

        /// <summary>
        /// The tile width given at the start; every layout grows the tiles from it.
        /// </summary>
        private int startRowItemWidth;

        /// <summary>
        /// Held by each size calculation, so two size changes in quick succession lay out one
        /// after the other.
        /// </summary>
        private readonly object sizeLock = new object();

        public event Action<int> OnReconfigureUpdateComplete;
        public event Action<Guid> OnItemTapped;

        public TileView_old(ListViewCachingStrategy cachingStrategy) : base(cachingStrategy)
        {
            // Clearing the selection on each ItemSelected keeps whole rows from staying
            // highlighted, since taps are handled per tile through OnItemTapped instead.
            this.ItemSelected += OnItemSelected;
            this.SizeChanged += ListViewSizeChanged;
            RowWidth = 0;
        }

        private void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            ((ListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// Handles SizeChanged using the control's own Width; the calculation runs off the UI
        /// thread and only the view changes are posted back to it.
        /// </summary>
        public async void ListViewSizeChanged(object sender, EventArgs e)
        {
            await Task.Run(() =>
            {
                lock (sizeLock)
                {
                    // Width is -1 before the first layout, so non-positive widths are skipped, as
                    // is a width that was already laid out.
                    if (Width > 0 && Math.Abs(Width - RowWidth) > 0)
                    {
                        RowWidth = Width;
                        startRowItemWidth = startRowItemWidth == 0 ? RowItemWidth : startRowItemWidth;

                        // Items per row: each tile takes the starting RowItemWidth plus 10 of spacing,
                        // after 10 of edge margin. With a width of 400 and RowItemWidth 100,
                        // (400 - 10) / 110 gives 3. This is integer division, so a width narrower than
                        // one tile gives 0.
                        RowItemsCount = Convert.ToInt32(RowWidth - 10) / (startRowItemWidth + 10);

                        // When no tile fits, RowItemWidth and the template are left as they were,
                        // which also keeps overflowSize from dividing by zero.
                        if (RowItemsCount != 0)
                        {                        
                            // Space left after the tiles and 20 of margin, shared out per tile:
                            // continuing 400 and 100, (400 - 20 - 330) / 3 is about 16.67, which
                            // Convert.ToInt32 rounds to 17, giving tiles 117 wide.
                            var overflowSize = (Width - 20 - ((startRowItemWidth + 10) * RowItemsCount)) / RowItemsCount;

                            // RowItemWidth is set to the grown size, which the next resize computes
                            // again from the starting width, so a width always gives the same tiles.
                            RowItemWidth = startRowItemWidth + Convert.ToInt32(overflowSize);

                            // Queued to the main thread because RowHeight and ItemTemplate belong
                            // to the view; the action reads RowItemWidth when it runs, after the
                            // lock is released, and tiles of 117 give rows 127 high.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                this.RowHeight = RowItemWidth + 10;
                                ReconfigureListViewTemplate();
                            });
                        }
                    }
                }
            }).ConfigureAwait(true);
        }

        /// <summary>
        /// Same calculation for a width passed in by the caller, such as a page width; it shares
        /// RowWidth and sizeLock with ListViewSizeChanged, so whichever runs second with the same
        /// width does nothing.
        /// </summary>
        public async void ManualListViewSizeChanged(double pageWidth)
        {
            await Task.Run(() =>
            {
                lock (sizeLock)
                {
                    if (pageWidth > 0 && Math.Abs(pageWidth - RowWidth) > 0)
                    {
                        RowWidth = pageWidth;
                        startRowItemWidth = startRowItemWidth == 0 ? RowItemWidth : startRowItemWidth;

                        RowItemsCount = Convert.ToInt32(RowWidth - 10) / (startRowItemWidth + 10);

                        if (RowItemsCount != 0)
                        {
                            var overflowSize = (pageWidth - 20 - ((startRowItemWidth + 10) * RowItemsCount)) / RowItemsCount;

                            RowItemWidth = startRowItemWidth + Convert.ToInt32(overflowSize);

                            Device.BeginInvokeOnMainThread(() =>
                            {
                                this.RowHeight = RowItemWidth + 10;
                                ReconfigureListViewTemplate();
                            });
                        }
                    }
                }
            }).ConfigureAwait(true);
        }

        /// <summary>
        /// Shared tap handler for every tile: the sender is the tapped container, whose Guid comes
        /// from its RowItems[i] binding, and an empty Guid raises nothing.
        /// </summary>
        void OnItemTappedInternal(object sender, EventArgs e)
        {
            var container = sender as ListRowItemContainer;
            if (container != null)
            { 
                if (container.Guid == Guid.Empty)
                {
                    return;
                }
                OnItemTapped?.Invoke(container.Guid);
            }
        }

        void ReconfigureListViewTemplate()
        {
            // A count of 0 or less leaves the current template in place.
            if (RowItemsCount <= 0)
            {
                return;
            }

            // The factory runs for each cell created and reads RowItemsCount and RowItemWidth at
            // that time, not when the template is assigned.
            ItemTemplate = new DataTemplate(() =>
            {
                var layout = new StackLayout { Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Spacing = 10
                };

                // One recognizer serves all tiles in the cell; the sender tells them apart.
                var tapped = new TapGestureRecognizer();
                tapped.Tapped += OnItemTappedInternal;


                for (var i = 0; i < RowItemsCount; i++)
                {
                    var itemContainer = new ListRowItemContainer { Spacing = 10, HeightRequest = RowItemWidth, WidthRequest = RowItemWidth, Orientation = StackOrientation.Vertical };
                    // Each list item is a row object whose RowItems entry i supplies this tile's
                    // color, Guid, image, title and visibility.
                    itemContainer.SetBinding(BackgroundColorProperty, $"RowItems[{i}].BackgroundColor");
                    itemContainer.SetBinding(ListRowItemContainer.GuidProperty, $"RowItems[{i}].Guid");
                    itemContainer.GestureRecognizers.Add(tapped);

                    // The image is 60 less than the tile each way, 57 for a 117 tile, and is
                    // downsampled to that size in pixels because DownsampleUseDipUnits is false.
                    var image = new FFImageLoading.Forms.CachedImage
                    {
                        Aspect = Aspect.AspectFit,
                        WidthRequest = RowItemWidth - 60,
                        HeightRequest = RowItemWidth - 60,
                        LoadingPlaceholder = "ic_loading_placeholder.png",
                        DownsampleUseDipUnits = false,
                        DownsampleHeight = RowItemWidth - 60,
                        DownsampleWidth = RowItemWidth - 60,
                    };
                    image.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, $"RowItems[{i}].ImageUrl");
                    image.SetBinding(IsVisibleProperty, $"RowItems[{i}].Visible");
                    image.SetBinding(FFImageLoading.Forms.CachedImage.TransformationsProperty, $"RowItems[{i}].TintTransformation");

                    // Holds the image at that size, 20 down from the tile's top and above the
                    // title.
                    var square = new StackLayout
                    {
                        HeightRequest = RowItemWidth - 60,
                        WidthRequest = RowItemWidth - 60,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Center,
                        Margin = new Thickness(0, 20, 0, 0),
                        Children = { image }
                    };

                    var label = new Label {HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        LineBreakMode = LineBreakMode.TailTruncation,
                        Margin = new Thickness(5, 0, 5, 0) };

                    label.SetBinding(Label.TextProperty, $"RowItems[{i}].Title");
                    label.SetBinding(IsVisibleProperty, $"RowItems[{i}].Visible");

                    
                    itemContainer.Children.Add(square);
                    itemContainer.Children.Add(label);

                    // Rounded frame of the full tile size; its background and border share the
                    // tile color, so the border does not stand apart from the fill.
                    var wrapper = new Frame
                    {
                        WidthRequest = RowItemWidth,
                        HeightRequest = RowItemWidth,
                        Padding = new Thickness(1),
                        CornerRadius = 10,
                        Content = itemContainer,
                        HasShadow = false,
                        IsClippedToBounds = true,
                    };
                    wrapper.SetBinding(BackgroundColorProperty, $"RowItems[{i}].BackgroundColor");
                    wrapper.SetBinding(Frame.BorderColorProperty, $"RowItems[{i}].BackgroundColor");
                    layout.Children.Add(wrapper);
                }


                // The row of tiles is centered in the cell, so width left over from rounding is
                // split between both sides.
                var cell = new ViewCell();
                cell.View = new StackLayout
                {
                    Padding = new Thickness(0, 0),
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Spacing = 0,
                    Children = { layout }
                };
                return cell;
            });

            // Raised on the main thread with the count the template was just built for.
            OnReconfigureUpdateComplete?.Invoke(RowItemsCount);

        }
    }
}
