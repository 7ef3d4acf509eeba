/*
 * Edits a list of labelled phone numbers as one group value. Each entry becomes a CxPhoneElementVm
 * whose ValueSink is the group's InternalSink. Editing any number then makes the base class send
 * the whole AmoPhone array on ValueSink. Which labels are offered depends on IsCompany.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Shared.Metadata;
using Shared.Models.Abstract;

namespace ViewModel.Edit
{
    public class CxPhoneGroupVm : CxGroupElementVm<CxPhoneElementVm>
    {
        public CxPhoneGroupVm(CxFormElementInfo info, bool isCompany)
            : base(info)
        {
            IsCompany = isCompany;
            Items = new ObservableCollection<CxPhoneElementVm>();
        }

        public bool IsCompany { get; }

        /// <summary>
        /// The new number starts empty and optional. Its Id is the type Id, such as "MobilePhone",
        /// and its label is the Display text, "Mobile".
        /// </summary>
        protected override void AddItem(CxGroupItemType value)
        {
            var id = value.Id;
            var label = value.Display;
            var phoneItemInfo = new CxFormElementInfo()
            {
                Id = id,
                Field = new FieldInfo() { DataType = "phone", Nillable = true, Name = id },
                Layout = new LayoutElement() { Label = label, Required = false, SectionHeading = null }
            };
            var newItem = new CxPhoneElementVm(phoneItemInfo)
            {
                ValueSink = InternalSink
            };
            Items.Add(newItem);
        }

        /// <summary>
        /// An item with Id "WorkPhone" and text "123" yields AmoPhone { Label = "WorkPhone", Value
        /// = "123" }, and array order follows Items.
        /// </summary>
        protected override object AggregateValues()
        {
            return Items.Select(x => new AmoPhone
                {Label = x.Id, Value = x.Value}).ToArray();
        }

        private static readonly CxGroupItemType[] ContactPhonesTypes =
        {
            new CxGroupItemType {Id = "Phone", Display = "Phone"},
            new CxGroupItemType {Id = "MobilePhone", Display = "Mobile"},
            new CxGroupItemType {Id = "HomePhone", Display = "Home"},
            new CxGroupItemType {Id = "WorkPhone", Display = "Work"},
            new CxGroupItemType {Id = "AssistantPhone", Display = "Assistant"},
            new CxGroupItemType {Id = "OtherPhone", Display = "Other"},
            new CxGroupItemType {Id = "Fax", Display = "Fax"},
            new CxGroupItemType {Id = "HomeFax", Display = "Home Fax"},
            new CxGroupItemType {Id = "WorkFax", Display = "Work Fax"}
        };

        /// <summary>
        /// Companies have three phone types; contacts have nine.
        /// </summary>
        private static readonly CxGroupItemType[] AccountPhonesTypes =
        {
            new CxGroupItemType {Id = "Phone", Display = "Phone"},
            new CxGroupItemType {Id = "OtherPhone", Display = "Other"},
            new CxGroupItemType {Id = "Fax", Display = "Fax"}
        };

        public override CxGroupItemType[] KnownTypes => IsCompany ? AccountPhonesTypes : ContactPhonesTypes;

        /// <summary>
        /// A seed that is not an AmoPhone array is ignored; otherwise entries are appended after
        /// any existing items.
        /// </summary>
        public override void Load(object seed)
        {
            if (!(seed is AmoPhone[] values))
                return;
            foreach (var phone in values)
            {
                // An unrecognised label such as "Pager" is still loaded, using that text, or Key
                // if Label is null, as both Id and label.
                var type = KnownTypes.FirstOrDefault(x => x.Id == phone.Label);
                CxPhoneElementVm item = null;
                if (type != null)
                {
                    item = new CxPhoneElementVm(new CxFormElementInfo
                    {
                        Id = type.Id,
                        Field = new FieldInfo() { DataType = "phone", Nillable = true, Name = type.Id },
                        Layout = new LayoutElement() { Label = type.Display, Required = false, SectionHeading = null }
                    });
                }
                else
                {
                    var label = phone.Label ?? phone.Key;
                    item = new CxPhoneElementVm(new CxFormElementInfo
                    {
                        Id = label,
                        Field = new FieldInfo() { DataType = "phone", Nillable = true, Name = label },
                        Layout = new LayoutElement() { Label = label, Required = false, SectionHeading = null }
                    });
                }
                // The text element's Load ignores a null value and throws
                // InvalidOperationException for a non-string one. ValueSink is still null here, so
                // loading neither validates nor notifies InternalSink.
                item.Load(phone.Value);
                item.ValueSink = InternalSink;
                Items.Add(item);
            }
        }
    }
}
