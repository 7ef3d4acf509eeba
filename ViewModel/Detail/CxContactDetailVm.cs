/*
 * Drives the detail page for a contact-like record (person, company, lead or merged person) by
 * overriding the base detail view model's hooks for the title, layout, header, edit and share
 * rules, CRM link, sync status and related sections. CreateCustomRelatedItems builds the page's
 * sections by inserting each at index 0 of Data, so later sections appear above earlier ones. The
 * three preview fields are created there and later refilled by the load methods, which
 * DataModified calls again when related data changes. When the record itself changes, it is
 * fetched again from the contact repository and Init runs again on the dispatcher.
 */
using LocalizedResources;
using Newtonsoft.Json.Linq;
using Shared;
using Shared.Constants;
using Shared.Data.Repository;
using Shared.Metadata;
using Shared.Models;
using Shared.Models.Abstract;
using Shared.Models.ActivityItem;
using Shared.Models.Concrete;
using Shared.Salesflow;
using Shared.Salesflow.Action;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using ViewModel.Lists.ListItems;
using static System.Windows.Application;

namespace ViewModel.Detail
{
  public class CxContactDetailVm : CxDetailVm<CxContact, CxContactDetailHeaderVm>
  {
    #region Fields

    /// <summary>
    /// Stores a reference to the detail view model.
    /// </summary>
    private CxRelatedPreviewVm _relatedContactPreviewVm;

    /// <summary>
    /// Stores a reference to the detail view model.
    /// </summary>
    private CxRelatedPreviewVm _relatedOpptyPreviewVm;

    /// <summary>
    /// Stores a reference to the detail view model.
    /// </summary>
    private CxRelatedPreviewVm _masterOpptyPreviewVm;

    #endregion Fields

    #region Constructors

    /// <summary>
    /// Initializes a new instance of a CxContactDetailVm.
    /// </summary>
    /// <param name="amo">The account that should be displayed.</param>
    public CxContactDetailVm(
        CxContact amo,
        IServiceInteractions serviceInteractions,
        ViewModelMaker vmMaker,
        IViewModelStack vmStack,
        SalesflowContext previousContext)
      : base(amo, serviceInteractions, vmMaker, vmStack, previousContext)
    {
    }

    /// <summary>
    /// Clears the three preview references after base initialization, so CreateMasterOpportunityVm
    /// and the load methods do not reuse previews from a previous run; DataModified and its reload
    /// path call this again after replacing Amo.
    /// </summary>
    public override void Init()
    {
      base.Init();
      _relatedOpptyPreviewVm = null;
      _masterOpptyPreviewVm = null;
      _relatedContactPreviewVm = null;
      // Records the visit for the current Id every time Init runs, including re-inits after a
      // reload or merge.
      ServiceInterface.AmoRuntime.ContactRepo.MarkVisited(Amo.Id);
    }

    #endregion Constructors

    #region Public methods

    /// <summary>
    /// Returns the localized title of the object.
    /// </summary>
    protected override string GetTitle()
    {
      // Only the three metadata types get a localized title; any other type yields null.
      switch (Amo.GetAppMetadataType())
      {
        case "Contact": return GetLocalizedStr("StrContact");
        case "Account": return GetLocalizedStr("StrAccount");
        case "Lead": return GetLocalizedStr("StrLead");
        default: return null;
      }
    }

    /// <summary>
    /// Gets the compounded layout for all original contacts in the case of merged persons.
    /// If the object is not a merged person, returns the layout in the base class.
    /// </summary>
    /// <returns></returns>
    protected override Dictionary<string, LayoutElement> GetLayout()
    {
      // Non-merged records, and merged records without any original contacts, use the base layout
      // unchanged.
      if (!Amo.IsMerged || (Amo.OriginalContacts == null || !Amo.OriginalContacts.Any()))
      {
        return base.GetLayout();
      }

      var layout = new Dictionary<string, LayoutElement>();

      // Each record type is merged in once, and an existing key is never overwritten, so the first
      // original contact to supply a field wins. Example: originals A (type R1: Name, Phone) and B
      // (type R2: Phone, Fax) give Name and Phone from R1 and Fax from R2.
      var recordTypeIds = new HashSet<string>();
      foreach (var c in Amo.OriginalContacts)
      {
        // Originals with no resolvable record type add nothing to the layout.
        var recordType = GetRecordType(c);
        if (recordType != null && !recordTypeIds.Contains(recordType.RecordTypeId))
        {
          recordTypeIds.Add(recordType.RecordTypeId);
          if (recordType.Layout != null)
          {
            foreach (var item in recordType.Layout.Where(item => !layout.ContainsKey(item.Key)))
            {
              layout[item.Key] = item.Value;
            }
          }
        }
      }

      return layout;
    }

