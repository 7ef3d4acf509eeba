/*
 * Builds the detail screen for a configurable custom object. The constructor loads the object's
 * config by type and sorts its detail sections into related lists, summary fields and task and
 * activity flags. CreateCustomRelatedItems then puts related-list previews and summary field rows
 * at the top of Data and loads activities. Each preview adds a callback to ModificationChecks.
 * DataModified first decides whether the object itself or something it references changed and
 * needs a full reload; otherwise it runs those callbacks with the changed ids. GetCrmLink builds a
 * link to the record in a remote CRM.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json.Linq;
using Shared;
using Shared.DbConfig;
using static Shared.DbConfig.DetailViewSections;
using Shared.Metadata;
using Shared.Models.Abstract;
using Shared.Models.ActivityItem;
using Shared.Models.Concrete;
using Shared.Salesflow;
using ViewModel.Lists.ListItems;

namespace ViewModel.Detail
{
    /// <summary>
    /// Header shown above the custom object detail; CreateHeader fills Heading1 from the object's
    /// display text.
    /// </summary>
    public class CxCustomObjectHeaderVm : VmBase
    {
        private string _heading1;

        public string Heading1
        {
            get => _heading1;
            set
            {
                if (value == _heading1) return;
                _heading1 = value;
                OnPropertyChanged();
            }
        }
    }

    public class CxCustomDetailVm : CxDetailVm<CxCustomObject, CxCustomObjectHeaderVm>
    {
        /// <summary>
        /// One callback per related section, rebuilt on every CreateCustomRelatedItems run; each
        /// receives the ids from a change event and reloads its own preview when its list is
        /// affected.
        /// </summary>
        protected List<Action<string[]>> ModificationChecks;

        public CxCustomDetailVm(CxCustomObject amo, IServiceInteractions serviceInteractions,
            ViewModelMaker vmMaker, IViewModelStack vmStack, SalesflowContext previousContext) : base(amo,
            serviceInteractions, vmMaker, vmStack, previousContext)
        {
            // GetTitle and AllowEdit read this config later, so it must be set before the base
            // class calls them.
            ObjectConfig = ServiceInterface.DbConfigProvider.GetCustomObjectConfig(amo.Type);
            ModificationChecks = new List<Action<string[]>>();

            // sections
            var sections = ObjectConfig.Detail?.Sections;
            // Without detail sections RelatedSections and SummarySections stay null, which is why
            // later code tests them with ?.Any().
            if (sections != null)
            {
                // Sections are matched by exact Type string; a section of any other type is
                // ignored.
                RelatedSections = sections.Where(x => x.Type == "relationship").ToArray();
                SummarySections = sections.Where(x => x.Type == "summary").ToArray();
                ShowTasks = sections.Any(x => x.Type == "tasks");
                ShowActivities = sections.Any(x => x.Type == "activity");
            }
            else
            {
                ShowActivities = false;
                ShowTasks = false;
            }
        }

        public CustomObjectConfig ObjectConfig { get; set; }

        public Section[] SummarySections { get; protected set; }
        public Section[] RelatedSections { get; protected set; }

        protected override string GetTitle()
        {
            return ObjectConfig.Label;
        }

        protected override async Task CreateCustomRelatedItems()
        {
            // Cleared first so a repeated build does not keep callbacks for previews from an
            // earlier build.
            ModificationChecks.Clear();

            if (RelatedSections?.Any() == true)
            {
                // Walking in reverse while inserting each preview at index 0 keeps config order:
                // sections A, B insert B, then A ahead of it, giving A, B.
                foreach (var relatedSection in RelatedSections.Reverse())
                {
                    var targetModel = relatedSection.ModelType;
                    var relationKey = relatedSection.Key;
                    var relatedList = new CxRelatedListVm(ServiceInterface, ViewModelStack, CurrentSalesflowContext,
                        relatedSection.Title, GetAddLabel(targetModel), new[] { targetModel });

                    var preview = new CxRelatedPreviewVm(relatedList, 2, ViewModelStack);

                    // Local function that captures this section's model, key and preview, so each
                    // preview reloads only its own relation; being async void, callers cannot
                    // await it.
                    async void Update()
                    {
                        var linkedItems = await ServiceInterface.AmoRuntime
                            .ListRelatedItems(targetModel, $"{relationKey}_velririx", Amo.Id);
                        preview.SourceVm.Items = MapListItems(linkedItems);
                        preview.Refresh();
                    }

                    preview.Updater = Update;
                    // Preview and full list share one add command; the preview reloads only when
                    // the creation callback reports true.
                    preview.CmdAdd = relatedList.CmdAdd = new RelayCommand(x =>
                    {
                        CreateRelatedObject(targetModel, $"{relationKey}_velririx", b =>
                        {
                            if (b) preview.Updater();
                        });
                    });
                    // Initial load of this section's related items.
                    preview.Updater();

                    void UpdateListModificationCheck(string[] ids)
                    {
                        // Reloads only if a currently listed item IsRelatedTo one of the changed
                        // ids; a null list or null items count as no match.
                        if (relatedList?.Items?.Any(x => x.IsRelatedTo(ids)) == true) preview.Updater();
                    }

                    ModificationChecks.Add(UpdateListModificationCheck);

                    Data.Insert(0, preview);
                }
            }


            // Summary rows are inserted at index 0 after this, so they end up above the related
            // previews.
            if (ShowTasks || ShowActivities)
            {
                CreateActivitySections();
                await LoadRelatedActivities();
            }

            if (SummarySections?.Any() == true)
            {
                var layout = GetLayout();

                // Each summary field name becomes a row; names missing from metadata or layout
                // give null and are dropped, as are rows with an empty Value. Reversing the
                // flattened sequence before inserting at index 0 keeps sections and fields in
                // config order.
                foreach (var item in SummarySections.SelectMany(summary =>
                    {
                        var summaryFields = summary.SummaryFields;
                        return summaryFields.Select(x =>
                        {
                            if (!Metadata.Fields.TryGetValue(x, out var field)) return null;
                            if (!layout.TryGetValue(x, out var layoutElement)) return null;
                            return CreateDetailItem(x, field, layoutElement, summary.Title);
                        });
                    }).Reverse().ToArray()
                    .Where(x => x != null && !string.IsNullOrEmpty(x.Value)))
                {
                    Data.Insert(0, item);
                }
            }
        }

        /// <summary>
        /// Every layout element is kept unfiltered.
        /// </summary>
        protected override Dictionary<string, LayoutElement> FilterLayout(Dictionary<string, LayoutElement> record) =>
            record;

        protected override CxCustomObjectHeaderVm CreateHeader()
        {
            return new CxCustomObjectHeaderVm
            {
                Heading1 = Amo.Display
            };
        }

        protected override bool AllowEdit() => ObjectConfig.IsEditable;

        protected override CrmLinkVm GetCrmLink()
        {
            string crmInstanceUrl = null;
            object remoteId = null;
            // For this source a link is only built when the detail's Division equals the user's
            // division, ignoring case; the url comes from the division_configs customization under
            // instances, keyed by Division, and the id from the SalesforceId field.
            if (ServiceInterface.SourcesProvider.CurrentCrmSource.IsEvleVex())
            {
                // for EvleVex custom objects the instance url depends on which division we are in
                if (string.Equals(Division, ServiceInterface.UserInfoProvider.UserInfo.Division,
                    StringComparison.CurrentCultureIgnoreCase))
                {
                    var divisionConfigs =
                        ServiceInterface.CustomizationsProvider.GetCustomization<JObject>("division_configs");
                    crmInstanceUrl = divisionConfigs?["instances"]?[Division]?.ToString();
                    remoteId = Amo.GetValue("SalesforceId", "string");
                }
            }
            else if (ServiceInterface.SourcesProvider.GetSourceById(Amo.Source)?.IsSalesforce() == true)
            {
                // linked salesforce custom objects can use the default salesforce instance url that the user has logged into
                crmInstanceUrl = ServiceInterface.SourcesProvider.SalesforceSource.InstanceUrl;
                remoteId = Amo.RemoteId;
            }

            // Valid only when both url and id are non-empty; a slash is added once so instance X
            // and id 7 give X/7. An invalid link is still returned, flagged false.
            var isValid = !string.IsNullOrEmpty(crmInstanceUrl) && !string.IsNullOrEmpty(remoteId?.ToString());
            if (isValid && !crmInstanceUrl.EndsWith("/")) crmInstanceUrl += "/";
            return new CrmLinkVm(crmInstanceUrl + remoteId, isValid);
        }

        protected override async Task<VelririxActivityItem[]> GetRelatedActivities()
        {
            return await ServiceInterface.RepoFactory.GetActivityItemRepository().GetRelatedItems(Amo.Id);
        }

        public override void DataModified(DataModifiedEvent modifiedEvent)
        {
            // Base handling runs before this object's own checks.
            base.DataModified(modifiedEvent);
            // is this object effected
            var id = Amo.Id;
            var idIsEffected = false;
            if (modifiedEvent.TryGetItem(id, out var modification))
            {
                // A deletion with a NewId means the object lives on under that id, so the reload
                // fetches NewId; a deletion without one stops all handling here.
                if (modification.Modification == DataModifiedEvent.ModificationType.Deleted)
                {
                    if (!string.IsNullOrEmpty(modification.NewId))
                    {
                        id = modification.NewId;
                    }
                    else
                    {
                        return;
                    }
                }

                idIsEffected = true;
            }

            // A change to the child with a sync error also forces a reload, checked only when the
            // object itself was not affected.
            if (idIsEffected == false && !string.IsNullOrWhiteSpace(ChildIdWithSyncError))
            {
                if (modifiedEvent.TryGetItem(ChildIdWithSyncError, out var childModification))
                {
                    idIsEffected = true;
                }
            }

            if (idIsEffected)
            {
                // The fetch and the Amo assignment run off the UI thread; Init is then run on the
                // dispatcher.
                Task.Run(async () =>
                {
                    var refreshedAmo = await ServiceInterface.AmoRuntime.CustomObjectRepo.Get(id);
                    Amo = refreshedAmo;
                    await Application.Current.Dispatcher.InvokeAsync(Init);
                });
                // Returning skips the per-section checks because Init rebuilds everything.
                return;
            }

            var ids = modifiedEvent.ModifiedItems.Select(x => x.Id).ToArray();

            // if this was modified then we must reload
            if (ids.Any(x => referenceIds.Contains(x)))
            {
                Task.Run(async () =>
                {
                    var refreshedAmo = await ServiceInterface.AmoRuntime.CustomObjectRepo.Get(id);
                    Amo = refreshedAmo;
                    await Application.Current.Dispatcher.InvokeAsync(Init);
                });
                return;
            }

            // run checks for related items
            foreach (var modCheck in ModificationChecks)
            {
                modCheck(ids);
            }

            // reload activities if one of them has changed
            if (ShowTasks || ShowActivities)
            {
                // Only these activity types trigger an activity reload, matched by exact Type
                // string.
                var activities = new[]
                {
                    "Task", "Log", "Note",
                    "Event"
                };
                var wasModified = modifiedEvent.ModifiedItems.Any(x => activities.Contains(x.Type));
                if (wasModified)
                {
                    // Not awaited, so DataModified returns before activities finish loading.
                    LoadRelatedActivities();
                }
            }
        }
    }
}
