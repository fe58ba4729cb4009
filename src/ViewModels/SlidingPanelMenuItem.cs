/*
 * Plain data for one sliding-panel menu row: title, icon source, item type and a linked
 * PasswordEntry.
 */
using WelsaZa.Models.JsonObjects;

namespace WelsaZa.ViewModels
{
    public class SlidingPanelMenuItem
    {
        public string Title { get; set; }
        public string IconSource { get; set; }
        public SlidingPanelMenuItemType Type { get; set; }
        public PasswordEntry PasswordEntry { get; set; }
    }
}
