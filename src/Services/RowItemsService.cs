/*
 * Keeps an in-memory cache of RowItem tiles keyed by Guid and builds the tile lists shown in the
 * grids for passwords, credit cards, bank accounts, personal IDs and popular sites. Every access
 * locks the cache dictionary itself, and builders running on worker tasks use the same lock. Each
 * builder filters the cache by ItemType, can apply a case-insensitive title search, and usually
 * puts one reused "add new" tile first. It then pads the list with stubs through ComplementStub.
 * Popular sites are rebuilt from the JSON in StorageService on each call, and ClearItemsCache
 * drops every tile, including the add and stub tiles.
 */
using WelsaZa.Localization;
using WelsaZa.Models;
using WelsaZa.Models.JsonObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace WelsaZa.Services
{
    public class RowItemsService
    {
        public RowItemsService(SettingsService settingsService, StorageService storageService)
        {
            SettingsService = settingsService;
            StorageService = storageService;
        }

        private Dictionary<Guid, RowItem> RowItemsCache { get; set; } = new Dictionary<Guid, RowItem>();

        public void AddRowItem(Guid itemGuid, RowItem rowItem)
        {
            lock (RowItemsCache)
            {
                // Dictionary.Add throws ArgumentException if the Guid is already cached, so each
                // item can be added only once until ClearItemsCache runs.
                RowItemsCache.Add(itemGuid, rowItem);
            }
        }

        /// <summary>
        /// Pads the list with invisible stub tiles so its length is a whole multiple of
        /// rowItemsCount, which keeps the last grid row full. Example: 5 items with rowItemsCount 3
        /// gives 5 % 3 = 2, so 1 stub is added for a total of 6. With 6 items nothing is added. An
        /// empty list gets a full row of stubs. rowItemsCount must be positive, because the modulo
        /// throws for zero. Its callers hold the cache's lock.
        /// </summary>
        public void ComplementStub(List<RowItem> rowItems, int rowItemsCount)
        {
            // Stubs of earlier builds are removed first, so they do not pile up in the cache on
            // every rebuild.
            foreach (var oldStub in RowItemsCache.Values.Where(p => p.ItemType == RowItemType.Stub).ToList())
            {
                RowItemsCache.Remove(oldStub.Guid);
            }

            // The zero-count check covers the empty list: 0 % 3 is 0, so without it an empty list
            // would get no stubs.
            if (rowItems.Count == 0 || rowItems.Count % rowItemsCount != 0)
            {
                var stubItemsCount = rowItemsCount - rowItems.Count % rowItemsCount;
                for (var i = 0; i < stubItemsCount; i++)
                {
                    var stubItem = new RowItem
                    {
                        Title = "",
                        ImageUrl = "",
                        Visible = false,
                        BackgroundColor = (Color)Application.Current.Resources["PageBackgroundColor"],
                        ItemType = RowItemType.Stub
                    };
                    rowItems.Add(stubItem);
                    // Stubs are cached too, so GetRowItemByGuid can resolve the stubs of the
                    // latest build. Each call creates new stubs with their own Guids.
                    RowItemsCache.Add(stubItem.Guid, stubItem);
                }
            }
        }

        public RowItem GetRowItemByGuid(Guid guid)
        {
            lock (RowItemsCache)
            {
                // Returns null for unknown Guids, for example after ClearItemsCache, or for stubs
                // and popular sites that a later build has replaced.
                return RowItemsCache.ContainsKey(guid) ? RowItemsCache[guid] : null;
            }
        }

        /// <summary>
        /// This method does not await or start a task, so it runs synchronously on the calling
        /// thread while holding the lock. The wallet builders run their work through
        /// Task.Factory.StartNew.
        /// </summary>
        public async Task<List<RowItem>> GetPasswordRowItems(int rowItemsCount, string searchRequest = "")
        {
            lock (RowItemsCache)
            {
                var passwordRowItems = new List<RowItem>();
                // A null or empty search returns every password. Otherwise both sides are
                // lowercased, so "Mail" matches a title of "gmail".
                if (string.IsNullOrEmpty(searchRequest))
                {
                    passwordRowItems.AddRange(RowItemsCache.Values.Where(p => p.ItemType == RowItemType.Password).ToList());
                }
                else
                {
                    passwordRowItems.AddRange(RowItemsCache.Values.Where(p => p.ItemType == RowItemType.Password
                    && p.Title.ToLower().Contains(searchRequest.ToLower())).ToList());
                }

                // PasswordSortMode returns an empty string when it was never set, and that value
                // or any unlisted one matches no case. The list then keeps the dictionary's
                // enumeration order.
                switch (SettingsService.PasswordSortMode)
                {
                    case "Alphabetically":
                        passwordRowItems = passwordRowItems.OrderBy(p => p.Title).ToList();
                        break;

                    case "Most used":
                        // The higher Cnt comes first. OrderBy and OrderByDescending are stable, so
                        // ties keep the cache order.
                        passwordRowItems = passwordRowItems.OrderByDescending(p => p.Cnt).ToList();
                        break;

                    case "Recent used":
                        passwordRowItems = passwordRowItems.OrderByDescending(p => p.LastUsed).ToList();
                        break;

                    case "Data created":
                        passwordRowItems = passwordRowItems.OrderByDescending(p => p.Created).ToList();
                        break;
                }

                // The add tile is created once per cache lifetime and reused, so its Guid stays
                // the same across rebuilds until ClearItemsCache.
                if (!RowItemsCache.Values.Any(p => p.ItemType == RowItemType.AddNewItem))
                {
                    var addRowItem = new RowItem
                    {
                        Title = AppResources.add_new,
                        ImageUrl = "ic_add_item.png",
                        IsAddItem = true,
                        Visible = true,
                        ItemType = RowItemType.AddNewItem
                    };
                    // It is inserted after sorting so that it always stays at index 0, whatever
                    // the sort mode. Unlike the wallet builders, passwords show it during a search
                    // too.
                    passwordRowItems.Insert(0, addRowItem);
                    RowItemsCache.Add(addRowItem.Guid, addRowItem);
                }
                else
                {
                    passwordRowItems.Insert(0, RowItemsCache.Values
                        .First(p => p.ItemType == RowItemType.AddNewItem));
                }

                // Padding counts the add tile. With 4 passwords the list holds 5 items, and with
                // rowItemsCount 3 this adds 1 stub for a total of 6.
                ComplementStub(passwordRowItems, rowItemsCount);
                return passwordRowItems;
            }
        }

        public async Task<List<RowItem>> GetCreditCardRowItems(int rowItemsCount, string searchRequest = "")
        {
            // The build runs on a thread-pool task. ConfigureAwait(true) resumes on the captured
            // context, so the caller continues where it awaited.
            return await Task.Factory.StartNew(() =>
            {
                lock (RowItemsCache)
                {
                    var cardRowItems = new List<RowItem>();
                    // Without a search the list is the add tile followed by all credit cards in
                    // cache order. A search returns only the matching cards, with no add tile, and
                    // the cards are not sorted in either case.
                    if (string.IsNullOrEmpty(searchRequest))
                    {
                        if (!RowItemsCache.Values.Any(p => p.ItemType == RowItemType.AddNewCreditCard))
                        {
                            var addRowItem = new RowItem
                            {
                                Title = AppResources.add_new,
                                ImageUrl = "ic_add_item.png",
                                IsAddItem = true,
                                Visible = true,
                                ItemType = RowItemType.AddNewCreditCard
                            };
                            cardRowItems.Add(addRowItem);
                            RowItemsCache.Add(addRowItem.Guid, addRowItem);
                        }
                        else
                        {
                            cardRowItems.Add(RowItemsCache.Values
                                .First(p => p.ItemType == RowItemType.AddNewCreditCard));
                        }

                        cardRowItems.AddRange(RowItemsCache.Values.Where(p => p.ItemType == RowItemType.CreditCard)
                            .ToList());
                        ComplementStub(cardRowItems, rowItemsCount);
                    }
                    else
                    {
                        cardRowItems.AddRange(RowItemsCache.Values.Where(p => p.ItemType == RowItemType.CreditCard
                        && p.Title.ToLower().Contains(searchRequest.ToLower())).ToList());
                        ComplementStub(cardRowItems, rowItemsCount);
                    }

                    return cardRowItems;
                }
            }).ConfigureAwait(true);
        }

        /// <summary>
        /// Follows the same steps as GetCreditCardRowItems, using the AddNewBankAccount and
        /// BankAccount item types.
        /// </summary>
        public async Task<List<RowItem>> GetBankAccountRowItems(int rowItemsCount, string searchRequest = "")
        {
            return await Task.Factory.StartNew(() =>
            {
                lock (RowItemsCache)
                {
                    var bankAccountRowItems = new List<RowItem>();
                    if (string.IsNullOrEmpty(searchRequest))
                    {
                        if (!RowItemsCache.Values.Any(p => p.ItemType == RowItemType.AddNewBankAccount))
                        {
                            var addRowItem = new RowItem
                            {
                                Title = AppResources.add_new,
                                ImageUrl = "ic_add_item.png",
                                IsAddItem = true,
                                Visible = true,
                                ItemType = RowItemType.AddNewBankAccount
                            };
                            bankAccountRowItems.Add(addRowItem);
                            RowItemsCache.Add(addRowItem.Guid, addRowItem);
                        }
                        else
                        {
                            bankAccountRowItems.Add(RowItemsCache.Values
                                .First(p => p.ItemType == RowItemType.AddNewBankAccount));
                        }

                        bankAccountRowItems.AddRange(RowItemsCache.Values.Where(p => p.ItemType == RowItemType.BankAccount)
                            .ToList());
                        ComplementStub(bankAccountRowItems, rowItemsCount);
                    }
                    else
                    {
                        bankAccountRowItems.AddRange(RowItemsCache.Values.Where(p => p.ItemType == RowItemType.BankAccount
                            && p.Title.ToLower().Contains(searchRequest.ToLower())).ToList());
                        ComplementStub(bankAccountRowItems, rowItemsCount);
                    }

                    return bankAccountRowItems;
                }
            }).ConfigureAwait(true);
        }

        /// <summary>
        /// Follows the same steps as GetCreditCardRowItems, using the AddNewPersonalIDs and
        /// PersonalIDs item types.
        /// </summary>
        public async Task<List<RowItem>> GetPersonalIDsRowItems(int rowItemsCount, string searchRequest = "")
        {
            return await Task.Factory.StartNew(() =>
            {
                lock (RowItemsCache)
                {
                    var personalIDsRowItems = new List<RowItem>();
                    if (string.IsNullOrEmpty(searchRequest))
                    {
                        if (!RowItemsCache.Values.Any(p => p.ItemType == RowItemType.AddNewPersonalIDs))
                        {
                            var addRowItem = new RowItem
                            {
                                Title = AppResources.add_new,
                                ImageUrl = "ic_add_item.png",
                                IsAddItem = true,
                                Visible = true,
                                ItemType = RowItemType.AddNewPersonalIDs
                            };
                            personalIDsRowItems.Add(addRowItem);
                            RowItemsCache.Add(addRowItem.Guid, addRowItem);
                        }
                        else
                        {
                            personalIDsRowItems.Add(RowItemsCache.Values
                                .First(p => p.ItemType == RowItemType.AddNewPersonalIDs));
                        }

                        personalIDsRowItems.AddRange(RowItemsCache.Values.Where(p => p.ItemType == RowItemType.PersonalIDs)
                            .ToList());
                        ComplementStub(personalIDsRowItems, rowItemsCount);
                    }
                    else
                    {
                        personalIDsRowItems.AddRange(RowItemsCache.Values.Where(p => p.ItemType == RowItemType.PersonalIDs
                            && p.Title.ToLower().Contains(searchRequest.ToLower())).ToList());
                        ComplementStub(personalIDsRowItems, rowItemsCount);
                    }

                    return personalIDsRowItems;
                }
            }).ConfigureAwait(true);
        }

        /// <summary>
        /// Popular sites are not kept between calls. The old ones are removed and new ones are
        /// created from stored JSON, so each call issues fresh Guids, and Guids from an earlier
        /// call no longer resolve.
        /// </summary>
        public async Task<List<RowItem>> GetPopularSiteRowItems(int rowItemsCount)
        {
            lock (RowItemsCache)
            {
                var itemList = new List<RowItem>();
                var forRemove = RowItemsCache.Values.Where(p => p.ItemType == RowItemType.PopularSite).ToList();
                foreach (var rowItem in forRemove)
                {
                    RowItemsCache.Remove(rowItem.Guid);
                }

                // Only the popular-site tiles are rebuilt. The AddNewSite tile survives the
                // removal above and is reused.
                if (!RowItemsCache.Values.Any(p => p.ItemType == RowItemType.AddNewSite))
                {
                    var addRowItem = new RowItem
                    {
                        Title = AppResources.add_new,
                        ImageUrl = "ic_add_item.png",
                        IsAddItem = true,
                        Visible = true,
                        ItemType = RowItemType.AddNewSite
                    };
                    itemList.Add(addRowItem);
                    RowItemsCache.Add(addRowItem.Guid, addRowItem);
                }
                else
                {
                    itemList.Add(RowItemsCache.Values
                        .First(p => p.ItemType == RowItemType.AddNewSite));
                }

                var popularSitesReceived = JsonObject.DeserializeFromString<PopularSitesReceived>(StorageService.PopularSites);
                // When deserialization yields null, the grid shows only the add tile, padded with
                // stubs to one full row.
                if (popularSitesReceived == null)
                {
                    ComplementStub(itemList, rowItemsCount);
                    return itemList;
                }

                foreach (var item in popularSitesReceived.Data)
                {
                    var popularSite = new RowItem
                    {
                        Title = item.Title,
                        ImageUrl = item.ImageLink ?? "",
                        Link = item.Link,
                        MobileLink = item.MobileLink,
                        Username = item.Username,
                        Visible = true,
                        ItemType = RowItemType.PopularSite
                    };

                    itemList.Add(popularSite);
                    RowItemsCache.Add(popularSite.Guid, popularSite);
                }

                ComplementStub(itemList, rowItemsCount);
                return itemList;
            }
        }

        public int GetCreditCardsCount()
        {
            lock (RowItemsCache)
            {
                // Counts only real cards. The add tile and the stubs have other item types.
                return RowItemsCache.Values.Count(p => p.ItemType == RowItemType.CreditCard);
            }
        }

        public int GetWalletItemsCount()
        {
            lock (RowItemsCache)
            {
                // The wallet count is the sum of the three item types, for example 2 cards, 1
                // account and 0 IDs gives 3.
                return RowItemsCache.Values.Count(p => p.ItemType == RowItemType.CreditCard
                || p.ItemType == RowItemType.BankAccount || p.ItemType == RowItemType.PersonalIDs);
            }
        }

        public int GetPasswordsCount()
        {
            lock (RowItemsCache)
            {
                return RowItemsCache.Values.Count(p => p.ItemType == RowItemType.Password);
            }
        }

        public void ClearItemsCache()
        {
            lock (RowItemsCache)
            {
                // The add tiles are removed as well, so the next build creates new ones with new
                // Guids.
                RowItemsCache.Clear();
            }
        }

        /// <summary>
        /// Both are set once in the constructor. The sort mode is read from SettingsService and the
        /// popular-sites JSON from StorageService.
        /// </summary>
        private SettingsService SettingsService { get; set; }
        private StorageService StorageService { get; set; }
    }
}
