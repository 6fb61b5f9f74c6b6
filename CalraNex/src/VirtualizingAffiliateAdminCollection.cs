/*
 * Holds affiliate admin rows for a bound list and fills it one page at a time from a
 * caller-supplied loader that takes an offset and a size. Each load requests the next page,
 * advances a page counter, sorts and appends the rows, and sets whether more remain. ResetPaging
 * restores the start state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using WelvaDor.Data.Models.Sqlite;

namespace CalraNex
{
    public class VirtualizingAffiliateAdminCollection : ObservableCollection<SqliteCalendarSeasonAffiliateAdmin>, ISupportIncrementalLoading
    {
        /// <summary>
        /// Called with (offset, count); the end-of-data test assumes it returns at most count rows.
        /// </summary>
        private readonly Func<int, int, Task<IList<SqliteCalendarSeasonAffiliateAdmin>>> _dataLoader;
        public bool HasMoreItems { get; set; } = true;
        /// <summary>
        /// Zero-based index of the next page to request; it advances only after the loader returns.
        /// </summary>
        private int _currentPage;
        private readonly int _pageSize;

        public VirtualizingAffiliateAdminCollection(Func<int, int, Task<IList<SqliteCalendarSeasonAffiliateAdmin>>> dataLoader, int pageSize = 50)
        {
            _dataLoader = dataLoader;
            _pageSize = pageSize;
        }

        public async Task<IEnumerable<object>> LoadMoreItemsAsync(uint count)
        {
            // The count argument is not read. The offset is page index times page size, so with
            // the default 50, the third call asks for rows 100 to 149.
            var newItems = await _dataLoader(_currentPage * _pageSize, _pageSize);
            _currentPage++;

            // A short page marks the end. A full last page leaves this true, so one more call gets
            // an empty page and clears it.
            HasMoreItems = newItems.Count == _pageSize;

            // Sorting covers this page only, so across pages the rows stay grouped by page first.
            var sortedItems = newItems
                .OrderBy(m => m.AdminAffiliateName)
                .ThenBy(m => m.MemberName)
                .ThenBy(m => m.MemberSurname)
                .ToList();

            foreach (var item in sortedItems)
            {
                Add(item);
            }

            return sortedItems.Cast<object>();
        }

        public void ResetPaging()
        {
            _currentPage = 0;
            HasMoreItems = true;
            // Clear raises a reset notification, so a bound list empties before loading restarts
            // at offset zero.
            Clear();
        }

        // Explicit interface implementation for ISupportIncrementalLoading
        async void ISupportIncrementalLoading.LoadMoreItemsAsync(uint count)
        {
            // Returns at once; the page is added when loading completes.
            // An async void method has no caller to pass a failure to, so it is logged here.
            try { await LoadMoreItemsAsync(count); }
            catch (Exception ex) { System.Diagnostics.Debug.WriteLine($"[VirtualizingAffiliateAdminCollection] Load failed: {ex.Message}"); }
        }
    }
}
