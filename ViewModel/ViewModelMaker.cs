/*
 * Builds the create-screen view models for activities, contacts and opportunities. Each method
 * asks VelririxModelHandler for an empty model of the requested object type and applies prefilled
 * values where it supports them. It then converts or casts the result to the local model type and
 * wraps it in the matching create view model. That view model gets the stack, the optional
 * salesflow context and the service interactions captured at construction.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Shared;
using Shared.Constants;
using Shared.Models;
using Shared.Models.ActivityItem;
using Shared.Models.Model;
using Shared.Salesflow;
using Shared.Salesflow.Context;
using ViewModel.Create;
using ViewModel.Models;
using ViewModel.Models.ActivityItems;
using ViewModel.Models.Contact;

namespace ViewModel
{
	public class ViewModelMaker
	{
		private readonly IServiceInteractions _serviceInteractions;
		private readonly IViewModelStack _viewModelStack;
		private readonly VelririxModelHandler _modelHandler;
		/// <summary>
		/// Null when the maker is built without a context; passed unchanged to every view model
		/// created.
		/// </summary>
		private readonly SalesflowContext _currentContext;

		public ViewModelMaker(
			IServiceInteractions serviceInteractions,
			IViewModelStack viewModelStack,
			SalesflowContext currentContext = null)
		{
			_serviceInteractions = serviceInteractions;
			_viewModelStack = viewModelStack;
			_currentContext = currentContext;
			_modelHandler = new VelririxModelHandler(serviceInteractions);
		}


		public async Task<ActivityCreateVm> CreateActivityObjectVm(
			string objectType, 
			IList<KeyValuePair<string, object>> preFilledData = null,
			System.Func<Shared.Models.ActivityItem.VelririxMasterEvent> masterResolver = null)
		{
			// For activities, prefilled values go onto the raw model before it is converted to the
			// local model.
			var baseModel = await _modelHandler.CreateEmptyAsync(objectType);
			if (baseModel is VelririxActivityItem activityModel)
			{
				// Transfer any custom values from send to edit model
				// Notes only have the WhoId column since WhatId column in SF doesn't contain polymorphic links
				IList<KeyValuePair<string, object>> prefilledDataFilteredForNotes = preFilledData;
				// Every type except "Note" loses the WhoId entry, e.g. a Task prefilled with WhoId
				// and Subject keeps only Subject; a Note keeps all entries.
				if(objectType != "Note"  )
				{
					// A null list stays null; ToList builds a new list, so the caller's list is
					// left untouched.
					prefilledDataFilteredForNotes = prefilledDataFilteredForNotes?.Where(x => x.Key != SharedConstants.FIELD_DATA_WHOID_VELRIRIX).ToList(); 
				}

				// Null or empty lists skip the loop.
				if (prefilledDataFilteredForNotes?.Any() ?? false)
				{
					foreach (var data in prefilledDataFilteredForNotes)
					{
						activityModel.SetValue(data.Key, data.Value);
					}
				}
			}

			// The as-cast yields null when the converted model is not an IActivityItem, and that
			// null reaches ActivityCreateVm.
			var activityItem = _modelHandler.ConvertToLocalModel(baseModel) as IActivityItem;

			// Events get EventCreateVm, which receives no master resolver.
			if (activityItem is Event events)
				return new EventCreateVm(events, _viewModelStack, _currentContext, _serviceInteractions);

			return new ActivityCreateVm(activityItem, _viewModelStack, _currentContext, _serviceInteractions, masterResolver);
		}

		public async Task<ContactCreateVm> CreateContactObjectVm(string objectType, IList<KeyValuePair<string, object>> preFilledData = null)
		{
			var baseModel = await _modelHandler.CreateEmptyAsync(objectType);
			var contactModel = _modelHandler.ConvertToLocalModel(baseModel) as IContactModel;

			// Throws when the conversion does not produce an IContactModel.
			if (contactModel == null)
			{
				throw new System.Exception("Couldn't create an empty IContactModel");
			}
			
			return new ContactCreateVm(contactModel, _viewModelStack, _currentContext, _serviceInteractions);
		}

		public async Task<OpportunityCreateVm> CreateOpportunityObjectVm(
			string objectType, 
			IList<KeyValuePair<string, object>> preFilledData = null, 
			IReferenceable contactRole = null)
		{

			var oppytLite = await _modelHandler.CreateEmptyAsync(objectType);
			// The role and prefill steps run only for an OpportunityLite; for any other model, the
			// cast below passes null to the view model.
			if (oppytLite is OpportunityLite opptyModel)
			{
				if (contactRole != null)
				{
					// Replaces any existing Roles with a single non-primary role for the contact,
					// whose id is a new GUID string.
					opptyModel.Roles =
						new[]
						{
							new OpportunityRoleLite
							{
								Id = System.Guid.NewGuid().ToString(),
								ContactId = contactRole.GetRecordId(),
								IsDeleted = false,
								IsPrimary = false,
								Role = null
							}
						};
					var contactId = contactRole.GetRecordId();
					// Writes a JSON entry keyed "Contact::" plus the record id, e.g.
					// "Contact::42", holding the contact's name, ids and type; the indexing
					// requires AppData to already hold a "References" object.
					opptyModel.AppData["References"]["Contact::" + contactId] =
						Newtonsoft.Json.Linq.JObject.FromObject(new
						{
							Name = contactRole.GetDisplayName(),
							RecordId = contactId,
							RemoteId = contactRole.GetRemoteId(),
							SalesforceType = contactRole.GetSalesforceType(),
							SchemaName = "Contact",
						});
				}
				if (preFilledData?.Any() ?? false)
				{
					foreach (var data in preFilledData)
					{
						// Opportunities take prefilled values through SetData, whereas activities
						// use SetValue.
						opptyModel.SetData(data.Key, data.Value);
					}
				}
			}

			return new OpportunityCreateVm(oppytLite as OpportunityLite, _viewModelStack, _currentContext, _serviceInteractions);
		}

	}
}
