using System.Data.Entity;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace NorvoRo {
	/// <summary>
	/// Coco object - Sales Cloud's Product. A product for a company - it is a thing that can be sold
	/// </summary>
	[Table("ZPRODUCT")]
	public class ZPRODUCT {

		/// <summary>
		/// The (internal) database primary key column.  A SQLite (or SQL Server?) Rowid alias. Not for use by the UI.
		/// </summary>
		[Key]
		public int Z_PK { get; set; }

		/// <summary>
		/// The entity primary key (like Z37_OPPORTUNITY). The internal database entity Id. Not used by the UI. Table-lifetime constant.
		/// </summary>
		public int Z_ENT { get; set; }

		/// <summary>
		/// A handy counter of updates - iOS Core Data is finicky with migration if this is not correct
		/// </summary>
		public int Z_OPT { get; set; }

		/// <summary>
		/// Coco OneToMany -> AbstractSalesforceModelObjectMetadata (ME)
		/// </summary>
		public int ZSOURCE { get; set; }

		/// <summary>
		/// A Salesforce global unique id. The primary key for this object
		/// </summary>
		public string ZIDENTIFIER { get; set; }

		/// <summary>
		/// The name of the product
		/// </summary>
		public string ZNAME { get; set; }

		/// <summary>
		/// The unique code identifying this product
		/// </summary>
		public string ZPRODUCTCODE { get; set; }
	}

	/// <summary>
	/// The Fields for a Coco object - Sales Cloud's Product
	/// </summary>
	[Table("ZPRODUCTFIELD")]
	public class ZPRODUCTFIELD {

		/// <summary>
		/// The (internal) database primary key column.  A SQLite (or SQL Server?) Rowid alias. Not for use by the UI.
		/// </summary>
		[Key]
		public int Z_PK { get; set; }

		/// <summary>
		/// The entity primary key (like Z37_OPPORTUNITY). The internal database entity Id. Not used by the UI. Table-lifetime constant.
		/// </summary>
		public int Z_ENT { get; set; }

		/// <summary>
		/// A handy counter of updates - iOS Core Data is finicky with migration if this is not correct
		/// </summary>
		public int Z_OPT { get; set; }

		/// <summary>
		/// Coco Relationship (many->one enforced) -> Product (ME)
		/// </summary>
		public int ZPRODUCT { get; set; }

		/// <summary>
		/// Lookup key for this field
		/// </summary>
		public string ZKEY { get; set; }

		/// <summary>
		/// String-representation of this field value. All fields are persisted as key->value
		/// </summary>
		public string ZVALUE { get; set; }
	}

	/// <summary>
	/// Coco object - Sales Cloud's Profile
	/// </summary>
	[Table("ZPROFILE")]
	public class ZPROFILE {

		/// <summary>
		/// The (internal) database primary key column.  A SQLite (or SQL Server?) Rowid alias. Not for use by the UI.
		/// </summary>
		[Key]
		public int Z_PK { get; set; }

		/// <summary>
		/// The entity primary key (like Z37_OPPORTUNITY). The internal database entity Id. Not used by the UI. Table-lifetime constant.
		/// </summary>
		public int Z_ENT { get; set; }

		/// <summary>
		/// A handy counter of updates - iOS Core Data is finicky with migration if this is not correct
		/// </summary>
		public int Z_OPT { get; set; }

		/// <summary>
		/// User lock-version. Prevents concurrent user update by forcing serialization. Monotonically increasing with each update (by user)
		/// </summary>
		public int ZVERSION { get; set; }

		/// <summary>
		/// Account, Lead, Opportunity, or Salesforce
		/// </summary>
		public int ZSOURCE { get; set; }

		/// <summary>
		/// Perpetual Salesforce ID, primary key
		/// </summary>
		public string ZIDENTIFIER { get; set; }

		/// <summary>
		/// Name of the local object (OpportunityField.Name)
		/// eg account|opportunity|lead|user:updateable
		///    account|opportunity|lead|user:summary
		/// </summary>
		public string ZNAME { get; set; }

		/// <summary>
		/// Phantom|lead|organization|user|ALL
		/// </summary>
		public string ZUSERTYPE { get; set; }

		/// <summary>
		/// Area division on which this is applied: ALL|EAST|WEST
		/// </summary>
		public string ZDIVISION { get; set; }
	}

	/// <summary>
	/// Coco object - Sales Cloud's ProfileField
	/// </summary>
	[Table("ZPROFILEFIELD")]
	public class ZPROFILEFIELD {

		/// <summary>
		/// The (internal) database primary key column.  A SQLite (or SQL Server?) Rowid alias. Not for use by the UI.
		/// </summary>
		[Key]
		public int Z_PK { get; set; }

		/// <summary>
		/// The entity primary key (like Z37_OPPORTUNITY). The internal database entity Id. Not used by the UI. Table-lifetime constant.
		/// </summary>
		public int Z_ENT { get; set; }

		/// <summary>
		/// A handy counter of updates - iOS Core Data is finicky with migration if this is not correct
		/// </summary>
		public int Z_OPT { get; set; }

		/// <summary>
		/// Many to one - not enforced. The container (related object) to this one
		/// </summary>
		public string ZPROFILE { get; set; }

		/// <summary>
		/// Lookup key for this field
		/// </summary>
		public string ZKEY { get; set; }

		/// <summary>
		/// String-representation of this field value. All fields are persisted as key->value
		/// </summary>
		public string ZVALUE { get; set; }
	}

	/// <summary>
	/// Coco object - Sales Cloud's User. This entity is projected as Coco for the Active User, and directly for other users.
	/// </summary>
	[Table("ZSALESFORCEUSER")]
	public class ZSALESFORCEUSER {

		/// <summary>
		/// The (internal) database primary key column.  A SQLite (or SQL Server?) Rowid alias. Not for use by the UI.
		/// </summary>
		[Key]
		public int Z_PK { get; set; }

		/// <summary>
		/// The entity primary key (like Z37_OPPORTUNITY). The internal database entity Id. Not used by the UI. Table-lifetime constant.
		/// </summary>
		public int Z_ENT { get; set; }

		/// <summary>
		/// A handy counter of updates - iOS Core Data is finicky with migration if this is not correct
		/// </summary>
		public int Z_OPT { get; set; }

		/// <summary>
		/// The company name for this user record
		/// </summary>
		public string ZCOMPANYNAME { get; set; }

		/// <summary>
		/// Default currency of dollar amounts that may follow
		/// </summary>
		public string ZDEFAULTCURRENCYISOCODE { get; set; }

		/// <summary>
		/// First name for this user
		/// </summary>
		public string ZFIRSTNAME { get; set; }

		/// <summary>
		/// Salesforce user ID, as it appears on the service
		/// </summary>
		public string ZIDENTIFIER { get; set; }

		/// <summary>
		/// Is this an active user?
		/// </summary>
		public int ZISACTIVE { get; set; }

		/// <summary>
		/// Is this the current user, the one where these rows were synced from (Me)
		/// </summary>
		public int ZISCURRENTUSER { get; set; }

		/// <summary>
		/// (Salesforce user) Has the admin eliminated the user so they can't even visit anything?
		/// </summary>
		public int? ZISTOMBSTONED { get; set; }

		/// <summary>
		/// User preferences for localization
		/// </summary>
		public string ZLANGUAGELOCALE { get; set; }

		/// <summary>
		/// Last name for this user
		/// </summary>
		public string ZLASTNAME { get; set; }

		/// <summary>
		/// A timestamp of the last local change that needs to get sync'ed up to Salesforce (when needsync = 1)
		/// </summary>
		public long? ZLOCALMODIFIEDDATE { get; set; }

		/// <summary>
		/// do we need to post something up to Salesforce on the next db sync (or trigger a full db sync)
		/// </summary>
		public int? ZNEEDSYNC { get; set; }

		/// <summary>
		/// This URL is the source of the picture for this user
		/// </summary>
		public string ZPHOTOURL { get; set; }

		/// <summary>
		/// Division area code for this user:  EAST|WEST
		/// </summary>
		public string ZSECTIONNAME { get; set; }

		/// <summary>
		/// A lexical sort key (set by local code) - defaults to their (federation) name
		/// </summary>
		public string ZSORTKEY { get; set; }

		/// <summary>
		/// many to one (soft ref) -> AbstractSalesforceModelObjectMetadata (ME)
		/// </summary>
		public int? ZSOURCE { get; set; }

		/// <summary>
		/// What time was this object preview/viewed by the user (when needsync != 0)
		/// </summary>
		public long? ZVISITEDAT { get; set; }

		/// <summary>
		/// AKA: regionName
		/// </summary>
		public string ZDIVISION { get; set; }
	}

	/// <summary>
	/// Coco object - Sales Cloud's UserField
	/// </summary>
	[Table("ZSALESFORCEUSERFIELD")]
	public class ZSALESFORCEUSERFIELD {

		/// <summary>
		/// The (internal) database primary key column.  A SQLite (or SQL Server?) Rowid alias. Not for use by the UI.
		/// </summary>
		[Key]
		public int Z_PK { get; set; }

		/// <summary>
		/// The entity primary key (like Z37_OPPORTUNITY). The internal database entity Id. Not used by the UI. Table-lifetime constant.
		/// </summary>
		public int Z_ENT { get; set; }

		/// <summary>
		/// A handy counter of updates - iOS Core Data is finicky with migration if this is not correct
		/// </summary>
		public int Z_OPT { get; set; }

		/// <summary>
		/// Many to one soft ref - user's container
		/// </summary>
		public string ZUSER { get; set; }

		/// <summary>
		/// Lookup key for this field
		/// </summary>
		public string ZKEY { get; set; }

		/// <summary>
		/// String-representation of this field value. All fields are persisted as key->value
		/// </summary>
		public string ZVALUE { get; set; }
	}

	/// <summary>
	/// Coco object - Sales Cloud's UserMetadata
	/// </summary>
	[Table("ZSALESFORCEUSERMETADATA")]
	public class ZSALESFORCEUSERMETADATA {

		/// <summary>
		/// The (internal) database primary key column.  A SQLite (or SQL Server?) Rowid alias. Not for use by the UI.
		/// </summary>
		[Key]
		public int Z_PK { get; set; }

		/// <summary>
		/// The entity primary key (like Z37_OPPORTUNITY). The internal database entity Id. Not used by the UI. Table-lifetime constant.
		/// </summary>
		public int Z_ENT { get; set; }

		/// <summary>
		/// A handy counter of updates - iOS Core Data is finicky with migration if this is not correct
		/// </summary>
		public int Z_OPT { get; set; }

		/// <summary>
		/// What time was this object visted in the local "USER" table?
		/// </summary>
		public System.DateTime ZVISITEDAT { get; set; }

		/// <summary>
		/// Salesforce ID
		/// </summary>
		public string ZIDENTIFIER { get; set; }
	}

	/// <summary>
	/// Coco object - Sales Cloud's Source
	/// </summary>
	[Table("ZSOURCE")]
	public class ZSOURCE {

		/// <summary>
		/// The (internal) database primary key column.  A SQLite (or SQL Server?) Rowid alias. Not for use by the UI.
		/// </summary>
		[Key]
		public int Z_PK { get; set; }

		/// <summary>
		/// The entity primary key (like Z37_OPPORTUNITY). The internal database entity Id. Not used by the UI. Table-lifetime constant.
		/// </summary>
		public int Z_ENT { get; set; }

		/// <summary>
		/// A handy counter of updates - iOS Core Data is finicky with migration if this is not correct
		/// </summary>
		public int Z_OPT { get; set; }

		/// <summary>
		/// Trigger userinterface re-login next time around
		/// </summary>
		public int? ZAUTHERROR { get; set; }

		/// <summary>
		/// Has the user identitification been resolved/validated?
		/// </summary>
		public int? ZIDENTIFIER { get; set; }

		/// <summary>
		/// True: If initial transfer of data is not yet finished
		/// </summary>
		public int? ZINITIALDBPENDING { get; set; }

		/// <summary>
		/// True: If things are transferred from the "server"
		/// </summary>
		public int? ZINITIALSYNCFINISHED { get; set; }

		/// <summary>
		/// Salesforce Domain Name - such as "yourOrg.my.salesforce.com"
		/// </summary>
		public string ZDOMAIN { get; set; }

		/// <summary>
		/// (Salesforce-only) Username to use for specific instance of SFDC
		/// </summary>
		public string ZEMAIL { get; set; }

		/// <summary>
		/// (Salesforce-only) Primary site
		/// </summary>
		public string ZHOSTNAME { get; set; }

		/// <summary>
		/// Salesforce or Other
		/// </summary>
		public string ZTYPE { get; set; }

		/// <summary>
		/// Salesforce User Name (entirely different from SOURCE.email)
		/// </summary>
		public string ZUSERNAME { get; set; }
	}

	/// <summary>
	/// Coco object - Sales Cloud's SyncStatus
	/// </summary>
	[Table("ZSYNCSTATUS")]
	public class ZSYNCSTATUS {

		/// <summary>
		/// The (internal) database primary key column.  A SQLite (or SQL Server?) Rowid alias. Not for use by the UI.
		/// </summary>
		[Key]
		public int Z_PK { get; set; }

		/// <summary>
		/// The entity primary key (like Z37_OPPORTUNITY). The internal database entity Id. Not used by the UI. Table-lifetime constant.
		/// </summary>
		public int Z_ENT { get; set; }

		/// <summary>
		/// A handy counter of updates - iOS Core Data is finicky with migration if this is not correct
		/// </summary>
		public int Z_OPT { get; set; }

		/// <summary>
		/// User lock-version. Prevents concurrent user update by forcing serialization. Monotonically increasing with each update (by user)
		/// </summary>
		public int ZVERSION { get; set; }

		/// <summary>
		/// Type of object sync'ed down - Account, Lead, Opportunity, User
		/// </summary>
		public string ZTYPE { get; set; }
	}

	/// <summary>
	/// Coco object - Sales Cloud's UserRole
	/// </summary>
	[Table("ZUSERROLE")]
	public class ZUSERROLE {

		/// <summary>
		/// The (internal) database primary key column.  A SQLite (or SQL Server?) Rowid alias. Not for use by the UI.
		/// </summary>
		[Key]
		public int Z_PK { get; set; }

		/// <summary>
		/// The entity primary key (like Z37_OPPORTUNITY). The internal database entity Id. Not used by the UI. Table-lifetime constant.
		/// </summary>
		public int Z_ENT { get; set; }

		/// <summary>
		/// A handy counter of updates - iOS Core Data is finicky with migration if this is not correct
		/// </summary>
		public int Z_OPT { get; set; }

		/// <summary>
		/// User lock-version. Prevents concurrent user update by forcing serialization. Monotonically increasing with each update (by user)
		/// </summary>
		public int ZVERSION { get; set; }

		/// <summary>
		/// Many to one -- Source of this role specification
		/// </summary>
		public int ZSOURCE { get; set; }

		/// <summary>
		/// Perpetual Salesforce ID, primary key
		/// </summary>
		public string ZIDENTIFIER { get; set; }

		/// <summary>
		/// Name of the userRole (UserRoleField)
		/// </summary>
		public string ZNAME { get; set; }

		/// <summary>
		/// Area division to which this applies:  ALL|EAST|WEST
		/// </summary>
		public string ZDIVISION { get; set; }
	}

	/// <summary>
	/// Coco object - Sales Cloud's UserRoleField
	/// </summary>
	[Table("ZUSERROLEFIELD")]
	public class ZUSERROLEFIELD {

		/// <summary>
		/// The (internal) database primary key column.  A SQLite (or SQL Server?) Rowid alias. Not for use by the UI.
		/// </summary>
		[Key]
		public int Z_PK { get; set; }

		/// <summary>
		/// The entity primary key (like Z37_OPPORTUNITY). The internal database entity Id. Not used by the UI. Table-lifetime constant.
		/// </summary>
		public int Z_ENT { get; set; }

		/// <summary>
		/// A handy counter of updates - iOS Core Data is finicky with migration if this is not correct
		/// </summary>
		public int Z_OPT { get; set; }

		/// <summary>
		/// Many to one - unenforced
		/// </summary>
		public string ZUSERROLE { get; set; }

		/// <summary>
		/// Lookup key for this field
		/// </summary>
		public string ZKEY { get; set; }

		/// <summary>
		/// String-representation of this field value. All fields are persisted as key->value
		/// </summary>
		public string ZVALUE { get; set; }
	}
}
