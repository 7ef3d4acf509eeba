/*
 * Loads the record that a reference points to and swaps this loader on the view-model stack for an
 * edit form. Load first handles a null reference: it pops the loader if the loader is on top of
 * the stack, and throws otherwise. It then fetches the record on a background task, choosing the
 * repository by the reference's type. Any unknown type, or any exception, gives null. A
 * continuation on the UI dispatcher always pops the loader. Only when a form was built does it
 * initialise the form, hook the form's close event and push the form.
 */
using System;
using System.Threading.Tasks;
using Shared;
using Shared.Models.Concrete;
using ViewModel.Edit;

namespace ViewModel.Detail
{
    public class CxEditLoader : VmBase, IEditor
    {
        /// <summary>
        /// Passed through unchanged to each CxForm this loader builds.
        /// </summary>
        private readonly Shared.Salesflow.SalesflowContext _currentContext;
        private readonly IVelririxLogger _logger;

        public CxEditLoader(IServiceInteractions serviceInteractions, ViewModelMaker vmMaker, IViewModelStack vmStack, Shared.Salesflow.SalesflowContext currentContext)
        {
            _currentContext = currentContext;
            ServiceInteractions = serviceInteractions;
            VmMaker = vmMaker;
            VmStack = vmStack;
            // This runs after ServiceInteractions is assigned because it reads LogFactory from
            // that property.
            this._logger = this.ServiceInteractions.LogFactory.Create(this);
        }

        public IServiceInteractions ServiceInteractions { get; }
        public ViewModelMaker VmMaker { get; }
        public IViewModelStack VmStack { get; }

        /// <summary>
        /// The call returns at once. The form is pushed later, from a dispatcher callback, once the
        /// record has been fetched.
        /// </summary>
        public void Load(Shared.Models.Abstract.AmoReference reference)
        {
            if (reference == null)
            {
                this._logger.Info("Cannot load editor. Reference sent to load is empty", "Load");
                // The loader pops itself only when it is the top view model. Otherwise the pop
                // would remove some other view model, so it throws instead.
                if (this.VmStack.Top != this)
                {
                    throw new Exception("Cannot load editor. Reference sent to load is empty");
                }
                else
                {
                    this.VmStack.Pop(false);
                    return;
                }
            }
            // The background task produces a CxForm, or null when the type is unsupported or the
            // fetch fails. Because of this, the continuation never has to deal with a faulted
            // task.
            Task
                .Run(async () =>
                    {
                        try
                        {
                            // Account, Lead and Contact all read from the contact repository. Only
                            // Opportunity uses the opportunity repository.
                            switch (reference.Type)
                            {
                                case "Opportunity":
                                    var oppRepo = this.ServiceInteractions.AmoRuntime.OpportunityRepo;
                                    CxOpportunity opp = await oppRepo.Get(reference.Identifier);
                                    return new CxForm(opp, false, this.VmStack,
                                        this._currentContext, this.ServiceInteractions);
                                case "Account":
                                case "Lead":
                                case "Contact":
                                    var ctcRepo = this.ServiceInteractions.AmoRuntime.ContactRepo;
                                    CxContact contact = await ctcRepo.Get(reference.Identifier);
                                    return new CxForm(contact, false, this.VmStack,
                                        this._currentContext, this.ServiceInteractions);
                                default:
                                    // Any other type is fetched only if the database configuration
                                    // lists it as a custom object. Otherwise the loader pops with
                                    // no form.
                                    if (this.ServiceInteractions.DbConfigProvider.IsSupportedCustomObjectType(reference.Type))
                                    {
                                        CxCustomObject customObject = await this.ServiceInteractions.AmoRuntime.CustomObjectRepo.Get(reference.Identifier);
                                        return new CxForm(customObject, false, this.VmStack, this._currentContext, this.ServiceInteractions);
                                    }
                                    return null;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors are logged and turned into a null result, so the failure is
                            // reported only through the log.
                            this._logger.Error("Error loading reference " + reference.Identifier, ex, "Load");
                            return null;
                        }
                        
                    })
                    .ContinueWith(t =>
                    {
                        // Stack changes and form setup run on the UI thread, because the
                        // continuation itself runs on a pool thread.
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            _ = t.Result;
                            //Pop off the current view model, we don't need it anymore
                            this.VmStack.Pop(false);
                            // The loader has already been popped at this point, so on failure the
                            // user is returned to the previous view with nothing pushed.
                            if (t.Result != null)
                            {
                                this._logger.Info("Loading complete. Opening editor", "Load");
                                
                                t.Result.Init(null);
                                // When the form closes, the stack is popped with the form's close
                                // flag, so the form removes itself.
                                t.Result.NotifyClose += (e) => { this.VmStack.Pop(e); };
                                this.VmStack.Push(t.Result);
                            }
                            else
                            {
                                this._logger.Info("Loading failed.", "Load");
                            }
                        });
                    });
        }
    }
}
