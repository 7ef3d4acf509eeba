/*
 * Maps database tables onto plain Entity Framework 6 classes. Most classes name their table with
 * [Table] and mark one integer primary key with [Key], and their other read/write properties bind
 * by name to columns spelled the same way. The classes have no navigation properties or
 * foreign-key attributes, so links between tables, such as a ZCONTACTEMAIL row's ZCONTACT value,
 * are plain columns that queries must join by hand. Several parent entities have companion tables
 * of ZKEY/ZVALUE string pairs. Two classes have no [Table] or [Key] and repeat a subset of the
 * ZCONTACT and ZOPPORTUNITY columns.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.Spatial;

namespace NorvoRo
{
    /// <summary>
    /// Holds only a key and two identifier strings. It has none of the Z_ENT/Z_OPT columns that
    /// most other tables here carry, so code that sets those on every entity does not fit this one.
    /// </summary>
    [Table("ZACTIVITYITEMRELATIONSHIP")]
    public class ZACTIVITYITEMRELATIONSHIP
    {
        /// <summary>
        /// Z_PK is the primary key here and in most other tables. EF6 treats a single int key as
        /// store-generated by default, so on SaveChanges a new row takes its value from the
        /// database rather than from the object.
        /// </summary>
        [Key]
        public int Z_PK { get; set; }
        public string ZIDENTIFIER { get; set; }
        public string ZRELATEDIDENTIFIER { get; set; }
    }

    /// <summary>
    /// Has the same shape as ZOPPORTUNITYRELATIONSHIP and ZCUSTOMOBJECTRELATIONSHIP; only the name
    /// of the string parent column differs. Code written for one can be adapted to the others by
    /// swapping that column.
    /// </summary>
    [Table("ZCONTACTRELATIONSHIP")]
    public class ZCONTACTRELATIONSHIP
    {
        [Key]
        public int Z_PK { get; set; }
        public int Z_ENT { get; set; }
        public int Z_OPT { get; set; }
        public string ZCONTACT { get; set; }
        public string ZIDENTIFIER { get; set; }
        public string ZKEY { get; set; }
        public string ZTYPE { get; set; }
    }

    /// <summary>
    /// ZLOWERBOUNDS, ZTIMESTAMP and ZUPPERBOUNDS are 64-bit while ZVERSION is 32-bit. The class
    /// holds no rule tying the bounds to each other or to the timestamp.
    /// </summary>
    [Table("ZCUDLSYNCVERSION")]
    public class ZCUDLSYNCVERSION
    {
        [Key]
        public int Z_PK { get; set; }
        public int ZVERSION { get; set; }
        public long ZLOWERBOUNDS { get; set; }
        public long ZTIMESTAMP { get; set; }
        public long ZUPPERBOUNDS { get; set; }
    }

    /// <summary>
    /// Every flag and timestamp in this class is a non-nullable value type, so a NULL in any of
    /// those columns makes EF fail while reading the row. Only the string columns accept NULL.
    /// </summary>
    [Table("ZFROZENACTIVITYITEM")]
    public class ZFROZENACTIVITYITEM
    {
        [Key]
        public int Z_PK { get; set; }
        public int ZISACTIVITY { get; set; }
        public int ZISHIDDEN { get; set; }
        public int ZISTOMBSTONED { get; set; }
        public int ZNEEDSYNC { get; set; }
        public int ZSOURCEID { get; set; }
        public long ZCREATEDAT { get; set; }
        public long ZLASTMODIFIEDAT { get; set; }
        public long ZTIMESTAMP { get; set; }
        public string ZIDENTIFIER { get; set; }
        public string ZTYPE { get; set; }
        /// <summary>
        /// Kept as raw text. Nothing here parses or validates it, so its structure is whatever the
        /// reading code expects.
        /// </summary>
        public string ZORIGINALJSON { get; set; }
        public string ZSYNCSTATUS { get; set; }
        public string ZSYNCERRORCODE { get; set; }
        public string ZSYNCERRORFIELDS { get; set; }
        public string ZSYNCERRORMESSAGE { get; set; }
    }

    [Table("ZOPPORTUNITYRELATIONSHIP")]
    public class ZOPPORTUNITYRELATIONSHIP
    {
        [Key]
        public int Z_PK { get; set; }
        public int Z_ENT { get; set; }
        public int Z_OPT { get; set; }
        public string ZOPPORTUNITY { get; set; }
        public string ZIDENTIFIER { get; set; }
        public string ZKEY { get; set; }
        public string ZTYPE { get; set; }
    }

    /// <summary>
    /// Unlike the other keyed classes, this table's key is Z_VERSION rather than Z_PK. As the
    /// single integer key, it also gets EF's store-generated default.
    /// </summary>
    [Table("Z_METADATA")]
    public class Z_METADATA
    {
        [Key]
        public int Z_VERSION { get; set; }
        public string Z_UUID { get; set; }
        /// <summary>
        /// Maps to a binary column and is read as raw bytes. This class does not decode it.
        /// </summary>
        public byte[] Z_PLIST { get; set; }
    }

    [Table("ZABSTRACTMODELOBJECTMETADATA")]
    public class ZABSTRACTMODELOBJECTMETADATA
    {
        [Key]
        public int Z_PK { get; set; }
        public int Z_ENT { get; set; }
        public int Z_OPT { get; set; }
        /// <summary>
        /// The same column name is a DateTime here and in the other *METADATA classes, a long? on
        /// ZCONTACT and ZOPPORTUNITY, and a double? on ZCUSTOMOBJECT. Values cannot be copied
        /// between these classes without an explicit conversion.
        /// </summary>
        public DateTime ZVISITEDAT { get; set; }
        public string ZIDENTIFIER { get; set; }
        public string ZTYPE { get; set; }
    }

    [Table("ZADDRESS")]
    public class ZADDRESS
    {
        [Key]
        public int Z_PK { get; set; }
        public int Z_ENT { get; set; }
        public int Z_OPT { get; set; }
        public string ZCONTACT { get; set; }
        public int? Z3_CONTACT { get; set; }
        public string ZCUSTOMOBJECT { get; set; }
        /// <summary>
        /// The coordinates are two nullable doubles rather than a spatial type. Either can be null
        /// on its own, and any distance logic has to work on these raw numbers.
        /// </summary>
        public double? ZLATITUDE { get; set; }
        public double? ZLONGITUDE { get; set; }
        public string ZCITY { get; set; }
        public string ZCOUNTRY { get; set; }
        public string ZKEY { get; set; }
        public string ZPOSTALCODE { get; set; }
        public string ZSTATE { get; set; }
        public string ZSTREET1 { get; set; }
        public string ZSTREET2 { get; set; }
        public string ZSTREET3 { get; set; }
    }

    /// <summary>
    /// Has no [Table] or [Key]. Its properties repeat a subset of ZCONTACT's columns with identical
    /// names and types, so a result set with those column names fits it field for field. Without a
    /// key, EF6 cannot register it as an entity set.
    /// </summary>
    public class ZCONTACTLIST
    {
        public int ZISFAVORITE { get; set; }
        public string ZMERGEDCONTACT { get; set; }
        public int? ZSOURCE { get; set; }
        public string ZCOMPANY { get; set; }
        public string ZRECORDID { get; set; }
        public string ZTYPE { get; set; }
        public string ZSECTIONNAME { get; set; }
        public string ZSORTKEY { get; set; }
        public string ZNAME { get; set; }
        public string ZCOMPANYNAME { get; set; }
        public string ZFIRSTNAME { get; set; }
        public string ZJOBTITLE { get; set; }
        public string ZLASTNAME { get; set; }
        public string ZDIVISION { get; set; }
    }

    /// <summary>
    /// The value-type properties without ? (Z_ENT, Z_OPT, ZHASEMAIL, ZISFAVORITE) need a non-null
    /// column value when a row is read. The int? and long? properties accept NULL.
    /// </summary>
    [Table("ZCONTACT")]
    public class ZCONTACT
    {
        [Key]
        public int Z_PK { get; set; }
        public int Z_ENT { get; set; }
        public int Z_OPT { get; set; }
        public int? ZHASADDRESS { get; set; }
        public int ZHASEMAIL { get; set; }
        public int ZISFAVORITE { get; set; }
        public int? ZISHIDDEN { get; set; }
        public int? ZISTOMBSTONED { get; set; }
        public int? ZVERSION { get; set; }
        public string ZMERGEDCONTACT { get; set; }
        public int? Z3_MERGEDCONTACT { get; set; }
        public int? ZSOURCE { get; set; }
        public string ZCOMPANY { get; set; }
        public long? ZLOCALMODIFIEDDATE { get; set; }
        public long? ZVISITEDAT { get; set; }
        public string ZPHOTOURL { get; set; }
        public string ZRECORDID { get; set; }
        public string ZREMOTEID { get; set; }
        public string ZSECTIONNAME { get; set; }
        public string ZSORTKEY { get; set; }
        public string ZSYNCERRORCODE { get; set; }
        public string ZSYNCERRORFIELDS { get; set; }
        public string ZSYNCERRORMESSAGE { get; set; }
        public string ZSYNCSTATUS { get; set; }
        public string ZTYPE { get; set; }
        public string ZNAME { get; set; }
        public string ZCOMPANYNAME { get; set; }
        public string ZFIRSTNAME { get; set; }
        public string ZJOBTITLE { get; set; }
        public string ZLASTNAME { get; set; }
        public int? ZNEEDSYNC { get; set; }
        public string ZDIVISION { get; set; }
    }

    /// <summary>
    /// ZEMAIL and ZNORMALIZEDEMAIL are stored side by side. Nothing in this class derives one from
    /// the other, so each is set separately by whoever writes the row.
    /// </summary>
    [Table("ZCONTACTEMAIL")]
    public class ZCONTACTEMAIL
    {
        [Key]
        public int Z_PK { get; set; }
        public int Z_ENT { get; set; }
        public int Z_OPT { get; set; }
        public int ZALLOWSMATCHES { get; set; }
        public string ZCONTACT { get; set; }
        public int? Z3_CONTACT { get; set; }
        public string ZUSER { get; set; }
        public string ZEMAIL { get; set; }
        public string ZKEY { get; set; }
        public string ZLABEL { get; set; }
        public string ZNORMALIZEDEMAIL { get; set; }
    }

    /// <summary>
    /// Each row stores one ZKEY/ZVALUE string pair attached to the parent named in ZCONTACT.
    /// Several fields for one parent means several rows, and nothing here prevents two rows with
    /// the same key.
    /// </summary>
    [Table("ZCONTACTFIELD")]
    public class ZCONTACTFIELD
    {
        [Key]
        public int Z_PK { get; set; }
        public int Z_ENT { get; set; }
        public int Z_OPT { get; set; }
        public string ZCONTACT { get; set; }
        /// <summary>
        /// This Z3_CONTACT is a non-nullable int, whereas ZADDRESS, ZCONTACTEMAIL and ZCONTACTPHONE
        /// declare it as int?. A NULL is accepted there but fails materialization here.
        /// </summary>
        public int Z3_CONTACT { get; set; }
        public string ZKEY { get; set; }
        public string ZVALUE { get; set; }
    }

    /// <summary>
    /// ZRECORDID has the same name and type as ZCONTACT.ZRECORDID. As elsewhere, any match between
    /// the two is made by query, not by mapping.
    /// </summary>
    [Table("ZCONTACTMETADATA")]
    public class ZCONTACTMETADATA
    {
        [Key]
        public int Z_PK { get; set; }
        public int Z_ENT { get; set; }
        public int Z_OPT { get; set; }
        public DateTime ZVISITEDAT { get; set; }
        public string ZRECORDID { get; set; }
    }

    [Table("ZCONTACTPHONE")]
    public class ZCONTACTPHONE
    {
        [Key]
        public int Z_PK { get; set; }
        public int Z_ENT { get; set; }
        public int Z_OPT { get; set; }
        public string ZCONTACT { get; set; }
        public int? Z3_CONTACT { get; set; }
        public string ZUSER { get; set; }
        public string ZKEY { get; set; }
        public string ZLABEL { get; set; }
        /// <summary>
        /// As with the email table, the raw and normalized numbers are independent properties.
        /// Neither is computed from the other here.
        /// </summary>
        public string ZNORMALIZEDPHONENUMBER { get; set; }
        public string ZPHONENUMBER { get; set; }
    }

    /// <summary>
    /// Ten generic string columns, ZPROPERTY1 to ZPROPERTY10, are exposed both individually and
    /// through Fields and the indexer below. The sort, sync and tombstone columns are nullable,
    /// unlike several counterparts on ZFROZENACTIVITYITEM.
    /// </summary>
    [Table("ZCUSTOMOBJECT")]
    public class ZCUSTOMOBJECT
    {
        [Key]
        public int Z_PK { get; set; }
        public int Z_ENT { get; set; }
        public int Z_OPT { get; set; }
        public int? ZISINLIST { get; set; }
        public int? ZISTOMBSTONED { get; set; }
        public int? ZVERSION { get; set; }
        public int? ZSOURCE { get; set; }
        public double? ZVISITEDAT { get; set; }
        public decimal? ZSORTNUMBER { get; set; }
        public string ZIDENTIFIER { get; set; }
        public string ZPROPERTY1 { get; set; }
        public string ZPROPERTY10 { get; set; }
        public string ZPROPERTY2 { get; set; }
        public string ZPROPERTY3 { get; set; }
        public string ZPROPERTY4 { get; set; }
        public string ZPROPERTY5 { get; set; }
        public string ZPROPERTY6 { get; set; }
        public string ZPROPERTY7 { get; set; }
        public string ZPROPERTY8 { get; set; }
        public string ZPROPERTY9 { get; set; }
        public string ZRECORDTYPEID { get; set; }
        public string ZREMOTEID { get; set; }
        public string ZSECTIONNAME { get; set; }
        public string ZSORTSTRING { get; set; }
        public string ZSYNCERRORCODE { get; set; }
        public string ZSYNCERRORFIELDS { get; set; }
        public string ZSYNCERRORMESSAGE { get; set; }
        public string ZSYNCSTATUS { get; set; }
        public string ZTYPE { get; set; }
        public int? ZNEEDSYNC { get; set; }
        public string ZDIVISION { get; set; }
        public long? ZLOCALMODIFIEDDATE { get; set; }

        /// <summary>
        /// Builds a new ten-element array on every read, ordered ZPROPERTY1 through ZPROPERTY10
        /// rather than in the declaration order above, which puts ZPROPERTY10 second. Writing into
        /// the returned array leaves the object unchanged. Because it is get-only, EF does not map
        /// it to a column.
        /// </summary>
        public string[] Fields {
            get { return new string[] { ZPROPERTY1, ZPROPERTY2, ZPROPERTY3, ZPROPERTY4, ZPROPERTY5, ZPROPERTY6, ZPROPERTY7, ZPROPERTY8, ZPROPERTY9, ZPROPERTY10 }; }
        }

        /// <summary>
        /// Write-only, zero-based counterpart of Fields: index i sets ZPROPERTY(i+1). For example,
        /// obj[9] = "x" sets ZPROPERTY10, and Fields[9] then returns "x". There is no getter, so
        /// reads go through Fields.
        /// </summary>
        public string this[int index] {
            set {
                // An index outside 0 to 9 matches no case and falls through. Nothing is assigned
                // and no exception is thrown, so obj[10] = "x" leaves every property as it was.
                switch (index) {
                    case 0:
                        ZPROPERTY1 = value;
                        break;
                    case 1:
                        ZPROPERTY2 = value;
                        break;
                    case 2:
                        ZPROPERTY3 = value;
                        break;
                    case 3:
                        ZPROPERTY4 = value;
                        break;
                    case 4:
                        ZPROPERTY5 = value;
                        break;
                    case 5:
                        ZPROPERTY6 = value;
                        break;
                    case 6:
                        ZPROPERTY7 = value;
                        break;
                    case 7:
                        ZPROPERTY8 = value;
                        break;
                    case 8:
                        ZPROPERTY9 = value;
                        break;
                    case 9:
                        ZPROPERTY10 = value;
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Has the same key/value layout as ZCONTACTFIELD, with the parent named by the string column
    /// ZCUSTOMOBJECT.
    /// </summary>
    [Table("ZCUSTOMOBJECTFIELD")]
    public class ZCUSTOMOBJECTFIELD
    {
        [Key]
        public int Z_PK { get; set; }
        public int Z_ENT { get; set; }
        public int Z_OPT { get; set; }
        public string ZCUSTOMOBJECT { get; set; }
        public string ZKEY { get; set; }
        public string ZVALUE { get; set; }
    }

    [Table("ZCUSTOMOBJECTRELATIONSHIP")]
    public class ZCUSTOMOBJECTRELATIONSHIP
    {
        [Key]
        public int Z_PK { get; set; }
        public int Z_ENT { get; set; }
        public int Z_OPT { get; set; }
        public string ZCUSTOMOBJECT { get; set; }
        public string ZIDENTIFIER { get; set; }
        public string ZKEY { get; set; }
        public string ZTYPE { get; set; }
    }

    /// <summary>
    /// Has no [Table] or [Key]. Every property repeats a ZOPPORTUNITY column with the same name and
    /// type. The ZISINLIST columns are listed here in numeric order, but declaration order does not
    /// affect name-based binding.
    /// </summary>
    public class ZOPPORTUNITYLIST
    {
        public int? ZISINLIST1 { get; set; }
        public int? ZISINLIST2 { get; set; }
        public int? ZISINLIST3 { get; set; }
        public int? ZISINLIST4 { get; set; }
        public int? ZISINLIST5 { get; set; }
        public int? ZISINLIST6 { get; set; }
        public int? ZISINLIST7 { get; set; }
        public int? ZISINLIST8 { get; set; }
        public int? ZISINLIST9 { get; set; }
        public int? ZISINLIST10 { get; set; }
        public int? ZISCLOSED { get; set; }
        public int? ZISWON { get; set; }
        public long? ZCLOSEDATE { get; set; }
        public decimal? ZAMOUNT { get; set; }
        public string ZIDENTIFIER { get; set; }
        public string ZNAME { get; set; }
        public string ZDIVISION { get; set; }
        public decimal? ZEXPECTEDREVENUE { get; set; }
        public double? ZPROBABILITY { get; set; }
        public double? ZQUANTITY { get; set; }
        public string ZFORECASTCATEGORY { get; set; }
        public string ZLEADSOURCE { get; set; }
        public string ZNEXTSTEP { get; set; }
        public string ZOPPORTUNITYDESCRIPTION { get; set; }
        public string ZSTAGENAME { get; set; }
        public string ZTYPE { get; set; }
    }

    /// <summary>
    /// ZAMOUNT and ZEXPECTEDREVENUE are decimal?, while ZPROBABILITY and ZQUANTITY are double?. C#
    /// will not mix them implicitly, so ZAMOUNT * ZPROBABILITY needs an explicit cast on one side.
    /// </summary>
    [Table("ZOPPORTUNITY")]
    public class ZOPPORTUNITY
    {
        [Key]
        public int Z_PK { get; set; }
        public int Z_ENT { get; set; }
        public int Z_OPT { get; set; }
        public int? ZISCLOSED { get; set; }
        public int? ZISINLIST1 { get; set; }
        public int? ZISINLIST10 { get; set; }
        public int? ZISINLIST2 { get; set; }
        public int? ZISINLIST3 { get; set; }
        public int? ZISINLIST4 { get; set; }
        public int? ZISINLIST5 { get; set; }
        public int? ZISINLIST6 { get; set; }
        public int? ZISINLIST7 { get; set; }
        public int? ZISINLIST8 { get; set; }
        public int? ZISINLIST9 { get; set; }
        public int? ZISTOMBSTONED { get; set; }
        public int? ZISWON { get; set; }
        public int? ZVERSION { get; set; }
        public string ZCOMPANY { get; set; }
        public int? ZSOURCE { get; set; }
        public long? ZCLOSEDATE { get; set; }
        public long? ZVISITEDAT { get; set; }
        public decimal? ZAMOUNT { get; set; }
        public decimal? ZEXPECTEDREVENUE { get; set; }
        public double? ZPROBABILITY { get; set; }
        public double? ZQUANTITY { get; set; }
        public string ZFORECASTCATEGORY { get; set; }
        public string ZIDENTIFIER { get; set; }
        public string ZLEADSOURCE { get; set; }
        public string ZNAME { get; set; }
        public string ZNEXTSTEP { get; set; }
        public string ZOPPORTUNITYDESCRIPTION { get; set; }
        public string ZRECORDTYPEID { get; set; }
        public string ZSTAGENAME { get; set; }
        public int? ZNEEDSYNC { get; set; }
        public string ZSYNCERRORCODE { get; set; }
        public string ZSYNCERRORFIELDS { get; set; }
        public string ZSYNCERRORMESSAGE { get; set; }
        public string ZSYNCSTATUS { get; set; }
        public string ZTYPE { get; set; }
        public long? ZLOCALMODIFIEDDATE { get; set; }
        public string ZDIVISION { get; set; }
    }

    [Table("ZOPPORTUNITYFIELD")]
    public class ZOPPORTUNITYFIELD
    {
        [Key]
        public int Z_PK { get; set; }
        public int Z_ENT { get; set; }
        public int Z_OPT { get; set; }
        public string ZOPPORTUNITY { get; set; }
        public string ZKEY { get; set; }
        public string ZVALUE { get; set; }
    }

    /// <summary>
    /// All value-type columns here are non-nullable. ZQUANTITY, ZUNITPRICE and ZTOTALPRICE are
    /// stored independently: a quantity of 3 at a unit price of 2.5 does not set the total to 7.5
    /// in this class.
    /// </summary>
    [Table("ZOPPORTUNITYLINEITEM")]
    public class ZOPPORTUNITYLINEITEM
    {
        [Key]
        public int Z_PK { get; set; }
        public int Z_ENT { get; set; }
        public int Z_OPT { get; set; }
        public int ZISTOMBSTONED { get; set; }
        public int ZSORTORDER { get; set; }
        public int ZVERSION { get; set; }
        /// <summary>
        /// ZOPPORTUNITY and ZPRODUCT are ints here, whereas ZOPPORTUNITYROLE and ZOPPORTUNITYFIELD
        /// hold ZOPPORTUNITY as a string. A join must compare this value against an int column.
        /// </summary>
        public int ZOPPORTUNITY { get; set; }
        public int ZPRODUCT { get; set; }
        public int ZSOURCE { get; set; }
        public double ZQUANTITY { get; set; }
        public double ZTOTALPRICE { get; set; }
        public double ZUNITPRICE { get; set; }
        public string ZIDENTIFIER { get; set; }
        public string ZNAME { get; set; }
        public string ZSYNCERRORCODE { get; set; }
        public string ZSYNCERRORFIELDS { get; set; }
        public string ZSYNCERRORMESSAGE { get; set; }
        public string ZSYNCSTATUS { get; set; }
    }

    [Table("ZOPPORTUNITYLINEITEMFIELD")]
    public class ZOPPORTUNITYLINEITEMFIELD
    {
        [Key]
        public int Z_PK { get; set; }
        public int Z_ENT { get; set; }
        public int Z_OPT { get; set; }
        /// <summary>
        /// The parent reference is an int, unlike the string parent columns of the contact,
        /// custom-object and opportunity field tables.
        /// </summary>
        public int ZOPPORTUNITYLINEITEM { get; set; }
        public string ZKEY { get; set; }
        public string ZVALUE { get; set; }
    }

    [Table("ZOPPORTUNITYMETADATA")]
    public class ZOPPORTUNITYMETADATA
    {
        [Key]
        public int Z_PK { get; set; }
        public int Z_ENT { get; set; }
        public int Z_OPT { get; set; }
        public DateTime ZVISITEDAT { get; set; }
        public string ZIDENTIFIER { get; set; }
    }

    /// <summary>
    /// ZISPRIMARY is a non-nullable int flag. The class places no limit on how many roles of one
    /// opportunity set it.
    /// </summary>
    [Table("ZOPPORTUNITYROLE")]
    public class ZOPPORTUNITYROLE
    {
        [Key]
        public int Z_PK { get; set; }
        public int Z_ENT { get; set; }
        public int Z_OPT { get; set; }
        public int ZISPRIMARY { get; set; }
        public string ZCONTACT { get; set; }
        public int Z3_CONTACT { get; set; }
        public string ZDIVISION { get; set; }
        public string ZOPPORTUNITY { get; set; }
        public string ZROLE { get; set; }
    }

    /// <summary>
    /// Nothing in this class limits how many rows set ZISCURRENTORGANIZATION; any such rule is left
    /// to the code that writes it.
    /// </summary>
    [Table("ZORGANIZATION")]
    public class ZORGANIZATION
    {
        [Key]
        public int Z_PK { get; set; }
        public int Z_ENT { get; set; }
        public int Z_OPT { get; set; }
        public int ZISCURRENTORGANIZATION { get; set; }
        public int ZVERSION { get; set; }
        public int ZSOURCE { get; set; }
        public string ZIDENTIFIER { get; set; }
        public string ZNAME { get; set; }
        public string ZDIVISION { get; set; }
    }

    [Table("ZORGANIZATIONFIELD")]
    public class ZORGANIZATIONFIELD
    {
        [Key]
        public int Z_PK { get; set; }
        public int Z_ENT { get; set; }
        public int Z_OPT { get; set; }
        public string ZORGANIZATION { get; set; }
        public string ZKEY { get; set; }
        public string ZVALUE { get; set; }
    }

    [Table("ZPERIOD")]
    public class ZPERIOD
    {
        [Key]
        public int Z_PK { get; set; }
        public int Z_ENT { get; set; }
        public int Z_OPT { get; set; }
        public int ZSOURCE { get; set; }
        /// <summary>
        /// Both dates are non-nullable DateTime values. This class does not check that ZSTARTDATE
        /// comes before ZENDDATE.
        /// </summary>
        public DateTime ZENDDATE { get; set; }
        public DateTime ZSTARTDATE { get; set; }
        public string ZFULLYQUALIFIEDLABEL { get; set; }
        public string ZIDENTIFIER { get; set; }
        public string ZPERIODTYPE { get; set; }
    }

    [Table("ZPERIODFIELD")]
    public class ZPERIODFIELD
    {
        [Key]
        public int Z_PK { get; set; }
        public int Z_ENT { get; set; }
        public int Z_OPT { get; set; }
        /// <summary>
        /// As with ZOPPORTUNITYLINEITEMFIELD, the parent reference is an int rather than a string.
        /// </summary>
        public int ZPERIOD { get; set; }
        public string ZKEY { get; set; }
        public string ZVALUE { get; set; }
    }

    [Table("ZPRICEBOOK")]
    public class ZPRICEBOOK
    {
        [Key]
        public int Z_PK { get; set; }
        public int Z_ENT { get; set; }
        public int Z_OPT { get; set; }
        public int ZISACTIVE { get; set; }
        public int ZISARCHIVED { get; set; }
        public int ZISSTANDARD { get; set; }
        public int ZSOURCE { get; set; }
        public string ZIDENTIFIER { get; set; }
        public string ZNAME { get; set; }
    }

    /// <summary>
    /// ZPRICEBOOK and ZPRODUCT are int references. ZUNITPRICE is a double, while opportunity
    /// amounts are decimal?, so moving a price between them needs an explicit conversion.
    /// </summary>
    [Table("ZPRICEBOOKENTRY")]
    public class ZPRICEBOOKENTRY
    {
        [Key]
        public int Z_PK { get; set; }
        public int Z_ENT { get; set; }
        public int Z_OPT { get; set; }
        public int ZISACTIVE { get; set; }
        public int ZPRICEBOOK { get; set; }
        public int ZPRODUCT { get; set; }
        public int ZSOURCE { get; set; }
        public DateTime ZVISITEDAT { get; set; }
        public double ZUNITPRICE { get; set; }
        public string ZCURRENCYCODE { get; set; }
        public string ZIDENTIFIER { get; set; }
        public string ZNAME { get; set; }
        public string ZPRODUCTCODE { get; set; }
        public string ZSECTIONNAME { get; set; }
        public string ZSORTSTRING { get; set; }
    }

    /// <summary>
    /// Has the same int-parent key/value layout as ZPERIODFIELD, keyed to a price book entry.
    /// </summary>
    [Table("ZPRICEBOOKENTRYFIELD")]
    public class ZPRICEBOOKENTRYFIELD
    {
        [Key]
        public int Z_PK { get; set; }
        public int Z_ENT { get; set; }
        public int Z_OPT { get; set; }
        public int ZPRICEBOOKENTRY { get; set; }
        public string ZKEY { get; set; }
        public string ZVALUE { get; set; }
    }

    /// <summary>
    /// Has the same int-parent key/value layout again, here attached to a price book through
    /// ZPRICEBOOK.
    /// </summary>
    [Table("ZPRICEBOOKFIELD")]
    public class ZPRICEBOOKFIELD
    {
        [Key]
        public int Z_PK { get; set; }
        public int Z_ENT { get; set; }
        public int Z_OPT { get; set; }
        public int ZPRICEBOOK { get; set; }
        public string ZKEY { get; set; }
        public string ZVALUE { get; set; }
    }
}