    /// <summary>
    /// Returns the layout without any filtering.
    /// </summary>
    /// <param name="record"></param>
    /// <returns></returns>
    protected override Dictionary<string, LayoutElement> FilterLayout(Dictionary<string, LayoutElement> record)
    {
      // Passing the layout through unchanged keeps every field of a merged layout visible.
      return record;
    }

    /// <summary>
    /// Returns the detail header.
    /// </summary>
    protected override CxContactDetailHeaderVm CreateHeader()
    {
      // The favorite command ignores any parameter that is not a bool and otherwise stores the new
      // flag through the contact repository.
      var header = new CxContactDetailHeaderVm
      {
        IsFavorite = Amo.IsFavorite,
        Heading1 = Amo.Display,
        CmdFav = new RelayCommand(async x =>
        {
          if (x is bool)
          {
            var val = (bool)x;
            await ServiceInterface.AmoRuntime.ContactRepo.MarkFavorite(Amo.Id, val);
          }
        })
      };
      // For persons, Heading2 starts as the Company field; the background task below may replace
      // it with the linked account's display name.
      if (Amo.IsPerson)
      {
        header.IsPerson = true;

        header.Heading2 = Amo.GetValue("Company", "string")?.ToString();

        header.Heading3 = Amo.GetValue("Title", "string")?.ToString();

        header.Initials = CxContactListItemVm.GetInitials(Amo.GetValue("FirstName", "string")?.ToString(),
                Amo.GetValue("LastName", "string")?.ToString());

        // Runs off the UI thread and is not awaited, so the header is returned before the account
        // is resolved. Records from device sources keep the Company text. Others keep it when the
        // account reference cannot be resolved or has an empty name.
        Task.Run(async () =>
        {
          if (ServiceInterface.SourcesProvider.GetSourceById(Amo.Source)?.IsDevice() != true)
          {
            var acc = await ResolveReference(Amo.GetValue(SharedConstants.FIELD_ACCOUNTID_VELRIRIX, "reference") as AmoReference);
            if (acc is null)
            {
              return;
            }
            var accName = acc.Display;
            if (string.IsNullOrEmpty(accName))
            {
              return;
            }
            // The header is bound to the UI, so the heading change is marshalled back to the
            // dispatcher thread.
            Current.Dispatcher.Invoke(() =>
            {
              header.Heading2 = accName;
            });
          }
          // Else leave Heading2 as is.
        });
      }

      // Leads get the same headings and initials as persons, but no account lookup.
      if (Amo.IsLead)
      {
        header.IsLead = true;
        header.Heading2 = Amo.GetValue("Company", "string")?.ToString();
        header.Heading3 = Amo.GetValue("Title", "string")?.ToString();
        header.Initials = CxContactListItemVm.GetInitials(Amo.GetValue("FirstName", "string")?.ToString(),
        Amo.GetValue("LastName", "string")?.ToString());
      }

      if (Amo.IsCompany)
      {
        header.IsCompany = true;
      }

      return header;
    }

