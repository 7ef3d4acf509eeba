/*
 * Shows activity items in five calendar tabs: earlier, yesterday, today, tomorrow and later. Each
 * tab is a filtered, grouped and sorted view over the one shared AllActivityItems collection. The
 * constructor builds the tabs through CalendarTabMaker, which gives every tab the same grouping
 * (by FallsUnderDate, then MetaDataTypeName) and the same type ranking. Each CalendarTabItemVm
 * filters by its date window and sorts with a CalendarRankSorter. A DispatcherTimer aimed just
 * past midnight and the system TimeChanged event both call SetCalendarDateAndRefreshInterval,
 * which shifts every tab's window by the days passed and re-raises the day header properties;
 * Dispose detaches both handlers.
 */
using Shared;
using Shared.Metadata;
using Shared.Models.ActivityItem;
using Shared.Salesflow;
using Shared.Salesflow.Context;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using ViewModel.Models.ActivityItems;
using ViewModel.Models.MetaData;
using Context = Shared.Salesflow.Context;

namespace ViewModel
{
    public class CalendarVm : ActivityItemsVm
    {
        /// <summary>
        /// Holds the settings shared by every tab, so each tab needs only its dates. All tabs it
        /// makes wrap the same item collection and the same two PropertyGroupDescription instances.
        /// </summary>
        private class CalendarTabMaker
        {
            private readonly ObservableCollection<IActivityItem> _items;
            private readonly Action<object> _selectAction;
            private readonly PropertyGroupDescription _groupPrimary;
            private readonly PropertyGroupDescription _groupSecondary;
            private readonly string[] _typeRanking;

            public CalendarTabMaker(ObservableCollection<IActivityItem> items,
                                Action<object> selectAction,
                                string groupByFirstProperty,
                                string groupBySecondProperty,
                                string[] typeRanking)
            {
                _groupPrimary = new PropertyGroupDescription(groupByFirstProperty);
                _groupSecondary = new PropertyGroupDescription(groupBySecondProperty);
                _typeRanking = typeRanking;
                _items = items;
                _selectAction = selectAction;
            }


            /// <summary>
            /// Builds a tab for items whose FallsUnderDate falls between minDate and maxDate
            /// inclusive; showNoDueDateItems also admits items with no date. The no-item text is
            /// looked up from application resources when the tab is made, and ?.ToString() leaves
            /// it null when the lookup yields null.
            /// </summary>
            public CalendarTabItemVm DateRangeTab(DateTime minDate, DateTime maxDate, bool isSingleDayTab = false, bool showNoDueDateItems = false)
            {
                return new CalendarTabItemVm(_items, _groupPrimary, _groupSecondary, minDate, maxDate,
                    isSingleDayTab, showNoDueDateItems, _typeRanking, _selectAction)
                {
                    NoItemText = Application.Current.Resources["StrNoItemFound"]?.ToString()
                };
            }

            /// <summary>
            /// A one-day tab is a range whose min and max are equal, flagged as single-day so its
            /// Date property reports that day. It never includes undated items.
            /// </summary>
            public TabItemVm<IActivityItem> SingleDayTab(DateTime specificDate)
            {
                return DateRangeTab(specificDate, specificDate, true);
            }
        }

        /// <summary>
        /// Orders items within a tab: undated items first, then by calendar date, then by type
        /// rank, then by event start time or created date. Only the plain date comparison and the
        /// created-date tie-break for non-events are reversed for descending tabs. The other steps
        /// set breakTie, which keeps their order in both directions.
        /// </summary>
        private class CalendarRankSorter : IComparer
        {
            private readonly ListSortDirection _sortDirection;
            private readonly string[] _listViewRanking;

            public CalendarRankSorter(ListSortDirection sortDirection, string[] listViewRanking)
            {
                _sortDirection = sortDirection;
                _listViewRanking = listViewRanking;
            }

