/*
 * Holds the display data for one list row: title, image, colors, usage counters, links and a row
 * type. The colors come from the application's resource dictionary when the row is constructed.
 * The tint list for the row's image is built lazily from ItemType on first read.
 */
using System;
using System.Collections.Generic;
using FFImageLoading.Transformations;
using Xamarin.Forms;

namespace WelsaZa.Models
{
    public class RowItem
    {
        /// <summary>
        /// Each new row gets a fresh identifier, so two rows with identical content are still
        /// distinct.
        /// </summary>
        public Guid Guid { get; set; } = Guid.NewGuid();

        public string Title { get; set; }

        public string ImageUrl { get; set; }

        /// <summary>
        /// Read once at construction, so the application and this resource key must already exist
        /// then, and later resource changes do not reach existing rows.
        /// </summary>
        public Color BackgroundColor { get; set; } = (Color) Application.Current.Resources["RowItemBackgroundColor"];

        public Color TitleColor { get; set; } = (Color) Application.Current.Resources["RowItemTitleColor"];

        public bool Visible { get; set; }

        private List<FFImageLoading.Work.ITransformation> _tintTransformationList = new List<FFImageLoading.Work.ITransformation>();

        public List<FFImageLoading.Work.ITransformation> TintTransformation
        {
            get
            {
                // Once filled, the list is reused, so the tint is fixed at first read and a later
                // ItemType change does not alter it.
                if (_tintTransformationList.Count > 0)
                {
                    return _tintTransformationList;
                }

                switch (ItemType)
                {
                    case RowItemType.PropertySetting:
                    case RowItemType.CheckBoxProperty:
                    case RowItemType.SelectProperty:
                    case RowItemType.Donate:
                    case RowItemType.Refresh:
                    case RowItemType.Connected:
                    case RowItemType.About:
                    case RowItemType.WatchTutorial:
                        _tintTransformationList.Add(new TintTransformation
                        {
                            EnableSolidColor = true,
                            HexColor = ((Color) Application.Current.Resources["RowItemTitleColor"]).ToHex()
                        });

                        return _tintTransformationList;
                    // Other row types get no tint and nothing is cached, so every read for them
                    // rechecks ItemType.
                    default:
                        return null;
                }
            }

            private set
            {
                _tintTransformationList = value;
            }
        }

        public string Username { get; set; }
        public string Link { get; set; }
        public string MobileLink { get; set; }
        public int Cnt { get; set; }
        public long Created { get; set; }
        public long LastUsed { get; set; }
        public bool IsAddItem { get; set; }
        public RowItemType ItemType { get; set; } = RowItemType.Unknown;
    }
}