    /// <summary>
    /// Returns wether the detail can edit.
    /// </summary>
    protected override bool AllowEdit()
    {
      // Records with an Error or Pending sync status are editable before any permission or source
      // check is made.
      if (Amo.SyncStatus == "Error" || Amo.SyncStatus == "Pending")
      {
        return true;
      }
      // Without the customization permission (checked with true), no other record type is
      // editable.
      if (!ServiceInterface.CustomizationsProvider.CanEditStandardObject(Amo.GetAppMetadataType(), true))
      {
        return false;
      }
      var sources = ServiceInterface.SourcesProvider;
      var devices = ServiceInterface.DeviceInfoProvider;

      // Computed once and used as the fallback for sources that are neither a device nor SyriVex.
      var canCrmEdit = ServiceInterface.CustomizationsProvider.CanEditStandardObject(Amo.GetAppMetadataType(), false);
      if (Amo.IsMerged)
      {
        if (Amo.OriginalContacts == null)
        {
          return false;
        }
        // Maps each original contact to its source; unknown sources become null.
        var orgSources = Amo.OriginalContacts.Select(x => sources.GetSourceById(x.Source)).ToArray();
        // A merged record is read-only when every original is either from an unknown source or
        // from a device other than the current one.
        if (orgSources.All(x => x == null || (x.IsDevice() && !devices.IsCurrentDevice(x))))
        {
          return false;
        }

        // Otherwise, any original from a SyriVex or device source makes the merged record
        // editable; if there is none, the CRM permission decides.
        if (orgSources.Any(x => x != null && (x.IsSyriVex() || x.IsDevice())))
        {
          return true;
        }

        return canCrmEdit;
      }
      if (Amo.IsCompany || Amo.IsPerson)
      {
        // A single source follows the same order: unknown source or another device gives false,
        // and a device or SyriVex source gives true. Any other source falls back to the CRM
        // permission.
        var source = ServiceInterface.SourcesProvider.GetSourceById(Amo.Source);
        if (source == null)
        {
          return false;
        }
        if (source.IsDevice() && !devices.IsCurrentDevice(source))
        {
          return false;
        }

        if (source.IsDevice() || source.IsSyriVex())
        {
          return true;
        }

        return canCrmEdit;
      }

      // Leads and other types are editable once the customization check has passed.
      return true;
    }

    /// <summary>
    /// Merged records are edited through their originals. When exactly one original is editable,
    /// its editor opens directly. When several are, a list is pushed whose items open the chosen
    /// editor. When none are, nothing opens.
    /// </summary>
    protected override void Edit()
    {
      if (Amo.IsMerged)
      {
        var origContacts = Amo.OriginalContacts;
        if (origContacts != null && origContacts.Length > 0)
        {
          var sources = ServiceInterface.SourcesProvider;
          var devices = ServiceInterface.DeviceInfoProvider;

          var canCrmEdit = ServiceInterface.CustomizationsProvider.CanEditStandardObject(Amo.GetAppMetadataType(), false);
          var items = origContacts
            .Where(x =>
            {
              var source = sources.GetSourceById(x.Source);
              if (source == null)
              {
                return false;
              }

              // A device source is editable only on the current device; other sources are editable
              // if they are SyriVex, or else by CRM permission.
              if (source.IsDevice())
                return devices.IsCurrentDevice(source);

              if (source.IsSyriVex() || source.IsDevice())
                return true;

              return canCrmEdit;
            })
            .Select(x => new CxContactListItemVm(x, ServiceInterface, GetMetadata, ResolveReference, async r => ShowEditor(r)))
          .ToArray();
          if (items.Any())
          {
            if (items.Length == 1 && items[0] is CxContactListItemVm cx)
            {
              ShowEditor(cx.Amo.ToAmoReference());
              return;
            }
            var relatedContactsVm = new CxRelatedListVm(ServiceInterface, ViewModelStack, CurrentSalesflowContext, GetLocalizedStr("StrMergedContacts"), addLabel: null, relatedObjectTypes: new[] { "Contact" })
            { Items = items };
            ViewModelStack.Push(relatedContactsVm);
            return;
          }
          // Returning here skips base.Edit, so a merged record with no editable originals opens
          // nothing.
          return;
        }
      }
      base.Edit();
    }

