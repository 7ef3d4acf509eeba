/*
 * Converts between stored record objects and the view models the UI works with. Stored objects are
 * wrapped into local field-value models according to their runtime type. Those models are then
 * turned into list items, whose selection state comes from a list of already-selected references.
 * CreateEmptyAsync builds new blank records of a named type, filling in owner and audit fields
 * with the current user. Activity items get their list-view field names from a static per-type
 * table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Shared;
using Shared.Constants;
using Shared.Data.Repository;
using Shared.Models;
using Shared.Models.ActivityItem;
using Shared.Models.CoreModel;
using Shared.Models.Model;
using ViewModel.Api;
using ViewModel.Models.ActivityItems;
using ViewModel.Models.Contact;
using ViewModel.Models.Interface;
using ViewModel.Models.Opportunities;
using ViewModel.Models.User;

namespace ViewModel.Models
{
    public class VelririxModelHandler
    {
        private readonly ContactRepository _contactRepo;
        private readonly ActivityItemRepository _activityItemRepository;
        private readonly SalesforceUserRepository _salesforceUserRepository;

        /// <summary>
        /// Keys must match the GetActivityItemType values, because ConvertToLocalModel indexes this
        /// table directly. Note uses DATA_SUBJECT and the created date where the other types use
        /// the subject field and ActivityDate.
        /// </summary>
        private static readonly Dictionary<string, List<string>> _listViewFieldsByObject =
            new Dictionary<string, List<string>>
            {
                {"Task", new List<string> {SharedConstants.FIELD_SUBJECT, SharedConstants.FIELD_CREATED_BY_VELRIRIX, "ActivityDate"}},
                {"Note", new List<string> {SharedConstants.DATA_SUBJECT, SharedConstants.FIELD_CREATED_BY_VELRIRIX, SharedConstants.FIELD_CREATED_DATE}},
                {"Log", new List<string> {SharedConstants.FIELD_SUBJECT, SharedConstants.FIELD_CREATED_BY_VELRIRIX, "ActivityDate"}},
                { "Event", new List<string> {SharedConstants.FIELD_SUBJECT, SharedConstants.FIELD_CREATED_BY_VELRIRIX, "ActivityDate"}},
            };

        private readonly IServiceInteractions _serviceInteractions;
        private readonly IUserInfoProvider _userInfoProvider;

        public VelririxModelHandler(IServiceInteractions serviceInteractions)
        {
            _contactRepo = serviceInteractions.RepoFactory.GetContactRepository();
            _activityItemRepository = serviceInteractions.RepoFactory.GetActivityItemRepository();
            _salesforceUserRepository = serviceInteractions.RepoFactory.GetSalesforceUserRepository();
            _serviceInteractions = serviceInteractions;
            _userInfoProvider = serviceInteractions.UserInfoProvider;
        }

        /// <summary>
        /// Contacts, leads, activity items and opportunities go through ConvertToLocalModel and
        /// then the IFieldValueProvider overload. Users skip the local model, because
        /// ConvertToLocalModel throws for them. Any other type throws ArgumentException.
        /// </summary>
        public IListViewItem ConvertToListViewItemModel(IVelririxObject velririxObject, List<ReferenceObject> currentlySelected)
        {
            IListViewItem listViewItemModel;

            switch (velririxObject)
            {
                case Company _:
                case Person _:
                case Shared.Models.Model.Lead _:
                case VelririxActivityItem _:
                case OpportunityLite _:
                    var fieldValueProvider = ConvertToLocalModel(velririxObject);
                    listViewItemModel = ConvertToListViewItemModel(fieldValueProvider, currentlySelected);
                    break;
                case SalesforceUser user:
                    var salesforceUserModel = new SalesforceUserModel(user);
                    var listViewItemId = salesforceUserModel.AsReferenceObject().GetIdentifier();
                    listViewItemModel = salesforceUserModel;
                    MarkIsSelected(listViewItemId, listViewItemModel, currentlySelected);
                    break;
                default:
                    throw new ArgumentException("Unsupported AMO type", nameof(velririxObject));
            }

            return listViewItemModel;
        }

        /// <summary>
        /// Matches by identifier only. A matched reference is removed from the caller's list, so
        /// each selected entry marks at most one item. Items with no match are left as they are,
        /// not set to false.
        /// </summary>
        private void MarkIsSelected(string listViewItemId, IListViewItem listItem, List<ReferenceObject> currentlySelected)
        {
            var shouldBeSelected = currentlySelected.FirstOrDefault(x=> x.GetIdentifier() == listViewItemId);
            if (shouldBeSelected != null)
            {
                listItem.IsSelected = true;
                currentlySelected.Remove(shouldBeSelected);
            }
        }

        /// <summary>
        /// The id used for selection depends on the model: the record id for contacts, Id for
        /// activity items, and the wrapped opportunity's Id for opportunities. For opportunities
        /// the list item is a new OpportunityListItemVm rather than the model itself.
        /// </summary>
        public IListViewItem ConvertToListViewItemModel(IFieldValueProvider fieldsObject, List<ReferenceObject> currentlySelected)
        {
            IListViewItem listItem;
            var listItemId = "";

            switch (fieldsObject)
            {
                case IContactModel contact:
                    listItemId = contact.GetRecordId();
                    listItem = contact;
                    break;
                case IActivityItem activityItem:
                    listItemId = activityItem.Id;
                    listItem = activityItem;
                    break;
                case OpportunityModel oppItem:
                    listItem = oppItem.GetListViewItem();
                    // The cast holds because GetListViewItem returns an OpportunityListItemVm.
                    listItemId = ((OpportunityListItemVm) listItem).BaseOpportunity.Id;
                    break;
                default:
                    throw new ArgumentException("Unsupported fieldValueProvider", nameof(fieldsObject));
            }

            MarkIsSelected(listItemId, listItem, currentlySelected);

            return listItem;
        }

        public IFieldValueProvider ConvertToLocalModel(IVelririxObject velririxObject)
        {
            switch (velririxObject)
            {
                case Company company:
                    return new Account(company, _contactRepo);
                case Person person:
                    return new Contact.Contact(person, _contactRepo);
                case Shared.Models.Model.Lead lead:
                    return new Contact.Lead(lead, _contactRepo);

                case OpportunityLite opp:
                    return new OpportunityModel(opp, _serviceInteractions);

                case VelririxActivityItem activityItem:
                    // The type string picks the model; each "as" cast gives null if the object's
                    // class does not match the type it reports.
                    var type = activityItem.GetActivityItemType();
                    switch (type)
                    {
                        case "Note":
                            return new Note(_serviceInteractions, activityItem as VelririxNote, _listViewFieldsByObject[type]);
                        case "Task":
                            return new ActivityItems.Task(_serviceInteractions, activityItem as VelririxTask, _listViewFieldsByObject[type]);
                        case "Log":
                            return new Log(_serviceInteractions, activityItem as VelririxLog, _listViewFieldsByObject[type]);
                        case "Event":
                            return new Event(_serviceInteractions, activityItem as VelririxOriginalEvent, _listViewFieldsByObject[type]);
                        default:
                            throw new ArgumentException($"Unknown activity type {type}", nameof(type));
                    }

                case SalesforceUser _:
                    throw new Exception("Cannot create a local model for User");
                default:
                    throw new ArgumentException("Unsupported AMO type", nameof(velririxObject));
            }
        }

        /// <summary>
        /// Contacts and activity items return the stored object they wrap, and opportunities throw
        /// NotSupportedException. Nothing is awaited in this method, so its exceptions surface
        /// through the returned task.
        /// </summary>
        public async Task<IVelririxObject> ConvertFromLocalModel(IFieldValueProvider localModel)
        {
            switch (localModel)
            {
                case IContactModel contactModel:
                    return contactModel.GetAbstractContact();

                case OpportunityModel opportunityModel:
                    throw new NotSupportedException();

                case IActivityItem activityModel:
                    return activityModel.GetVelririxActivityItem();

                default:
                    throw new ArgumentException("Unknown Local Model type", nameof(localModel));
            }
        }

        public async Task<IVelririxObject> CreateEmptyAsync(string objectType)
        {
            // Throws before any work when there is no current user, so every created record gets
            // an owner.
            var user = _serviceInteractions.AmoRuntime.CurrentUser
                       ?? throw new InvalidOperationException("No current user in the system");

            var userRef = new CxLegacyReferenceable(user).AsReferenceObject();

            IVelririxObject emptyItem;

            switch (objectType)
            {
                case "Account":
                case "Contact":
                case "Lead":
                    // Account, Contact and Lead share the contact repository. The user reference
                    // is stored as JSON in the reference fields and as a bare identifier in the
                    // *_ID fields.
                    var item = (AbstractModelObject)_contactRepo.GetEmptyItem(objectType, DataApi.Instance.ClientServiceProvider);
                    item.SetProperty(SharedConstants.FIELD_OWNERID_VELRIRIX, userRef.ToJson());
                    item.SetProperty(SharedConstants.FIELD_CREATED_BY_VELRIRIX, userRef.ToJson());
                    item.SetProperty(SharedConstants.FIELD_CREATED_BY_ID, userRef.GetIdentifier());
                    item.SetProperty(SharedConstants.FIELD_LAST_MODIFIED_BY_VELRIRIX, userRef.ToJson());
                    item.SetProperty(SharedConstants.FIELD_LAST_MODIFIED_BY_ID, userRef.GetIdentifier());
                    emptyItem = item;
                    break;

                case "Opportunity":
                    // Opportunities get only an owner; no creator or last-modifier fields are set.
                    var opp = OpportunityLite.CreateEmpty();
                    opp.SetData(SharedConstants.FIELD_OWNERID_VELRIRIX, userRef.ToJson());
                    emptyItem = opp;
                    break;

                case "Note":
                case "Task":
                case "Log":
                case "Event":
                    var activityItem = _activityItemRepository.GetEmptyItem(objectType);
                    // Activity items take the ReferenceObject itself rather than its JSON.
                    activityItem.SetValue(SharedConstants.FIELD_OWNERID_VELRIRIX, userRef);
                    // Common events get the user's email as organizer, logs get a creator, and
                    // tasks get a creator and a last modifier; any other item keeps only the
                    // owner.
                    switch (activityItem)
                    {
                        case VelririxCommonEvent commonEvent:
                            commonEvent.SetValue("Organizer", _userInfoProvider.UserInfo.Email);
                            break;
                        case VelririxLog log:
                            log.SetValue(SharedConstants.FIELD_CREATED_BY_VELRIRIX, userRef);
                            break;
                        case VelririxTask task:
                            task.SetValue(SharedConstants.FIELD_CREATED_BY_VELRIRIX, userRef);
                            task.SetValue(SharedConstants.FIELD_LAST_MODIFIED_BY_VELRIRIX, userRef);
                            break;
                    }
                    emptyItem = activityItem;
                    break;

                default:
                    throw new ArgumentException($"Unknown object type {objectType}", nameof(objectType));
            }

            return emptyItem;
        }

        /// <summary>
        /// Lightweight path for contact summaries: only the Company, Lead and Person types are
        /// accepted, and selection is matched by RecordId.
        /// </summary>
        public IListViewItem ConvertToListViewItemModel(IContactLite velririxObject, List<ReferenceObject> currentlySelected)
        {
            IListViewItem listViewItemModel;

            switch (velririxObject.ContactType)
            {
                case "Company":
                case "Lead":
                case "Person":
                    var contactListItem = new ContactListItem(velririxObject);
                    MarkIsSelected(velririxObject.RecordId, contactListItem, currentlySelected);

                    listViewItemModel = contactListItem;
                    break;
                default:
                    throw new ArgumentException("Unsupported Contact type", nameof(velririxObject));

            }

            return listViewItemModel;
        }
    }
}
