/*
 * Converts between a typed entry and an envelope that keeps the header fields beside the entry
 * body. Wrapping copies the header out of the entry. Parsing fills a fresh T and copies the header
 * back into it.
 */
using System.IO;
using Newtonsoft.Json;

namespace WelsaZa.Models.JsonObjects
{
    public sealed class EntryWrapper<T> where T : BaseEntry, new()
    {
        [JsonProperty("guid")]
        public System.Guid Guid { get; set; }

        [JsonProperty("type")]
        public int Type { get; set; }

        [JsonProperty("time")]
        public long Time { get; set; }

        [JsonProperty("action")]
        public int Action { get; set; }

        [JsonProperty("entry")]
        public T Data { get; }

        public EntryWrapper(T data)
        {
            // Deletion markers are written without an entry body, so Data stays null for them.
            if (data.Action != BaseEntry.ActionDelete)
            {
                Data = data;
            }

            Guid = data.Guid;
            Type = data.Type;
            Time = data.Time;
            Action = data.Action;
        }

        public EntryWrapper(string json)
        {
            Data = new T();
            JsonSerializer serializer = new JsonSerializer();
            // Data has no setter, so Populate fills the T created above in place. The envelope's
            // header then overwrites whatever header the inner entry carried.
            serializer.Populate(new StringReader(json), this);
            Data.Guid = Guid;
            Data.Type = Type;
            Data.Time = Time;
            Data.Action = Action;
        }
    }
}