    /// <summary>
    /// Only persons can be shared, and only when their sync status is set and is neither Error nor
    /// Pending. Companies and leads always return false.
    /// </summary>
    protected override bool AllowShareWithSalesforce()
    {
      if (!ServiceInterface.CustomizationsProvider.CanEditStandardObject(Amo.GetAppMetadataType(), true))
      {
        return false;
      }

      bool allowSharingWithSalesforce = false;
      if (Amo.IsPerson)
      {
        if (Amo.SyncStatus != null && !Amo.SyncStatus.Equals("Error") && !Amo.SyncStatus.Equals("Pending"))
        {
          if (Amo.IsMerged && Amo.OriginalContacts != null)
          {
            // For merged persons, every original must come from a SyriVex source and have a
            // Success sync status; one failing original blocks sharing.
            allowSharingWithSalesforce = Amo.OriginalContacts.All(x => { var org = ServiceInterface.SourcesProvider.GetSourceById(x.Source); return org != null && org.IsSyriVex() && x.SyncStatus == "Success"; });
          }
          else
          {
            var source = ServiceInterface.SourcesProvider.GetSourceById(Amo.Source);
            allowSharingWithSalesforce = source != null && source.IsSyriVex();
          }
        }
      }
      return allowSharingWithSalesforce;
    }

    protected override void ShareWithSalesforce()
    {
      if (Amo.IsMerged)
      {
        var origContacts = Amo.OriginalContacts;
        if (origContacts != null && origContacts.Length > 0)
        {
          // Merged records share through the first original contact's editor only.
          ShowEditor(origContacts[0].ToAmoReference(), true);
          return;
        }
      }
      base.ShareWithSalesforce();
    }

    protected override CrmLinkVm GetCrmLink()
    {
      string crmUrl = null;
      string id = null;
      // With an EvleVex CRM source, a link is built only when the record's Division matches the
      // user's division (case-insensitive). The base URL is then the division's entry under
      // "instances" in division_configs, and the id comes from the SalesforceId field.
      if (ServiceInterface.SourcesProvider.CurrentCrmSource.IsEvleVex())
      {
        if (string.Equals(Division, ServiceInterface.UserInfoProvider.UserInfo.Division, StringComparison.CurrentCultureIgnoreCase))
        {
          var divConfig = ServiceInterface.CustomizationsProvider.GetCustomization<JObject>("division_configs");
          crmUrl = divConfig?["instances"]?[Division]?.ToString();
          id = Amo.GetValue("SalesforceId", "string")?.ToString();
        }
      }
      else
      {
        // Otherwise a merged record links through its first original from a Salesforce source.
        // Without one, the link uses the record's own RemoteId if its own source is Salesforce.
        var sfSrcContact = Amo.IsMerged
          ? Amo.OriginalContacts?.FirstOrDefault(x => ServiceInterface.SourcesProvider.GetSourceById(x.Source)?.IsSalesforce() == true)
          : null;
        if (sfSrcContact != null)
        {
          crmUrl = ServiceInterface.SourcesProvider.SalesforceSource.InstanceUrl;
          id = sfSrcContact.RemoteId;
        }
        else
        {
          if (ServiceInterface.SourcesProvider.GetSourceById(Amo.Source)?.IsSalesforce() == true)
          {
            crmUrl = ServiceInterface.SourcesProvider.SalesforceSource.InstanceUrl;
            id = Amo.RemoteId;
          }
        }
      }

      // The link is marked synced only when the sync status is Success and both the base URL and
      // id are present. Otherwise it is still built from whatever parts exist.
      bool isSynced = Amo.SyncStatus == "Success"
             && !string.IsNullOrEmpty(crmUrl)
             && !string.IsNullOrEmpty(id);

      // A trailing slash is added when missing, so base plus id forms a path segment: "base"
      // becomes "base/" + id.
      if (isSynced && !crmUrl.EndsWith("/"))
      {
        crmUrl += "/";
      }
      return new CrmLinkVm(crmUrl + id, isSynced);
    }

