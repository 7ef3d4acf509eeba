/*
 * Builds a user profile object from a ZPROFILE row, exposing its name and user type through the
 * key-based accessors of CruxObject. The constructor registers lazy main, fields and relations
 * components; the fields load from ZPROFILEFIELD rows matching Id, and the relations are parsed
 * from field entries whose keys end in _velririx. Init(String) loads by identifier and returns
 * null when no row matches, so Id must be set before any lazy component is first read.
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
    public class CxProfile : CruxObject
    {
        /// <summary>
        /// Shared by the UserType property and MainKeys so both use one key.
        /// </summary>
        public const string FIELD_USERTYPE = "UserType";

        public CxProfile(Func<IContentDbContext> contextGenerator) : base(contextGenerator)
        {
            Components.Add<MainComponent>(new Lazy<ICruxComponent>(() => new MainComponent(MainKeys)));
            Components.Add<FieldsComponent>(new Lazy<ICruxComponent>(() => new FieldsComponent(LoadFields)));
            Components.Add<RelationsComponent>(new Lazy<ICruxComponent>(() => new RelationsComponent(LoadReferences)));
        }

        public CxProfile Init(String id)
        {
            using (var c = ContextGenerator())
            {
                var e = c.ZPROFILE.AsNoTracking().FirstOrDefault(x => x.ZIDENTIFIER == id);
                return e != null ? Init(e) : null;
            }
        }


        public CxProfile Init(ZPROFILE list)
        {
            Id = list.ZIDENTIFIER;
            Version = list.ZVERSION;
            Source = list.ZSOURCE;

            Division = list.ZDIVISION;
            Name = list.ZNAME;
            UserType = list.ZUSERTYPE;
            return this;
        }

        public String Name
        {
            get => GetString("Name");
            set => SetString("Name", value);
        }

        public String UserType
        {
            get => GetString(FIELD_USERTYPE);
            set => SetString(FIELD_USERTYPE, value);
        }


        /// <summary>
        /// Null when Name is null; otherwise the name without surrounding whitespace.
        /// </summary>
        public override String Display => Name?.Trim();

        public override string GetAppMetadataType()
        {
            return SharedConstants.META_USER_PROFILE;
        }

  

        private Dictionary<String, String> LoadFields()
        {
            using (var c = ContextGenerator())
            {
                // Each ZKEY must be unique per profile, or ToDictionary throws.
                return c.ZPROFILEFIELD.AsNoTracking().Where(x => x.ZPROFILE == Id).ToArray().ToDictionary(
                        x => x.ZKEY,
                        x => x.ZVALUE);
            }
        }

        private Dictionary<String, AmoReference> LoadReferences()
        {
            if (this.GetComponent<FieldsComponent>() is FieldsComponent fields)
            {
                // A non-blank value that is not a JSON object makes JObject.Parse throw, which
                // fails the whole relations load.
                return fields.JData.Where(x => x.Key.EndsWith("_velririx") && !String.IsNullOrWhiteSpace(x.Value)).ToDictionary(
                        x => x.Key.RemoveSuffix("_velririx"),
                        x => Newtonsoft.Json.Linq.JObject.Parse(x.Value).ToObject<AmoReference>());
            }

            return new Dictionary<string, AmoReference>();
        }
        public static ImmutableHashSet<string> MainKeys = new String[] {
            "Name",
            FIELD_USERTYPE,
            "Division__s"
        }.ToImmutableHashSet();

    }
}
