using Shared;
using Shared.Salesflow;
using System.Windows;
using ViewModel.Models.Contact;

namespace ViewModel.Detail
{
    /// <summary>This class represents a lead details view model.</summary>
    public class LeadDetailsVm : AbstractContactDetailsVm
    {
        public LeadDetailsVm(IContactModel iContact, IViewModelStack viewModelStack, SalesflowContext previousContext, IServiceInteractions serviceInteractions)
            : base (iContact, viewModelStack, previousContext, serviceInteractions) { }

        /// <summary>Initializes headers of the view.</summary>
        protected override void InitHeaders()
        {
            // The contact must be a Lead; any other model leaves lead null and the property reads
            // below throw.
            var lead = iContact as Lead;
            // Title comes from the application resources, so it is null when no "StrLead" resource
            // is defined.
            Header = new LeadHeader
            {
                Title = Application.Current.Resources["StrLead"]?.ToString(),
                Name = lead.Name,
                JobTitle = lead.JobTitle,
                Account = lead.CompanyName,
                IsFavorite = lead.IsFavorite,
                NameInitials = lead.NameInitials,
                PhotoUrl = lead.PhotoUrl
            };
        }
    }

    /// <summary>
    /// Header for a lead, adding account and job title to the shared contact header fields.
    /// </summary>
    public class LeadHeader : AbstractContactHeader
    {
        /// <summary>Gets or sets the account of the record.</summary>
        public string Account { get; set; }
        /// <summary>Gets or sets the job title of the record.</summary>
        public string JobTitle { get; set; }
    }
}
