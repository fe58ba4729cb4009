/*
 * Keeps an in-memory list of items, seeded with six entries, and serves the data-store operations
 * from it with tasks that are already complete. Add appends; update and delete find the first item
 * whose Id matches and remove it, and update then appends the new item, so an updated item moves
 * to the end of the list. Add, update and delete always report true, and nothing outlives the
 * instance.
 */
namespace WelsaZa.Services {
	public class MockDataStore : IDataStore<WelsaZa.Models.Item> {
		private System.Collections.Generic.List<WelsaZa.Models.Item> items;

		public MockDataStore() {
			items = new System.Collections.Generic.List<WelsaZa.Models.Item>();
			// Each seed item gets a new GUID string as its Id, so the ids differ every time a
			// store is built.
			var mockItems = new System.Collections.Generic.List<WelsaZa.Models.Item> {
				new WelsaZa.Models.Item { Id = System.Guid.NewGuid().ToString(), Text = "First item", Description = "This is an item description." },
				new WelsaZa.Models.Item { Id = System.Guid.NewGuid().ToString(), Text = "Second item", Description = "This is an item description." },
				new WelsaZa.Models.Item { Id = System.Guid.NewGuid().ToString(), Text = "Third item", Description = "This is an item description." },
				new WelsaZa.Models.Item { Id = System.Guid.NewGuid().ToString(), Text = "Fourth item", Description = "This is an item description." },
				new WelsaZa.Models.Item { Id = System.Guid.NewGuid().ToString(), Text = "Fifth item", Description = "This is an item description." },
				new WelsaZa.Models.Item { Id = System.Guid.NewGuid().ToString(), Text = "Sixth item", Description = "This is an item description." }
			};
			foreach (var item in mockItems) {
				items.Add(item);
			}
		}

		public async System.Threading.Tasks.Task<bool> AddItemAsync(WelsaZa.Models.Item item) {
			items.Add(item);
			return await System.Threading.Tasks.Task.FromResult(true);
		}

		public async System.Threading.Tasks.Task<bool> UpdateItemAsync(WelsaZa.Models.Item item) {
			// When no item has this Id, oldItem is null, Remove finds nothing, and the item is
			// simply appended, so updating an unknown item acts as an add.
			var oldItem = System.Linq.Enumerable.FirstOrDefault(System.Linq.Enumerable.Where(items, arg => arg.Id == item.Id));
			items.Remove(oldItem);
			items.Add(item);
			return await System.Threading.Tasks.Task.FromResult(true);
		}

		public async System.Threading.Tasks.Task<bool> DeleteItemAsync(WelsaZa.Models.Item item) {
			// Matching is by Id, not by reference; an unknown Id leaves the list unchanged but
			// still returns true.
			var oldItem = System.Linq.Enumerable.FirstOrDefault(System.Linq.Enumerable.Where(items, arg => arg.Id == item.Id));
			items.Remove(oldItem);
			return await System.Threading.Tasks.Task.FromResult(true);
		}

		public async System.Threading.Tasks.Task<WelsaZa.Models.Item> GetItemAsync(string id) {
			// Yields null when no item has the id.
			return await System.Threading.Tasks.Task.FromResult(System.Linq.Enumerable.FirstOrDefault(items, s => s.Id == id));
		}

		public async System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<WelsaZa.Models.Item>> GetItemsAsync(bool forceRefresh = false) {
			// forceRefresh is ignored, and the live list itself is returned, so later writes show
			// through it.
			return await System.Threading.Tasks.Task.FromResult(items);
		}
	}
}
