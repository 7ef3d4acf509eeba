/*
 * Propagates a changed opportunity field to the values that depend on it. The constructor keeps
 * the supplied fields for probability, expected revenue, won, closed and forecast category.
 * ProcessChange reacts to the changed field and writes each derived value through SetValue.
 * SetValue updates the kept field when one exists and otherwise writes to the base opportunity's
 * data.
 */
namespace ViewModel
{
    using System.Collections.Generic;
    using ViewModel.Models.MetaData;
    using Shared.Constants;
    using Shared.Models.Model;

    public class OpportunityChangeHandler
    {
        private readonly OpportunityLite _baseOpportunity;
        /// <summary>
        /// Keyed by field name. Only the five derived names are stored, and a later field with the
        /// same name replaces an earlier one.
        /// </summary>
        private readonly Dictionary<string, Field> _dynamicFields;
         
        public OpportunityChangeHandler(OpportunityLite baseOpportunity, IEnumerable<Field> fields)
        {
            _baseOpportunity = baseOpportunity;

            _dynamicFields = new Dictionary<string, Field>();
            foreach (var field in fields)
            {
                // Null entries in the supplied sequence are skipped.
                if (field != null)
                {
                    if (field.Name == nameof(_baseOpportunity.Probability) ||
                        field.Name == nameof(_baseOpportunity.ExpectedRevenue) ||
                        field.Name == nameof(_baseOpportunity.IsWon) ||
                        field.Name == SharedConstants.FIELD_FORECAST_CATEGORY_NAME ||
                        field.Name == nameof(_baseOpportunity.IsClosed))
                    {
                        _dynamicFields[field.Name] = field;
                    }
                }
            }
        }

        public void SetValue<T>(string key, T value)
        {
            // A kept field takes the value directly, so the base opportunity's data for that key
            // is not written.
            if (_dynamicFields.TryGetValue(key, out var field))
            {
                field.FieldValue = value;
            }
            else
            {
                _baseOpportunity.SetData(key, value);
            }
        }

        public void ProcessChange(Field field)
        {
            switch (field)
            {
                // The empty pattern matches any non-null field, so a null argument matches no case
                // and changes nothing.
                case {} when field.Name == SharedConstants.FIELD_ACCOUNTID_VELRIRIX:
                    {
                        // Stores the referenced record's identifier, or null when the field holds
                        // no reference.
                        _baseOpportunity.CompanyRecordId = field.ReferenceValue?.AsReferenceObject()?.GetIdentifier();
                        return;
                    }
                case {} when field.Name == SharedConstants.FIELD_STAGE_NAME:
                    {
                        // Only a pick list item carries the stage defaults. Any other value leaves
                        // the derived fields untouched.
                        if (field.FieldValue is PickListItem pickListItem)
                        {
                            SetValue(nameof(Opportunity.Probability), pickListItem.DefaultProbability);
                            SetValue(SharedConstants.FIELD_FORECAST_CATEGORY_NAME, pickListItem.ForecastCategoryName);
                            SetValue(nameof(Opportunity.IsWon), pickListItem.IsWon);
                            SetValue(nameof(Opportunity.IsClosed), pickListItem.IsClosed);
                        }

                        break;
                    }
                case {} when field.Name == nameof(Opportunity.Probability) || field.Name == nameof(Opportunity.Amount):
                    {
                        // Expected revenue is the amount scaled by the probability read as a
                        // percentage, with a missing probability counted as zero. For example,
                        // amount 1000 and probability 25 give 1000 × 0.25 = 250. Both inputs are
                        // read from the base opportunity.
                        SetValue(
                            nameof(Opportunity.ExpectedRevenue),
                            _baseOpportunity.Amount *
                            (decimal)((_baseOpportunity.Probability ?? 0.0) / 100));

                        break;
                    }
            }
        }
    }
}