            public int Compare(object a, object b)
            {
                var compareResult = 0;
                var breakTie = false;

                // A null entry sorts after any non-null one, before the direction flip. Two nulls,
                // or two objects that are not activity items, compare as 0.
                if (a == null && b != null)
                {
                    compareResult = 1;
                }
                else if (b == null && a != null)
                {
                    compareResult = -1;
                }
                else if (a is IActivityItem temp1 && b is IActivityItem temp2)
                {
                    var itemDate = temp1.FallsUnderDate?.Date;
                    var itemDateTwo = temp2.FallsUnderDate?.Date;

                    // Items without a FallsUnderDate come before dated ones, and breakTie keeps
                    // that placement whether the tab is ascending or descending.
                    if (!itemDate.HasValue && itemDateTwo.HasValue)
                    {
                        compareResult = -1;
                        breakTie = true;
                    }
                    else if (!itemDateTwo.HasValue && itemDate.HasValue)
                    {
                        compareResult = 1;
                        breakTie = true;
                    } else
                    {
                        // By this point both dates are present or both are missing. Two missing
                        // dates compare as 0 and fall through to the rank step.
                        var queryOne = (itemDate != null || itemDateTwo != null) ? DateTime.Compare(temp1.FallsUnderDate.Value.Date, temp2.FallsUnderDate.Value.Date) : 0;
                        if (queryOne != 0) {
                            compareResult = queryOne;
                        } else
                        {
                            // Same day, so the type ranking decides. With the ranking {Task,
                            // Event}, a Task against an Event gives -1, and that result is kept in
                            // both directions.
                            compareResult = GetSortByRank(temp1, temp2);
                            if (compareResult == 0)
                            {
                                // If tied order by start date for Events, else Created Date
                                if (temp1 is Event && temp2 is Event)
                                {
                                    // Two events on the same day are ordered by start time,
                                    // earliest first. If either start is unknown, created date is
                                    // used instead. In both cases breakTie keeps the result
                                    // unreversed.
                                    var activityItemOne = temp1.GetVelririxActivityItem() as VelririxCommonEvent;
                                    var itemOneStart = activityItemOne?.StartAt();
                                    var activityItemTwo = temp2.GetVelririxActivityItem() as VelririxCommonEvent;
                                    var itemTwoStart = activityItemTwo?.StartAt();

                                    if (itemOneStart != null && itemTwoStart != null)
                                    {
                                        compareResult = DateTime.Compare(itemOneStart.Value, itemTwoStart.Value);
                                    }
                                    else
                                    {
                                        compareResult = GetSortByCreatedDate(temp1, temp2);
                                    }
                                    breakTie = true;
                                }
                                else
                                {
                                    // Non-event ties use created date, newest first. Because this
                                    // result is not pinned, descending tabs reverse it and list
                                    // the oldest first.
                                    compareResult = GetSortByCreatedDate(temp1, temp2);
                                }
                            }
                            else
                            {
                                breakTie = true;
                            }
                        }
    
                    }
                }

                if (!breakTie)
                {
                    // Descending tabs negate the unpinned result. For example, items on the 3rd
                    // and 5th compare as -1, which becomes 1, so the 5th is listed first.
                    if (_sortDirection != ListSortDirection.Ascending)
                    {
                        compareResult = -compareResult;    // descending direction
                    }
                }

                return compareResult;
            }

            /// <summary>
            /// Equal type names tie. Otherwise the lower index in the ranking wins. A name absent
            /// from the ranking has index -1, so it sorts ahead of every listed name.
            /// </summary>
            private int GetSortByRank(IActivityItem x, IActivityItem y)
            {
                if (string.Equals(x.MetaDataTypeName, y.MetaDataTypeName))
                {
                    return 0;
                }
                
                if (Array.IndexOf(_listViewRanking, x.MetaDataTypeName) < Array.IndexOf(_listViewRanking, y.MetaDataTypeName))
                {
                    return -1;
                }
                
                return 1;
            }

            /// <summary>
            /// Missing created dates sort last. When both dates are known, the later one comes
            /// first: an item created at 10:00 against one created at 09:00 gives -1.
            /// </summary>
            private int GetSortByCreatedDate(IActivityItem x, IActivityItem y)
            {

                var innerXActivity = x.GetVelririxActivityItem();
                var innerYActivity = y.GetVelririxActivityItem();

                var xCreatedDate = innerXActivity.GetCreatedAt();
                var yCreatedDate = innerYActivity.GetCreatedAt();

                int compareResult;

                if (!xCreatedDate.HasValue && !yCreatedDate.HasValue)
                {
                    compareResult = 0;
                }
                else if (!xCreatedDate.HasValue)
                {
                    compareResult = 1;
                }
                else if (!yCreatedDate.HasValue)
                {
                    compareResult = -1;
                }
                else
                {
                    compareResult = (xCreatedDate.Value > yCreatedDate.Value) ? -1 : (xCreatedDate.Value < yCreatedDate.Value) ? 1 : 0;
                }

                return compareResult;
            }
        }