    /// <summary>
    /// Loads activities per id, one after another. Merged persons add their originals' ids to their
    /// own, and items found under several ids are not deduplicated.
    /// </summary>
    protected override async Task<VelririxActivityItem[]> GetRelatedActivities()
    {
      var activityItemRepo = ServiceInterface.RepoFactory.GetActivityItemRepository();
      var items = new List<VelririxActivityItem>();
      var refIds = new List<string>() { Amo.Id };
      if (Amo.IsPerson && Amo.IsMerged)
      {
        var origContacts = Amo.OriginalContacts;
        if (origContacts != null && origContacts.Length > 0)
        {
          refIds.AddRange(origContacts.Select(x => x.Id));
        }
      }
      foreach (var refId in refIds)
      {
        var contactRelItems = await activityItemRepo.GetContactRelatedItems(refId);
        if (contactRelItems != null && contactRelItems.Any())
        {
          items.AddRange(contactRelItems);
        }
      }

      return items.ToArray();
    }

    protected override async Task CreateCustomRelatedItems()
    {
      var communications = new List<ContactCommunicationItem>();
      // The "is var" pattern only captures the array; the null and length checks do the filtering.
      if ((Amo.Phones is var allPhones) && allPhones != null && allPhones.Length > 0)
      {
        // Phones sharing a normalized number collapse into one row. A blank key becomes the label,
        // or "Phone" if there is no label. A key that names a metadata field becomes that field's
        // label, and the distinct names are joined with "/". The shown number is the first entry's
        // raw value. Only the first row carries the phone icon.
        var phones = allPhones.GroupBy(x => x.Normalized).Select(x => new AmoPhone { Key = string.Join("/", x.Select(e => string.IsNullOrEmpty(e.Key) ? e.Label ?? "Phone" : e.Key).Select(e => Metadata.Fields.TryGetValue(e, out var field) ? field.Label : e).Distinct()), Value = x.FirstOrDefault()?.Value }).ToArray();
        communications.AddRange(phones.Select((p, i) => new ContactPhoneItem(p.Key, p.Value, "Phones", OnPhoneSelected)
        {
          Icon = i == 0 ? Current.Resources["IconPhone"] : null
        }));
      }
      if ((Amo.Emails is var allEmails) && allEmails != null && allEmails.Length > 0)
      {
        // Emails are grouped the same way, but the shown value is the group key, the normalized
        // address, rather than a raw entry.
        var emails = allEmails.GroupBy(x => x.Normalized).Select(x => new AmoEmail { Key = string.Join("/", x.Select(e => string.IsNullOrEmpty(e.Key) ? e.Label ?? "Email" : e.Key).Select(e => Metadata.Fields.TryGetValue(e, out var field) ? field.Label : e).Distinct()), Value = x.Key }).ToArray();
        communications.AddRange(emails.Select((e, i) => new ContactEmailItem(e.Key, e.Value, "Emails", OnEmailSelected)
        {
          Icon = i == 0 ? Current.Resources["IconEmail"] : null
        }));
      }
      if ((Amo.Addresses is var allAddresses) && allAddresses != null && allAddresses.Length > 0)
      {
        // Addresses with the same Hash collapse into their first entry, whose Key is overwritten
        // in place with the distinct stripped keys joined by "/".
        var addresses = allAddresses.GroupBy(x => x.Hash).Select(x =>
        {
          var a = x.First();
          a.Key = string.Join("/", x.Select(e => StripKey(e.Key, "Address")).Distinct());
          return a;
        }).ToArray();
        communications.AddRange(addresses.Select((a, i) =>
        {
          // Empty parts are trimmed of spaces and commas, so City "" and State "CA" give "CA"
          // instead of ", CA". Blank lines are dropped before the lines are joined with newlines.
          var lines = new[] { a.Street, (a.City + ", " + a.State).Trim(' ', ','), (a.Country + ", " + a.PostalCode).Trim(' ', ',') }.Where(x => !string.IsNullOrWhiteSpace(x));
          return new ContactAddressItem(a.Key, string.Join(Environment.NewLine, lines), "Address", OnAddressSelected)
          {
            Icon = i == 0
              ? Amo.IsCompany
                ? Current.Resources["IconCompanyAddress"]
                : Current.Resources["IconContactAddress"]
              : null
          };
        }));
      }

      if (communications.Count > 0)
      {
        // Inserted at index 0, so every section added later in this method appears above the
        // communications section.
        Data.Insert(0, new ContactCommunicationVm(GetLocalizedStr("StrGetInTouch")) { Items = communications.ToArray() });
      }

      // Only companies list related contacts; the preview must exist before LoadRelatedContacts
      // fills it.
      if (Amo.IsCompany)
      {
        CreateRelatedContacts();
        await LoadRelatedContacts();
      }

      if (Amo.IsMerged)
      {
        var origContacts = Amo.OriginalContacts;
        // The merged-contacts preview appears only with more than one original. Its items open the
        // detail view of the resolved contact.
        if (origContacts != null && origContacts.Length > 1)
        {
          // Display message on detail view, open list view to view all original contacts.
          var vmStack = ViewModelStack;
          var itemTypes = new[] { "Contact" };
          var relatedContactsVm = new CxRelatedListVm(ServiceInterface, vmStack, CurrentSalesflowContext, GetLocalizedStr("StrMergedContacts"), addLabel: null, relatedObjectTypes: itemTypes)
          { Items = origContacts.Select(x => new CxContactListItemVm(x, ServiceInterface, GetMetadata, ResolveReference, async r => { NavigateToDetailView(await ResolveReference(r)); })).ToArray() };

          Data.Insert(0, new CxRelatedPreviewVm(relatedContactsVm, 2, vmStack));
        }
      }

      // Leads get no opportunity sections. For other records, the related list is created before
      // it is loaded, and the master list is added above it.
      if (!Amo.IsLead)
      {
        CreateRelatedOpportunityVm();
        await LoadRelatedOpportunity();
        await CreateMasterOpportunityVm();
      }

      // Create the place holder objects for Related Activities if needed.
      CreateActivitySections();
      await LoadRelatedActivities();
    }
    protected override void SetSyncStatus()
    {
      var push = false;
      // The metadata value is a JSON array of source ids, each read as an int; ids with no known
      // source are skipped.
      var source = Amo.GetValue("_meta::push_to_source_ids", "string")?.ToString();
      if (!string.IsNullOrEmpty(source))
      {
        foreach (var pushId in JArray.Parse(source))
        {
          var pushSource = ServiceInterface.SourcesProvider.GetSourceById(pushId.ToObject<int>());
          if (pushSource == null)
          {
            continue;
          }
          // One EvleVex or Salesforce target is enough to mark the record as pushed.
          if (pushSource.IsEvleVex()
                    || pushSource.IsSalesforce())
          {
            push = true;
            break;
          }
        }
      }
      if (!push)
      {
        // Without push targets, merged records count as pushed if any original comes from an
        // EvleVex or Salesforce source; other records check their own source.
        if (Amo.IsMerged && (Amo.OriginalContacts != null))
        {
          push = Amo.OriginalContacts.Any(x =>
          {
            var eSource = ServiceInterface.SourcesProvider.GetSourceById(x.Source);
            return eSource != null && (eSource.IsEvleVex() || eSource.IsSalesforce());
          });
        }
        else
        {
          var source2 = ServiceInterface.SourcesProvider.GetSourceById(Amo.Source);
          push = source2 != null && (source2.IsSalesforce() || source2.IsEvleVex());
        }
      }
      SyncStatus = new CxSyncStatusVm(push, this.Amo, CompanyName);
    }

