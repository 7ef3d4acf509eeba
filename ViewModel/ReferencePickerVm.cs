/*
 * Presents a tabbed picker over leads, contacts, accounts, opportunities and users, and reports
 * the chosen record as a ReferenceObject through NotifyClose. The constructor builds the commands
 * and wires two throttled listeners on the search text, then starts CreateTabData. CreateTabData
 * decides for each type whether to search the database, adds one tab per type over the shared
 * AllListViewItems collection, and loads records filtered by division. Tabs call back into
 * ItemSelected, or into GetSearchResultsFromDb for database searches. Cancel, selection and
 * creating a new record each call Unlink before NotifyClose, which disposes the listeners and
 * clears the tabs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Expression.Interactivity.Core;
using Shared;
using Shared.Constants;
using Shared.Data.Repository;
using Shared.Data.Repository.Service;
using Shared.Models;
using Shared.Models.CoreModel;
using Shared.Models.Model;
using Shared.Salesflow;
using Shared.Salesflow.Context;
using ViewModel.Create;
using ViewModel.Models;
using ViewModel.Models.Contact;
using ViewModel.Models.Interface;
using ViewModel.Models.User;
using Lead = Shared.Models.Model.Lead;


namespace ViewModel
{
    public class ReferencePickerVm : SalesflowAwareVm, IEditor
    {
        private readonly ServiceContactRepository _contactRepository;
        private readonly IOpportunitiesAgent _opportunitiesAgent;
        private readonly SalesforceUserRepository _salesforceUserRepository;

        /// <summary>
        /// Passed as maxRes to the user name search in GetSearchResultsFromDb, which caps the
        /// results of a database search.
        /// </summary>
        private readonly int _maxDbSearchResults = 20;
        /// <summary>
        /// Only types listed here have their records counted during setup. GetDbRecordsCount and
        /// GetSearchResultsFromDb throw NotSupportedException for any type other than META_USER, so
        /// adding a type here requires extending both.
        /// </summary>
        private readonly string[] _typesDbSearchImplemented = new string[] { SharedConstants.META_USER };
        /// <summary>
        /// The comparison is &gt;=, so a type with 100 records switches to database search, while
        /// one with 99 keeps the in-memory search.
        /// </summary>
        private readonly int _maxRecordsAfterWhichToUseDbSearch = 100;
        /// <summary>
        /// Filled by CreateTabData before any tab is added. AddTab reads it, and both search
        /// listeners use it to decide which tabs receive the search text.
        /// </summary>
        private readonly List<string> _typesDbSearchToUse = new List<string>();

        private readonly ViewModelMaker _vMMaker;

        /// <summary>
        /// One tab view model per referenceable type, in display order; each tab's Index equals its
        /// position here.
        /// </summary>
        private ObservableCollection<ReferencePickerTabItemVm<IListViewItem>> _items;
        private int _selectedIndex;
        private ICommand _cmdCancel;
        private ICommand _cmdCreateClicked;
        /// <summary>
        /// Subscription for the 2-second database search; disposed and set to null in Unlink.
        /// </summary>
        private IDisposable _searchListener;
        private IDisposable _stringSearchListener;

        /// <summary>
        /// Invoked once with the chosen reference, or with null when the picker is cancelled.
        /// </summary>
        public Action<ReferenceObject> NotifyClose;

        private SearchVm _search;
        public SearchVm Search
        {
            get { return this._search; }
            set
            {
                if (Equals(value, _search))
                {
                    return;
                }

                _search = value;
                OnPropertyChanged(nameof(Search));
            }
        }
        /// <summary>
        /// Private copy of the caller's selection. CreateTabData and GetSearchResultsFromDb use it
        /// to mark records as already selected.
        /// </summary>
        protected readonly List<ReferenceObject> CurrentlySelected;
        protected readonly VelririxModelHandler ModelHandler;
        public bool CanSelectMultipleItems { get; protected set; }

        private string _header;
        public string Header
        {
            get { return _header; }
            set
            {
                if (value == _header)
                {
                    return;
                }

                _header = value;
                OnPropertyChanged(nameof(Header));
            }
        }

        public ICommand CmdCancel
        {
            get { return _cmdCancel; }
            set
            {
                if (Equals(value, _cmdCancel))
                {
                    return;
                }

                _cmdCancel = value;
                OnPropertyChanged(nameof(CmdCancel));
            }
        }
        public ICommand CmdCreateClicked
        {
            get { return _cmdCreateClicked; }
            set
            {
                if (Equals(value, _cmdCreateClicked))
                {
                    return;
                }

                _cmdCreateClicked = value;
                OnPropertyChanged(nameof(CmdCreateClicked));
            }
        }
        public string DivisionContext { get; }
        public ObservableCollection<IListViewItem> AllListViewItems { get; set; }
        public ObservableCollection<ReferencePickerTabItemVm<IListViewItem>> Items
        {
            get { return _items; }
            set
            {
                if (Equals(_items, value))
                {
                    return;
                }

                _items = value;
                OnPropertyChanged(nameof(Items));
            }
        }
        /// <summary>
        /// Changing the tab also copies that tab's placeholder into Search. Values at or above
        /// Items.Count are ignored. Negative values are stored, but the placeholder is left
        /// unchanged.
        /// </summary>
        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                if (_selectedIndex != value
                    && value < Items.Count)
                {
                    _selectedIndex = value;
                    OnPropertyChanged(nameof(SelectedIndex));

                    if (Items?.Count > _selectedIndex 
                        && _selectedIndex >= 0)
                    {
                        Search.Placeholder = Items[_selectedIndex].SearchPlaceholderText;
                    }
                }
            }
        }

        public ReferencePickerVm(string division, IServiceInteractions serviceInteractions, IViewModelStack viewModelStack, SalesflowContext previousContext, IEnumerable<string> referenceableTypes, string fieldName, List<ReferenceObject> currentlySelected = null)
            : base(serviceInteractions, viewModelStack, previousContext)
        {
            // Copying keeps later changes to the caller's list from affecting this picker, and a
            // null argument becomes an empty selection.
            CurrentlySelected = currentlySelected == null
                ? new List<ReferenceObject>()
                : new List<ReferenceObject>(currentlySelected);
            DivisionContext = division;

            // An upper-cased field name becomes the header; with no field name, the
            // "PickReference" resource is used.
            Header = fieldName?.ToUpperInvariant() ?? Application.Current.Resources["PickReference"]?.ToString();

            // The cast requires the factory to return a ServiceContactRepository; any other
            // implementation throws InvalidCastException here.
            _contactRepository = (ServiceContactRepository)serviceInteractions.RepoFactory.GetContactRepository();
            _opportunitiesAgent = serviceInteractions.RepoProvider.Opportunities;
            _salesforceUserRepository = serviceInteractions.RepoFactory.GetSalesforceUserRepository();

            ModelHandler = new VelririxModelHandler(serviceInteractions);
            _vMMaker = new ViewModelMaker(serviceInteractions, viewModelStack, previousContext);

            // Cancel releases everything first, then reports null so the owner knows nothing was
            // picked.
            CmdCancel = new ActionCommand(() =>
            {
                Unlink();
                NotifyClose?.Invoke(null);
            });

            CmdCreateClicked = new ActionCommand(OnCreateClicked);

            Search = new SearchVm();

            //This applies to String Search
            _stringSearchListener = Search.SearchChange
                .Throttle(TimeSpan.FromSeconds(0.5))
                .ObserveOnDispatcher()
                .Subscribe(txt => {

                    // After 0.5 seconds without typing, on the dispatcher thread, tabs that filter
                    // in memory get the text. Every tab, including database tabs, refreshes when
                    // the text is blank.
                    foreach (var tabVm in Items)
                    {
                        if (!_typesDbSearchToUse.Contains(tabVm.ReferenceType))
                        {
                            tabVm.SearchAsync(txt);
                        }

                        if (string.IsNullOrWhiteSpace(txt))
                        {
                            tabVm.Refresh();
                        }
                    }

                });

            // hook up the listener to the Search.SearchChange that applies to Db Search
            _searchListener = Search.SearchChange
                .Throttle(TimeSpan.FromSeconds(2))//Throttle of 2 seconds for DBSearch
                .ObserveOnDispatcher()
                .Subscribe(txt => 
                {
                    // Database-backed tabs get the text only after 2 seconds without typing, so
                    // fewer queries reach the repository while the user is still typing.
                    foreach (var tabVm in Items)
                    {
                        if (_typesDbSearchToUse.Contains(tabVm.ReferenceType))
                        {
                            tabVm.SearchAsync(txt);
                        }
                    }

                });
                
            // CreateTabData is async void, so it runs synchronously only until its first await.
            // The constructor can therefore return before all tabs and records are present.
            CreateTabData(referenceableTypes.ToList());
        }

        /// <summary>
        /// Disposes the search source and both subscriptions, unlinks every tab, and clears and
        /// nulls the collections. After this, Items is null, so SelectedIndex and the commands can
        /// no longer be used.
        /// </summary>
        public virtual void Unlink()
        {
            CmdCancel = null;
            CmdCreateClicked = null;
            Search.SearchChange.Dispose();
            _searchListener.Dispose();
            _searchListener = null;
            _stringSearchListener?.Dispose();
            _stringSearchListener = null;
            foreach (var tabVm in Items)
            {
                tabVm.Unlink();
            }
            Items.Clear();
            Items = null;
            AllListViewItems?.Clear();
            AllListViewItems = null;
        }
        /// <summary>
        /// Given to every tab as its selection callback. It unlinks first, then converts the item
        /// it received and reports it.
        /// </summary>
        protected virtual void ItemSelected(object item)
        {
            Unlink();

            ReferenceObject reference = ConvertToReferenceObject(item as IListViewItem);
            NotifyClose?.Invoke(reference);
        }

        /// <summary>
        /// Called when the add create button is clicked on any of the tabs.
        /// Sets up and navigates to the corresponding add object view VM.
        /// </summary>
        private async void OnCreateClicked()
        {
            CreateObjectVm createVm;

            // The type comes from the currently selected tab. The user tab has creation disabled,
            // and any type without a case here throws.
            switch (Items[SelectedIndex].ReferenceType)
            {
                case "Lead":
                    // Lead, Contact and Account all use the contact creation view model, differing
                    // only in the type name passed in; Opportunity uses its own maker.
                    createVm = await _vMMaker.CreateContactObjectVm("Lead");
                    break;
                case "Contact":
                    createVm = await _vMMaker.CreateContactObjectVm("Contact");
                    break;
                case "Account":
                    createVm = await _vMMaker.CreateContactObjectVm("Account");
                    break;
                case "Opportunity":
                    createVm = await _vMMaker.CreateOpportunityObjectVm("Opportunity");
                    break;
                default:
                    throw new Exception("Invalid object type to create");
            }
            createVm.CreateView();

            // Closing always pops the creation view. Only when a record was actually created does
            // the picker convert it and close itself through NewItemCreated.
            createVm.NotifyClose += (wasItemCreated) =>
            {
                ViewModelStack.Pop(false);

                if (!wasItemCreated)
                {
                    return;
                }

                NewItemCreated(createVm.CreatedObject);
                createVm = null;
            };

            // Pushed only after the close handler is attached, so a close from the pushed view is
            // always seen.
            ViewModelStack.Push(createVm);
        }
        /// <summary>
        /// Converts the record before Unlink, then reports it the same way as a picked list item.
        /// </summary>
        protected virtual void NewItemCreated(IFieldValueProvider newItem)
        {
            ReferenceObject reference = ConvertNewItemToReferenceObject(newItem);

            Unlink();
            NotifyClose?.Invoke(reference);
        }
        /// <summary>
        /// For a contact, the reference uses the merged contact's record id, and a missing id
        /// throws. Every other created type supplies its own reference through AsReferenceObject.
        /// </summary>
        protected static ReferenceObject ConvertNewItemToReferenceObject(IFieldValueProvider newItem)
        {
            ReferenceObject reference;
            if (newItem is Models.Contact.Contact contact)
            {
                AbstractContact abstractContact = contact.GetAbstractContact();
                string recordId = abstractContact.GetMergedContactRecordId();
                if (recordId != null)
                {
                    reference = new ReferenceObject(abstractContact.GetDisplayName(), contact.MetaDataTypeName, recordId);
                }
                else
                {
                    throw new Exception("Merged Contact missing from newly created contact");
                }
            }
            else
            {
                reference = newItem.AsReferenceObject();
            }

            return reference;
        }
        /// <summary>
        /// A contact item without a loaded BaseContact is fetched in full by record id, as a lead,
        /// a company or a person depending on its kind. The fetched record is stored on the item
        /// before the reference is built. Opportunities become a reference from type name and id;
        /// users convert themselves; anything else throws ArgumentException.
        /// </summary>
        protected ReferenceObject ConvertToReferenceObject(IListViewItem item)
        {
            if (item is ContactListItem contactListItem)
            {
                if (contactListItem.BaseContact == null)
                {
                    // Running the fetch on the thread pool and waiting on it makes this method
                    // synchronous. The awaits inside resume on pool threads, not on the blocked
                    // calling thread.
                    Task.Run(async () =>
                    {
                        //fetch the item with all fields, since needed for Reference Object
                        if (contactListItem.IsLead())
                        {
                            contactListItem.BaseContact = ContactsVm.ContactToIContactModel(
                                await _contactRepository.GetByRecordId<Lead>(contactListItem.RecordId,
                                        withAddresses: true, withFields: true),
                                    _contactRepository);
                        }
                        else if (contactListItem.IsCompany())
                        {
                            contactListItem.BaseContact = ContactsVm.ContactToIContactModel(
                                await _contactRepository.GetByRecordId<Company>(contactListItem.RecordId,
                                    withAddresses: true, withFields: true),
                                _contactRepository);
                        }
                        else if (contactListItem.IsContact())
                        {
                            contactListItem.BaseContact = ContactsVm.ContactToIContactModel(
                                await _contactRepository.GetByRecordId<Person>(contactListItem.RecordId,
                                    withAddresses: true, withFields: true),
                                _contactRepository);
                        }
                    }).Wait();
                }
                return contactListItem.BaseContact.GetAbstractContact().AsReferenceObject();
            }
            if (item is OpportunityListItemVm opptyListItemVm)
            {
                OpportunityLite opportunity = opptyListItemVm.BaseOpportunity;
                return new ReferenceObject("Opportunity", opportunity.Id);
            }
            if (item is SalesforceUserModel userModel)
            {
                return userModel.AsReferenceObject();
            }
            throw new ArgumentException("Unknown List View Item selected", nameof(item));
        }

        /// <summary>
        /// Runs in three stages: count records for database-search types, add tabs and load their
        /// records, then load selected records that were not found. Only after that is the shared
        /// collection filled.
        /// </summary>
        private async void CreateTabData(List<string> referenceableTypes)
        {
            AllListViewItems = new ObservableCollection<IListViewItem>();
            Items = new ObservableCollection<ReferencePickerTabItemVm<IListViewItem>>();
            var remainingToBeSelected = new List<ReferenceObject>(CurrentlySelected);
            var newlyAddedItems = new List<IListViewItem>();
            bool noDivision = string.IsNullOrEmpty(DivisionContext);
            var filterDivision = DivisionContext;

            // With more than one type, Contact is moved to the end. For example,
            // ["Contact","Lead","Account"] becomes ["Lead","Account","Contact"], so tab 0, which
            // is selected initially, is not the contact tab.
            if (referenceableTypes.Count > 1)
            {
                //Move the Contact tab to the end
                if (referenceableTypes.Contains("Contact"))
                {
                    int contactsIndex = referenceableTypes.IndexOf("Contact");
                    var contactsTypeObject = referenceableTypes[contactsIndex];
                    referenceableTypes.RemoveAt(contactsIndex);

                    referenceableTypes.Insert(referenceableTypes.Count, contactsTypeObject);
                }
            }

            // This pass must finish before any AddTab call, because AddTab reads
            // _typesDbSearchToUse to decide whether a tab searches the database.
            foreach (var type in referenceableTypes)
            {
                if (_typesDbSearchImplemented.Contains(type))
                {
                    int recordsCount = await GetDbRecordsCount(type);
                    if (recordsCount >= _maxRecordsAfterWhichToUseDbSearch)
                    {
                        _typesDbSearchToUse.Add(type);
                    }
                }
            }

            // Type names match without regard to case, and a type matching no branch gets no tab.
            // Each branch adds its tab before awaiting records, so tab order follows the list. The
            // division filter keeps every record when DivisionContext is empty. Otherwise it keeps
            // records with no division or the same one: with "North", "North" and "" are kept and
            // "South" is dropped.
            foreach (var type in referenceableTypes)
            {
                if ("Lead".Equals(type, StringComparison.OrdinalIgnoreCase))
                {
                    AddTab<ContactListItem>(Application.Current.Resources["StrCapsLeads"]?.ToString(), "Lead",
                         "LeftTitle", isCreateEnabled: true, createTitle: "StrAddLead", noItem: "RefTxtNoLeadFound",
                         searchText: Application.Current.Resources["StrSearchLead"]?.ToString(),
                         typeFilter: item => item is ContactListItem conVm && conVm.IsLead());

                    // AddRange enumerates this lazy query at once, so each record is converted
                    // against remainingToBeSelected here, before the next type is loaded.
                    IEnumerable<IListViewItem> leads = (await _contactRepository.GetLiteLeads<IContactLite>("", null, true, "", 100))
                        .Where(x => noDivision || string.IsNullOrEmpty(x.Division) || x.Division == filterDivision).Select(x => ModelHandler.ConvertToListViewItemModel(x, remainingToBeSelected));
                    newlyAddedItems.AddRange(leads);

                }
                else if ("Contact".Equals(type, StringComparison.OrdinalIgnoreCase))
                {
                    AddTab<ContactListItem>(Application.Current.Resources["StrCapsContacts"]?.ToString(), "Contact",
                         "LeftTitle", isCreateEnabled: true, createTitle: "StrAddContact", noItem: "RefTxtNoContactFound",
                         searchText: Application.Current.Resources["StrSearchContact"]?.ToString(),
                         typeFilter: item => item is ContactListItem conVm && conVm.IsContact());

                    IEnumerable<IListViewItem> contacts = (await _contactRepository.GetLitePersons<IContactLite>("", null, true, "", 100))
                        .Where(x => noDivision || string.IsNullOrEmpty(x.Division) || x.Division == filterDivision).Select(x => ModelHandler.ConvertToListViewItemModel(x, remainingToBeSelected));
                    newlyAddedItems.AddRange(contacts);

                }
                else if ("Account".Equals(type, StringComparison.OrdinalIgnoreCase))
                {
                    AddTab<ContactListItem>(Application.Current.Resources["StrCapsAccounts"]?.ToString(), "Account",
                         "LeftTitle", isCreateEnabled: true, createTitle: "StrAddAccount", noItem: "RefTxtNoAccountFound",
                         searchText: Application.Current.Resources["StrSearchAccount"]?.ToString(),
                         typeFilter: item => item is ContactListItem conVm && conVm.IsCompany());
                        

                    IEnumerable<IListViewItem> accounts = (await _contactRepository.GetLiteCompanies<IContactLite>("", null, true, "", 100))
                        .Where(x => noDivision || string.IsNullOrEmpty(x.Division) || x.Division == filterDivision)
                        .Select(x => ModelHandler.ConvertToListViewItemModel(x, remainingToBeSelected));
                    newlyAddedItems.AddRange(accounts);

                }
                else if ("Opportunity".Equals(type, StringComparison.OrdinalIgnoreCase))
                {
                    AddTab<OpportunityListItemVm>(Application.Current.Resources["Oppty_CapsOpportunities"]?.ToString(), "Opportunity",
                         "CloseDate", isCreateEnabled: true, createTitle: "StrAddOpportunity", noItem: "RefTxtNoOpportunityFound",
                         searchText: Application.Current.Resources["Oppty_SearchOpportunities"]?.ToString(),
                         typeFilter: item => item is OpportunityListItemVm);

                    IEnumerable<IListViewItem> opptys = (await _opportunitiesAgent.List()).Where(
                            x => noDivision || string.IsNullOrEmpty(x.Division) || x.Division == filterDivision)
                        .Select(x => ModelHandler.ConvertToListViewItemModel(x, remainingToBeSelected));
                    newlyAddedItems.AddRange(opptys);

                }
                else if (SharedConstants.META_USER.Equals(type, StringComparison.OrdinalIgnoreCase))
                {
                    AddTab<SalesforceUserModel>(Application.Current.Resources["StrCapsUsers"]?.ToString(), SharedConstants.META_USER,
                         "Name", isCreateEnabled: false, createTitle: string.Empty, noItem: "RefTxtNoUserFound",
                         searchText: Application.Current.Resources["StrSearchUser"]?.ToString(),
                         typeFilter: item => item is SalesforceUserModel);

                    IEnumerable<IListViewItem> users = (await _salesforceUserRepository.GetAll<SalesforceUser>("", null, true, "", 100))
                        .Where(x => noDivision || string.IsNullOrEmpty(x.GetDivision()) || x.GetDivision() == filterDivision)
                        .Select(x => ModelHandler.ConvertToListViewItemModel(x, remainingToBeSelected));
                    newlyAddedItems.AddRange(users);
                }
            }

            // Each remaining reference is fetched by its own id and added as an already selected
            // item. Contact kinds are added inside their branch; opportunities and users go
            // through hiddenRecord. A reference of any other type throws
            // InvalidOperationException.
            if (remainingToBeSelected.Count > 0)
            {//This will happen when a record (ReferenceObject) has a type that has been filtered out.
                //There shouldn't be too many of these
                foreach (var reference in remainingToBeSelected)
                {
                    IVelririxObject hiddenRecord = null;
                    if (reference.IsOpportunity())
                    {
                        hiddenRecord = await _opportunitiesAgent.Get(reference.GetIdentifier());
                    }
                    else if (reference.IsPerson() || reference.IsCompany() || reference.IsLead())
                    {
                        // A lookup that returns null adds nothing for this reference.
                        IContactLite contact = await _contactRepository.GetLiteContactByRecordId<IContactLite>(reference.GetIdentifier(), withAddress: true, withFields: true);
                        if (contact != null)
                        {
                            IListViewItem hiddenModel = ModelHandler.ConvertToListViewItemModel(contact, new List<ReferenceObject>());
                            hiddenModel.IsSelected = true;
                            newlyAddedItems.Add(hiddenModel);
                        }
                    }
                    else if (reference.IsUser())
                    {
                        hiddenRecord = await _salesforceUserRepository.GetByRecordId<SalesforceUser>(reference.GetIdentifier(),
                            withAddresses: true, withFields: true);
                    }
                    else
                    {
                        throw new InvalidOperationException("Hidden ReferenceObject of type " + reference.GetReferenceObjectType());
                    }

                    if (hiddenRecord != null)
                    {
                        IListViewItem hiddenModel = ModelHandler.ConvertToListViewItemModel(hiddenRecord, new List<ReferenceObject>());
                        hiddenModel.IsSelected = true;
                        newlyAddedItems.Add(hiddenModel);
                    }

                    hiddenRecord = null;
                }
            }

            // Records are gathered first and copied into the shared collection only after all
            // types and remaining selections are loaded.
            foreach (IListViewItem vm in newlyAddedItems)
            {
                AllListViewItems.Add(vm);
            }
            // The first tab's placeholder is applied here because tabs are created after Search,
            // and SelectedIndex starts at 0 without its setter running.
            Search.Placeholder = Items[SelectedIndex].SearchPlaceholderText;

            // Builds one tab over the shared AllListViewItems. Its typeFilter selects that tab's
            // items, and the resource keys supply the create-button and empty-list texts. Index is
            // the tab's position in Items at the time it is added.
            void AddTab<T>(string tabDisplayName, string objectType, string sortByProperty, bool isCreateEnabled,
                string createTitle, string noItem, string searchText, Predicate<object> typeFilter)
            {
                bool useDbSearch = _typesDbSearchToUse.Contains(objectType);
                var tabVm = new ReferencePickerTabItemVm<IListViewItem>(AllListViewItems,
                    new SortDescription(sortByProperty, ListSortDirection.Ascending),
                    typeFilter,
                    ItemSelected,
                    useDbSearch,
                    useDbSearch ? new Func<string, string, Task<ObservableCollection<IListViewItem>>>(GetSearchResultsFromDb) : null)
                {
                    Name = tabDisplayName,
                    Index = Items.Count,
                    CreateButtonText = Application.Current.Resources[createTitle]?.ToString(),
                    SearchPlaceholderText = searchText,
                    ReferenceType = objectType,
                    IsCreateNewEnabled = isCreateEnabled,
                    NoItemText = Application.Current.Resources[noItem]?.ToString()
                };
                // Each tab is added immediately when called, before that type's records are
                // awaited.
                Items.Add(tabVm);
            }
        }

        /// <summary>
        /// Searches users by first and last name, applying the same division filter as the initial
        /// load. Each result is converted with a fresh copy of CurrentlySelected, and the results
        /// are copied into a new ObservableCollection. Every other type throws
        /// NotSupportedException.
        /// </summary>
        private async Task<ObservableCollection<IListViewItem>> GetSearchResultsFromDb(string searchTerm, string objectType)
        {
            if (objectType == SharedConstants.META_USER)
            {
                bool noDivision = string.IsNullOrEmpty(DivisionContext);
                string filterDivision = DivisionContext;

                IEnumerable<IListViewItem> users =
                    (await _salesforceUserRepository.SearchByFirstNameLastName<SalesforceUser>(searchTerm, maxRes: _maxDbSearchResults))
                    .Where(x => noDivision || string.IsNullOrEmpty(x.GetDivision()) || x.GetDivision() == filterDivision)
                    .Select(x => ModelHandler.ConvertToListViewItemModel(x, new List<ReferenceObject>(CurrentlySelected)));

                var listViewItemsObservable = new ObservableCollection<IListViewItem>();
                foreach (IListViewItem item in users)
                {
                    listViewItemsObservable.Add(item);
                }
                return listViewItemsObservable;
            }
            else
            {
                throw new NotSupportedException();
            }
            
        }

        /// <summary>
        /// Used only during setup to compare a type's record count with the 100-record threshold;
        /// every type except META_USER throws NotSupportedException.
        /// </summary>
        private async Task<int> GetDbRecordsCount(string objectType)
        {
            if (objectType == SharedConstants.META_USER)
            {
                return await _salesforceUserRepository.GetRecordsCount();
            }
            else
            {
                throw new NotSupportedException();
            }
        }
    }
}
