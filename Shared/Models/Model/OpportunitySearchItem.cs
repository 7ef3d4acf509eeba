/*
 * Builds one opportunity search result from the current row of a database reader, reading six
 * fixed columns by name into string properties.
 */
using System.Data.Common;

namespace Shared.Models.Model
{
    public class OpportunitySearchItem
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string NextStep { get; set; }
        public string Stage { get; set; }
        public string Description { get; set; }
        public string Text { get; set; }

        /// <summary>
        /// The reader must already be on a row; DBNull columns become empty strings because
        /// DBNull.ToString returns "".
        /// </summary>
        public static OpportunitySearchItem FromDb(DbDataReader reader)
        {
            return new OpportunitySearchItem
            {
                Name = reader["ZNAME"].ToString(),
                Id = reader["ZIDENTIFIER"].ToString(),
                NextStep = reader["ZNEXTSTEP"].ToString(),
                Description = reader["ZOPPORTUNITYDESCRIPTION"].ToString(),
                Stage = reader["ZSTAGENAME"].ToString(),
                Text = reader["ZTEXT"].ToString()
            };
        }
    }
}