    private void CreateRelatedContacts()
    {
      // Starts with no items and shows the no-contacts text until LoadRelatedContacts fills it.
      var Vm = new CxRelatedListVm(ServiceInterface, ViewModelStack, CurrentSalesflowContext, GetLocalizedStr("StrContacts"), addLabel: null, relatedObjectTypes: new[] { "Contact" });
      _relatedContactPreviewVm = new CxRelatedPreviewVm(Vm, 2, ViewModelStack)
      { NoItemText = GetLocalizedStr("StrNoContacts") };
      Data.Insert(0, _relatedContactPreviewVm);
    }

    private async Task LoadRelatedContacts()
    {
      // Fetches contacts whose account field equals this record's Id. The items are assigned on
      // the dispatcher because DataModified also calls this from a background task.
      var contacts = await ServiceInterface.AmoRuntime.ListRelatedItems("Contact", SharedConstants.FIELD_ACCOUNTID, Amo.Id);

      await Current.Dispatcher.InvokeAsync(() =>
           {
             _relatedContactPreviewVm.SourceVm.Items = MapListItems(contacts);
             _relatedContactPreviewVm.Refresh();
           });
    }

    private void CreateRelatedOpportunityVm()
    {
      // Add button is not visible if Opportunity can't be added.
      var createTitle = CreateEditViewAction.IsCreatable("Opportunity", true, ServiceInterface.CustomizationsProvider, ServiceInterface.DbConfigProvider) ? GetLocalizedStr("StrAddRelatedOpportunity") : null;
      var Vm = new CxRelatedListVm(ServiceInterface, ViewModelStack, CurrentSalesflowContext, GetLocalizedStr("Oppty_Opportunities"), createTitle, relatedObjectTypes: new[] { "Opportunity" })
      {
        CmdAdd = new RelayCommand((x) =>
             {
               CreateRelatedObject("Opportunity", null, null);
             })
      };
      _relatedOpptyPreviewVm = new CxRelatedPreviewVm(Vm, 2, ViewModelStack);
      Data.Insert(0, _relatedOpptyPreviewVm);
    }

