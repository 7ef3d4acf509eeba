/*
 * Opens the content database, a file named db.sqlite in a content folder under the current user's
 * data folder, and exposes its tables as Entity Framework entity sets for querying and saving.
 * Each context built through the constructor adds itself to ContentDbConnections as its last step.
 * Lock uses none of the context's own state: it passes the tag to the shared
 * DbHelper.ContentDb.Acquire, awaits it and returns the IDisposable it yields. Callers hold that
 * IDisposable around the work that needs it.
 */
using System.Data.Entity;
using System.IO;
using System.Threading.Tasks;
using NorvoRo;

namespace SelreRia.Db.Contexts
{
    public class ContentDbContext : BaseDbContext, IContentDbContext
    {
         /// <summary>
         /// The path is built when the context is constructed, so ServiceContext.Instance and its
         /// User must already be set. For example, a DataFolder of C:\Data gives
         /// C:\Data\content\db.sqlite on Windows.
         /// </summary>
         public ContentDbContext()
            : base(Path.Combine(ServiceContext.Instance.User.DataFolder, "content", "db.sqlite"))
        {
            // This runs only after the base constructor has returned, so each context is added
            // once, right after it is built.
            ContentDbConnections.Add(this);
        }

        /// <summary>
        /// Every context instance goes through the same DbHelper.ContentDb rather than through this
        /// one, so the lock is shared across contexts. The caller owns the returned IDisposable and
        /// is responsible for disposing it.
        /// </summary>
        public async Task<System.IDisposable> Lock(string tag)
        {
            return await DbHelper.ContentDb.Acquire(tag);
        }

        /// <summary>
        /// Entity Framework maps each DbSet property from here down to an entity set that is
        /// queried and saved through this context.
        /// </summary>
        public DbSet<Z_METADATA> Z_METADATA { get; set; }

        public DbSet<Z_MODELCACHE> Z_MODELCACHE { get; set; }

        public DbSet<Z_PRIMARYKEY> Z_PRIMARYKEY { get; set; }

        public DbSet<ZABSTRACTMODELOBJECTMETADATA> ZABSTRACTMODELOBJECTMETADATA { get; set; }

        public DbSet<ZADDRESS> ZADDRESS { get; set; }

        public DbSet<ZCONTACT> ZCONTACT { get; set; }

        public DbSet<ZCONTACTEMAIL> ZCONTACTEMAIL { get; set; }

        public DbSet<ZCONTACTFIELD> ZCONTACTFIELD { get; set; }

        public DbSet<ZCONTACTMETADATA> ZCONTACTMETADATA { get; set; }

        public DbSet<ZCONTACTPHONE> ZCONTACTPHONE { get; set; }

        public DbSet<ZCONTACTRELATIONSHIP> ZCONTACTRELATIONSHIP { get; set; }

        public DbSet<ZCUSTOMOBJECT> ZCUSTOMOBJECT { get; set; }

        public DbSet<ZCUSTOMOBJECTFIELD> ZCUSTOMOBJECTFIELD { get; set; }

        public DbSet<ZCUSTOMOBJECTRELATIONSHIP> ZCUSTOMOBJECTRELATIONSHIP { get; set; }

        public DbSet<ZOPPORTUNITY> ZOPPORTUNITY { get; set; }

        public DbSet<ZOPPORTUNITYFIELD> ZOPPORTUNITYFIELD { get; set; }

        public DbSet<ZOPPORTUNITYRELATIONSHIP> ZOPPORTUNITYRELATIONSHIP { get; set; }

        public DbSet<ZOPPORTUNITYLINEITEM> ZOPPORTUNITYLINEITEM { get; set; }

        public DbSet<ZOPPORTUNITYLINEITEMFIELD> ZOPPORTUNITYLINEITEMFIELD { get; set; }

        public DbSet<ZOPPORTUNITYMETADATA> ZOPPORTUNITYMETADATA { get; set; }

        public DbSet<ZOPPORTUNITYROLE> ZOPPORTUNITYROLE { get; set; }

        public DbSet<ZORGANIZATION> ZORGANIZATION { get; set; }

        public DbSet<ZORGANIZATIONFIELD> ZORGANIZATIONFIELD { get; set; }

        public DbSet<ZPERIOD> ZPERIOD { get; set; }

        public DbSet<ZPERIODFIELD> ZPERIODFIELD { get; set; }

        public DbSet<ZPRICEBOOK> ZPRICEBOOK { get; set; }

        public DbSet<ZPRICEBOOKENTRY> ZPRICEBOOKENTRY { get; set; }

        public DbSet<ZPRICEBOOKENTRYFIELD> ZPRICEBOOKENTRYFIELD { get; set; }

        public DbSet<ZPRICEBOOKFIELD> ZPRICEBOOKFIELD { get; set; }

        public DbSet<ZPRODUCT> ZPRODUCT { get; set; }

        public DbSet<ZPRODUCTFIELD> ZPRODUCTFIELD { get; set; }

        public DbSet<ZPROFILE> ZPROFILE { get; set; }

        public DbSet<ZPROFILEFIELD> ZPROFILEFIELD { get; set; }

        public DbSet<ZSALESFORCEUSER> ZSALESFORCEUSER { get; set; }

        public DbSet<ZSALESFORCEUSERFIELD> ZSALESFORCEUSERFIELD { get; set; }

        public DbSet<ZSALESFORCEUSERMETADATA> ZSALESFORCEUSERMETADATA { get; set; }

        public DbSet<ZSOURCE> ZSOURCE { get; set; }

        public DbSet<ZSYNCSTATUS> ZSYNCSTATUS { get; set; }

        public DbSet<ZUSERROLE> ZUSERROLE { get; set; }

        public DbSet<ZUSERROLEFIELD> ZUSERROLEFIELD { get; set; }

        public DbSet<ZACTIVITYITEMRELATIONSHIP> ZACTIVITYITEMRELATIONSHIP { get; set; }

        public DbSet<ZFROZENACTIVITYITEM> ZFROZENACTIVITYITEM { get; set; }

        public DbSet<ZCUDLSYNCVERSION> ZCUDLSYNCVERSION { get; set; }
    }
}