        /// <summary>
        /// Header labels for the yesterday, today and tomorrow tabs. They are derived from
        /// _calendarDateTime rather than the clock, so they change only when
        /// SetCalendarDateAndRefreshInterval advances that field and raises their change
        /// notifications.
        /// </summary>
        public string YesterdayDayOfWeekShort => _calendarDateTime.AddDays(-1).ToString("ddd");

        public int YesterdayDayOfMonth => _calendarDateTime.AddDays(-1).Day;

        public int TodayDayOfMonth => _calendarDateTime.Day;


        public string TomorrowDayOfWeekShort => _calendarDateTime.AddDays(1).ToString("ddd");

        public int TomorrowDayOfMonth => _calendarDateTime.AddDays(1).Day;

        /// <summary>
        /// Type rank used by every tab's sorter: on the same date, Task ranks ahead of Event.
        /// </summary>
        private readonly string[] _listViewRanking = { "Task", "Event" };
        /// <summary>
        /// The day the tabs currently represent. It is set at construction and replaced only when
        /// the date is found to have changed.
        /// </summary>
        private DateTime _calendarDateTime = DateTime.Now;
        protected override string[] ListViewSupportedTypes { get; set; } = { "Event", "Task" };
        public string NoDueDateText { get; } = Application.Current.Resources["NoDueDateText"]?.ToString();

        private readonly DispatcherTimer _dailyTimer;

        public CalendarVm(IServiceInteractions serviceInterface, IDialogService dialogService, IViewModelStack viewModelStack, SalesflowContext previousContext) :
            base(serviceInterface, dialogService, viewModelStack, previousContext, false, true)
        {
            _dailyTimer = new DispatcherTimer();
            _dailyTimer.Tick += DailyUiRefresh_Tick;
            // Fires one second after the next midnight. Constructed at 22:30:00, the first tick
            // comes after 1h 30m 1s, by which time the tick reads the new date.
            _dailyTimer.Interval = _calendarDateTime.Date.AddDays(1).AddSeconds(1) - _calendarDateTime;
            _dailyTimer.Start();

            // SystemEvents.TimeChanged is a static event, so this subscription keeps the view
            // model reachable until Dispose removes it.
            Microsoft.Win32.SystemEvents.TimeChanged += UserModifiedSystemTime;
            const bool noShowScheduledEventItems = false;
            const bool showNoDueDateItems = true;

            // Every tab shares AllActivityItems and opens an item through ShowDetail.
            var calendarTabMaker =
                new CalendarTabMaker(AllActivityItems, ShowDetail, "FallsUnderDate", "MetaDataTypeName", _listViewRanking);

            var today = _calendarDateTime.Date;
            // Windows are relative to today. Earlier covers 7 to 2 days ago, and Later covers 2 to
            // 14 days ahead. Later is the only tab that also lists undated items.
            Periods = new TabItemVm<IActivityItem>[]
            {
                // Earlier
                calendarTabMaker.DateRangeTab(today.AddDays(-7),
                    today.AddDays(-2),
                    noShowScheduledEventItems,
                    false),

                // Yesterday
                calendarTabMaker.SingleDayTab(
                    today.AddDays(-1)),

                // Today
                calendarTabMaker.SingleDayTab(today),

                // Tomorrow
                calendarTabMaker.SingleDayTab(today.AddDays(1)),

                // Later
                calendarTabMaker.DateRangeTab(today.AddDays(2),
                    today.AddDays(14),
                    noShowScheduledEventItems, showNoDueDateItems)
            };

            // _selectedTabIndex starts at 0, so setting 2 passes the change check and also sets
            // SelectedPeriod to the Today tab. Setting 0 here would leave SelectedPeriod null.
            SelectedTabIndex = 2;
        }

