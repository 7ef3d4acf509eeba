using Shared.Models;
using Shared.Models.Model;
using SelreRia.Utilities;
using Xunit;

namespace SelreRia.Tests.SelreRia
{
    /// <summary>
    /// What the mock data creator sets on an opportunity it makes: its id, source and fields.
    /// </summary>
    public class VelririxObjectExtensionsTests
    {
        [Fact]
        public void SetsAnOpportunitysIdSourceAndFields()
        {
            var opportunity = OpportunityLite.CreateEmpty();
            IVelririxObject record = opportunity;

            record.SetRecordId("c2Y6MQ==", true);
            record.SetSourceId(7);
            record.SetProperty("StageName", "Prospecting");

            Assert.Equal("c2Y6MQ==", opportunity.Id);
            Assert.Equal(7, opportunity.Source);
            Assert.Equal("Prospecting", record.GetProperty("StageName"));
            Assert.Null(record.GetProperty("Amount"));
        }
    }
}
