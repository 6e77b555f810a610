/*
 * Keeps a paged list of nearby items, refilled when the sort, search type or category changes and
 * extended through FetchMoreDataCommand. Each load calls AroundRequest.Start with the current
 * criteria and listIndex, then merges the response into Items on the Dispatcher. The Dispatcher
 * must be set before any response arrives. The criteria, the paging counters and generation are
 * shared by the setters, the command and LoadItems, and generation lets a late response for a
 * discarded list be ignored. Busy starts true and is cleared only when a response is merged, which
 * keeps page fetches from overlapping.
 */
using System;
using System.Linq;
using Lantavik.Util.AutoLoad;
using System.Collections.Generic;
using Lantavik.Network;
using Lantavik.Models;
using System.ComponentModel;
using Lantavik.Util;
using System.Threading;
using System.Collections.ObjectModel;

namespace Lantavik.Controllers
{
    /// <summary>
    /// A shared instance is created once and exposed through Instance; the constructor is public as
    /// well.
    /// </summary>
    public class AroundController : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Fetches the next page on the thread pool, but only while more items remain and no
        /// request is pending.
        /// </summary>
        private readonly DelegateCommand fetchMoreDataCommand;

        private static AroundController instance = new AroundController();

        /// <summary>
        /// Default criteria sent with requests until a setter changes them.
        /// </summary>
        private int sortType = 2;
        private int searchType;
        private int category = 255;
        /// <summary>
        /// Number of items added to Items so far; passed to AroundRequest.Start as the offset of
        /// the next page.
        /// </summary>
        private int listIndex;
        /// <summary>
        /// Total reported by the last merged response; 0 until one arrives, so the command does
        /// nothing before the first page.
        /// </summary>
        private int listTotal;
        /// <summary>
        /// Counts the restarts of the list, so a response to an earlier request is dropped.
        /// </summary>
        private int generation;

        /// <summary>
        /// Guards LoadCategoryItems so that repeated Load calls don't add the category names twice.
        /// </summary>
        private bool first = true;

        public AroundController()
        {
            Items = new ObservableCollection<ListItem>();
            CategoryItems = new ObservableCollection<string>();
            fetchMoreDataCommand = new DelegateCommand(a =>
            {
                // For example, with 20 of 20 items loaded there is nothing left to fetch. Because
                // busy starts true, the command is also ignored before the first response.
                if (listIndex >= listTotal || busy)
                {
                    return;
                }

                // Set before queueing so that a second invocation before the load finishes sees
                // busy and returns.
                Busy = true;

                ThreadPool.QueueUserWorkItem(b =>
                {
                    LoadItems();
                });
            });
        }

        public ObservableCollection<ListItem> Items { get; private set; }

        /// <summary>
        /// Write-only; LoadItems uses it to run the merge on the UI thread.
        /// </summary>
        public System.Windows.Threading.Dispatcher Dispatcher { private get; set; }

        public ObservableCollection<string> CategoryItems { get; private set; }

        public System.Windows.Input.ICommand FetchMoreDataCommand
        {
            get
            {
                return fetchMoreDataCommand;
            }
        }

        public int SortType
        {
            set
            {
                // Refreshes even when the value is unchanged, unlike Category.
                this.sortType = value;
                Refresh();
            }
        }

        public int SearchType
        {
            set
            {
                this.searchType = value;
                Refresh();
            }
        }

        public int Category
        {
            set
            {
                if (category != value)
                {
                    this.category = value;
                    Refresh();
                }
            }
        }

        public static AroundController Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Starts true, so paging stays blocked until the first page has been merged.
        /// </summary>
        private bool busy = true;
        public bool Busy
        {
            get
            {
                return busy;
            }
            set
            {
                // PropertyChanged is raised only on a real change.
                if (busy == value)
                {
                    return;
                }
                busy = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Busy"));
            }
        }

        /// <summary>
        /// Clears Items and the counters on the calling thread, then bumps generation so any
        /// response still in flight is dropped. It then queues the first page of the new list on
        /// the thread pool.
        /// </summary>
        public void Refresh()
        {
            Busy = true;

            Items.Clear();
            listIndex = listTotal = 0;
            ++generation;
            ThreadPool.QueueUserWorkItem(a =>
            {
                LoadItems();
            });
        }

        /// <summary>
        /// Requests the next page from listIndex on the calling thread without setting Busy. The
        /// category names are built only on the first call.
        /// </summary>
        public void Load()
        {
            LoadItems();

            if (!first)
            {
                return;
            }
            first = false;

            LoadCategoryItems();
        }

        private void LoadItems()
        {
            // Captures generation when the request is sent. If Refresh has run since, for example
            // captured 3 while generation is now 4, the response is discarded.
            int request = generation;
            AroundRequest.Start(searchType, sortType, listIndex, category, (int total, System.Collections.IEnumerable data) =>
            {
                // Items and Busy raise change notifications, so the merge and the counter updates
                // run on the Dispatcher thread.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (request != generation)
                    {
                        return;
                    }
                    ListItem item;
                    foreach (Object obj in data)
                    {
                        try
                        {
                            // An element that isn't a ListItem throws here and is skipped by the
                            // empty catch, so the remaining elements are still merged.
                            item = (ListItem)obj;
                            // Items already in the list are neither added nor counted, so
                            // listIndex counts only items that were added.
                            if (!Items.Contains(item))
                            {
                                Items.Add(item);
                                ++listIndex;
                            } 
                        }
                        catch (Exception)
                        {

                        }

                    }

                    listTotal = total;

                    Busy = false;
                }));
            });
        }

        /// <summary>
        /// Builds a flat list: a fixed first entry, then each top category's name followed by the
        /// names of its children.
        /// </summary>
        private void LoadCategoryItems()
        {
            CategoryItems.Add("全部分类");
            foreach (Categories.TopCategory topCategory in Categories.TopCategories)
            {
                CategoryItems.Add(topCategory.Name);
                foreach (Categories.Category category in topCategory.Children)
                {
                    string str = category.Name;
                    // Names of at most two characters get a leading full-width space, and names
                    // longer than four are cut to three characters plus "...". A six-character
                    // name therefore shows its first three characters and three dots; three- and
                    // four-character names pass unchanged.
                    if (str.Length <= 2)
                    {
                        str = "　" + str;
                    }
                    else if (str.Length > 4)
                    {
                        str = str.Substring(0, 3) + "...";
                    }
                    CategoryItems.Add(str);
                }
            }
        }

        /// <summary>
        /// The handler is copied to a local so that an unsubscribe between the null check and the
        /// call cannot null it.
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null) handler(this, e);
        }
    }
}
