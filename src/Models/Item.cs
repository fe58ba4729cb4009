/*
 * Plain data holder for an item with identifier, text and description.
 */
namespace WelsaZa.Models
{
    public class Item
    {
        public string Id{ get; set; }

        public string Text { get; set; }

        public string Description { get; set; }
    }
}