    private async Task LoadRelatedOpportunity()
    {
      Shared.Models.Abstract.CruxObject[] opptys;
      // Companies list opportunities by account field; non-merged persons and leads use the
      // contact-related query.
      if (Amo.IsCompany)
      {
        opptys = await ServiceInterface.AmoRuntime.ListRelatedItems("Opportunity", SharedConstants.FIELD_ACCOUNTID, Amo.Id);
      }
      else
      {
        if (!Amo.IsMerged)
        {
          opptys = await ServiceInterface.AmoRuntime.OpportunityRepo.ListContactRelated(Amo.Id);
        }
        else
        {
          // We need to use all local IDs related to this contact to ensure all are shown.
          var refIds = new List<string>() { Amo.Id };
          var results = new List<CxOpportunity>();
          if (Amo.IsPerson && Amo.IsMerged)
          {
            var origContacts = Amo.OriginalContacts;
            if (origContacts != null && origContacts.Length > 0)
            {
              refIds.AddRange(origContacts.Select(x => x.Id));
            }
          }
          foreach (var refId in refIds)
          {
            var masterOpptys = await ServiceInterface.AmoRuntime.OpportunityRepo.ListContactRelated(refId);
            if (masterOpptys != null && masterOpptys.Length > 0)
            {
              results.AddRange(masterOpptys);
            }
          }
          opptys = results.ToArray();
        }
      }

      // An empty result sets Items to null rather than an empty list.
      _relatedOpptyPreviewVm.SourceVm.Items = opptys?.Any() == true ? MapListItems(opptys) : null;
      _relatedOpptyPreviewVm.Refresh();
    }

    private async Task CreateMasterOpportunityVm()
    {
      // Only companies have a master opportunity section; other records leave it untouched.
      if (Amo.IsCompany)
      {
        var masterOpptys = await ServiceInterface.AmoRuntime.OpportunityRepo.ListMasterAccountRelated(Amo.Id);

        if (masterOpptys?.Any() == true)
        {
          var title = GetLocalizedStr("Oppty_AcrossHoneywell");
          var Vm = new CxRelatedListVm(ServiceInterface, ViewModelStack, CurrentSalesflowContext, title, addLabel: null, relatedObjectTypes: new[] { "Opportunity" })
          {
            Items = MapListItems(masterOpptys.Select(x => (Shared.Models.Abstract.CruxObject)x).ToArray())
          };
          // The first non-empty result inserts a preview at the top on the dispatcher. Later
          // results replace its items and refresh it.
          if (_masterOpptyPreviewVm == null)
          {
            _masterOpptyPreviewVm = new CxRelatedPreviewVm(Vm, 2, ViewModelStack);

            await Current.Dispatcher.InvokeAsync(() =>
            {
              Data.Insert(0, _masterOpptyPreviewVm);
            });
          }
          else
          {
            _masterOpptyPreviewVm.SourceVm.Items = Vm.Items;
            _masterOpptyPreviewVm.Refresh();
          }
        }
        else if (_masterOpptyPreviewVm != null)
        {
          await Current.Dispatcher.InvokeAsync(() =>
            {
              Data.Remove(_masterOpptyPreviewVm);
            });
          _masterOpptyPreviewVm = null;
        }
      }
    }

