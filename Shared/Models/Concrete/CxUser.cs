/*
 * Builds a user object from a ZSALESFORCEUSER row, with names, flags, locale and photo fields read
 * and written through the key-based accessors of CruxObject. Besides the main, fields and
 * relations components it registers an email component loaded from ZCONTACTEMAIL rows. The linked
 * profile and role are resolved lazily from reference values into CxProfile and CxUserRole, each
 * of which queries its own table. Init must run first, since every loader filters on Id and each
 * Lazy keeps its first result.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

using Shared.Constants;
using Shared.Models.Abstract;
using Shared.Models.Abstract.Components;

using NorvoRo;

namespace Shared.Models.Concrete
{
    public class CxUser : CruxObject
    {
        /// <summary>
        /// Lazy so the profile and role tables are queried only when Profile or UserRole is first
        /// read; the result, null included, is cached for this object's lifetime.
        /// </summary>
        readonly Lazy<CxProfile> _profile;
        readonly Lazy<CxUserRole> _userRole;

        public CxUser(Func<IContentDbContext> contextGenerator) : base(contextGenerator)
        {
            Components.Add<MainComponent>(new Lazy<ICruxComponent>(() => new MainComponent(MainKeys)));
            Components.Add<EmailComponent>(new Lazy<ICruxComponent>(() => new EmailComponent(LoadEmails)));
            Components.Add<FieldsComponent>(new Lazy<ICruxComponent>(() => new FieldsComponent(LoadFields)));
            Components.Add<RelationsComponent>(new Lazy<ICruxComponent>(() => new RelationsComponent(LoadReferences)));

            _profile = new Lazy<CxProfile>(LoadProfile);
            _userRole = new Lazy<CxUserRole>(LoadUserRole);
        }

        public CxUser Init(ZSALESFORCEUSER list)
        {
            Id = list.ZIDENTIFIER;
            // Version is fixed at 0 for users, while Source falls back to the default of its type
            // when the row has no value.
            Version = 0;
            Source = list.ZSOURCE.GetValueOrDefault();

            Division = list.ZDIVISION;
            // Both flags count as true only when the stored value is exactly 1.
            IsCurrentUser = (list.ZISCURRENTUSER == 1);
            IsActive = (list.ZISACTIVE == 1);
            FirstName = list.ZFIRSTNAME;
            LastName = list.ZLASTNAME;
            Section = list.ZSECTIONNAME;
            SortKey = list.ZSORTKEY;
            PhotoUrl = list.ZPHOTOURL;
            CompanyName = list.ZCOMPANYNAME;
            DefaultCurrencyCode = list.ZDEFAULTCURRENCYISOCODE;
            Language = list.ZLANGUAGELOCALE;
            return this;
        }

        public String Section
        {
            get => GetString("SectionName");
            set => SetString("SectionName", value);
        }

        public String SortKey
        {
            get => GetString("SortKey");
            set => SetString("SortKey", value);
        }

        public String FirstName
        {
            get => GetString(SharedConstants.FIELD_USER_FIRST_NAME);
            set => SetString(SharedConstants.FIELD_USER_FIRST_NAME, value);
        }

        public String LastName
        {
            get => GetString(SharedConstants.FIELD_USER_LAST_NAME);
            set => SetString(SharedConstants.FIELD_USER_LAST_NAME, value);
        }

        public String CompanyName
        {
            get => GetString("CompanyName");
            set => SetString("CompanyName", value);
        }

        public Boolean IsActive
        {
            get => ((Boolean?)GetValue(SharedConstants.FIELD_USER_IS_ACTIVE, "boolean")).GetValueOrDefault();
            set => SetValue(SharedConstants.FIELD_USER_IS_ACTIVE, value, "boolean");
        }

        public Boolean IsCurrentUser
        {
            get => ((Boolean?)GetValue("IsCurrentUser", "boolean")).GetValueOrDefault();
            set => SetValue("IsCurrentUser", value, "boolean");
        }

        public String DefaultCurrencyCode
        {
            get => GetString("DefaultCurrencyIsoCode");
            set => SetString("DefaultCurrencyIsoCode", value);
        }

        public String Language
        {
            get => GetString("Language");
            set => SetString("Language", value);
        }

        public String PhotoUrl
        {
            get => GetString("SmallPhotoUrl");
            set => SetString("SmallPhotoUrl", value);
        }

        /// <summary>
        /// Reading either property may hit the database once; later reads reuse the cached object.
        /// </summary>
        public CxProfile Profile => _profile.Value;
        public CxUserRole UserRole => _userRole.Value;

        public override String Display
        {
            get
            {
                var first = GetValue(SharedConstants.FIELD_USER_FIRST_NAME, "string")?.ToString();
                var last = GetValue(SharedConstants.FIELD_USER_LAST_NAME, "string")?.ToString();
                // Equal names, including both null, yield the first name once; otherwise the parts
                // are joined and trimmed, so first Ana with no last name gives Ana, and no first
                // name with last Lee gives Lee.
                return (first == last) ? first?.Trim() : (first + " " + last).Trim();
            }
        }

        public override string GetAppMetadataType()
        { 
            return SharedConstants.META_USER; ;
        }



        private Dictionary<String, String> LoadFields()
        {
            GetComponent<MainComponent>().GetValue(SharedConstants.FIELD_USER_FIRST_NAME, "string", out var first);

            using (var c = ContextGenerator())
            {
                // A repeated ZKEY for one user makes ToDictionary throw.
                return c.ZSALESFORCEUSERFIELD.AsNoTracking().Where(x => x.ZUSER == Id).ToArray().ToDictionary(
                        x => x.ZKEY,
                        x => x.ZVALUE);
            }
        }

        private Dictionary<String, AmoReference> LoadReferences()
        {
            if (this.GetComponent<FieldsComponent>() is FieldsComponent fields)
            {
                // Only non-empty _velririx entries become relations, and the emails, addresses and
                // phones entries are kept out of the relations map; unlike the other Cx classes,
                // whitespace-only values are not filtered here.
                return fields.JData.Where(x => x.Key.EndsWith("_velririx") && !String.IsNullOrEmpty(x.Value) && x.Key != "emails_velririx" && x.Key != "addresses_velririx" && x.Key != "phones_velririx").ToDictionary(
                        x => x.Key.RemoveSuffix("_velririx"),
                        x => Newtonsoft.Json.Linq.JObject.Parse(x.Value).ToObject<AmoReference>());
            }

            return new Dictionary<string, AmoReference>();
        }

        private List<AmoEmail> LoadEmails()
        {
            GetComponent<MainComponent>().GetValue(SharedConstants.FIELD_USER_FIRST_NAME, "string", out var first);

            using (var c = ContextGenerator())
            {
                // The projection runs inside the using block, and ToList materializes it before
                // the context is disposed.
                return c.ZCONTACTEMAIL.AsNoTracking().Where(x => x.ZUSER == Id).Select(x => new AmoEmail { Key = x.ZKEY, Value = x.ZEMAIL, Label = x.ZLABEL }).ToList();
            }
        }

        private CxProfile LoadProfile()
        {
            // Yields null when the profile reference is absent or not an AmoReference, and also
            // when CxProfile.Init finds no row for its identifier.
            if (GetValue(SharedConstants.FIELD_PROFILE_VELRIRIX, "reference") is AmoReference reference)
            {
                return new CxProfile(ContextGenerator).Init(reference.Identifier);
            }

            return null;
        }

        private CxUserRole LoadUserRole()
        {
            // Same lookup as LoadProfile, against the user role reference and CxUserRole.
            if (GetValue(SharedConstants.FIELD_USER_ROLE_VELRIRIX, "reference") is AmoReference reference)
            {
                return new CxUserRole(ContextGenerator).Init(reference.Identifier);
            }

            return null;
        }

        public static ImmutableHashSet<string> MainKeys = new String[] {
            SharedConstants.FIELD_USER_IS_ACTIVE,
            "IsCurrentUser",
            SharedConstants.FIELD_USER_FIRST_NAME,
            SharedConstants.FIELD_USER_LAST_NAME,
            "SectionName",
            "SortKey",
            "CompanyName",
            "DefaultCurrencyIsoCode",
            "Language",
            "SmallPhotoUrl", 
            "Division__s"
        }.ToImmutableHashSet();
    }
}
