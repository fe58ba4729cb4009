/*
 * Data for one tile: title, image, usage counters, links and tile type. Each instance gets a new
 * Guid, which serves as its cache key.
 */
using System;

namespace WelsaZa.Models
{
    public class TileItem
    {
        public Guid Guid { get; set; } = Guid.NewGuid();
        public string Title { get; set; }
        public string ImageUrl { get; set; }
        public int Cnt { get; set; }
        public long Created { get; set; }
        public long LastUsed { get; set; }
        public string Username { get; set; }
        public string Link { get; set; }
        public string MobileLink { get; set; }
        public TileItemType ItemType { get; set; } = TileItemType.Unknown;
    }
}
