/*
 * Abstract base view model for one record's detail screen. It turns layout and field metadata into
 * a grouped list of formatted rows and adds a title, header, CRM link, edit and share commands, a
 * sync-error banner and previews of related tasks and activities. Init sets the order: it stops
 * app-event observation, rebuilds fields and sync state, and calls the subclass hooks. It then
 * queues custom related items and activity loading on the UI dispatcher and subscribes to events
 * again afterwards. Navigation pushes new detail or activity view models onto ViewModelStack, and
 * edit or create requests are built as action objects for ExecuteAction.
 */
using Newtonsoft.Json;
using Shared;
using Shared.Constants;
using Shared.Data;
using Shared.DbConfig;
using Shared.Metadata;
using Shared.Models;
using Shared.Models.Abstract;
using Shared.Models.ActivityItem;
using Shared.Models.Concrete;
using Shared.Salesflow;
using Shared.Salesflow.Action;
using Shared.Salesflow.Context;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using ViewModel.Lists.ListItems;
using ViewModel.Salesflow;

namespace ViewModel.Detail
{
    /// <summary>
    /// TAmo is the record type shown, and THeader is whatever header object the subclass builds in
    /// CreateHeader. THeader must raise property changes so that the view can bind to it.
    /// </summary>
    public abstract class CxDetailVm<TAmo, THeader> : SalesflowAwareVm, INavigationActionsProvider, IDataObserver, ISalesflowPromptHolder where TAmo : CruxObject where THeader : INotifyPropertyChanged
    {
        /// <summary>
        /// A new context is built on every read. It chains to the previous context in ReadUpdate
        /// mode around the current Amo, so every view model pushed from here gets a context whose
        /// parent describes this record.
        /// </summary>
        public override SalesflowContext CurrentSalesflowContext => new SalesflowContext(this.PreviousSalesflowContext, Mode.ReadUpdate, new ModelObject((IVelririxObject) this.Amo));
        public ViewModelMaker VmMaker { get; }
        public MetadataObject Metadata { get; }
        public ActivityItemQueue ActivityQueue { get; }
        public TAmo Amo { get; protected set; }
        public bool ShowActivities { get; protected set; }
        public bool ShowTasks { get; protected set; }
        /// <summary>
        /// Like the other notifying properties below, the setter does nothing when the value is
        /// unchanged, so bindings get no extra change events.
        /// </summary>
        public bool ShowSyncError { get
            {
                return this._showSyncError;
            }
            set
            {
                if (value == this._showSyncError)
                    return;
                this._showSyncError = value;
                this.OnPropertyChanged("ShowSyncError");
            }
        }

        public string SyncTitle
        {
            get
            {
                return this._syncTitle;
            }
            set
            {
                if (value == this._syncTitle)
                    return;
                this._syncTitle = value;
                this.OnPropertyChanged("SyncTitle");
            }
        }

        public string FormattedSyncErrorMessage
        {
            get
            {
                return this._formattedSyncErrorMessage;
            }
            set
            {
                if (value == this._formattedSyncErrorMessage)
                    return;
                this._formattedSyncErrorMessage = value;
                this.OnPropertyChanged("FormattedSyncErrorMessage");
            }
        }

        /// <summary>
        /// Only set by the constructor, and only when the current CRM source's IsEvleVex check
        /// passes; otherwise it stays null.
        /// </summary>
        public string Division { get; set; }
        /// <summary>
        /// Filled from the customizations provider in the constructor and used as the format
        /// argument for the share title, the sync-error title and the sync status.
        /// </summary>
        public string CompanyName { get; set; }


        public string Title
        {
            get { return this._title; }
            set
            {
                if (value == this._title) return;
                this._title = value;
                OnPropertyChanged("Title");
            }
        }

        public bool CanEdit
        {
            get { return this._canEdit; }
            set
            {
                if (value == this._canEdit) return;
                this._canEdit = value;
                OnPropertyChanged("CanEdit");
            }
        }

        public bool ShowShareWithSalesforce
        {
            get { return this._showShareWithSalesforce; }
            set
            {
                if (value == this._showShareWithSalesforce) return;
                this._showShareWithSalesforce = value;
                OnPropertyChanged("ShowShareWithSalesforce");
            }
        }

        public string ShareWithTitle
        {
            get { return this._shareWithTitle; }
            set
            {
                if (value == this._shareWithTitle) return;
                this._shareWithTitle = value;
                OnPropertyChanged("ShareWithTitle");
            }
        }

        public ICommand CmdEdit
        {
            get { return this._cmdEdit; }
            set
            {
                if (Equals(value, this._cmdEdit)) return;
                this._cmdEdit = value;
                OnPropertyChanged("CmdEdit");
            }
        }

        public ICommand CmdShareWithSalesforce
        {
            get { return this._cmdShareWithSalesforce; }
            set
            {
                if (Equals(value, this._cmdShareWithSalesforce)) return;
                this._cmdShareWithSalesforce = value;
                OnPropertyChanged("CmdShareWithSalesforce");
            }
        }

        public bool ShowResolve
        {
            get { return this._showResolve; }
            set
            {
                if (value == this._showResolve) return;
                this._showResolve = value;
                OnPropertyChanged("ShowResolve");
            }
        }

        public ICommand CmdResolve
        {
            get { return this._cmdResolve; }
            set
            {
                if (Equals(value, this._cmdResolve)) return;
                this._cmdResolve = value;
                OnPropertyChanged("CmdResolve");
            }
        }

        /// <summary>
        /// Flat, ordered field rows built by CreateFields; CreateActivitySections inserts the
        /// preview sections at the front of this collection.
        /// </summary>
        public ObservableCollection<DetailItem> Data
        {
            get { return this._data; }
            set
            {
                if (Equals(value, this._data)) return;
                this._data = value;
                OnPropertyChanged("Data");
            }
        }

        /// <summary>
        /// The default collection view over Data, grouped by each item's Section, so rows with the
        /// same section heading appear together.
        /// </summary>
        public ICollectionView Items
        {
            get { return this._items; }
            set
            {
                if (Equals(value, this._items)) return;
                this._items = value;
                OnPropertyChanged("Items");
            }
        }

