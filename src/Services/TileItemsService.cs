/*
 * Keeps an in-memory cache of tiles keyed by Guid and serves them to screens as filtered lists for
 * passwords, credit cards, bank accounts, personal IDs and popular sites. Every list method runs
 * its work on a pool thread while holding the cache's lock, and on each call it either creates or
 * reuses one "add new" placeholder tile per category, storing new placeholders in the cache.
 * Popular-site tiles are rebuilt from the stored JSON on every call, while other tiles enter only
 * through AddTileItem. Password lists are sorted by the mode held in SettingsService, and the
 * remaining categories are not sorted.
 */
using System;
using System.Linq;
using WelsaZa.Localization;
using System.Threading.Tasks;
using System.Collections.Generic;
using WelsaZa.Models;
using WelsaZa.Models.JsonObjects;

namespace WelsaZa.Services
{
    public class TileItemsService
    {
        /// <summary>
        /// The dictionary is also the lock object for every method here, so any new code that
        /// touches it must lock it as well.
        /// </summary>
        private Dictionary<Guid, TileItem> TileItemsCache { get; set; } = new Dictionary<Guid, TileItem>();

        public TileItemsService(SettingsService settingsService, StorageService storageService)
        {
            _settingsService = settingsService;
            _storageService = storageService;
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so adding the same Guid twice fails instead of
        /// replacing the tile.
        /// </summary>
        public void AddTileItem(Guid itemGuid, TileItem tileItem)
        {
            lock (TileItemsCache)
            {
                TileItemsCache.Add(itemGuid, tileItem);
            }
        }

        /// <summary>
        /// Returns null for an unknown Guid, including Guids of popular-site tiles that were
        /// dropped when that list was rebuilt.
        /// </summary>
        public TileItem GetTileItemByGuid(Guid guid)
        {
            lock (TileItemsCache)
            {
                if(!TileItemsCache.ContainsKey(guid))
                {
                    return null;
                }

                return TileItemsCache[guid];
            }
        }

        /// <summary>
        /// Builds the password list: filter by type and optional search text, sort by the chosen
        /// mode, then put the "add new" tile first.
        /// </summary>
        public async Task<List<TileItem>> GetPasswordTileItems(string searchRequest = "")
        {
            // The filtering runs on a pool thread while other calls may use the cache, so every
            // use of the cache holds its lock.
            return await Task.Factory.StartNew(() =>
            {
                lock (TileItemsCache)
                {
                    List<TileItem> passwordTileItems = new List<TileItem>();

                    // A null or empty search returns every password tile.
                    if (string.IsNullOrEmpty(searchRequest))
                    {
                        passwordTileItems.AddRange(TileItemsCache.Values.Where(p => p.ItemType == TileItemType.Password).ToList());
                    }
                    else
                    {
                        // Matching lowercases both sides, so a search for "MAIL" matches the title
                        // "Gmail".
                        passwordTileItems.AddRange(TileItemsCache.Values.Where(p => p.ItemType == TileItemType.Password && p.Title.ToLower().Contains(searchRequest.ToLower())).ToList());
                    }

                    // The mode string must match one of these literals exactly, and any other
                    // value leaves the tiles in dictionary enumeration order.
                    switch (_settingsService.PasswordSortMode)
                    {
                        case "Alphabetically":
                            passwordTileItems = passwordTileItems.OrderBy(p => p.Title).ToList();
                            break;
                        case "Most used":
                            // Descending, so a tile with a count of 12 comes before one with a
                            // count of 3.
                            passwordTileItems = passwordTileItems.OrderByDescending(p => p.Cnt).ToList();
                            break;
                        case "Recent used":
                            passwordTileItems = passwordTileItems.OrderByDescending(p => p.LastUsed).ToList();
                            break;
                        case "Data created":
                            passwordTileItems = passwordTileItems.OrderByDescending(p => p.Created).ToList();
                            break;
                        default:
                            break;
                    }

                    // The placeholder is created only once and then kept in the cache, so later
                    // calls return the same tile with the same Guid. It is inserted after sorting,
                    // so it stays first in every mode and is returned even when the search matches
                    // nothing.
                    if(!TileItemsCache.Values.Any(p => p.ItemType == TileItemType.AddNewItem))
                    {
                        TileItem tileItem = new TileItem
                        {
                            Title = AppResources.add_new,
                            ImageUrl = "ic_add_item_light.png",
                            ItemType = TileItemType.AddNewItem
                        };
                            passwordTileItems.Insert(0, tileItem);
                        TileItemsCache.Add(tileItem.Guid, tileItem);
                    }
                    else
                    {
                        passwordTileItems.Insert(0, TileItemsCache.Values.First(p => p.ItemType == TileItemType.AddNewItem));
                    }

                    return passwordTileItems;
                }
            }).ConfigureAwait(true);
        }
        
        /// <summary>
        /// Unlike the password list, the "add new" tile appears here only when there is no search
        /// text, and the result is not sorted.
        /// </summary>
        public async Task<List<TileItem>> GetCreditCardTileItems(string searchRequest = "")
        {
            return await Task.Factory.StartNew(() =>
            {
                lock (TileItemsCache)
                {
                    List<TileItem> tileItems = new List<TileItem>();

                    if (string.IsNullOrEmpty(searchRequest))
                    {
                        if (!TileItemsCache.Values.Any(p => p.ItemType == TileItemType.AddNewCreditCard))
                        {
                            TileItem tileItem = new TileItem
                            {
                                Title = AppResources.add_new,
                                ImageUrl = "ic_add_item_light.png",
                                ItemType = TileItemType.AddNewCreditCard
                            };
                            tileItems.Add(tileItem);
                            TileItemsCache.Add(tileItem.Guid, tileItem);
                        }
                        else
                        {
                            tileItems.Add(TileItemsCache.Values.First(p => p.ItemType == TileItemType.AddNewCreditCard));
                        }

                        // Cards follow the placeholder in dictionary enumeration order.
                        tileItems.AddRange(TileItemsCache.Values.Where(p => p.ItemType == TileItemType.CreditCard).ToList());
                    }
                    else
                    {
                        tileItems.AddRange(TileItemsCache.Values.Where(p => p.ItemType == TileItemType.CreditCard && p.Title.ToLower().Contains(searchRequest.ToLower())).ToList());
                    }

                    return tileItems;
                }
            }).ConfigureAwait(true);
        }

        /// <summary>
        /// Follows the same pattern as the credit-card list, with the bank-account tile types.
        /// </summary>
        public async Task<List<TileItem>> GetBankAccountTileItems(string searchRequest = "")
        {
            return await Task.Factory.StartNew(() =>
            {
                lock (TileItemsCache)
                {
                    List<TileItem> tileItems = new List<TileItem>();

                    if (string.IsNullOrEmpty(searchRequest))
                    {
                        if (!TileItemsCache.Values.Any(p => p.ItemType == TileItemType.AddNewBankAccount))
                        {
                            TileItem tileItem = new TileItem
                            {
                                Title = AppResources.add_new,
                                ImageUrl = "ic_add_item_light.png",
                                ItemType = TileItemType.AddNewBankAccount
                            };
                            tileItems.Add(tileItem);
                            TileItemsCache.Add(tileItem.Guid, tileItem);
                        }
                        else
                        {
                            tileItems.Add(TileItemsCache.Values.First(p => p.ItemType == TileItemType.AddNewBankAccount));
                        }

                        tileItems.AddRange(TileItemsCache.Values.Where(p => p.ItemType == TileItemType.BankAccount).ToList());
                    }
                    else
                    {
                        tileItems.AddRange(TileItemsCache.Values.Where(p => p.ItemType == TileItemType.BankAccount && p.Title.ToLower().Contains(searchRequest.ToLower())).ToList());
                    }

                    return tileItems;
                }
            }).ConfigureAwait(true);
        }

        /// <summary>
        /// Follows the same pattern as the credit-card list, with the personal-ID tile types.
        /// </summary>
        public async Task<List<TileItem>> GetPersonalIDsTileItems(string searchRequest = "")
        {
            return await Task.Factory.StartNew(() =>
            {
                lock (TileItemsCache)
                {
                    List<TileItem> tileItems = new List<TileItem>();

                    if (string.IsNullOrEmpty(searchRequest))
                    {
                        if (!TileItemsCache.Values.Any(p => p.ItemType == TileItemType.AddNewPersonalIDs))
                        {
                            TileItem tileItem = new TileItem
                            {
                                Title = AppResources.add_new,
                                ImageUrl = "ic_add_item_light.png",
                                ItemType = TileItemType.AddNewPersonalIDs
                            };
                            tileItems.Add(tileItem);
                            TileItemsCache.Add(tileItem.Guid, tileItem);
                        }
                        else
                        {
                            tileItems.Add(TileItemsCache.Values.First(p => p.ItemType == TileItemType.AddNewPersonalIDs));
                        }

                        tileItems.AddRange(TileItemsCache.Values.Where(p => p.ItemType == TileItemType.PersonalIDs).ToList());
                    }
                    else
                    {
                        tileItems.AddRange(TileItemsCache.Values.Where(p => p.ItemType == TileItemType.PersonalIDs && p.Title.ToLower().Contains(searchRequest.ToLower())).ToList());
                    }

                    return tileItems;
                }
            }).ConfigureAwait(true);
        }

        /// <summary>
        /// Rebuilds the popular-site tiles from storage on every call, placing the "add new" tile
        /// first. A search filter is not offered here.
        /// </summary>
        public async Task<List<TileItem>> GetPopularSiteTileItems()
        {
            return await Task.Factory.StartNew(() =>
            {
                lock (TileItemsCache)
                {
                    List<TileItem> tileItems = new List<TileItem>();

                    //Delete old popular sites
                    foreach (var item in TileItemsCache.Values.Where(p => p.ItemType == TileItemType.PopularSite).ToList())
                    {
                        // Dropping the previous set first stops the cache from growing on each
                        // call, but their Guids stop resolving.
                        TileItemsCache.Remove(item.Guid);
                    }

                    //Add new site
                    if (!TileItemsCache.Values.Any(p => p.ItemType == TileItemType.AddNewSite))
                    {
                        TileItem tileItem = new TileItem
                        {
                            Title = AppResources.add_new,
                            ImageUrl = "ic_add_item_light.png",
                            ItemType = TileItemType.AddNewSite
                        };
                        tileItems.Add(tileItem);
                        TileItemsCache.Add(tileItem.Guid, tileItem);
                    }
                    else
                    {
                        tileItems.Add(TileItemsCache.Values.First(p => p.ItemType == TileItemType.AddNewSite));
                    }

                    // The stored JSON string is parsed on each call, and a null result returns
                    // only the placeholder tile.
                    var popularSitesReceived = JsonObject.DeserializeFromString<PopularSitesReceived>(_storageService.PopularSites);
                    if (null == popularSitesReceived)
                    {
                        return tileItems;
                    }

                    foreach (var item in popularSitesReceived.Data)
                    {
                        TileItem tileItem = new TileItem
                        {
                            Title = item.Title,
                            ImageUrl = item.ImageLink ?? "",
                            Link = item.Link,
                            MobileLink = item.MobileLink,
                            Username = item.Username,
                            ItemType = TileItemType.PopularSite
                        };

                        tileItems.Add(tileItem);
                        // Each rebuild creates new Guids, so Guids from an earlier call never
                        // match these tiles.
                        TileItemsCache.Add(tileItem.Guid, tileItem);
                    }

                    return tileItems;
                }
            }).ConfigureAwait(true);
        }

        /// <summary>
        /// Counts only real cards, not the "add new" placeholder.
        /// </summary>
        public int GetCreditCardsCount()
        {
            lock (TileItemsCache)
            {
                return TileItemsCache.Values.Count(p => p.ItemType == TileItemType.CreditCard);
            }
        }

        /// <summary>
        /// For example, 2 cards, 1 bank account and 3 IDs give 6, and placeholders are not counted.
        /// </summary>
        public int GetWalletItemsCount()
        {
            lock (TileItemsCache)
            {
                return TileItemsCache.Values.Count(p => p.ItemType == TileItemType.CreditCard || p.ItemType == TileItemType.BankAccount || p.ItemType == TileItemType.PersonalIDs);
            }
        }

        public int GetPasswordsCount()
        {
            lock (TileItemsCache)
            {
                return TileItemsCache.Values.Count(p => p.ItemType == TileItemType.Password);
            }
        }

        /// <summary>
        /// This also removes the placeholders, so the next list call creates new ones with new
        /// Guids.
        /// </summary>
        public void ClearItemsCache()
        {
            lock (TileItemsCache)
            {
                TileItemsCache.Clear();
            }
        }

        /// <summary>
        /// Both services are set only in the constructor.
        /// </summary>
        private SettingsService _settingsService { get; set; }
        private StorageService _storageService { get; set; }
    }
}
