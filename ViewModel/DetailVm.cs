/*
 * Backs a read-only record detail screen: it fills fields from an IFieldValueProvider, drops
 * section headers that have no valued field, and exposes a filtered view of the fields that
 * remain. The constructor wires the commands, reads the division and builds the CRM link.
 * SetFieldsValue then sets the sync status and prunes empty sections. Clicking a reference
 * resolves a record and pushes a matching detail view model onto ViewModelStack; repository loads
 * run off the UI thread and return to the dispatcher to push. Observe subscribes to app events and
 * passes data-modified events to the overridable DataModified.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Newtonsoft.Json.Linq;
using Shared;
using Shared.Constants;
using Shared.Models.Abstract;
using Shared.Models.Concrete;
using static Shared.Models.CoreModel.Enums;
using Shared.Models.Model;
using Shared.Salesflow;
using ViewModel.Api;
using ViewModel.Detail;
using ViewModel.Models.Interface;
using ViewModel.Models.MetaData;

namespace ViewModel
{  
   /// <summary>
   /// Subclasses supply IsSyncPending and may override EditClicked, CloseClicked and DataModified
   /// for their record type.
   /// </summary>
   public abstract class DetailVm : ObjectViewVm, IDataObserver
   {
      public abstract bool IsSyncPending { get; }

      private readonly IVelririxLogger _logger;
      /// <summary>
      /// Holds the current app-event subscription; Observe disposes it or replaces it.
      /// </summary>
      private IDisposable _dataObserver;
      private CrmLinkVm _crmLink;
      private SyncStatusVm _syncStatusVm;
      private ICommand _cmdEdit;
      private ICommand _cmdClose;
      private ICommand _cmdEmailClicked;
      private ICommand _cmdAddressClicked;

      protected ViewModelMaker VmMaker { get; }

      /// <summary>
      /// Each command setter skips unchanged values, so bindings get no redundant change
      /// notifications.
      /// </summary>
      public ICommand CmdEdit { get =>_cmdEdit; set { if (Equals(value, _cmdEdit)) return; _cmdEdit = value; OnPropertyChanged(); } }
      public ICommand CmdClose { get =>_cmdClose; set { if (Equals(value, _cmdClose)) return; _cmdClose = value; OnPropertyChanged(); } }

      public ICommand CmdEmailClicked { get =>_cmdEmailClicked; set { if (Equals(value, _cmdEmailClicked)) return; _cmdEmailClicked = value; OnPropertyChanged(); } }
      public ICommand CmdAddressClicked { get =>_cmdAddressClicked; set { if (Equals(value, _cmdAddressClicked)) return; _cmdAddressClicked = value; OnPropertyChanged(); } }

      /// <summary>
      /// The clicked field's text is appended to these prefixes to build the URI that is handed to
      /// the shell.
      /// </summary>
      private readonly string SystemEmailUrl = "mailto:";

      private readonly string MapSearchUrl = "https://www.google.com/maps/search/";

      protected DetailVm(IFieldValueProvider fieldValueProvider, IViewModelStack viewModelStack,
         SalesflowContext previousContext, IServiceInteractions serviceInteractions) 
         : base(fieldValueProvider, viewModelStack, previousContext, serviceInteractions)
      {
         _logger = serviceInteractions.LogFactory.Create(this);
         // This must be read before InitCrmLink runs, because that method compares it with the
         // user's division to decide whether a link can be built.
         DivisionContext = fieldValueProvider.GetValue("Division__s", "string")?.ToString();
         CmdEdit = new RelayCommand(EditClicked);
         CmdClose = new RelayCommand(CloseClicked);
         CmdEmailClicked = new RelayCommand(EmailClicked);
         CmdAddressClicked = new RelayCommand(AddressClicked);
         // Created here so that LoadProperties can later set its Crm and Status.
         _syncStatusVm = new SyncStatusVm(CompanyName);
         VmMaker = new ViewModelMaker(serviceInteractions, viewModelStack, previousContext);
         InitCrmLink();
      }


      /// <summary>
      /// Opens the default mail handler for the address held in a Field parameter. A non-Field
      /// parameter throws, a blank value does nothing, and a failed launch is only logged.
      /// </summary>
      private void EmailClicked(object parameter)
      {
         var field = parameter as Field;
         if (!(parameter is Field))
            throw new ArgumentException("Parameter should be a field", nameof(parameter));

         var target = field.FieldValue?.ToString();
         if (string.IsNullOrWhiteSpace(target))
            return;
         var url = SystemEmailUrl + target;
         try
         {
            System.Diagnostics.Process.Start(url);
         }
         catch (Exception e)
         {
            _logger.Error($"Starting \"{url}\" threw an exception", e, nameof(EmailClicked));
         }
      }
      private void AddressClicked(object parameter)
      {
         var field = parameter as Field;
         if (!(parameter is Field))
            throw new ArgumentException("Parameter should be a field", nameof(parameter));

         var target = field.FieldValue?.ToString();
         if (string.IsNullOrWhiteSpace(target))
            return;

         // Escaping keeps spaces and separators intact in the URL; for example, "1 Main St"
         // becomes "1%20Main%20St".
         var targetEncoded = Uri.EscapeDataString(target);
         var url = MapSearchUrl + targetEncoded;
         try
         {
            System.Diagnostics.Process.Start(url);
         }
         catch (Exception e)
         {
            _logger.Error($"Starting \"{url}\" threw an exception", e, nameof(AddressClicked));
         }
      }

      /// <summary>
      /// The order matters: the base call fills the values first, and RemoveEmptySections can only
      /// judge a section once FieldValue is set.
      /// </summary>
      protected override void SetFieldsValue()
      {
         base.SetFieldsValue();
         salesforceField.FieldValue = fieldValueProvider.IsSalesForce;
         LoadProperties();
         RemoveEmptySections();
      }

      /// <summary>
      /// Removes section header fields that have no valued field under them. A field belongs to a
      /// section when its SectionHeading and SectionOrder both match. Fields with a null value or a
      /// null heading never keep a section. Example: with sections A (order 1) and B (order 2),
      /// where only a field in A has a value, only B is removed.
      /// </summary>
      protected void RemoveEmptySections()
      {
         // Every section starts as a candidate for removal and is struck off once a valued field
         // is found in it.
         var removalList = AllField.Where(f => EnumFieldType.Section == f.FieldType).ToList();

         foreach (var field in AllField)
         {
            if(EnumFieldType.Section == field.FieldType)
               continue;

            if (field.FieldValue == null)
               continue;

            if (field.SectionHeading == null)
               continue;

            removalList.RemoveAll(x => x.SectionHeading == field.SectionHeading && x.SectionOrder == field.SectionOrder);

            // Stops early once every section has been matched.
            if (removalList.Count == 0)
               break;
         }

         // Removing in a second pass leaves AllField unchanged while the first loop is enumerating
         // it.
         foreach (var field in removalList)
         {
            AllField.Remove(field);
         }


      }

      protected override void SetViewFields()
      {
         // Assigned once here; DetailViewFields builds a new view each time it is read.
         FieldsDetail = DetailViewFields;
      }

      protected virtual void EditClicked(object param)
      {

      }

      protected virtual void CloseClicked(object param)
      {
         // Listeners of NotifyClose receive true.
         NotifyClose?.Invoke(true);
      }


      /// <summary>
      /// Sets the CRM kind and collapses the provider's sync status into the states the status view
      /// shows. Sent, Created and Updated all display as Synced; Error, Synced and Unknown pass
      /// through unchanged; any other value throws.
      /// </summary>
      protected void LoadProperties()
      {
         _syncStatusVm.Crm = fieldValueProvider.IsSalesForce ? EnumCrm.Salesforce : EnumCrm.Velririx;

         switch (fieldValueProvider.GetRecordSyncStatus())
         {
            case RecordSyncStatus.Sent:
            case RecordSyncStatus.Created:
            case RecordSyncStatus.Updated:
               _syncStatusVm.Status = RecordSyncStatus.Synced;
               break;
            case RecordSyncStatus.Error:
               _syncStatusVm.Status = RecordSyncStatus.Error;
               break;
            case RecordSyncStatus.Synced:
               _syncStatusVm.Status = RecordSyncStatus.Synced;
               break;
            case RecordSyncStatus.Unknown:
               _syncStatusVm.Status = RecordSyncStatus.Unknown;
               break;
            default:
               throw new ArgumentOutOfRangeException();
         }
      }

      protected override void OnComboBoxOpen(object param)
      {

      }

      /// <summary>
      /// Resolves the clicked reference field to a record and navigates to it. A non-Field
      /// parameter throws, and a reference that does not resolve does nothing.
      /// </summary>
      protected override async void OnReferenceClicked(object param)
      {
         if (!(param is Field field))
            throw new ArgumentException();

         var reference = await fieldValueProvider.GetResolvedReferenceAsync(field.Name, DataApi.Instance.ClientServiceProvider);

         if (reference != null)
            NavigateToDetailView(reference);
      }

      /// <summary>
      /// Builds the detail view model that matches the record's metadata type and initialises it
      /// before pushing it onto the stack. Account, Contact and Lead share CxContactDetailVm. Any
      /// other type is shown only if the object is a CxCustomObject; otherwise nothing happens.
      /// </summary>
      protected void NavigateToDetailView(CruxObject amo)
      {
         if (amo == null)
         {
            _logger.Debug("Cannot Navigate to empty reference", nameof(NavigateToDetailView));
            return;
         }

         var type = amo.GetAppMetadataType();
         switch (type)
         {
            case "Account":
            case "Contact":
            case "Lead":
               var dVm = new CxContactDetailVm((amo as CxContact), ServiceInterface, VmMaker, ViewModelStack, CurrentSalesflowContext);
               dVm.Init();
               ViewModelStack.Push(dVm);
               break;
            case "Opportunity":
               var oppDVm = new CxOpportunityDetailVm((amo as CxOpportunity), ServiceInterface, VmMaker, ViewModelStack, CurrentSalesflowContext);
               oppDVm.Init();
               ViewModelStack.Push(oppDVm);
               break;

            default:
               if (!(amo is CxCustomObject customObject)) return;
               var cDVm = new CxCustomDetailVm(customObject, ServiceInterface, VmMaker, ViewModelStack, CurrentSalesflowContext);
               cDVm.Init();
               ViewModelStack.Push(cDVm);
               break;
         }
      }

      /// <summary>
      /// Loads the full record for a reference and navigates to it. Hidden contacts are rejected
      /// before loading, but hidden opportunities only after, because IsHidden is read from the
      /// loaded record. Setting showHidden lifts both checks.
      /// </summary>
      protected void NavigateToDetailView(IReferenceable reference, bool showHidden = false)
      {
         if (reference == null)
         {
            _logger.Debug("Cannot Navigate to empty reference", nameof(NavigateToDetailView));
            return;
         }

         switch (reference.GetSalesforceType())
         {
            case "Account":
            case "Contact":
            case "Lead":
               var contact = reference as AbstractContact;
               if (contact != null && contact.IsHidden() && !showHidden)
               {
                  _logger.Info($"Tried to navigate to hidden {reference.GetSalesforceType()}", nameof(NavigateToDetailView));
                  return;
               }
               // The repository load runs on the thread pool, and the push is sent back through
               // the application dispatcher because the view model stack is bound to the UI.
               Task.Run(async () =>
               {
                  var amo = await ServiceInterface.AmoRuntime.ContactRepo.Get(reference.GetRecordId());
                  Application.Current.Dispatcher.InvokeAsync(() => NavigateToDetailView(amo));
               }); 
               break;
            case "Opportunity":
               Task.Run(async () =>
               {
                  var amo = await ServiceInterface.AmoRuntime.OpportunityRepo.Get(reference.GetRecordId());
                  if (amo.IsHidden && !showHidden)
                  {
                     _logger.Info("Tried to navigate to hidden opportunity", nameof(NavigateToDetailView));
                     return;
                  }
                  Application.Current.Dispatcher.InvokeAsync(() => NavigateToDetailView(amo));
               });
               break;
            default:
               // References with no type, or of the user type, are ignored without logging. Other
               // types are loaded only when they are configured as supported custom objects.
               if (reference.GetSalesforceType() == null || reference.GetSalesforceType() == SharedConstants.META_USER)
                  return;

               if (ServiceInterface.DbConfigProvider.IsSupportedCustomObjectType(reference.GetSalesforceType()))
               {
                  Task.Run(async () =>
                  {
                     var amo = await ServiceInterface.AmoRuntime.CustomObjectRepo.Get(reference.GetRecordId());
                     Application.Current.Dispatcher.InvokeAsync(() => NavigateToDetailView(amo));
                  });
               }
               else
               {
                  _logger.Debug($"Unexpected type {reference.GetSalesforceType()} in DetailVm.NavigateToDetailView", nameof(NavigateToDetailView));
               }
               break;
         }
      }

      /// <summary>
      /// Builds the link to this record in the CRM. Only Account and Opportunity records can get an
      /// active link.
      /// </summary>
      protected void InitCrmLink()
      {
         string instanceUrl = null;
         string remoteId = null;
         if (fieldValueProvider.MetaDataTypeName == "Account" || fieldValueProvider.MetaDataTypeName == "Opportunity")
         {
            // Under an IsEvleVex source, a division match (ignoring case) is required. The
            // instance URL is then looked up in the division_configs customization under
            // instances[DivisionContext], and the id comes from the SalesforceId field.
            if (ServiceInterface.SourcesProvider.CurrentCrmSource.IsEvleVex())
            {
               // Velririx in use
               // If not from same division, can't link to it, blank instanceUrl
               if (string.Equals(DivisionContext, ServiceInterface.UserInfoProvider.UserInfo.Division, StringComparison.CurrentCultureIgnoreCase))
               {
                  var config = ServiceInterface.CustomizationsProvider.GetCustomization<JObject>("division_configs");
                  if (config != null)
                     instanceUrl = config["instances"]?[DivisionContext]?.ToString();
                  remoteId = fieldValueProvider.GetValue("SalesforceId", "string")?.ToString();
               }
            }
            else
            {
               // SFDC in use
               instanceUrl = ServiceInterface.SourcesProvider.SalesforceSource.InstanceUrl;
               remoteId = fieldValueProvider.GetValue("remote_id", "string")?.ToString();
            }
         }

         // The link is active only when both parts exist and the provider reports IsSalesForce.
         // Otherwise CrmLinkVm still receives the joined text, and a null part adds nothing
         // because C# concatenation treats null as empty.
         var isSalesforce = (!string.IsNullOrEmpty(instanceUrl) &&
                             !string.IsNullOrEmpty(remoteId) &&
                             fieldValueProvider.IsSalesForce
            );
         // This makes the id a path segment after the instance URL: an instance URL without a
         // trailing slash gets one before remoteId is appended.
         if (isSalesforce && !instanceUrl.EndsWith("/"))
            instanceUrl += "/";
         CrmLink = new CrmLinkVm(instanceUrl + remoteId, isSalesforce);
      }

      public CrmLinkVm CrmLink
      {
         get => _crmLink;
         set
         {
            _crmLink = value;
            OnPropertyChanged();
         }
      }

      public SyncStatusVm SyncStatusVm
      {
         get => _syncStatusVm;
         protected set
         {
            if (Equals(_syncStatusVm, value)) return;
            _syncStatusVm = value;
            OnPropertyChanged();
         }
      }

      /// <summary>
      /// Disposing first means repeated calls never stack subscriptions, and Observe(false) simply
      /// unsubscribes.
      /// </summary>
      public void Observe(bool observe)
      {
         _dataObserver?.Dispose();
         if (observe)
         {
            _dataObserver = ServiceInterface.AppEvents.Subscribe(Observer.Create<AppEventData>(e =>
            {
               if (e is DataModifiedEvent de)
               {
                  DataModified(de);
               }
            }));
         }
      }

      /// <summary>
      /// This is an empty hook; subclasses override it to react to data changes while observing.
      /// </summary>
      public virtual void DataModified(DataModifiedEvent modifiedEvent)
      {

      }
      
      /// <summary>
      /// Builds a new view over AllField on each read. It shows only Field items that have a value
      /// and are not SalesforceObject fields.
      /// </summary>
      public ICollectionView DetailViewFields
      {
         get
         {
            var view = new CollectionViewSource { Source = AllField }.View;
            view.Filter = item =>
            {
               if (item is Field field)
               {
                  if (field.FieldType == EnumFieldType.SalesforceObject)
                     return false;
                  return field.FieldValue != null;
               }
               return false;
            };

            return view;
         }
      }

      public override bool IsDetailView => true;

      /// <summary>
      /// Routes through CloseClicked, so subclass overrides also run when a close is started from
      /// outside.
      /// </summary>
      public virtual void ExternalClose()
      {
         CloseClicked(null);
      }

      /// <summary>
      /// After the base cleanup, clears the commands, the link's open command and the field view,
      /// so this instance no longer holds them.
      /// </summary>
      public override void Unlink()
      {
         base.Unlink();

         CmdEdit = null;
         CmdClose = null;
         CmdAddressClicked = null;
         CmdEmailClicked = null;
         if (CrmLink != null)
         {
            CrmLink.CmdOpen = null;
         }
         this.FieldsDetail = null;
      }
   }
}