        public THeader Header
        {
            get { return this._header; }
            set
            {
                if (EqualityComparer<THeader>.Default.Equals(value, this._header)) return;
                this._header = value;
                OnPropertyChanged("Header");
            }
        }

        public CrmLinkVm CrmLink
        {
            get { return this._crmLink; }
            set
            {
                if (Equals(value, this._crmLink)) return;
                this._crmLink = value;
                OnPropertyChanged("CrmLink");
            }
        }

        public CxSyncStatusVm SyncStatus
        {
            get { return this._syncStatus; }
            set
            {
                if (Equals(value, this._syncStatus)) return;
                this._syncStatus = value;
                OnPropertyChanged("SyncStatus");
            }
        }

        private ObservableCollection<DetailItem> _data;
        private THeader _header;
        private CrmLinkVm _crmLink;
        private CxSyncStatusVm _syncStatus;
        private bool _canEdit;
        private readonly IVelririxLogger _logger;
        private ICollectionView _items;
        private string _title;
        private ICommand _cmdEdit;
        /// <summary>
        /// Current app-event subscription; Observe disposes it before subscribing again, so at most
        /// one subscription is active at a time.
        /// </summary>
        private IDisposable _dataObserver;
        /// <summary>
        /// Preview sections created by CreateActivitySections; they stay null when that method has
        /// not run or has skipped them, and LoadRelatedActivities then leaves them alone.
        /// </summary>
        private CxRelatedPreviewVm _recentActivityPreviewVm;
        private CxRelatedPreviewVm _recentTaskPreviewVm;
        
        
        public SalesflowPromptVm SalesflowPrompt
        {
            get { return this._salesflowPrompt; }
            set
            {
                if (Equals(value, this._salesflowPrompt)) return;
                this._salesflowPrompt = value;
                OnPropertyChanged("SalesflowPrompt");
            }
        }
        
        public SnackbarVm Snackbar
        {
            get { return this._snackbar; }
            set
            {
                if (Equals(value, this._snackbar)) return;
                this._snackbar = value;
                OnPropertyChanged("Snackbar");
            }
        }

        private SalesflowPromptVm _salesflowPrompt;
        private SnackbarVm _snackbar;
        private bool _showSyncError;
        private string _syncTitle;
        private string _formattedSyncErrorMessage;
        private bool _showResolve;
        private ICommand _cmdResolve;
        private bool _showShareWithSalesforce;
        private string _shareWithTitle;
        private ICommand _cmdShareWithSalesforce;
        /// <summary>
        /// Id of the first child record found with a sync error while this record is Pending; reset
        /// to null each time SetSyncErrorDisplay runs.
        /// </summary>
        protected string ChildIdWithSyncError;
        /// <summary>
        /// Ids of records resolved for reference rows, added on the UI thread as each background
        /// resolution completes; Init clears it before rebuilding the fields.
        /// </summary>
        protected readonly HashSet<string> referenceIds;
        /// <summary>
        /// Per-type metadata cache shared by GetMetadata and CacheMetadata, so the list item view
        /// models do not query the provider again for the same type.
        /// </summary>
        private readonly Dictionary<string, MetadataObject> _metadataCache;

