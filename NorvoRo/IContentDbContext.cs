/*
 * Declares the data-store contract a content database context has to meet: an asynchronous tagged
 * lock, the unit-of-work members of Entity Framework's DbContext, and a DbSet for each table the
 * store exposes. Callers query and change entities through the sets, then persist them with
 * SaveChanges or SaveChangesAsync. Each set's entity class names its table through a Table
 * attribute. Because the interface extends IDisposable, an implementation must be disposed once
 * the work ends.
 */
using System;
using System.Data.Entity;
using System.ComponentModel.DataAnnotations.Schema;
using System.Threading.Tasks;

namespace NorvoRo {

  // Interface for datastore API

  public interface IContentDbContext : IDisposable
  {
    /// <summary>
    /// The awaited result is an IDisposable, so callers await it, do the guarded work, and dispose
    /// the result afterwards; what a tag scopes is up to the implementation.
    /// </summary>
    Task<IDisposable> Lock (string tag);

    // Unit of work, as DbContext offers it

    Database Database { get; }

    /// <summary>
    /// Writes every change the context is tracking in one call, and returns the number of state
    /// entries written.
    /// </summary>
    int SaveChanges();

    /// <summary>
    /// Same as SaveChanges, but awaitable; do not start another operation on the same context
    /// before it completes.
    /// </summary>
    Task<int> SaveChangesAsync();

    // Entity Sets for this database

    DbSet<Z_METADATA> Z_METADATA { get ; set ;}


    /// <summary>
    /// Entity tables keep the store's Z-prefixed names, so the names here must match the Table
    /// attributes on the entity classes.
    /// </summary>
    DbSet<ZABSTRACTMODELOBJECTMETADATA> ZABSTRACTMODELOBJECTMETADATA { get ; set ;}
    DbSet<ZADDRESS> ZADDRESS { get ; set ;}
    DbSet<ZCONTACT> ZCONTACT { get ; set ;}
    DbSet<ZCONTACTEMAIL> ZCONTACTEMAIL { get ; set ;}
    DbSet<ZCONTACTFIELD> ZCONTACTFIELD { get ; set ;}
    DbSet<ZCONTACTMETADATA> ZCONTACTMETADATA { get ; set ;}
    DbSet<ZCONTACTPHONE> ZCONTACTPHONE { get ; set ;}
    DbSet<ZCONTACTRELATIONSHIP> ZCONTACTRELATIONSHIP { get ; set ;}
    DbSet<ZCUSTOMOBJECT> ZCUSTOMOBJECT { get ; set ;}
    DbSet<ZCUSTOMOBJECTFIELD> ZCUSTOMOBJECTFIELD { get ; set ;}
    DbSet<ZCUSTOMOBJECTRELATIONSHIP> ZCUSTOMOBJECTRELATIONSHIP { get ; set ;}
    DbSet<ZOPPORTUNITY> ZOPPORTUNITY { get ; set ;}
    DbSet<ZOPPORTUNITYFIELD> ZOPPORTUNITYFIELD { get ; set ;}
    DbSet<ZOPPORTUNITYRELATIONSHIP> ZOPPORTUNITYRELATIONSHIP { get ; set ;}
    DbSet<ZOPPORTUNITYLINEITEM> ZOPPORTUNITYLINEITEM { get ; set ;}
    DbSet<ZOPPORTUNITYLINEITEMFIELD> ZOPPORTUNITYLINEITEMFIELD { get ; set ;}
    DbSet<ZOPPORTUNITYMETADATA> ZOPPORTUNITYMETADATA { get ; set ;}
    DbSet<ZOPPORTUNITYROLE> ZOPPORTUNITYROLE { get ; set ;}
    DbSet<ZORGANIZATION> ZORGANIZATION { get ; set ;}
    DbSet<ZORGANIZATIONFIELD> ZORGANIZATIONFIELD { get ; set ;}
    DbSet<ZPERIOD> ZPERIOD { get ; set ;}
    DbSet<ZPERIODFIELD> ZPERIODFIELD { get ; set ;}
    DbSet<ZPRICEBOOK> ZPRICEBOOK { get ; set ;}
    DbSet<ZPRICEBOOKENTRY> ZPRICEBOOKENTRY { get ; set ;}
    DbSet<ZPRICEBOOKENTRYFIELD> ZPRICEBOOKENTRYFIELD { get ; set ;}
    DbSet<ZPRICEBOOKFIELD> ZPRICEBOOKFIELD { get ; set ;}
    DbSet<ZPRODUCT> ZPRODUCT { get ; set ;}
    DbSet<ZPRODUCTFIELD> ZPRODUCTFIELD { get ; set ;}
    DbSet<ZPROFILE> ZPROFILE { get ; set ;}
    DbSet<ZPROFILEFIELD> ZPROFILEFIELD { get ; set ;}
    DbSet<ZSALESFORCEUSER> ZSALESFORCEUSER { get ; set ;}
    DbSet<ZSALESFORCEUSERFIELD> ZSALESFORCEUSERFIELD { get ; set ;}
    DbSet<ZSALESFORCEUSERMETADATA> ZSALESFORCEUSERMETADATA { get ; set ;}
    DbSet<ZSOURCE> ZSOURCE { get ; set ;}
    DbSet<ZSYNCSTATUS> ZSYNCSTATUS { get ; set ;}
    DbSet<ZUSERROLE> ZUSERROLE { get ; set ;}
    DbSet<ZUSERROLEFIELD> ZUSERROLEFIELD { get ; set ;}
    DbSet<ZACTIVITYITEMRELATIONSHIP> ZACTIVITYITEMRELATIONSHIP { get ; set ;}
    DbSet<ZFROZENACTIVITYITEM> ZFROZENACTIVITYITEM { get ; set ;}
    DbSet<ZCUDLSYNCVERSION> ZCUDLSYNCVERSION { get ; set ;}

    /// <summary>
    /// These two sets map the store's bookkeeping tables, not domain entities.
    /// </summary>
    DbSet<Z_MODELCACHE> Z_MODELCACHE { get ; set ;}
    DbSet<Z_PRIMARYKEY> Z_PRIMARYKEY { get ; set ;}
  }
}