    /// <summary>
    /// Strips the specified key from the text if the text contains the key.
    /// </summary>
    private string StripKey(string text, string key)
    {
      // Keys containing an underscore are returned unchanged.
      if (text.Contains('_'))
      {
        return text;
      }
      // Removes the key in its given, lower and upper casing. "HomeAddress" gives "Home", while
      // "ADDRESS" leaves nothing and so falls back to "Address".
      var ret = text
        .Replace(key, string.Empty)
        .Replace(key.ToLowerInvariant(), string.Empty)
        .Replace(key.ToUpperInvariant(), string.Empty);
      return string.IsNullOrWhiteSpace(ret) ? key : ret;
    }

    public override void DataModified(DataModifiedEvent modifiedEvent)
    {
      base.DataModified(modifiedEvent);
      var id = Amo.Id;
      var reloadObject = false;
      // Changes to these activity types only reload the activities section, and the method returns
      // before any other check.
      var activities = new HashSet<string> { "Task", "Log", "Note", "Event" };
      if (modifiedEvent.ModifiedItems.Any(x => activities.Contains(x.Type)))
      {
        // Indirect modifiation, only need to reload activities.
        LoadRelatedActivities();
        return;
      }
      if (modifiedEvent.TryGetItem(id, out var item))
      {
        // After a merge, the page follows the record's new id. A merge event without a new id is
        // ignored entirely.
        if (item.Modification == DataModifiedEvent.ModificationType.Merged)
        {
          // We will always show the main contact if we are currently viewing a main contact.
          if (!string.IsNullOrEmpty(item.NewId))
          {
            id = item.NewId;
          }
          else
          {
            // Ignore this message on failure.
            return;
          }
        }
        reloadObject = true;
      }
      // The record is also reloaded when the child id holding a sync error, or any id in
      // referenceIds, appears in the event.
      if (!reloadObject && !string.IsNullOrWhiteSpace(ChildIdWithSyncError) && modifiedEvent.TryGetItem(ChildIdWithSyncError, out _))
      {
        reloadObject = true;
      }
      if (!reloadObject)
      {
        reloadObject = referenceIds.Any(x => modifiedEvent.TryGetItem(x, out _));
      }

      if (reloadObject)
      {
        // Fetches the record again on a background thread, then re-runs Init on the dispatcher to
        // rebuild the page from the new object.
        Task.Run(async () =>
        {
          Amo = await ServiceInterface.AmoRuntime.ContactRepo.Get(id);
          await Application.Current.Dispatcher.InvokeAsync(Init);
        });
        return;
      }

      // Opportunity changes refresh both opportunity sections for companies and persons. The
      // contact check runs only when no opportunity change applies.
      if (modifiedEvent.ContainsType("Opportunity")
           && (Amo.IsCompany || Amo.IsPerson))
      {
        Task.Run(async () =>
        {
          await LoadRelatedOpportunity();
          await CreateMasterOpportunityVm();
        });
      }
      else if (Amo.IsCompany && modifiedEvent.ContainsType("Contact"))
      {
        Task.Run(async () =>
        {
          await LoadRelatedContacts();
        });
      }
    }

    public override void FavoriteModified(FavoriteEvent modifiedEvent)
    {
      // Events that do not include this record's Id are ignored.
      if (!modifiedEvent.Ids.Contains(Amo.Id))
      {
        return;
      }
      Current.Dispatcher.Invoke(async () =>
      {
        // A merged record is fetched again because the event does not say which original changed.
        // Otherwise the event's flag is copied to the header.
        if (Amo.IsMerged)
        {
          // We are not aware of which member was actually updated, will need to reload the object.
          var updated = await ServiceInterface.AmoRuntime.ContactRepo.Get(Amo.Id);
          Amo = updated;
          Header.IsFavorite = Amo.IsFavorite;
        }
        else
        {
          Header.IsFavorite = modifiedEvent.Favorite;
        }
      });
    }

    #endregion Public methods
  }
}