        /// <summary>
        /// Safe to call again to rebuild the screen. Each step depends on the ones before it:
        /// SetSyncErrorDisplay needs SyncStatus from SetSyncStatus, and GetCrmLink must return a
        /// non-null link because its CmdOpen is assigned right away.
        /// </summary>
        public virtual void Init()
        {
            // Event handling is switched off while the fields are rebuilt and is switched back on
            // only after the related data has loaded at the end of the queued dispatcher work.
            this.Observe(false);
            this.referenceIds.Clear();
            this.CreateFields();
            this.CreateSyncStatus();
            this.Title = this.GetTitle();
            this.Header = this.CreateHeader();
            this.CrmLink = this.GetCrmLink();
            // Opening the CRM link does not navigate directly; it sends a punch-out action that
            // carries the link's current Url, read when the command runs.
            this.CrmLink.CmdOpen = new RelayCommand((Action<object>) (e =>
            {
                IVelririxAction action = (IVelririxAction) new VelririxAction.Builder().SetActionType("punchout").SetCustomProperty("PunchOutActionUrl", this.CrmLink.Url).Build();
                this.ExecuteAction(action);
            }));
            this.CanEdit = this.AllowEdit();
            // The edit command is only created when editing is allowed; otherwise CmdEdit keeps
            // its earlier value, which is null on first Init.
            if (this.CanEdit)
                this.CmdEdit = new RelayCommand((Action<object>) (x => this.Edit()));
            this.ShowShareWithSalesforce = this.AllowShareWithSalesforce();
            if (this.ShowShareWithSalesforce)
            {
                // The localized resource is a format string whose placeholder takes CompanyName.
                this.ShareWithTitle = string.Format(System.Windows.Application.Current.Resources["StrSendToSalesforce"]?.ToString(), (object) this.CompanyName);
                this.CmdShareWithSalesforce = new RelayCommand((Action<object>) (x => this.ShareWithSalesforce()));
            }
            // Queued rather than awaited, so Init returns before the related items and activities
            // exist. Custom related items are built first so that the activity previews they may
            // create are in place before LoadRelatedActivities fills them.
            System.Windows.Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                await this.CreateCustomRelatedItems();
                await this.LoadRelatedActivities();
                this.Observe(true);
            });
        }

        /// <summary>
        /// Gets the subclass's related activities once and splits them into two arrays: tasks and
        /// everything else. A null result gives null arrays, which MapListItems passes through as
        /// null items.
        /// </summary>
        protected async Task LoadRelatedActivities()
        {
            VelririxActivityItem[] items = await this.GetRelatedActivities();
            VelririxActivityItem[] recentActivity = items?.Where<VelririxActivityItem>((Func<VelririxActivityItem, bool>) (x => !(x is VelririxTask))).ToArray<VelririxActivityItem>();
            VelririxActivityItem[] recentTask = items?.Where<VelririxActivityItem>((Func<VelririxActivityItem, bool>) (x => x is VelririxTask)).ToArray<VelririxActivityItem>();
            // The preview items are assigned and refreshed on the UI dispatcher because the
            // previews are bound to the view. Each preview that does not exist is skipped.
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                if (this._recentTaskPreviewVm != null)
                {
                    this._recentTaskPreviewVm.SourceVm.Items = this.MapListItems(recentTask);
                    this._recentTaskPreviewVm.Refresh();
                }
                if (this._recentActivityPreviewVm == null)
                    return;
                this._recentActivityPreviewVm.SourceVm.Items = this.MapListItems(recentActivity);
                this._recentActivityPreviewVm.Refresh();
            });
        }

        /// <summary>
        /// Builds up to two preview sections and places them at the top of Data. Tasks are inserted
        /// first and activities after them, also at index 0, so when both are shown the activity
        /// preview comes first and the task preview second.
        /// </summary>
        protected void CreateActivitySections()
        {
            if (this.ShowTasks)
            {
                // The add-task header text is only offered when the Task type can be created;
                // otherwise the header is null.
                string header = CreateEditViewAction.IsCreatable("Task", true, this.ServiceInterface.CustomizationsProvider, this.ServiceInterface.DbConfigProvider) ? this.GetLocalizedStr("Act_AddTask") : (string) null;
                string[] values = new string[1] { "Task" };
                // Non-contact records get an add command that creates a Task linked to this
                // record. Contacts get no header or add command, and they show the no-conversation
                // text instead.
                if (this.Amo.GetAppMetadataType() != "Contact")
                {
                    CxRelatedListVm relatedListVm = new CxRelatedListVm(this.ServiceInterface, this.ViewModelStack, this.CurrentSalesflowContext, this.GetLocalizedStr("StrTasks"), header, values){ CmdAdd = new RelayCommand((Action<object>) (x => this.CreateRelatedObject("Task")))};
                    this._recentTaskPreviewVm = new CxRelatedPreviewVm(relatedListVm, 2, this.ViewModelStack);
                }
                else
                {
                    CxRelatedListVm relatedListVm = new CxRelatedListVm(this.ServiceInterface, this.ViewModelStack, this.CurrentSalesflowContext, this.GetLocalizedStr("StrTasks"), (string) null, values);
                    this._recentTaskPreviewVm = new CxRelatedPreviewVm(relatedListVm, 2, this.ViewModelStack){ NoItemText = this.GetLocalizedStr("StrNoConversation")};
                }
                this.Data.Insert(0, (DetailItem) this._recentTaskPreviewVm);
            }
            if (!this.ShowActivities)
                return;
            // The activity preview lists the Log, Note and Event types; it has no add header or
            // command.
            string[] values1 = new string[3] { "Log", "Note", "Event" };
            CxRelatedListVm relatedListVm1 = new CxRelatedListVm(this.ServiceInterface, this.ViewModelStack, this.CurrentSalesflowContext, this.GetLocalizedStr("StrRecentActivity"), (string) null, values1);
            this._recentActivityPreviewVm = new CxRelatedPreviewVm(relatedListVm1, 2, this.ViewModelStack){ NoItemText = this.GetLocalizedStr("StrNoConversation")};
            this.Data.Insert(0, (DetailItem) this._recentActivityPreviewVm);
        }

        /// <summary>
        /// Hook for subclasses to add their own related sections; it runs on the dispatcher before
        /// the activities load.
        /// </summary>
        protected virtual Task CreateCustomRelatedItems()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Edit and ShareWithSalesforce open the same editor for this record and differ only in the
        /// share flag passed to ShowEditor.
        /// </summary>
        protected virtual void Edit()
        {
            this.ShowEditor(this.Amo.ToAmoReference(), false);
        }

        protected virtual void ShareWithSalesforce()
        {
            this.ShowEditor(this.Amo.ToAmoReference(), true);
        }

        protected void CreateSyncStatus()
        {
            this.SetSyncStatus();
            this.SetSyncErrorDisplay();
        }

        protected virtual void SetSyncStatus()
        {
            this.SyncStatus = new CxSyncStatusVm(true, (CruxObject)this.Amo, this.CompanyName);
        }

        /// <summary>
        /// Finds the record type in this order: the record's own RecordTypeId; if blank, the master
        /// record type in the metadata; if that is also blank, the one flagged IsDefault. If the
        /// key is found in RecordTypes, that entry is returned. Otherwise the key "standard" maps
        /// to StandardMetadata's record type, and any other key returns null.
        /// </summary>
        protected virtual RecordType GetRecordType(TAmo amo)
        {
            object value = amo.GetValue("RecordTypeId", "string");
            string key = value != null ? value.ToString() : (string) null;
            if (string.IsNullOrWhiteSpace(key))
            {
                key = this.Metadata.RecordTypes.FirstOrDefault<KeyValuePair<string, RecordType>>((Func<KeyValuePair<string, RecordType>, bool>)(x => x.Value.Master)).Value?.RecordTypeId;
                if (string.IsNullOrWhiteSpace(key))
                    key = this.Metadata.RecordTypes.FirstOrDefault<KeyValuePair<string, RecordType>>((Func<KeyValuePair<string, RecordType>, bool>)(x => x.Value.IsDefault)).Value?.RecordTypeId;
            }
            RecordType recordType = (RecordType) null;
            RecordType result;
            if (key != null && this.Metadata.RecordTypes.TryGetValue(key, out result))
                recordType = result;
            else if (key == "standard")
                recordType = this.Metadata.StandardMetadata.RecordType;
            return recordType;
        }

        /// <summary>
        /// A null result, from an unknown record type, makes CreateFields leave Data and Items
        /// untouched.
        /// </summary>
        protected virtual Dictionary<string, LayoutElement> GetLayout()
        {
            return this.GetRecordType(this.Amo)?.Layout;
        }

        /// <summary>
        /// Formats one field's value by its metadata data type. The explicit sectionName, when
        /// given, overrides the layout's section heading. Rows that end with a null or empty Value
        /// are later dropped by CreateFields.
        /// </summary>
        protected DetailItem CreateDetailItem(string key, FieldInfo info, LayoutElement layout, string sectionName = null)
        {
            string str1 = sectionName ?? layout.SectionHeading;
            switch (info.DataType)
            {
                case "percent":
                    // The "(%)" suffix is removed from the label and a percent sign is added to
                    // the value. For example, "Probability (%)" with 75 gives the row
                    // "Probability" with "75%".
                    return new DetailItem(layout.Label.Replace("(%)", string.Empty).Trim(), this.Amo.GetValue(key, "string")?.ToString() + "%", str1);
                case "currency":
                    string label1 = layout.Label;
                    decimal? nullable1 = (decimal?)this.Amo.GetValue(key, "currency");
                    // Always formatted as US currency with two decimals, whatever the user's
                    // culture; for example, 1234.5 becomes "$1,234.50".
                    string str2 = nullable1.HasValue ? nullable1.GetValueOrDefault().ToString("C2", (IFormatProvider)new CultureInfo("en-US")) : (string)null;
                    return new DetailItem(label1, str2, str1);
                case "double":
                    double? nullable2 = (double?)this.Amo.GetValue(key, "double");
                    string str3 = nullable2.HasValue ? nullable2.GetValueOrDefault().ToString((IFormatProvider)CultureInfo.InvariantCulture) : (string)null;
                    // The invariant culture keeps the decimal point as ".". Trailing zeros and a
                    // dangling point are then trimmed only when a point is present; for example,
                    // the text "2.50" becomes "2.5".
                    return new DetailItem(layout.Label, str3 != null && str3.Contains(".") ? str3.TrimEnd('0').TrimEnd('.') : str3, str1);
                case "encryptedstring":
                    // Encrypted fields produce an empty row, which the Value filter in
                    // CreateFields removes, so they are never shown.
                    return new DetailItem((string)null, (string)null, (string)null);
                case "boolean":
                    return (DetailItem)new BoolDetailItem(layout.Label, (bool?)this.Amo.GetValue(key, "boolean"), str1);
                case "reference":
                    // A value that is not an AmoReference gives no row; otherwise the row is
                    // returned at once and its target record is filled in later by
                    // ResolveReference.
                    if (!(this.Amo.GetValue(key, "reference") is AmoReference reference))
                        return (DetailItem)null;
                    return this.ResolveReference(new ReferenceDetailItem(layout.Label, reference, str1, new Action<CruxObject>(this.NavigateToDetailView)));
                case "date":
                    string label2 = layout.Label;
                    DateTime? nullable3 = (DateTime?)this.Amo.GetValue(key, "date");
                    string str4;
                    if (!nullable3.HasValue)
                    {
                        str4 = (string)null;
                    }
                    else
                    {
                        DateTime? nullable4 = nullable3;
                        // Stored values are converted to local time and shown with the current
                        // culture's long date pattern.
                        str4 = nullable4.HasValue ? nullable4.GetValueOrDefault().ToLocalTime().ToString("D") : (string)null;
                    }
                    return new DetailItem(label2, str4, str1);
                case "datetime":
                    string label3 = layout.Label;
                    DateTime? nullable5 = (DateTime?)this.Amo.GetValue(key, "datetime");
                    string str5;
                    if (!nullable5.HasValue)
                    {
                        str5 = (string)null;
                    }
                    else
                    {
                        DateTime? nullable4 = nullable5;
                        // Date-times are converted to local time and shown with the current
                        // culture's full date and short time pattern.
                        str5 = nullable4.HasValue ? nullable4.GetValueOrDefault().ToLocalTime().ToString("f") : (string)null;
                    }
                    return new DetailItem(label3, str5, str1);
                case "picklist":
                    // Shows the picklist label instead of the stored value when a match is found;
                    // otherwise the raw value is shown.
                    string value = this.Amo.GetValue(key, "string")?.ToString();
                    string str6 = value;
                    if (!string.IsNullOrEmpty(value))
                    {

                        // Values defined on the layout take precedence over those on the field
                        // metadata.
                        var items = layout.PicklistValues ?? info.PicklistValues;
                        PicklistItem selectedItem = null;
                        // For a dependent picklist the match must also be valid for the
                        // controlling field's current value. For example, value "X" with ValidFor
                        // ["A"] matches only while the controller holds "A"; if nothing matches,
                        // the raw value is shown.
                        if (info.DependentPicklist && !string.IsNullOrEmpty(info.ControllerName))
                        {
                            var parentValue = this.Amo.GetValue(info.ControllerName, "string")?.ToString();
                            selectedItem = items?.FirstOrDefault(x => x.Value == value && x.ValidFor?.Contains(parentValue) == true);
                        }
                        else
                        {
                            selectedItem = items?.FirstOrDefault(x => x.Value == value);
                        }
                        if (selectedItem != null)
                            str6 = selectedItem.Label;
                    }
                    return new DetailItem(layout.Label, str6, str1);
                default:
                    return new DetailItem(layout.Label, this.Amo.GetValue(key, "string")?.ToString(), str1);
            }
        }

        /// <summary>
        /// Rebuilds Data and Items from the record type's layout, after the subclass's FilterLayout
        /// has run. Fields are ordered by SectionOrder, then TabOrder, and each one is turned into
        /// a row by CreateDetailItem.
        /// </summary>
        protected void CreateFields()
        {
            // The starting value only survives when Division is empty, and in that case the
            // division filter is skipped. A division missing from DivisionMap makes TryGetValue
            // set index to 0.
            int index = 100000000;
            Dictionary<string, LayoutElement> layout = this.GetLayout();
            if (layout == null)
                return;
            if (!string.IsNullOrEmpty(this.Amo.Division))
                this.ServiceInterface.MetadataProvider.DivisionMap.TryGetValue(this.Amo.Division, out index);
            this.Data = new ObservableCollection<DetailItem>(this.FilterLayout(layout).OrderBy<KeyValuePair<string, LayoutElement>, int>(field => field.Value.SectionOrder).ThenBy<KeyValuePair<string, LayoutElement>, int>(field => field.Value.TabOrder).Select<KeyValuePair<string, LayoutElement>, DetailItem>(layoutElement =>
            {
                // The record type field is never shown as a row.
                if (string.CompareOrdinal(layoutElement.Key, "RecordTypeId") == 0)
                    return (DetailItem)null;
                // Layout keys with no field metadata are skipped.
                FieldInfo info;
                if (!this.Metadata.Fields.TryGetValue(layoutElement.Key, out info))
                    return (DetailItem)null;
                // UsedBy is read as one flag character per division position. A field is kept when
                // there is no division, no UsedBy, or a '1' at this division's index. For example,
                // with UsedBy "0101", index 1 keeps the field, index 2 drops it, and index 5 drops
                // it because the string is too short.
                if (!(string.IsNullOrEmpty(this.Amo.Division) || string.IsNullOrEmpty(info.UsedBy) || (info.UsedBy.Length > index && info.UsedBy[index] == '1')))// match division
                    return (DetailItem)null;
                return this.CreateDetailItem(layoutElement.Key, info, layoutElement.Value);
            }).Where<DetailItem>((Func<DetailItem, bool>)(x => !string.IsNullOrEmpty(x?.Value))));
            // The default view is taken for the new collection each time, and the Section grouping
            // is added to that view.
            ICollectionView collectionView = CollectionViewSource.GetDefaultView((object)this.Data);
            collectionView.GroupDescriptions.Add((GroupDescription)new PropertyGroupDescription("Section"));
            this.Items = collectionView;
        }

        /// <summary>
        /// The first element's runtime type chooses the list item view model for the whole array,
        /// so every element must be of that type because each one is cast to it. Empty input, null
        /// input or an unhandled type gives null.
        /// </summary>
        protected CxListItemVm[] MapListItems(CruxObject[] items)
        {
            if (items == null || items.Length == 0)
                return (CxListItemVm[])null;
            switch (items[0])
            {
                case CxCustomObject _:
                    CustomObjectConfig config = this.ServiceInterface.DbConfigProvider.GetCustomObjectConfig(items[0].GetAppMetadataType());
                    string listKey = this.Amo.GetAppMetadataType();
                    // Custom objects also need their type's config and this record's type as the
                    // list key. Each list item gets callbacks that resolve a reference and
                    // navigate to the resolved record.
                    return items.Select<CruxObject, CxCustomListItemVm>((Func<CruxObject, CxCustomListItemVm>)(x => new CxCustomListItemVm((CxCustomObject)x, config, listKey, this.ServiceInterface, new Func<string, MetadataObject>(this.GetMetadata), (Func<AmoReference, Task<CruxObject>>)(async reference => await this.ResolveReference(reference)), (Action<AmoReference>)(async reference => this.NavigateToDetailView(await this.ResolveReference(reference)))))).Select<CxCustomListItemVm, CxListItemVm>((Func<CxCustomListItemVm, CxListItemVm>)(x => (CxListItemVm)x)).ToArray<CxListItemVm>();
                case CxContact _:
                    return items.Select<CruxObject, CxContactListItemVm>((Func<CruxObject, CxContactListItemVm>)(x => new CxContactListItemVm((CxContact)x, this.ServiceInterface, new Func<string, MetadataObject>(this.GetMetadata), (Func<AmoReference, Task<CruxObject>>)(async reference => await this.ResolveReference(reference)), (Action<AmoReference>)(async reference => this.NavigateToDetailView(await this.ResolveReference(reference)))))).Select<CxContactListItemVm, CxListItemVm>((Func<CxContactListItemVm, CxListItemVm>)(x => (CxListItemVm)x)).ToArray<CxListItemVm>();
                case CxOpportunity _:
                    return items.Select<CruxObject, CxOpportunityListItemVm>((Func<CruxObject, CxOpportunityListItemVm>)(x => new CxOpportunityListItemVm((CxOpportunity)x, new Func<string, MetadataObject>(this.GetMetadata), (Func<AmoReference, Task<CruxObject>>)(async reference => await this.ResolveReference(reference)), (Action<AmoReference>)(async reference => this.NavigateToDetailView(await this.ResolveReference(reference)))))).Select<CxOpportunityListItemVm, CxListItemVm>((Func<CxOpportunityListItemVm, CxListItemVm>)(x => (CxListItemVm)x)).ToArray<CxListItemVm>();
                default:
                    return (CxListItemVm[])null;
            }
        }

        /// <summary>
        /// Wraps each activity in a list item whose callbacks open the activity's detail view or
        /// queue an update for it.
        /// </summary>
        protected CxListItemVm[] MapListItems(VelririxActivityItem[] items)
        {
            if (items == null || items.Length == 0)
                return (CxListItemVm[])null;
            return items.Select<VelririxActivityItem, CxActivityListItem>((Func<VelririxActivityItem, CxActivityListItem>)(x => new CxActivityListItem(x, new Action<VelririxActivityItem>(this.NavigateToActivity), new Action<VelririxActivityItem>(this.UpdateActivity)))).Select<CxActivityListItem, CxListItemVm>((Func<CxActivityListItem, CxListItemVm>)(x => (CxListItemVm)x)).ToArray<CxListItemVm>();
        }

        /// <summary>
        /// Returns the row straight away and resolves its reference on a background task. The
        /// result is applied on the UI dispatcher, where the resolved id is recorded in
        /// referenceIds and the row's Amo is set, so the row fills in after it is first shown.
        /// </summary>
        protected ReferenceDetailItem ResolveReference(ReferenceDetailItem item)
        {
            Task.Run(async () =>
            {
                CruxObject cruxObject = await this.ResolveReference(item.Reference);
                CruxObject obj = cruxObject;
                await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    this.referenceIds.Add(obj?.Id);
                    item.Amo = obj;
                });
            });
            return item;
        }

        protected async Task<CruxObject> ResolveReference(AmoReference reference)
        {
            return await this.ServiceInterface.AmoRuntime.ResolveReference(reference);
        }

        /// <summary>
        /// Chooses the detail view model from the record's metadata type. Each new view model is
        /// initialized before it is pushed, so its fields exist when it is displayed. A null record
        /// is only logged.
        /// </summary>
        protected void NavigateToDetailView(CruxObject amo)
        {
            if (amo == null)
            {
                _logger.Debug("Cannot Navigate to empty reference", nameof(NavigateToDetailView));
                return;
            }
            switch (amo.GetAppMetadataType())
            {
                case "Account":
                case "Contact":
                case "Lead":
                    // Account, Contact and Lead all use the contact detail view; the record is
                    // passed through an "as CxContact" cast.
                    CxContactDetailVm contactDetailVm = new CxContactDetailVm(amo as CxContact, this.ServiceInterface, this.VmMaker, this.ViewModelStack, this.CurrentSalesflowContext);
                    contactDetailVm.Init();
                    this.ViewModelStack.Push(contactDetailVm);
                    break;
                case "Opportunity":
                    CxOpportunityDetailVm opportunityVm = new CxOpportunityDetailVm(amo as CxOpportunity, this.ServiceInterface, this.VmMaker, this.ViewModelStack, this.CurrentSalesflowContext);
                    opportunityVm.Init();
                    this.ViewModelStack.Push(opportunityVm);
                    break;
                default:
                    // Any other type opens only if it is a custom object; otherwise nothing
                    // happens.
                    if (!(amo is CxCustomObject cxCustomObject))
                        break;
                    var customVm = new CxCustomDetailVm(cxCustomObject, this.ServiceInterface, this.VmMaker, this.ViewModelStack, this.CurrentSalesflowContext);
                    customVm.Init();
                    this.ViewModelStack.Push(customVm);
                    break;
            }
        }

        /// <summary>
        /// Maps the activity's runtime type to its wrapper model and detail view. Events use
        /// EventDetailVm. Any activity that matches no case is ignored.
        /// </summary>
        protected void NavigateToActivity(VelririxActivityItem activity)
        {
            var repo = this.ServiceInterface.RepoFactory.GetActivityItemRepository();
            ActivityDetailVm vm = null;
            switch (activity)
            {
                case VelririxNote note:
                    vm = new ActivityDetailVm((ViewModel.Models.ActivityItems.IActivityItem) new ViewModel.Models.ActivityItems.Note(note, repo), this.ViewModelStack, this.CurrentSalesflowContext, this.ServiceInterface);
                    break;
                case VelririxTask task:
                    // Tasks are wrapped with the whole repository factory; notes, logs and events
                    // take the activity item repository.
                    vm = new ActivityDetailVm((ViewModel.Models.ActivityItems.IActivityItem) new ViewModel.Models.ActivityItems.Task(task, this.ServiceInterface.RepoFactory), this.ViewModelStack, this.CurrentSalesflowContext, this.ServiceInterface);
                    break;
                case VelririxLog log:
                    vm = new ActivityDetailVm((ViewModel.Models.ActivityItems.IActivityItem) new ViewModel.Models.ActivityItems.Log(log, repo), this.ViewModelStack, this.CurrentSalesflowContext, this.ServiceInterface);
                    break;
                case VelririxOriginalEvent original:
                    vm = (ActivityDetailVm) new EventDetailVm((ViewModel.Models.ActivityItems.IActivityItem) new ViewModel.Models.ActivityItems.Event(original, repo), this.ViewModelStack, this.CurrentSalesflowContext, this.ServiceInterface, false);
                    break;
            }
            if (vm == null)
                return;
            // The view is created before the push. Its close notification pops the stack and
            // passes the bool on to Pop.
            vm.CreateView();
            vm.NotifyClose += (Action<bool>) (b => this.ViewModelStack.Pop(b));
            this.ViewModelStack.Push(vm);
        }

        /// <summary>
        /// Loads a fresh, uncached copy of the record so the editor starts from the current stored
        /// data. A null reference, or a record that cannot be resolved, opens nothing.
        /// </summary>
        protected async void ShowEditor(AmoReference reference, bool isShareWithSalesforce = false)
        {
            if (reference == null)
                return;
            CruxObject cruxObject = await this.ServiceInterface.AmoRuntime.ResolveUnCached(reference);
            if (cruxObject == null)
                return;
            // The editor receives the share flag through this custom property; Edit passes false
            // and ShareWithSalesforce passes true.
            var properties = new Dictionary<string, object>(){{"IsShareWithSalesforce", isShareWithSalesforce}};  

            IVelririxAction action = (IVelririxAction) new VelririxAction.Builder().SetActionType("edit").SetCustomProperties(properties).SetModelType(reference.Type).SetObject((IVelririxObject) cruxObject).Build();
            this.ExecuteAction(action);
        }

        /// <summary>
        /// Sends a single-item change set, marked as coming from the user, to the activity queue.
        /// </summary>
        protected void UpdateActivity(VelririxActivityItem activity)
        {
            ActivityItemChangeSet changeSet = new ActivityItemChangeSet(SyncSource.User, (ArrayList)new ArrayList()
            {
                (object) activity
            });
            this.ActivityQueue.Update(changeSet);
        }

        /// <summary>
        /// Looks the key up in the application resources; a missing key gives null.
        /// </summary>
        protected string GetLocalizedStr(string key)
        {
            return System.Windows.Application.Current.Resources[key]?.ToString();
        }

        /// <summary>
        /// Built-in types get fixed English labels. Custom types get "Add " plus their configured
        /// label, but only if a config exists and allows creation; otherwise the result is null.
        /// </summary>
        protected string GetAddLabel(string type)
        {
            switch (type)
            {
                case "Opportunity":
                    return "Add Opportunity";
                case "Contact":
                    return "Add Contact";
                case "Lead":
                    return "Add Lead";
                case "Account":
                    return "Add Account";
                default:
                    CustomObjectConfig customObjectConfig = this.ServiceInterface.DbConfigProvider.GetCustomObjectConfig(type);
                    if (customObjectConfig == null || !customObjectConfig.IsCreateable)
                        return (string)null;
                    return "Add " + customObjectConfig.Label;
            }
        }

        /// <summary>
        /// Pre-fills the new record's fields from the current record according to the type being
        /// created, then sends a create action with no explicit context. The optional notify
        /// callback is passed on to ExecuteAction.
        /// </summary>
        protected async void CreateRelatedObject(string objectType, string key = "", Action<bool> notify = null)
        {
            Dictionary<string, object> properties = new Dictionary<string, object>();
            switch (objectType)
            {
                case "Opportunity":
                    // From a contact, the new opportunity takes the contact's division. A company
                    // is set as the account field. A person is added as the single contact role;
                    // for a merged contact with exactly one original contact, that original's id
                    // is used instead.
                    if (this.Amo is CxContact amo)
                    {
                        properties["Division__s"] = (object) this.Amo.Division;
                        if (amo.IsCompany)
                        {
                            properties[SharedConstants.FIELD_ACCOUNTID_VELRIRIX] = (object) amo;
                            break;
                        }
                        if (amo.IsPerson)
                        {
                            properties["OpportunityContactRole"] = (object) new CxOpportunityRole[1]
                            {
                                new CxOpportunityRole()
                                {
                                    ContactId = amo.IsMerged && amo.OriginalContacts?.Length == 1 ? amo.OriginalContacts.First<CxContact>().Id : amo.Id,
                                    Division = amo.Division
                                }
                            };
                            break;
                        }
                        break;
                    }
                    // From a custom object, the record is stored under the caller-supplied key.
                    if (this.Amo is CxCustomObject cxCustomObject)
                    {
                        properties[key] = (object) cxCustomObject;
                        break;
                    }
                    if (ServiceInterface.DbConfigProvider.IsSupportedCustomObjectType(objectType))
                    {
                        properties["Division__s"] = (object) this.Amo.Division;
                        properties[key] = (object)this.Amo;
                    }
                    break;
                case "Note":
                    // Notes are linked only as children of this record through a parent reference.
                    properties.Add(SharedConstants.FIELD_PARENTID_VELRIRIX, (object)new ReferenceObject(this.Amo.GetAppMetadataType(), this.Amo.Id));
                    break;
                case "Log":
                case "Task":
                case "Event":
                    ReferenceObject referenceObject = new ReferenceObject(this.Amo.GetAppMetadataType(), this.Amo.Id);
                    // From a contact, a person, lead or merged contact becomes the "who" link. Its
                    // account field, if set, becomes the "what" link. A company becomes the "what"
                    // link. A contact matching none of these adds no link. Any record that is not
                    // a contact becomes the "what" link.
                    if (this.Amo is CxContact amo1)
                    {
                        if (amo1.IsMerged || amo1.IsPerson || amo1.IsLead)
                        {
                            properties.Add(SharedConstants.FIELD_DATA_WHOID_VELRIRIX, (object)referenceObject);
                            object obj = amo1.GetValue(SharedConstants.FIELD_ACCOUNTID_VELRIRIX);
                            if (obj != null)
                            {
                                properties.Add(SharedConstants.FIELD_DATA_WHATID_VELRIRIX, obj);
                                break;
                            }
                            break;
                        }
                        if (amo1.IsCompany)
                        {
                            properties.Add(SharedConstants.FIELD_DATA_WHATID_VELRIRIX, (object)referenceObject);
                            break;
                        }
                        break;
                    }
                    properties.Add(SharedConstants.FIELD_DATA_WHATID_VELRIRIX, (object)referenceObject);
                    break;
                default:
                    // Supported custom object types receive the division and this record under the
                    // caller-supplied key; other types are created with no pre-filled fields.
                    if (ServiceInterface.DbConfigProvider.IsSupportedCustomObjectType(objectType))
                    {
                        properties["Division__s"] = (object) this.Amo.Division;
                        properties[key] = (object)this.Amo;
                    }
                    break;
            }
            IVelririxAction action = (IVelririxAction) new VelririxAction.Builder().SetActionType("create").SetModelType(objectType).SetCustomProperties(properties).Build();
            this.ExecuteAction(action, (SalesflowContext)null, notify);
        }

        protected void OnAddressSelected(string address)
        {
            // The address is URL-escaped and opened as a map search through the shell's default
            // handler.
            Process.Start("https://www.google.com/maps/search/" + Uri.EscapeDataString(address));
        }

        protected void OnEmailSelected(string email)
        {
            // The email and phone handlers open the system's registered handler for the mailto and
            // tel schemes.
            Process.Start("mailto:" + email);
        }

        protected void OnPhoneSelected(string phone)
        {
            Process.Start("tel:" + phone);
        }

        /// <summary>
        /// Sets the defaults: both activity previews on and no sync error. It loads the metadata
        /// for the record's type and creates the helpers that Init relies on. The salesflow prompt
        /// runs its chosen action through ExecuteAction with the context the prompt supplies.
        /// </summary>
        protected CxDetailVm(TAmo amo, IServiceInteractions serviceInteractions, ViewModelMaker vmMaker, IViewModelStack vmStack, SalesflowContext previousContext) : base(serviceInteractions, vmStack, previousContext)
        {
            this.ShowActivities = true;
            this.ShowTasks = true;
            this.ShowSyncError = false;
            this.Amo = amo;
            this.VmMaker = vmMaker;
            this.CompanyName = serviceInteractions.CustomizationsProvider.GetCompanyName();
            this.Metadata = this.ServiceInterface.MetadataProvider.GetObjectMetadata(amo.GetAppMetadataType());
            this.ActivityQueue = this.ServiceInterface.RepoFactory.GetActivityItemQueue();
            this.referenceIds = new HashSet<string>();
            this._metadataCache = new Dictionary<string, MetadataObject>();
            this._logger = this.ServiceInterface.LogFactory.Create<CxDetailVm<TAmo,THeader>>(this);
            this.SalesflowPrompt = new SalesflowPromptVm((Action<IVelririxAction, SalesflowContext>)((action, context) => this.ExecuteAction(action, context)));
            this.Snackbar = new SnackbarVm();
            // Division is copied from the record only for the IsEvleVex source.
            if (!this.ServiceInterface.SourcesProvider.CurrentCrmSource.IsEvleVex())
                return;
            this.Division = this.Amo.Division;
        }

        protected abstract string GetTitle();
        
        /// <summary>
        /// Lets a subclass remove or replace layout entries before CreateFields orders them and
        /// turns them into rows.
        /// </summary>
        protected abstract Dictionary<string, LayoutElement> FilterLayout(
          Dictionary<string, LayoutElement> record);

        protected abstract THeader CreateHeader();

        protected abstract bool AllowEdit();

        protected abstract CrmLinkVm GetCrmLink();

        protected abstract Task<VelririxActivityItem[]> GetRelatedActivities();

        /// <summary>
        /// Off by default; a subclass that returns true gets the share title and command in Init.
        /// </summary>
        protected virtual bool AllowShareWithSalesforce()
        {
            return false;
        }

        /// <summary>
        /// Always queries the provider and overwrites any cached entry, including with a null
        /// result.
        /// </summary>
        protected MetadataObject CacheMetadata(string type)
        {
            return _metadataCache[type] = this.ServiceInterface.MetadataProvider.GetObjectMetadata(type);
        }

        /// <summary>
        /// Returns the cached metadata when present; otherwise it fetches and caches it through
        /// CacheMetadata.
        /// </summary>
        protected MetadataObject GetMetadata(string type)
        {
            return this._metadataCache.TryGetValue(type, out var objectMetadata) ? objectMetadata : this.CacheMetadata(type);
        }

        /// <summary>
        /// The actions are read into a list once so that the emptiness check and SetActions see the
        /// same items. An empty sequence leaves the prompt unchanged.
        /// </summary>
        public void Prompt(SalesflowContext actionContext, IEnumerable<SalesflowAction> actions, string modelType, Mode mode)
        {
            List<SalesflowAction> list = actions.ToList<SalesflowAction>();
            if (!list.Any<SalesflowAction>())
                return;
            this.SalesflowPrompt.ActionContext = actionContext;
            this.SalesflowPrompt.SetActions((IReadOnlyList<SalesflowAction>)list);
            this.SalesflowPrompt.Title = SalesflowUtil.GetSalesflowPromptTitle(modelType, mode, this.ServiceInterface);
            this.SalesflowPrompt.ShowOptions = true;
        }

        public void Dismiss()
        {
            this.SalesflowPrompt.ShowOptions = false;
        }

        /// <summary>
        /// Clears all sync-error state first, then rebuilds it only when the record's SyncStatus is
        /// "Error" or "Pending". An "Error" record with no error code shows no banner.
        /// </summary>
        protected void SetSyncErrorDisplay()
        {
            this.ShowSyncError = false;
            this.ShowResolve = false;
            this.CmdResolve = (ICommand)null;
            this.ChildIdWithSyncError = (string)null;
            if (this.Amo.SyncStatus == null || !(this.Amo.SyncStatus.Equals("Error")) && !(this.Amo.SyncStatus.Equals("Pending")))
                return;
            // When the record has its own error code, the message is built from the code, message
            // and fields. The status view model is switched to error synchronously on the UI
            // thread.
            if (!string.IsNullOrWhiteSpace(this.Amo.SyncErrorCode))
            {
                this.SyncTitle = string.Format(System.Windows.Application.Current.Resources["StrSyncToSfFailed"]?.ToString(), (object) this.CompanyName);
                this.FormattedSyncErrorMessage = SyncStatusHelper.ReBuildSyncErrorMessage(this.Amo.SyncErrorCode, this.Amo.SyncErrorMessage, this.Amo.SyncErrorFields, this.Metadata, this.CompanyName);
                this.ShowSyncError = true;
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(this.SyncStatus.SetStatusError));
            }
            else if ("Pending".Equals(this.Amo.SyncStatus))
            {
                // A Pending record with no error code of its own is checked for children with sync
                // errors on a background task. Only the first child found is reported, and the
                // resolve command opens that child's detail view.
                Task.Run(async () =>
                {
                    var problematicChild = await SyncStatusHelper.FindChildrenWithSyncError(this.Amo, this.ServiceInterface);
                    var childWithSyncError = problematicChild.Item1.FirstOrDefault().Value;
                    if (childWithSyncError == null)
                        return;
                    this.ChildIdWithSyncError = childWithSyncError.Id;
                    this.SyncTitle = string.Format(System.Windows.Application.Current.Resources["StrSyncToSfFailed"]?.ToString(), (object) this.CompanyName);
                    this.FormattedSyncErrorMessage = SyncStatusHelper.GenerateSyncErrorMessage(childWithSyncError);
                    this.CmdResolve = new RelayCommand(async x =>
                    {
                        var child = await this.ResolveReference(childWithSyncError.ToAmoReference());
                        this.NavigateToDetailView(child);
                    });
                    this.ShowSyncError = true;
                    this.ShowResolve = true;
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(this.SyncStatus.SetStatusError));
                });
            }
        }

        /// <summary>
        /// Always disposes the current subscription first, so Observe(false) only stops events and
        /// Observe(true) replaces the subscription. Incoming events are dispatched by their runtime
        /// type; other event types are ignored.
        /// </summary>
        public void Observe(bool observe)
        {
            this._dataObserver?.Dispose();
            if (!observe)
                return;
            this._dataObserver = this.ServiceInterface.AppEvents.Subscribe(Observer.Create<AppEventData>(e =>
            {
                switch (e)
                {
                    case DataModifiedEvent modifiedEvent1:
                        this.DataModified(modifiedEvent1);
                        break;
                    case FavoriteEvent modifiedEvent2:
                        this.FavoriteModified(modifiedEvent2);
                        break;
                    case RecordViewedEvent viewedEvent:
                        this.RecordViewed(viewedEvent);
                        break;
                }
            }));
        }

        /// <summary>
        /// Reacts only when the event contains this record's id. It then raises a PinMenuActions
        /// change on the UI dispatcher so that bindings re-read that property.
        /// </summary>
        public virtual void DataModified(DataModifiedEvent modifiedEvent)
        {
            string id = this.Amo.Id;
            if (!modifiedEvent.TryGetItem(id, out var _))
                return;
            System.Windows.Application.Current.Dispatcher.InvokeAsync((Action) (() => this.OnPropertyChanged("PinMenuActions")));
        }

        /// <summary>
        /// Empty hook; subclasses override it to react to favorite changes.
        /// </summary>
        public virtual void FavoriteModified(FavoriteEvent modifiedEvent)
        {

        }

        /// <summary>
        /// Empty hook; subclasses override it to react to record-viewed events.
        /// </summary>
        public virtual void RecordViewed(RecordViewedEvent viewedEvent)
        {

        }
    }
}
