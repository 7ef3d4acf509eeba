/*
 * Edits a list of labelled email addresses as a group of email elements. Load and AddItem create
 * one element per entry and point its ValueSink at the group's InternalSink. Any element change
 * then makes the base class send the whole list, rebuilt by AggregateValues, on the group's own
 * ValueSink. The labels offered differ for companies and contacts.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Shared.Metadata;
using Shared.Models.Abstract;

namespace ViewModel.Edit
{
    public class CxEmailGroupVm : CxGroupElementVm<CxEmailElementVm>
    {
        /// <summary>
        /// Items starts empty and is filled by Load or through NewItem.
        /// </summary>
        public CxEmailGroupVm(CxFormElementInfo info, bool isCompany)
            : base(info)
        {
            IsCompany = isCompany;
            Items = new ObservableCollection<CxEmailElementVm>();
        }

        public bool IsCompany { get; }

        /// <summary>
        /// Runs when a type is picked through NewItem. The new element takes the type's Id as key
        /// and its Display text as label, and is optional.
        /// </summary>
        protected override void AddItem(CxGroupItemType value)
        {
            var id = value.Id;
            var label = value.Display;
            var emailItemInfo = new CxFormElementInfo()
            {
                Id = id,
                Field = new FieldInfo() { DataType = "email", Nillable = true, Name = id },
                Layout = new LayoutElement() { Label = label, Required = false, SectionHeading = null }
            };
            var newItem = new CxEmailElementVm(emailItemInfo)
            {
                ValueSink = InternalSink
            };
            Items.Add(newItem);
        }

        /// <summary>
        /// Each element becomes an AmoEmail whose Label is the element Id, so an entry loaded under
        /// its Key is written back with that Key as its Label.
        /// </summary>
        protected override object AggregateValues()
        {
            return Items.Select(x => new AmoEmail
                {Label = x.Id, Value = x.Value}).ToArray();
        }

        private static readonly CxGroupItemType[] ContactEmailTypes =
        {
            new CxGroupItemType {Id = "Email", Display = "Default / Main"},
            new CxGroupItemType {Id = "WorkEmail", Display = "Work"},
            new CxGroupItemType {Id = "HomeEmail", Display = "Home"},
            new CxGroupItemType {Id = "OtherEmail", Display = "Other"}
        };

        /// <summary>
        /// Companies get no HomeEmail entry.
        /// </summary>
        private static readonly CxGroupItemType[] AccountEmailTypes =
        {
            new CxGroupItemType {Id = "Email", Display = "Default / Main"},
            new CxGroupItemType {Id = "WorkEmail", Display = "Work"},
            new CxGroupItemType {Id = "OtherEmail", Display = "Other"}
        };

        public override CxGroupItemType[] KnownTypes => IsCompany ? AccountEmailTypes : ContactEmailTypes;

        /// <summary>
        /// Entries are appended to Items without clearing it first; a seed of any other type is
        /// ignored.
        /// </summary>
        public override void Load(object seed)
        {
            if (!(seed is AmoEmail[] values))
                return;
            foreach (var email in values)
            {
                // A known label gets its display text. An unknown one keeps the raw label, or Key
                // when Label is null, as both Id and visible label.
                var type = KnownTypes.FirstOrDefault(x => x.Id == email.Label);
                CxEmailElementVm item = null;
                if (type != null)
                {
                    item = new CxEmailElementVm(new CxFormElementInfo
                    {
                        Id = type.Id,
                        Field = new FieldInfo() { DataType = "email", Nillable = true, Name = type.Id },
                        Layout = new LayoutElement() { Label = type.Display, Required = false, SectionHeading = null }
                    });
                }
                else
                {
                    var label = email.Label ?? email.Key;
                    item = new CxEmailElementVm(new CxFormElementInfo
                    {
                        Id = label,
                        Field = new FieldInfo() { DataType = "email", Nillable = true, Name = label },
                        Layout = new LayoutElement() { Label = label, Required = false, SectionHeading = null }
                    });
                }
                item.Load(email.Value);
                // Here ValueSink is assigned only after Load, whereas AddItem sets it at
                // construction.
                item.ValueSink = InternalSink;
                Items.Add(item);
            }
        }
    }
}
