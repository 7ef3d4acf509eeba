/*
 * Detail screen for one opportunity, built on the generic detail base. The header shows name,
 * amount and close date at once, then fills in owner and account from a background lookup. Amount,
 * stage and probability are removed from the regular layout and shown as top rows instead,
 * together with an editable preview of contact roles. A role edit is merged into the role list by
 * SanitizeRoles, saved through the repository, and marks the opportunity as pending sync.
 * DataModified decides whether an external change touches this opportunity, its activities, its
 * roles or their contacts. If so, it reloads the record and calls Init again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Shared;
using Shared.Constants;
using Shared.Metadata;
using Shared.Models.ActivityItem;
using Shared.Models.Concrete;
using Shared.Salesflow;
using ViewModel.Edit;
using ViewModel.Lists.ListItems;
using Application = System.Windows.Application;
using Newtonsoft.Json.Linq;

namespace ViewModel.Detail
{
    public class CxOpportunityDetailVm : CxDetailVm<CxOpportunity, CxOpportunityDetailHeaderVm>
    {
        /// <summary>
        /// Kept so that a role edit can rebuild the list behind the preview (SourceVm) and refresh
        /// it.
        /// </summary>
        private CxRelatedPreviewVm _rolesPreview;

        public CxOpportunityDetailVm(CxOpportunity amo, IServiceInteractions serviceInteractions, ViewModelMaker vmMaker, IViewModelStack vmStack, SalesflowContext previousContext)
            : base(amo, serviceInteractions, vmMaker, vmStack, previousContext)
        {
        }

        protected override string GetTitle()
        {
            return GetLocalizedStr("Oppty_Opportunity");
        }

        /// <summary>
        /// These three fields are removed here because CreateCustomRelatedItems inserts them itself
        /// as custom rows at the top.
        /// </summary>
        protected override Dictionary<string, LayoutElement> FilterLayout(Dictionary<string, LayoutElement> record)
        {
            record.Remove("Amount");
            record.Remove(SharedConstants.FIELD_STAGE_NAME);
            record.Remove("Probability");
            return record;
        }

        /// <summary>
        /// Returns the header right away with the fields that need no lookup. Owner and account
        /// names are filled in later, so they show as empty until then.
        /// </summary>
        protected override CxOpportunityDetailHeaderVm CreateHeader()
        {
            string closingInfo = "";
            var closeDate = this.Amo.CloseDate;
            var dateFormat = "dddd, MMMM dd, yyyy";
            if (Amo.IsClosed)
            {
                // A null CloseDate leaves only the localized prefix and a trailing space. A date
                // such as 2024-03-05 formats as "Tuesday, March 05, 2024".
                closingInfo = Application.Current.Resources["Oppty_ClosedOn"]?.ToString() + " " + closeDate?.ToString(dateFormat);
            }
            else
            {
                closingInfo = Application.Current.Resources["Oppty_Closes"]?.ToString() + " " + closeDate?.ToString(dateFormat);
            }

            var header = new CxOpportunityDetailHeaderVm()
            {
                Name = Amo.Display,
                Amount = Amo.Amount?.ToString("C2", new CultureInfo("en-US")),
                ClosingInfo = closingInfo
            };

            // Resolving references may be slow, so it runs off the UI thread. The header setters
            // are then called through the dispatcher.
            Task.Run(async () =>
            {
                string ownerName = null;
                string accountName = null;

                var ownerRef = Amo.Owner;
                if (ownerRef != null)
                {
                    var owner = await ResolveReference(ownerRef);
                    // The owner's display name gets the localized owner suffix appended, for
                    // example "<name> <suffix>".
                    ownerName = owner.Display + " " + GetLocalizedStr("Oppty_Owner");
                }

                if (Amo.Account != null)
                {
                    var account = await ResolveReference(Amo.Account);
                    accountName = account.Display;
                }

                System.Windows.Application.Current.Dispatcher.InvokeAsync(async () =>
                {
                    header.AccountName = accountName;
                    header.OwnerName = ownerName;
                });
            });

            return header;
        }

        /// <summary>
        /// A record whose sync is failing or still pending is always editable. Otherwise the
        /// customization rules for this object type decide.
        /// </summary>
        protected override bool AllowEdit()
        {
            if (Amo.SyncStatus == "Error" || Amo.SyncStatus == "Pending")
            {
                return true;
            }

            return ServiceInterface.CustomizationsProvider.CanEditStandardObject(Amo.GetAppMetadataType(), false);
        }

        /// <summary>
        /// Builds the link to the record in the CRM. There are two sources for the instance and the
        /// remote id, and the link is enabled only when sync succeeded and both parts are
        /// non-empty.
        /// </summary>
        protected override CrmLinkVm GetCrmLink()
        {
            string instanceUrl = null;
            string remoteId = null;
            // For this source, a link is built only when the record's division matches the user's
            // division. The instance is looked up by division under "instances" in the
            // division_configs customization.
            if (this.ServiceInterface.SourcesProvider.CurrentCrmSource.IsEvleVex())
            {
                if (string.Equals(Division,
                        ServiceInterface.UserInfoProvider.UserInfo.Division, StringComparison.CurrentCultureIgnoreCase))
                {
                    var divisionConfig = ServiceInterface.CustomizationsProvider
                        .GetCustomization<JObject>("division_configs");
                    if (divisionConfig != null)
                    {
                        instanceUrl = divisionConfig["instances"]?[Division]?.ToString();
                    }

                    remoteId = Amo.GetValue("SalesforceId", "string")?.ToString();
                }
            }
            else
            {
                instanceUrl = ServiceInterface.SourcesProvider.SalesforceSource.InstanceUrl;
                remoteId = Amo.GetValue("remote_id", "string")?.ToString();
            }

            var isEnabled = Amo.SyncStatus == "Success" && !string.IsNullOrEmpty(instanceUrl) && !string.IsNullOrEmpty(remoteId);
            // A slash is added only when the link is enabled, so instance "host" and id "006X"
            // join as "host/006X".
            if (isEnabled && !instanceUrl.EndsWith("/"))
                instanceUrl += "/";
            
            return new CrmLinkVm(instanceUrl + remoteId, isEnabled);
        }

        protected override async Task<VelririxActivityItem[]> GetRelatedActivities()
        {
            return await ServiceInterface.RepoFactory.GetActivityItemRepository().GetOpportunityRelatedItems(Amo.Id);
        }

        protected override async Task CreateCustomRelatedItems()
        {
            // The related-contacts picker offers only the Contact type.
            var rolesVmPickerItems = new[] { "Contact" };
            var rolesVm = new CxRelatedListVm(ServiceInterface, ViewModelStack, CurrentSalesflowContext, GetLocalizedStr("Oppty_RelatedContacts"), GetLocalizedStr("Oppty_AddRelatedContact"), rolesVmPickerItems)
            {
                CmdAdd = new RelayCommand((add) => { ShowRoleEditor(null, true); })
            };
            SetupRoles(rolesVm);
            // The preview shows 2 entries. Expanding it pushes the full roles list onto the stack.
            _rolesPreview = new CxRelatedPreviewVm(rolesVm, 2, ViewModelStack) { CmdExpand = new RelayCommand((x) => { ViewModelStack.Push(rolesVm); }) };

            // All of these rows go in at index 0, so later inserts land above earlier ones. The
            // final order is Amount, then Stage, then Probability, then the roles preview and
            // anything else already there.
            Data.Insert(0, _rolesPreview);

            CreateActivitySections();

            if (Amo.Probability != null)
            {
                var doubleAmo = Amo.Probability.Value;
                // The "(%)" is removed from the label and a percent sign is added to the value, so
                // 75 shows as "75%". The invariant culture keeps the decimal point regardless of
                // locale.
                if (Metadata.Fields.TryGetValue("Probability", out FieldInfo field))
                    Data.Insert(0, new DetailItem(field.Label.Replace("(%)",string.Empty), doubleAmo.ToString(System.Globalization.CultureInfo.InvariantCulture)+"%", ""));
            }

            // Each top row is added only when the metadata has that field, so a missing field
            // definition hides the row silently.
            if (Amo.Stage != null && !string.IsNullOrEmpty(Amo.Stage))
            {
                if (Metadata.Fields.TryGetValue(SharedConstants.FIELD_STAGE_NAME, out FieldInfo field))
                    Data.Insert(0, new DetailItem(field.Label, Amo.Stage, ""));
            }

            if (Amo.Amount != null)
            {
                var doubleAmo = Amo.Amount.Value;
                if (Metadata.Fields.TryGetValue("Amount", out FieldInfo field))
                    Data.Insert(0, new DetailItem(field.Label, doubleAmo.ToString("C2", new CultureInfo("en-US")), ""));
            }
        }

        /// <summary>
        /// Each role gets a fresh Guid Id every time the list is rebuilt. These ids are what
        /// SanitizeRoles matches edits against, so they must stay set until the edit is merged.
        /// </summary>
        private void SetupRoles(CxRelatedListVm rolesVm)
        {
            var roles = Amo.ContactRoles;
            if (roles != null && roles.Length > 0)
            {
                foreach (var role in roles)
                {
                    role.Id = Guid.NewGuid().ToString();
                }

                Amo.ContactRoles = roles;

                // Every row gets three callbacks: one to resolve references, one to open the
                // detail view of the resolved contact, and one to open the role editor for that
                // row.
                rolesVm.Items = roles.Select(x => new CxContactRoleVm(
                                                      x,
                                                      null,
                                                      this.ResolveReference,
                                                      async r => { this.NavigateToDetailView(await ResolveReference(r)); },
                                                      (role) =>
                                                          {
                                                              ShowRoleEditor(role, false);
                                                          })).ToArray();
            }
            else
            {
                // With no roles the list is set to null rather than to an empty array.
                rolesVm.Items = null;
            }
        }

        /// <summary>
        /// Opens the role form for a new role (item null) or for an existing row. Observation is
        /// paused while the form is open and resumed after the form closes, whatever the outcome.
        /// </summary>
        private void ShowRoleEditor(CxContactRoleVm item, bool isNew)
        {
            this.Observe(false);
            // The id of the first contact marked primary, or null when there are no roles. It is
            // passed to the form as the current primary.
            var currentprimaryId = this.Amo.ContactRoles?.Any() == true
                                    ? this.Amo.ContactRoles?.FirstOrDefault(i => i.IsPrimary)?.ContactId
                                    : null;
            CxForm vm = null;
            if (isNew)
            {
                vm = new CxForm(new CxOpportunityRole() { Division = this.Division },
                    this.Amo, true, currentprimaryId, this.ViewModelStack, this.CurrentSalesflowContext, this.ServiceInterface);
            }
            else
            {
                // The edited role is a copy, so changes made in the form do not touch the row in
                // Amo.ContactRoles until they are saved.
                vm = new CxForm(new CxOpportunityRole
                                {
                                    Id = item.Id,
                                    Division = item.Role.Division,
                                    ContactId = item.Role.ContactId,
                                    IsPrimary = item.Role.IsPrimary,
                                    Role = item.Role.Role
                                },
                                this.Amo,
                                false,
                                currentprimaryId,
                                this.ViewModelStack, this.CurrentSalesflowContext, this.ServiceInterface);
            }
            vm.Init();
            vm.NotifyClose += async e =>
                              {
                                  // Only a confirmed close saves. The merged list is written to
                                  // the repository and stored on Amo, the status becomes Pending,
                                  // and the roles list and preview are rebuilt.
                                  if (e)
                                  {
                                      var roleData = vm.RoleContext.Role;
                                      var newRoles = this.SanitizeRoles(new CxOpportunityRole
                                      {
                                          Id = roleData.Id,
                                          Role = roleData.Role,
                                          IsPrimary = roleData.IsPrimary,
                                          ContactId = roleData.ContactId,
                                          IsDeleted = roleData.IsDeleted,
                                          Division = roleData.Division
                                      });
                                      await this.ServiceInterface.AmoRuntime.OpportunityRepo.SaveRoles(Amo.Id, newRoles);
                                      Amo.ContactRoles = newRoles;
                                      Amo.SyncStatus = "Pending";
                                      CreateSyncStatus();
                                      SetupRoles(_rolesPreview.SourceVm);
                                      _rolesPreview.Refresh();
                                  }

                                  // The form is popped on both confirm and cancel, using the same
                                  // flag.
                                  ViewModelStack.Pop(e);
                                  this.Observe(true);
                              };
            ViewModelStack.Push(vm);
        }

        /// <summary>
        /// Merges one edited role into a copy of Amo.ContactRoles and returns the new array. With
        /// no existing roles, the result is just the edited role.
        /// </summary>
        private CxOpportunityRole[] SanitizeRoles(CxOpportunityRole obj)
        {
            var roles = Amo.ContactRoles;
            if (roles == null || roles.Any() == false)
            {
                return new[] { obj };
            }

            var list = roles.ToList();

            if (obj.IsDeleted == true)
            {
                // A deleted role is removed by Id. The Id must be in the list, because First
                // throws when nothing matches.
                list.Remove(list.First(x => x.Id == obj.Id));
            }
            else
            {
                if (obj.IsPrimary)
                {
                    // Making a contact primary sets IsPrimary on every role and leaves only that
                    // contact's roles marked. For example, with A (c1, primary) and B (c2), saving
                    // B as primary gives A false and B true.
                    foreach (var role in list)
                    {
                        role.IsPrimary = role.ContactId == obj.ContactId;
                    }
                }
                else
                {
                    // Clearing primary affects only the roles of the same contact.
                    foreach (var role in list.Where(i => i.ContactId == obj.ContactId))
                    {
                        role.IsPrimary = obj.IsPrimary;
                    }
                }

                var currentRole = list.FirstOrDefault(x => x.Id == obj.Id);
                // A role with no Id, or with an Id not in the list, is added with a new Guid.
                // Otherwise its fields are copied onto the matching entry.
                if (obj.Id == null || currentRole == null)
                {
                    obj.Id = Guid.NewGuid().ToString();
                    list.Add(obj);
                }
                else
                {
                    currentRole.ContactId = obj.ContactId;
                    currentRole.IsPrimary = obj.IsPrimary;
                    currentRole.Role = obj.Role;
                    currentRole.Division = obj.Division;
                }
            }

            return list.ToArray();
        }
        /// <summary>
        /// Activity changes only reload the activity sections. Any other change triggers a full
        /// reload of the opportunity when the change touches it, the child with a sync error, a
        /// referenced id, or a contact in its roles.
        /// </summary>
        public override void DataModified(DataModifiedEvent modifiedEvent)
        {
            base.DataModified(modifiedEvent);

            var activities = new HashSet<string>() { "Task", "Log", "Note", "Event" };
            if (modifiedEvent.ModifiedItems.Any(x => activities.Contains(x.Type)))
            {
                LoadRelatedActivities();
                return;
            }

            var id = Amo.Id;
            var isHandled = false;
            if (modifiedEvent.TryGetItem(id, out DataModifiedEvent.ModifiedItem item))
            {
                // An IdChange with a new id reloads under that id. An IdChange with an empty new
                // id stops without reloading.
                if (item.Modification == DataModifiedEvent.ModificationType.IdChange)
                {
                    if (!string.IsNullOrEmpty(item.NewId))
                    {
                        id = item.NewId;
                    }
                    else
                    {
                        return;
                    }
                }

                isHandled = true;
            }

            if (!isHandled && !string.IsNullOrWhiteSpace(ChildIdWithSyncError) &&
                modifiedEvent.TryGetItem(ChildIdWithSyncError, out DataModifiedEvent.ModifiedItem nestedChild))
            {
                isHandled = true;
            }

            if (!isHandled)
            {
                // referenceIds is checked only when none of the earlier checks matched.
                isHandled = referenceIds.Any(x => modifiedEvent.TryGetItem(x, out DataModifiedEvent.ModifiedItem roleItem));
            }

            if (!isHandled)
            {
                if (modifiedEvent.ContainsType("Contact"))
                {
                    var roles = this.Amo.ContactRoles;
                    // A Contact change counts only when a modified item's id equals a role's
                    // ContactId.
                    if (roles != null && roles.Any() && modifiedEvent.ModifiedItems.Any(m => roles.Any(r => r.ContactId == m.Id)))
                    {
                        isHandled = true;
                    }
                }
            }

            if (isHandled)
            {
                // The opportunity is fetched again off the UI thread. Amo is replaced and Init
                // then runs again on the dispatcher.
                Task.Run(async () =>
                {
                    var acct = await this.ServiceInterface.AmoRuntime.OpportunityRepo.Get(id);
                    Amo = acct;

                    await Application.Current.Dispatcher.InvokeAsync(Init);
                });
            }
        }
    }
}
