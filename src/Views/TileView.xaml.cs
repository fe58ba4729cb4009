/*
 * Shows a collection of tiles in a grid whose column count and tile size follow the view's width.
 * The items list goes straight to the inner collection view, and a tap runs a command with the
 * tapped tile's Guid. Whenever the width or the requested tile size changes, AdjustItemsSize
 * recomputes CollectionViewSpan and AdjustedItemSize, and bindings pick up their change
 * notifications.
 */
using WelsaZa.Models;
using System;
using System.Collections;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelsaZa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TileView : ContentView
    {
        public TileView()
        {
            InitializeComponent();
        }

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource),
            typeof(ICollection), typeof(TileView), null, BindingMode.OneWay, null, OnItemsSourceChanged);
        public ICollection ItemsSource
        {
            get => (ICollection)GetValue(ItemsSourceProperty);
            set
            {
                if (Equals(ItemsSource, value)) { return; }
                SetValue(ItemsSourceProperty, value);
                OnPropertyChanged(nameof(ItemsSource));
            }
        }

        static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is TileView tileView)
            {
                // A value that is not an ICollection arrives here as null, which leaves the inner
                // list empty.
                tileView.collectionView.ItemsSource = newValue as ICollection;
            }
        }

        public static readonly BindableProperty ItemsSizeRequestProperty = BindableProperty.Create(nameof(ItemsSizeRequest),
            typeof(double), typeof(TileView), null, BindingMode.OneWay, null, OnItemsSizeRequestChanged);
        public double ItemsSizeRequest
        {
            get => Convert.ToDouble(GetValue(ItemsSizeRequestProperty));
            set
            {
                if (ItemsSizeRequest == value) { return; }
                SetValue(ItemsSizeRequestProperty, value);
                OnPropertyChanged(nameof(ItemsSizeRequest));
            }
        }

        static void OnItemsSizeRequestChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is TileView tileView)
            {
                tileView.AdjustItemsSize();
            }
        }


        /// <summary>
        /// Starts at one column, so the grid has a valid span before the first layout pass.
        /// </summary>
        private int _collectionViewSpan = 1;
		public int CollectionViewSpan
		{
			get => _collectionViewSpan;
			set
			{
				if (_collectionViewSpan == value) { return; }
				_collectionViewSpan = value;
				OnPropertyChanged(nameof(CollectionViewSpan));
			}
		}

        /// <summary>
        /// The width each tile actually gets: the requested size plus its share of the row's
        /// leftover width.
        /// </summary>
        private double _adjustedItemSize = 0;
        public double AdjustedItemSize
        {
            get => _adjustedItemSize;
            set
            {
                if (_adjustedItemSize == value) { return; }
                _adjustedItemSize = value;
                OnPropertyChanged(nameof(AdjustedItemSize));
            }
        }

        public static readonly BindableProperty ItemTappedCommandProperty = BindableProperty.Create(nameof(ItemTappedCommand),
            typeof(ICommand), typeof(TileView), null, BindingMode.OneWay, null, ItemTappedCommandPropertyChanged);
        public ICommand ItemTappedCommand
        {
            get => (ICommand)GetValue(ItemTappedCommandProperty);
            set
            {
                if (Equals(ItemTappedCommand, value)) { return; }
                SetValue(ItemTappedCommandProperty, value);
                OnPropertyChanged(nameof(ItemTappedCommand));
            }
        }
        private static void ItemTappedCommandPropertyChanged(BindableObject bindable, object oldValue, object newValue) { }

        public static readonly BindableProperty RefreshCommandProperty = BindableProperty.Create(nameof(RefreshCommand),
            typeof(ICommand), typeof(TileView), null, BindingMode.OneWay, null, RefreshCommandPropertyChanged);
        public ICommand RefreshCommand
        {
            get => (ICommand)GetValue(RefreshCommandProperty);
            set
            {
                if (Equals(RefreshCommand, value)) { return; }
                SetValue(RefreshCommandProperty, value);
                OnPropertyChanged(nameof(RefreshCommand));
            }
        }
        private static void RefreshCommandPropertyChanged(BindableObject bindable, object oldValue, object newValue) { }

        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing),
            typeof(bool), typeof(TileView), false, BindingMode.OneWay, null, IsRefreshingPropertyChanged);
        public bool IsRefreshing
        {
            get => (bool)GetValue(IsRefreshingProperty);
            set
            {
                if (IsRefreshing == value) { return; }
                SetValue(IsRefreshingProperty, value);
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }
        private static void IsRefreshingPropertyChanged(BindableObject bindable, object oldValue, object newValue) { }

        /// <summary>
        /// Layout can report a zero or negative size before the view is measured. Those passes are
        /// skipped, so the span is only computed from a real width.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (width > 0 && height > 0)
            {
                AdjustItemsSize();
            }
        }

        /// <summary>
        /// Depends on both Width and ItemsSizeRequest, so it runs from both the size and the
        /// property callbacks. For example, Width 400 and request 100 give a span of 390 / 110 = 3
        /// columns. The leftover is (380 − 330) / 3 ≈ 16.67, so each tile becomes about 116.67
        /// wide.
        /// </summary>
        private void AdjustItemsSize()
		{
			// Each tile is counted with a 10-unit margin. Convert.ToInt32 rounds to the nearest
			// whole number rather than truncating, so the division is an integer division of
			// rounded values.
			var span = Convert.ToInt32(Width - 10) / Convert.ToInt32(ItemsSizeRequest + 10);
			// A width narrower than one tile plus its margin gives 0 columns. At least one column
			// is kept so the division below is never by zero, and the bound grid never sees 0.
			CollectionViewSpan = span <= 0 ? 1 : span;
            // The 20 subtracted from Width is the outer margin. The leftover is shared equally
            // among the columns, so the tiles stretch to fill the row.
            var leftoverPerColumn = ((Width - 20) - ((ItemsSizeRequest + 10) * CollectionViewSpan)) / CollectionViewSpan;
			// Assigns only when the result differs, so repeated layout passes with the same width
			// don't raise notifications.
			if (AdjustedItemSize != (ItemsSizeRequest + leftoverPerColumn))
            {
                AdjustedItemSize = ItemsSizeRequest + leftoverPerColumn;
            }
		}

		/// <summary>
		/// Turns a selection into a tap. The command receives only the tile's Guid, not the item
		/// itself.
		/// </summary>
		void OnCollectionViewSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Items that are not TileItem instances give null, and no command runs for them.
			var currentSelection = e.CurrentSelection.FirstOrDefault() as TileItem;
			if (currentSelection != null)
			{
				ItemTappedCommand?.Execute(currentSelection.Guid);
			}
			// Clearing the selection lets the same tile be tapped again. This raises the event
			// once more with an empty selection, and FirstOrDefault then yields null, so the
			// command does not run a second time.
			if (sender is CollectionView collectionView) { collectionView.SelectedItem = null; }
		}
    }
}