        /// <summary>
        /// Forwards load completion to each tab, provided Periods has been built.
        /// </summary>
        protected override void OnLoadingComplete()
        {
            if (Periods == null)
                return;

            foreach (var tabItemVm in Periods)
                tabItemVm.NotifyItemsLoadingCompleted();
        }

        private void UserModifiedSystemTime(object sender, EventArgs e)
        {
            SetCalendarDateAndRefreshInterval();
        }

        private void DailyUiRefresh_Tick(object sender, EventArgs e)
        {
            SetCalendarDateAndRefreshInterval();
        }

        /// <summary>
        /// Shared by the midnight tick and the system clock change. The interval is a one-off
        /// distance to midnight that a clock change makes wrong, so the timer is stopped and
        /// re-armed for the next midnight on every call.
        /// </summary>
        private void SetCalendarDateAndRefreshInterval()
        {
            _dailyTimer.Stop();

            var currentTime = DateTime.Now;
            // Whole-day difference between the clock and the shown day; it is negative when the
            // clock is set back. If the shown day is the 10th and it is now the 12th, the
            // difference is 2 and every tab window moves two days forward.
            var numDaysDifference = (currentTime.Date - _calendarDateTime.Date).TotalDays;

            _dailyTimer.Interval = currentTime.Date.AddDays(1).AddSeconds(1) - currentTime;
            if (numDaysDifference != 0)
            {
                // The full timestamp is stored, but later calls compare only its Date part.
                _calendarDateTime = currentTime;

                // Every tab built in the constructor is a CalendarTabItemVm, which this cast
                // relies on.
                foreach (var calendarTabItemVm in Periods)
                {
                    ((CalendarTabItemVm)calendarTabItemVm).AddOffsetToDateRange(numDaysDifference);
                }

                // Raised by name so the bound day headers re-read their values.
                OnPropertyChanged("YesterdayDayOfMonth");
                OnPropertyChanged("TodayDayOfMonth");
                OnPropertyChanged("TomorrowDayOfMonth");
                OnPropertyChanged("YesterdayDayOfWeekShort");
                OnPropertyChanged("TomorrowDayOfWeekShort");
            }

            _dailyTimer.Start();
        }

        public TabItemVm<IActivityItem>[] Periods { get; set; }

        private TabItemVm<IActivityItem> _selectedPeriod;
        public TabItemVm<IActivityItem> SelectedPeriod
        {
            get => _selectedPeriod;
            set
            {
                if (!Equals(_selectedPeriod, value))
                {
                    _selectedPeriod = value;
                    OnPropertyChanged("SelectedPeriod");
                }
            }
        }

