using System.Windows;
using System.Windows.Controls;
using ViewModel.Models.MetaData;

namespace Views.DataTemplates
{
    /// <summary>
    /// Picks the editor of a <see cref="ViewModel.Models.MetaData.Field"/> from its <see cref="EnumFieldType"/>: the data
    /// template of that editor in FieldTemplates.xaml, found from the item's container.
    /// </summary>
    public class FieldTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// The template of <paramref name="item"/>'s editor, or none for a blank field and for anything else.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (!(item is ViewModel.Models.MetaData.Field field) || !(container is FrameworkElement element))
            {
                // Items other than a Field, or a container that is not a FrameworkElement, fall
                // back to the base selector.
                return base.SelectTemplate(item, container);
            }

            var key = TemplateKey(field.FieldType);
            // TryFindResource gives null for a key not in scope, so a missing template leaves the
            // field without a template instead of throwing.
            return key == null ? null : element.TryFindResource(key) as DataTemplate;
        }

        /// <summary>
        /// The key of the editor's template for a field type; null for a blank field.
        /// </summary>
        public static string TemplateKey(EnumFieldType fieldType)
        {
            // Each key must match a template resource in scope of the container. Several types
            // share one editor: Percent and Double both use DoubleTemplate, and SalesforceObject
            // is shown as a check box.
            switch (fieldType)
            {
                case EnumFieldType.TextArea:
                case EnumFieldType.ContactAddress:
                    return "TextAreaTemplate";
                case EnumFieldType.Email:
                case EnumFieldType.ContactEmail:
                    return "EmailTemplate";
                case EnumFieldType.Url:
                    return "UrlTemplate";
                case EnumFieldType.Int:
                    return "IntTemplate";
                case EnumFieldType.Currency:
                    return "CurrencyTemplate";
                case EnumFieldType.Percent:
                case EnumFieldType.Double:
                    return "DoubleTemplate";
                case EnumFieldType.Boolean:
                    return "ToggleTemplate";
                case EnumFieldType.CheckBox:
                case EnumFieldType.SalesforceObject:
                    return "CheckBoxTemplate";
                case EnumFieldType.Time:
                    return "TimeTemplate";
                case EnumFieldType.Date:
                    return "DateTemplate";
                case EnumFieldType.DateTime:
                    return "DateTimeTemplate";
                case EnumFieldType.ComboBox:
                    return "ComboBoxTemplate";
                case EnumFieldType.PickList:
                case EnumFieldType.MultiPickList:
                    return "PickListTemplate";
                case EnumFieldType.Reference:
                case EnumFieldType.ReferenceMultiple:
                case EnumFieldType.SfEventDetailLink:
                    return "ReferenceTemplate";
                case EnumFieldType.EmailGroup:
                    return "EmailGroupTemplate";
                case EnumFieldType.PhoneGroup:
                    return "PhoneGroupTemplate";
                case EnumFieldType.PhGroupItem:
                    return "PhGroupItemTemplate";
                case EnumFieldType.EmailGroupItem:
                    return "EmailGroupItemTemplate";
                case EnumFieldType.FieldGroup:
                    return "FieldGroupTemplate";
                case EnumFieldType.SectionView:
                case EnumFieldType.Section:
                    return "SectionViewTemplate";
                case EnumFieldType.UserCreatedEmailList:
                case EnumFieldType.SalesforceAttendeesList:
                    return "EmailListTemplate";
                case EnumFieldType.SingleClickView:
                    return "SingleClickViewTemplate";
                case EnumFieldType.Blank:
                    // A blank field gets no template, so nothing is drawn for it.
                    return null;
                default:
                    // Any type not listed here, including types added later to EnumFieldType, is
                    // edited as plain text.
                    return "TextInputTemplate";
            }
        }
    }
}
