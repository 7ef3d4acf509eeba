using System.Linq;
using Shared;
using Shared.Constants;
using Shared.Models;

using static Shared.Constants.SharedConstants;


namespace SelreRia.Models
{
    /// <summary>
    /// Implementation of Shared's ISourcesProvider
    /// </summary>
    public class SourcesProvider : ISourcesProvider
    {
        /// <summary>
        /// Inits this object
        /// </summary>
        /// <returns>An initialized object</returns>
        public SourcesProvider Init()
        {
            // Takes the current user's Sources reference as it stands now. With no user, Sources
            // stays null, so every lookup below returns null and GetSourceTypeById returns NotSet.
            // Call Init again after the user or their sources change.
            Sources = ServiceContext.Instance.User?.Sources;
            return this;
        }


        /// <summary>
        /// The list of all sources for the current user
        /// </summary>
        public Source[] Sources { get; private set; }


        /// <summary>
        /// The list of source types as strings only
        /// </summary>
        public string[] SourceTypes => Sources?.Select(x => x.SourceType).ToArray();


        /// <summary>
        /// Gets the current SF source for the user. There should be only one.
        /// </summary>
        public Source SalesforceSource => Sources?.FirstOrDefault(x => x.IsSalesforce());


        /// <summary>
        /// Gets the syrivex device CRM source for the user
        /// </summary>
        public Source SyriVexSource => Sources?.FirstOrDefault((Source x) => x.IsSyriVex());


        /// <summary>
        /// Gets the current evlevex source for the user. There should be only one.
        /// </summary>
        public Source EvleVexSource => Sources?.FirstOrDefault(x => x.IsEvleVex());
        

        /// <summary>
        /// Gets the current active CRM source for the user, i.e. it's either evleVex or Salesforce.
        /// </summary>
        public Source CurrentCrmSource => Sources?.FirstOrDefault(x => x.IsSalesforce() || x.IsEvleVex());


        /// <summary>gets the source with the given id</summary>
        /// <param name="id">The identifier.</param>
        /// <returns>The source if found, otherwise null</returns>
        public Source GetSourceById(int id)
        {
            // If ids repeat, the first source in array order wins.
            return Sources?.FirstOrDefault(x => x.Id == id);
        }


        /// <summary>gets the type of the source with the given id</summary>
        /// <param name="id">The identifier.</param>
        /// <returns>The source type if found, otherwise NotSet</returns>
        public SourceType GetSourceTypeById(int id)
        {
            var src = Sources?.FirstOrDefault(x => x.Id == id);
            // NotSet covers both an unknown id and a type string that MapString does not
            // recognise.
            return src != null ? MapString(src.SourceType) : SourceType.NotSet;
        }


        /// <summary>Gets the source with the given type</summary>
        /// <param name="sourceType">The type of source.</param>
        public Source GetSourceByType(string sourceType)
        {
            // The comparison is exact and case-sensitive, so sourceType must match the stored
            // string exactly. MapString only recognises lower-case forms such as "salesforce".
            return Sources?.FirstOrDefault(x => x.SourceType == sourceType);
        }
        
        
        /// <summary>Gets the source with the given type</summary>
        /// <param name="sourceType">The type of source.</param>
        public Source GetSourceByType(SourceType sourceType)
        {
            // The enum goes through MapEnum first, so this matches the same strings that MapString
            // recognises.
            return Sources?.FirstOrDefault(x => x.SourceType == MapEnum(sourceType));
        }


        /// <summary>
        /// Must stay the inverse of MapString. A value added to one needs its string added to the
        /// other, or round trips through GetSourceTypeById fail.
        /// </summary>
        private string MapEnum(SourceType sourceType)
        {
            switch (sourceType)
            {
                case SourceType.Salesforce:
                    return "salesforce";

                case SourceType.SyriVex:
                    return "syrivex";

                case SourceType.Moxtra:
                    return "moxtra";

                case SourceType.Device:
                    return "device";

                case SourceType.Exchange:
                    return "exchange";

                case SourceType.FullContact:
                    return "fullcontact";

                case SourceType.EvleVex:
                    return "evlevex";

                default:
                    return null;
            }
        }


        /// <summary>
        /// Matching is exact and case-sensitive. Any other string, including null, maps to NotSet.
        /// </summary>
        private SourceType MapString(string sourceType)
        {
            switch (sourceType)
            {
                case "salesforce":
                    return SourceType.Salesforce;
                case "syrivex":
                    return SourceType.SyriVex;
                case "moxtra":
                    return SourceType.Moxtra;
                case "device":
                    return SourceType.Device;
                case "exchange":
                    return SourceType.Exchange;
                case "fullcontact":
                    return SourceType.FullContact;
                case "evlevex":
                    return SourceType.EvleVex;

                default:
                    return SourceType.NotSet;
            }
        }
    }
}
