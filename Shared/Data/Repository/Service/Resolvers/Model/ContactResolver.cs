using Shared.Models.CoreModel;
using Shared.Models.Model;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Shared.Data.Repository.Service.Resolvers.Model
{
    /// <summary>
    /// Keeps the Salesforce fields of a contact (<see cref="Person"/>, <see cref="Lead"/> or <see cref="Company"/>)
    /// in step with the values that the ZCONTACT columns hold.
    /// </summary>
    public class ContactResolver : PropertyResolver
    {
        #region Strings
        private const string Z3_MERGEDCONTACT = "Z3_MERGEDCONTACT";
        private const string ZCOMPANY = "ZCOMPANY";
        private const string ZCOMPANYNAME = "ZCOMPANYNAME";
        private const string ZFIRSTNAME = "ZFIRSTNAME";
        private const string ZHASADDRESS = "ZHASADDRESS";
        private const string ZHASEMAIL = "ZHASEMAIL";
        private const string ZISFAVORITE = "ZISFAVORITE";
        private const string ZISHIDDEN = "ZISHIDDEN";
        private const string ZISTOMBSTONED = "ZISTOMBSTONED";
        private const string ZJOBTITLE = "ZJOBTITLE";
        private const string ZLASTNAME = "ZLASTNAME";
        private const string ZLOCALMODIFIEDDATE = "ZLOCALMODIFIEDDATE";
        private const string ZMERGEDCONTACT = "ZMERGEDCONTACT";
        private const string ZNAME = "ZNAME";
        private const string ZPHOTOURL = "ZPHOTOURL";
        private const string ZRECORDID = "ZRECORDID";
        private const string ZREMOTEID = "ZREMOTEID";
        private const string ZSECTIONNAME = "ZSECTIONNAME";
        private const string ZSORTKEY = "ZSORTKEY";
        private const string ZSOURCE = "ZSOURCE";
        private const string ZTYPE = "ZTYPE";
        private const string ZVERSION = "ZVERSION";
        private const string ZVISITEDAT = "ZVISITEDAT";
        #endregion

        /// <summary>
        /// Creates a resolver over the contact column map of <see cref="ContactRepository"/>.
        /// </summary>
        public ContactResolver(ImmutableList<string> childTableNames, ImmutableDictionary<string, List<string>> columnFieldMap, ImmutableDictionary<string, List<string>> searchFields, IVelririxLogger logger)
            : base(childTableNames, columnFieldMap, searchFields, logger)
        {
        }

        /// <summary>
        /// Not used by the repositories: contacts store their columns through VelririxContactConverter.
        /// </summary>
        public override List<ModelField> GetColumnProperties(AbstractModelObject amo)
        {
            throw new NotSupportedException("ContactResolver.GetColumnProperties: contacts store their columns through VelririxContactConverter.");
        }

        /// <summary>
        /// Not used by the repositories: contacts store their fields through VelririxContactFieldConverter.
        /// </summary>
        public override List<ModelField> GetFieldProperties(AbstractModelObject amo)
        {
            throw new NotSupportedException("ContactResolver.GetFieldProperties: contacts store their fields through VelririxContactFieldConverter.");
        }

        /// <summary>
        /// Copies the value behind one ZCONTACT column into the Salesforce fields mapped to it.
        /// The column's own name, which the map lists first, is not a field and is left out.
        /// </summary>
        /// <returns>true when the column is one of the contact columns.</returns>
        public override bool UpdateFromColumn(AbstractModelObject amo, string columnName)
        {
            // The pattern match also fails on null, so a null model throws here too, with an empty
            // type in the message.
            if (!(amo is AbstractContact contact))
            {
                throw new InvalidCastException($"{amo?.GetType()}: Not a Contact, but it has to be!");
            }

            // The map is checked before any value is read, so a column that has a case in
            // TryGetColumnValue but no map entry still returns false.
            if (!ColumnFieldMap.ContainsKey(columnName))
            {
                return false;
            }

            // A false result with known still true means a contact column that does not apply to
            // this kind of contact, such as ZFIRSTNAME on a Company. The call then returns true
            // and sets no field. known is false only for a mapped column that has no case in
            // TryGetColumnValue.
            if (!TryGetColumnValue(contact, columnName, out var known, out var value))
            {
                return known;
            }

            // Blank entries and the entry equal to the column name are skipped, so a map entry of
            // [ZFIRSTNAME, FirstName] sets only FirstName. Every remaining field gets the same
            // value, null included.
            foreach (var field in ColumnFieldMap[columnName].Where(f => !string.IsNullOrWhiteSpace(f) && f != columnName))
            {
                contact.SetProperty(field, value);
            }

            return true;
        }

        /// <summary>
        /// Reads the model value that a ZCONTACT column stores.
        /// </summary>
        /// <param name="contact">The contact.</param>
        /// <param name="columnName">The column.</param>
        /// <param name="known">Whether the column is a contact column.</param>
        /// <param name="value">The value.</param>
        /// <returns>false when the column is unknown or does not apply to this kind of contact.</returns>
        private static bool TryGetColumnValue(AbstractContact contact, string columnName, out bool known, out object value)
        {
            // known starts true so that every case returning false reports a known column that
            // does not apply; only the default branch clears it.
            known = true;
            value = null;
            var person = contact as AbstractPerson;

            switch (columnName)
            {
                case Z3_MERGEDCONTACT:
                    value = contact._z3MergedContact;
                    return true;
                case ZCOMPANY:
                    // ZCOMPANY holds a different thing for each kind. A Person gives its company
                    // id and a Lead its company name. A Company gives no value, so the column is
                    // skipped.
                    if (contact is Person p)
                    {
                        value = p.GetCompanyId();
                        return true;
                    }

                    if (contact is Lead lead)
                    {
                        value = lead.GetCompanyName();
                        return true;
                    }

                    return false;
                case ZCOMPANYNAME:
                    // These four columns apply only to AbstractPerson types; for any other contact
                    // the value stays null and the column is skipped.
                    value = person?.GetCompanyName();
                    return person != null;
                case ZFIRSTNAME:
                    value = person?.GetFirstName();
                    return person != null;
                case ZLASTNAME:
                    value = person?.GetLastName();
                    return person != null;
                case ZJOBTITLE:
                    value = person?.GetJobTitle();
                    return person != null;
                case ZNAME:
                    // This is always reported as applicable. A Company gives its name and an
                    // AbstractPerson a name built from its first and last names. Any other contact
                    // gives null, which is then written to the mapped fields.
                    value = contact is Company company ? company.GetName() : person?.CreateNameFromFirstAndLastNames();
                    return true;
                case ZHASADDRESS:
                    value = contact.GetHasAddress();
                    return true;
                case ZHASEMAIL:
                    value = contact.GetHasEmail();
                    return true;
                case ZISFAVORITE:
                    value = contact.IsFavorite();
                    return true;
                case ZISHIDDEN:
                    value = contact.IsHidden();
                    return true;
                case ZISTOMBSTONED:
                    value = contact.IsTombstoned();
                    return true;
                case ZLOCALMODIFIEDDATE:
                    value = contact.GetLastModifiedDate();
                    return true;
                case ZMERGEDCONTACT:
                    value = contact.GetMergedContactRecordId();
                    return true;
                case ZPHOTOURL:
                    value = contact.GetPhotoURL();
                    return true;
                case ZRECORDID:
                    value = contact.GetRecordId();
                    return true;
                case ZREMOTEID:
                    value = contact.GetRemoteId();
                    return true;
                case ZSECTIONNAME:
                    value = contact.GetSectionName();
                    return true;
                case ZSORTKEY:
                    value = contact.GetSortKey();
                    return true;
                case ZSOURCE:
                    value = contact.GetSourceId();
                    return true;
                case ZTYPE:
                    // This is null when the contact has no Velririx type, and that null is written
                    // through.
                    value = contact.GetVelririxType()?.GetSalesforceType();
                    return true;
                case ZVERSION:
                    value = contact.GetVersion();
                    return true;
                case ZVISITEDAT:
                    value = contact.GetVisitedAt();
                    return true;
                default:
                    known = false;
                    return false;
            }
        }
    }
}