        private int _selectedTabIndex = 0;
        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                // A changed index drives SelectedPeriod. An index outside Periods throws when the
                // array is indexed.
                if (value != _selectedTabIndex)
                {
                    _selectedTabIndex = value;
                    SelectedPeriod = Periods[_selectedTabIndex];
                }
            }
        }

        private ICommand _cmdChangePeriod;
        public ICommand CmdChangePeriod
        {
            get
            {
                return _cmdChangePeriod;
            }
            set
            {
                if (Equals(value, _cmdChangePeriod)) return;
                _cmdChangePeriod = value;
                OnPropertyChanged("CmdChangePeriod");
            }
        }

        protected override void RefreshSearchResultsForChangedItems(List<VelririxActivityItem> changedItems)
        {
        }

        protected override async Task RefreshListViewItemAsync(IActivityItem listItem)
        {
            // The item's data is refreshed before it is reinserted. Items not held in
            // AllActivityItems are refreshed but not re-added.
            await listItem.RefreshAsync();

            // Due to Grouping, need to remove than re-add so the list re-orders properly
            if (AllActivityItems.Contains(listItem))
            {
                AllActivityItems.Remove(listItem);
                AddActivityItemsIntoListView(new[] { listItem.GetVelririxActivityItem() });
            }
        }

        /// <summary>
        /// Builds a fresh context on every read. ViewedCalendarDate holds the day only for a
        /// single-day tab; it is null for range tabs or when no period is selected.
        /// </summary>
        public override SalesflowContext CurrentSalesflowContext => new SalesflowContext(PreviousSalesflowContext, Context.Mode.Load, new List<string>() { "Task", "Event" }, new Dictionary<string, object>()
        {
            { "ViewedCalendarDate", (SelectedPeriod as CalendarTabItemVm)?.Date}
        });

        /// <summary>
        /// Detaches the static TimeChanged handler and stops the timer, so neither can call into a
        /// disposed view model.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            Microsoft.Win32.SystemEvents.TimeChanged -= UserModifiedSystemTime;
            _dailyTimer.Stop();
            _dailyTimer.Tick -= DailyUiRefresh_Tick;
        }

        /// <summary>
        /// A tab whose filter and sorter are built from its date window. The window can move later,
        /// so min and max are stored as mutable fields.
        /// </summary>
        public class CalendarTabItemVm : TabItemVm<IActivityItem>
        {
            private static bool IsItemWithinDateRange(IActivityItem item, DateTime min, DateTime max, bool showNoDueDateItems)
            {
                var itemDate = item.FallsUnderDate?.Date;
                // Inclusive at both ends and compares dates only: a window of the 3rd to the 8th
                // admits an item at 23:59 on the 8th. Undated items pass only when
                // showNoDueDateItems is set.
                return (itemDate != null) ? itemDate >= min.Date && itemDate <= max.Date : showNoDueDateItems;
            }

            /// <summary>
            /// Tabs starting on or before today sort descending, and later tabs sort ascending. The
            /// check reads DateTime.Today at the time of the call, so the sorter is rebuilt
            /// whenever the window shifts.
            /// </summary>
            private static CalendarRankSorter CreateSorterForToday(DateTime minDate, string[] typeRanking)
            {
                var result = new CalendarRankSorter(ListSortDirection.Descending, typeRanking);

                if (minDate > DateTime.Today)
                {
                    result = new CalendarRankSorter(ListSortDirection.Ascending, typeRanking);
                }
                return result;
            }

            private static Predicate<object> CreateTypeFilterForDateRange(DateTime minDate, DateTime maxDate, bool showNoDueDateItems)
            {
                // Removed items are hidden in every tab, whatever their date.
                return x => !((IActivityItem)x).IsRemoved && IsItemWithinDateRange((IActivityItem)x, minDate, maxDate, showNoDueDateItems);
            }

            private readonly bool _isSingleDayTab;
            /// <summary>
            /// Only a single-day tab reports a date.
            /// </summary>
            public DateTime? Date => _isSingleDayTab ? (DateTime?)_minDate : null;
            private readonly bool _showNoDueDateItems;
            private readonly string[] _typeRanking;
            private DateTime _minDate;
            private DateTime _maxDate;

            public CalendarTabItemVm(ObservableCollection<IActivityItem> items,
                PropertyGroupDescription groupPrimary,
                PropertyGroupDescription groupSecondary,
                DateTime minDate,
                DateTime maxDate,
                bool isSingleDayTab,
                bool showNoDueDateItems,
                string[] typeRanking,
                Action<object> select)
                : base(items, groupPrimary, groupSecondary,
                    CreateSorterForToday(minDate, typeRanking),
                    CreateTypeFilterForDateRange(minDate, maxDate, showNoDueDateItems), select)
            {

                _showNoDueDateItems = showNoDueDateItems;
                _typeRanking = typeRanking;
                _minDate = minDate;
                _maxDate = maxDate;
                _isSingleDayTab = isSingleDayTab;
            }

            /// <summary>
            /// Called with the day difference after a date change, for example -1 if the clock
            /// moved back a day. The filter and sorter captured the old dates, so both are rebuilt,
            /// and Refresh reapplies them to the view.
            /// </summary>
            public void AddOffsetToDateRange(double numDays)
            {
                _minDate = _minDate.AddDays(numDays);
                _maxDate = _maxDate.AddDays(numDays);

                Items.Filter = CreateTypeFilterForDateRange(_minDate, _maxDate, _showNoDueDateItems);
                ((ListCollectionView)Items).CustomSort = CreateSorterForToday(_minDate, _typeRanking);
                Items.Refresh();
            }
        }
    }
}
