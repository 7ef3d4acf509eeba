/*
 * Edits one opportunity contact role through three child elements: a contact reference, a role
 * picklist and a primary flag, with field metadata taken from OpportunityContactRole where it
 * exists. Load takes either an opportunity, editing its first contact role, or a role directly. It
 * fills the children from that role and routes their value changes to a private subject.
 * OnInternalValueChanged writes each change straight into RoleData, keeps the primary flag matched
 * to the known primary contact, and makes the role required while the contact is primary. Validate
 * checks every child and takes their combined result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System;
using Shared;
using Shared.Constants;
using Shared.Formula;
using Shared.Metadata;
using Shared.Models.Abstract;
using Shared.Models.Concrete;
using ViewModel.Detail;

namespace ViewModel.Edit
{
    public class CxContactRoleElementVm : CxFormElementVm
    {
        private CxReferenceElementVm _contact;
        private CxPickElementVm _role;
        private CxBoolElementVm _isPrimary;
        private CxFormElementVm[] _items;
        private bool _showTitle;

        public override void Load(object seed)
        {
            switch (seed)
            {
                // An opportunity is edited through its first contact role, so ContactRoles must
                // hold at least one entry or the indexing throws; unlike the role case, the
                // contact is loaded without checking ContactId.
                case CxOpportunity opp:

                    Opportunity = opp;
                    RoleData = Opportunity.ContactRoles[0];

                    Contact.Load(new AmoReference{ Identifier = RoleData.ContactId, Type = "Contact" });
                    IsPrimary.Load(RoleData.IsPrimary);
                    Role.Load(RoleData.Role);

                    // Sinks are attached only after the initial values are loaded; from here on
                    // the children report edits to InternalSink.
                    Contact.ValueSink = InternalSink;
                    Role.ValueSink = InternalSink;
                    IsPrimary.ValueSink = InternalSink;

                    break;

                case CxOpportunityRole role:

                    RoleData = role;

                    // A new role may have no contact yet; the contact element is then left
                    // unloaded.
                    if (!string.IsNullOrEmpty(RoleData.ContactId))
                        Contact.Load(new AmoReference{ Identifier = RoleData.ContactId, Type = "Contact" });

                    IsPrimary.Load(RoleData.IsPrimary);
                    Role.Load(RoleData.Role);

                    Contact.ValueSink = InternalSink;
                    Role.ValueSink = InternalSink;
                    IsPrimary.ValueSink = InternalSink;

                    break;

                // Any other seed changes nothing and attaches no sinks, so RoleData stays as it
                // was (null on a fresh element).
                default:

                    break;
            }
        }

        /// <summary>
        /// Keys match the child element Ids set in the constructor; an unknown key returns without
        /// touching RoleData.
        /// </summary>
        private void OnInternalValueChanged(KeyValuePair<string, object> x)
        {
            switch (x.Key)
            {
                case "ContactId":

                    // A value that is not a reference sets ContactId to null.
                    RoleData.ContactId = (x.Value as AmoReference)?.Identifier;

                    // Without a known primary contact, the primary flag keeps whatever the user
                    // chose.
                    if (string.IsNullOrEmpty(PrimaryContact))
                        break;

                    // Example: with PrimaryContact "C1", picking contact "C1" sets IsPrimary true,
                    // and picking any other contact sets it false; the checkbox is reloaded to
                    // match.
                    RoleData.IsPrimary = RoleData.ContactId == PrimaryContact;
                    IsPrimary.Load(RoleData.IsPrimary);

                    break;

                case "Role":

                    RoleData.Role = x.Value?.ToString();

                    break;

                case "IsPrimary":

                    // Anything other than a boolean counts as false. A primary contact needs a
                    // role, so the role becomes required and its label gains RequiredText in
                    // parentheses; clearing the flag restores the plain layout label.
                    RoleData.IsPrimary = (x.Value as bool?) ?? false;
                    Role.Required = RoleData.IsPrimary;
                    Role.Label = RoleData.IsPrimary ? $"{Role.Info.Layout.Label} ({RequiredText})" : Role.Info.Layout.Label;

                    break;

                default:

                    return;
            }
        }

        /// <summary>
        /// Every child is validated, with none skipped, so each can show its own error; the element
        /// itself keeps no message and is valid only if all three children are.
        /// </summary>
        public override void Validate()
        {
            foreach (var item in Items)
                item.Validate();

            IsValid = Items.All(x => x.IsValid);
            ErrorMessage = null;
        }

        /// <summary>
        /// Creates the editor of one opportunity contact role: the contact, the role and whether the contact is primary.
        /// </summary>
        /// <param name="showTitle">Whether the element shows its title (inside an opportunity form).</param>
        /// <param name="isContactReadOnly">Whether the contact is fixed, as for a new opportunity created from a contact.</param>
        /// <param name="primaryContact">The opportunity's primary contact, if any: choosing it marks the role primary.</param>
        /// <param name="serviceInteractions">The services, for the role metadata and the contact lookup.</param>
        /// <param name="showPicker">Opens the reference picker for the contact.</param>
        /// <param name="accessorResolver">The form, which resolves the fields the contact's lookup filter names.</param>
        public CxContactRoleElementVm(bool showTitle, bool isContactReadOnly, string primaryContact, IServiceInteractions serviceInteractions,
            Action<CxReferenceElementVm> showPicker, IAccessorResolver accessorResolver)
            : base(new CxFormElementInfo
            {
                Id = "OpportunityContactRole",
                Field = new FieldInfo { Name = "OpportunityContactRole", DataType = "contactrole", Nillable = true },
                Layout = new LayoutElement { Label = Application.Current.Resources["Oppty_ContactRole"]?.ToString() }
            })
        {
            ShowTitle = showTitle;
            PrimaryContact = primaryContact;
            Label = Info.Layout.Label;

            // If the metadata or the named field is missing, a bare FieldInfo with the given name
            // and data type is used; a found field goes into a new FieldInfo named as requested.
            var metadata = serviceInteractions.MetadataProvider.GetObjectMetadata("OpportunityContactRole");
            FieldInfo MetadataField(string name, string dataType) =>
                metadata?.Fields != null && metadata.Fields.TryGetValue(name, out var field) ? new FieldInfo(field) { Name = name } : new FieldInfo { Name = name, DataType = dataType };

            var contactField = MetadataField(SharedConstants.FIELD_CONTACT, "reference");
            // Without a reference target from metadata, the lookup targets Contact.
            if (contactField.ReferenceTo == null || contactField.ReferenceTo.Count == 0)
            {
                contactField.ReferenceTo = new List<string> { "Contact" };
            }

            var roleField = MetadataField("Role", "picklist");

            // The contact is required both in its layout and on the element; a fixed contact also
            // turns off Editable and sets IsReadOnly.
            Contact = new CxReferenceElementVm(serviceInteractions, showPicker, new CxFormElementInfo
            {
                Id = "ContactId",
                Field = contactField,
                Layout = new LayoutElement { Label = Application.Current.Resources["Oppty_Contact"]?.ToString(), Editable = !isContactReadOnly, Required = true }
            }, accessorResolver)
            {
                Required = true,
                IsReadOnly = isContactReadOnly
            };
            Role = new CxPickElementVm(new CxFormElementInfo
            {
                Id = "Role",
                Field = roleField,
                Layout = new LayoutElement { Label = Application.Current.Resources["Oppty_Role"]?.ToString(), Editable = true, PicklistValues = roleField.PicklistValues }
            });
            IsPrimary = new CxBoolElementVm(new CxFormElementInfo
            {
                Id = "IsPrimary",
                Field = MetadataField("IsPrimary", "boolean"),
                Layout = new LayoutElement { Label = Application.Current.Resources["Oppty_PrimaryContact"]?.ToString(), Editable = true }
            });

            // Only Contact starts with the required marker; Role gains one later, when IsPrimary
            // becomes true.
            Contact.Label = Contact.Required ? $"{Contact.Info.Layout.Label} ({RequiredText})" : Contact.Info.Layout.Label;
            Role.Label = Role.Info.Layout.Label;
            IsPrimary.Label = IsPrimary.Info.Layout.Label;

            // Validate walks this array in the order Contact, Role, IsPrimary.
            Items = new CxFormElementVm[] { Contact, Role, IsPrimary };

            // The role is changed in place (the opportunity's role, or the role being edited): nothing goes to the form's sink.
            InternalSink = new Subject<KeyValuePair<string, object>>();
            // Subject delivers synchronously, so each child change after Load updates RoleData
            // before the child's call returns.
            InternalSink.Subscribe(OnInternalValueChanged);
        }

        /// <summary>
        /// Null until Load receives an opportunity or a role; edits are written into this object.
        /// </summary>
        public CxOpportunityRole RoleData { get; private set; }

        public Subject<KeyValuePair<string, object>> InternalSink { get; }

        /// <summary>
        /// Set only when Load is seeded with an opportunity; a role seed leaves it as it was.
        /// </summary>
        public CxOpportunity Opportunity { get; set; }
        
        public bool ShowTitle
        {
            get
            {
                return _showTitle;
            }
            set
            {
                if (value.Equals(_showTitle))
                {
                    return;
                }
                _showTitle = value;
                OnPropertyChanged(nameof(ShowTitle));
            }
        }

        /// <summary>
        /// Fixed at construction; a null or empty value turns off the automatic primary flag.
        /// </summary>
        public string PrimaryContact { get; }

        public CxReferenceElementVm Contact
        {
            get
            {
                return _contact;
            }
            set
            {
                if (Equals(value, _contact))
                {
                    return;
                }
                _contact = value;
                OnPropertyChanged(nameof(Contact));
            }
        }

        public CxPickElementVm Role
        {
            get
            {
                return _role;
            }
            set
            {
                if (Equals(value, _role))
                {
                    return;
                }
                _role = value;
                OnPropertyChanged(nameof(Role));
            }
        }

        public CxBoolElementVm IsPrimary
        {
            get
            {
                return _isPrimary;
            }
            set
            {
                if (Equals(value, _isPrimary))
                {
                    return;
                }
                _isPrimary = value;
                OnPropertyChanged(nameof(IsPrimary));
            }
        }

        public CxFormElementVm[] Items
        {
            get
            {
                return _items;
            }
            set
            {
                if (Equals(value, _items))
                {
                    return;
                }
                _items = value;
                OnPropertyChanged(nameof(Items));
            }
        }
    }
}
