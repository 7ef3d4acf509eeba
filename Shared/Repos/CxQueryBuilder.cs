/*
 * Translates a tree of ReferenceFilterNode conditions into one SQL string for a single object
 * type. ForObject must run first: it fixes the tables, key columns, field map and two delegates
 * that Generate and every helper read. ToSql walks the tree recursively. It combines child id
 * queries with INTERSECT, UNION ALL or NOT IN, and hands each leaf to Statement. Statement picks a
 * table through GetTableName and a condition through WhereClause. The final id query is wrapped by
 * the type's encloser, and values are embedded as literals with single quotes doubled by Escape.
 */
using Shared.DbConfig;
using Shared.Metadata;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Shared.Repos
{
    /// <summary>
    /// Holds per-type state set by ForObject, so an instance builds queries for one object type at
    /// a time.
    /// </summary>
    public class CxQueryBuilder
    {
        /// <summary>
        /// When a leaf's Left equals SourceKey, GetTableName routes it here and Statement matches
        /// main-table rows by their ZSOURCE reference instead of by a field value.
        /// </summary>
        public const string SourceTable = "ZSOURCE";
        public const string SourceKey = "VelririxSyncToSourceType";

        private readonly IServiceInteractions _serviceInteractions;

        /// <summary>
        /// Null for built-in types; a non-null config is what makes ForObject treat the type as a
        /// custom object.
        /// </summary>
        private CustomObjectConfig _config;

        private MetadataObject _metadata;
        private bool _isCustomObject;

        private string _objectType;
        private string _dbType;   // Zxxx Countparts         
        /// <summary>
        /// When true, every main-table and source statement adds ZTYPE = _dbType, because several
        /// types share one main table; only the contact-like and custom-object branches set it.
        /// </summary>
        private bool _filterType;

        private string _mainTable;
        private string _fieldsTable;
        private string _relationsTable;

        private Dictionary<string, string> _fieldMapper;

        /// <summary>
        /// _pk is the id column read from the main table, and the two foreign-key columns point
        /// back to it from the fields and relations tables, so every id subquery yields one
        /// comparable column.
        /// </summary>
        private string _pk;
        private string _fkFields;
        private string _fkRelations;

        /// <summary>
        /// _encloser wraps the final id query and _searcher builds SEARCH leaves; both stay null
        /// for types ForObject does not recognise.
        /// </summary>
        private Func<string, string> _encloser;
        private Func<ReferenceFilterNode, string> _searcher;

        public CxQueryBuilder(IServiceInteractions serviceInteractions)
        {
            _serviceInteractions = serviceInteractions;
        }

        /// <summary>
        /// Looks up metadata and custom-object config for the type; a non-null config sends the
        /// overload below down the custom-object branch.
        /// </summary>
        public CxQueryBuilder ForObject(string objectType)
        {
            return ForObject(objectType, _serviceInteractions.MetadataProvider.GetObjectMetadata(objectType),
                                         _serviceInteractions.DbConfigProvider.GetCustomObjectConfig(objectType));
        }

        /// <summary>
        /// Sets all per-type state and returns this for chaining. Fields a branch does not assign
        /// keep their earlier values, so on a new instance Opportunity and the user type keep
        /// _filterType false and _dbType null.
        /// </summary>
        public CxQueryBuilder ForObject(string objectType, MetadataObject metadata, CustomObjectConfig config)
        {
            _objectType = objectType;
            _metadata = metadata;
            _config = config;
            _isCustomObject = _config != null;

            if (_isCustomObject)
            {
                _filterType = true;
                _dbType = _objectType;

                // All custom object types share these tables, told apart by ZTYPE, which holds the
                // object type name itself.
                _mainTable = "ZCUSTOMOBJECT";
                _fieldsTable = "ZCUSTOMOBJECTFIELD";
                _relationsTable = "ZCUSTOMOBJECTRELATIONSHIP";

                _pk = "ZIDENTIFIER";
                _fkFields = "ZCUSTOMOBJECT";
                _fkRelations = "ZCUSTOMOBJECT";

                _fieldMapper = CxQueryFieldMapper.MapCustomObject(_config);

                // final query encloser and search clause creator

                _encloser = EncloseCustomObjectFinalQuery;
                _searcher = CustomObjectSearchClause;
            }
            else
            {
                switch (_objectType)
                {
                    case "Account":
                    case "Contact":
                    case "Lead":
                        _filterType = true;
                        // Account, Contact and Lead share ZCONTACT rows distinguished by ZTYPE;
                        // ToDbZType supplies the stored value.
                        _dbType = _objectType.ToDbZType();

                        _mainTable = "ZCONTACT";
                        _fieldsTable = "ZCONTACTFIELD";
                        _relationsTable = "ZCONTACTRELATIONSHIP";

                        _pk = "ZRECORDID";
                        _fkFields = "ZCONTACT";
                        _fkRelations = "ZCONTACT";

                        // final query encloser and search clause creator

                        _encloser = EncloseContactFinalQuery;
                        _searcher = ContactSearchClause;
                        break;

                    case "Opportunity":

                        _mainTable = "ZOPPORTUNITY";
                        _fieldsTable = "ZOPPORTUNITYFIELD";
                        _relationsTable = "ZOPPORTUNITYRELATIONSHIP";

                        _pk = "ZIDENTIFIER";
                        _fkFields = "ZOPPORTUNITY";
                        _fkRelations = "ZOPPORTUNITY";

                        // final query encloser and search clause creator

                        _encloser = EncloseOpportunityFinalQuery;
                        _searcher = OpportunitySearchClause;
                        break;

                    default:
                        if (_objectType == Constants.SharedConstants.META_USER)
                        {
                            _mainTable = "ZSALESFORCEUSER";
                            _fieldsTable = "ZSALESFORCEUSERFIELD";
                            // With no relations table, GetTableName skips the relation metadata
                            // lookup and never routes a user key to relations.
                            _relationsTable = null;

                            _pk = "ZIDENTIFIER";
                            _fkFields = "ZUSER";

                            // final query encloser and search clause creator

                            _encloser = EncloseUserFinalQuery;
                            _searcher = UserSearchClause;
                        }
                        break;
                }

                _fieldMapper = CxQueryFieldMapper.Map(_objectType);
            }

            return this;
        }

        /// <summary>
        /// Example: a single leaf Name CONTAINS 'x' for Contact gives the Statement query placed
        /// inside ZRECORDID IN (...) of EncloseContactFinalQuery.
        /// </summary>
        public string Generate(ReferenceFilterNode root)
        {
            return _encloser(ToSql(root));
        }

        /// <summary>
        /// Every branch returns a one-column id query, which is what lets INTERSECT and UNION ALL
        /// combine siblings and NOT IN negate them. Example: AND(a, OR(b, c)) becomes SELECT * FROM
        /// (qa INTERSECT SELECT * FROM (qb UNION ALL qc)).
        /// </summary>
        private string ToSql(ReferenceFilterNode root)
        {
            switch (root.Operator)
            {
                case "AND":
                {
                    return "SELECT * FROM (" + string.Join(" INTERSECT ", root.Children.Select(x => ToSql(x))) + ")";
                }
                case "OR":
                {
                    // UNION ALL may repeat ids; the encloser's IN test makes repeats harmless.
                    return "SELECT * FROM (" + string.Join(" UNION ALL ", root.Children.Select(x => ToSql(x))) + ")";
                }
                case "NOT":
                {
                    // Only the first child is used. Every main-table id it does not select is
                    // returned, including rows of other ZTYPE values, which the encloser's type
                    // filter removes where it has one.
                    return @"SELECT DISTINCT " + _pk + " FROM " + _mainTable + " WHERE " + _pk + " NOT IN (" + ToSql(root.Children[0]) + ")";
                }

                case "SEARCH":
                    // returns: SELECT _recordId FROM ZCONTACT WHERE ...search criteria...
                    return _searcher(root);

                default:
                {
                    return Statement(root);
                }
            }
        }

        /// <summary>
        /// Doubles single quotes so the text can sit inside a '...' literal; null input returns
        /// null, which concatenates as empty text.
        /// </summary>
        private static string Escape(object value)
        {
            return value?.ToString()?.Replace("'", "''");
        }

        /// <summary>
        /// Numbers print with the invariant culture, so 2.5 stays 2.5 rather than a comma form;
        /// every other type, bool and string included, becomes a quoted, escaped literal.
        /// </summary>
        private static string NumericLiteral(object value)
        {
            switch (value)
            {
                case sbyte _:
                case byte _:
                case short _:
                case ushort _:
                case int _:
                case uint _:
                case long _:
                case ulong _:
                case float _:
                case double _:
                case decimal _:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
                default:
                    return "'" + Escape(value) + "'";
            }
        }

        /// <summary>
        /// Keeps non-tombstoned opportunities whose ZIDENTIFIER is in the id query, ordered by
        /// close date; no type filter applies here.
        /// </summary>
        private string EncloseOpportunityFinalQuery(string sql)
        {
            return @"
                SELECT  ZNAME,
                        ZDIVISION ,
                        ZIDENTIFIER,
                        ZAMOUNT,
                        ZCLOSEDATE,
                        ZISCLOSED,
                        ZISINLIST1,
                        ZISINLIST2,
                        ZISINLIST3,
                        ZISINLIST4,
                        ZISINLIST5,
                        ZISINLIST6,
                        ZISINLIST7,
                        ZISINLIST8,
                        ZISINLIST9,
                        ZISINLIST10,
                        ZISWON,
                        ZTYPE,
                        ZLEADSOURCE,
                        ZNEXTSTEP,
                        ZSTAGENAME,
                        ZFORECASTCATEGORY,
                        ZOPPORTUNITYDESCRIPTION,
                        ZEXPECTEDREVENUE,
                        ZPROBABILITY,
                        ZQUANTITY
                FROM    ZOPPORTUNITY 
                WHERE   (ZISTOMBSTONED = 0 OR ZISTOMBSTONED IS NULL)
                        AND  
                        ZIDENTIFIER IN (" + sql + @")
                ORDER BY ZCLOSEDATE";
        }

        /// <summary>
        /// Besides dropping tombstoned and hidden rows, this excludes any contact that another row
        /// names in ZMERGEDCONTACT. It also restricts to _dbType so Account, Contact and Lead
        /// results stay apart.
        /// </summary>
        private string EncloseContactFinalQuery(string sql)
        {
            return @"
                SELECT  ZISFAVORITE,
                        ZMERGEDCONTACT,
                        ZSOURCE,
                        ZCOMPANY,
                        ZRECORDID,
                        ZTYPE,
                        ZSECTIONNAME,
                        ZSORTKEY,
                        ZNAME,
                        ZCOMPANYNAME,
                        ZFIRSTNAME,
                        ZJOBTITLE,
                        ZLASTNAME,
                        ZDIVISION
                FROM    ZCONTACT 
                WHERE   
                        (ZISTOMBSTONED = 0 OR ZISTOMBSTONED IS NULL)
                        AND  (ZISHIDDEN = 0 OR ZISHIDDEN IS NULL)
                        AND  (ZRECORDID NOT IN (SELECT DISTINCT ZMERGEDCONTACT FROM ZCONTACT WHERE ZMERGEDCONTACT IS NOT NULL))
                        AND  ZTYPE = '" + _dbType + @"'
                        AND  ZRECORDID IN (" + sql + @") 
                ORDER BY ZSORTKEY";
        }

        /// <summary>
        /// Only active, non-tombstoned users are returned.
        /// </summary>
        private string EncloseUserFinalQuery(string sql)
        {
            return @"
                SELECT  *
                FROM    ZSALESFORCEUSER
                WHERE   
                        (ZISTOMBSTONED = 0 OR ZISTOMBSTONED IS NULL)
                        AND  (ZISACTIVE = 1)
                        AND  ZIDENTIFIER IN (" + sql + @") 
                ORDER BY ZSORTKEY";
        }

        /// <summary>
        /// Sorting comes from the config's list settings: SectionType 'alphabetical' with
        /// IsAscending true gives ORDER BY ZSORTSTRING ASC, and any other section type uses
        /// ZSORTNUMBER; _config.List.Sorting must be non-null.
        /// </summary>
        private string EncloseCustomObjectFinalQuery(string sql)
        {
            var listSort = _config.List.Sorting;

            var asc = listSort.IsAscending;
            var clmn = (listSort.SectionType == "alphabetical" ? "ZSORTSTRING" : "ZSORTNUMBER") + " " + (asc ? "ASC" : "DESC");

            return @"
                SELECT  *
                FROM    ZCUSTOMOBJECT
                WHERE   
                        (ZISTOMBSTONED = 0 OR ZISTOMBSTONED IS NULL)                        
                        AND  ZIDENTIFIER IN (" + sql + @") 
                        AND  ZTYPE = '" + _dbType + @"'
                ORDER BY " + clmn;
        }

        /// <summary>
        /// SEARCH takes Right as free text matched anywhere in five name-like columns within the
        /// current ZTYPE. Example: Right O'Neil becomes the pattern '%O''Neil%'.
        /// </summary>
        private string ContactSearchClause(ReferenceFilterNode node)
        {
            var value = $"'%{Escape(node.Right)}%'";
            return "SELECT DISTINCT " + _pk + " FROM " + _mainTable + $" WHERE ZTYPE = '{_dbType}' AND " + @"
                (
                    (ZCOMPANYNAME LIKE " + value + @") OR
                    (ZFIRSTNAME LIKE " + value + @") OR
                    (ZLASTNAME LIKE " + value + @") OR
                    (ZJOBTITLE LIKE " + value + @") OR
                    (ZNAME LIKE " + value + @")
                )";
        }

        /// <summary>
        /// Unlike the contact search there is no type filter; the term is matched against seven
        /// text columns.
        /// </summary>
        private string OpportunitySearchClause(ReferenceFilterNode node)
        {
            var value = $"'%{Escape(node.Right)}%'";
            return "SELECT DISTINCT " + _pk + " FROM " + _mainTable + @" WHERE
                (
                    (ZNAME LIKE " + value + @") OR
                    (ZFORECASTCATEGORY LIKE " + value + @") OR
                    (ZLEADSOURCE LIKE " + value + @") OR
                    (ZNEXTSTEP LIKE " + value + @") OR
                    (ZOPPORTUNITYDESCRIPTION LIKE " + value + @") OR
                    (ZSTAGENAME LIKE " + value + @") OR
                    (ZTYPE LIKE " + value + @") 
                )";
        }

        /// <summary>
        /// Matches first or last name only.
        /// </summary>
        private string UserSearchClause(ReferenceFilterNode node)
        {
            var value = $"'%{Escape(node.Right)}%'";
            return "SELECT DISTINCT " + _pk + " FROM " + _mainTable + @" WHERE
                (
                    (ZFIRSTNAME LIKE " + value + @") OR
                    (ZLASTNAME LIKE " + value + @")
                )";
        }

        /// <summary>
        /// Searches the ZPROPERTY1 to ZPROPERTY10 columns of rows of this type; MapCustomObject
        /// assigns these columns in FieldProperties order.
        /// </summary>
        private string CustomObjectSearchClause(ReferenceFilterNode node)
        {
            var value = $"'%{Escape(node.Right)}%'";
            return "SELECT DISTINCT " + _pk + " FROM " + _mainTable + $" WHERE ZTYPE = '{_dbType}' AND " + @"
                (
                    (ZPROPERTY1 LIKE " + value + @") OR
                    (ZPROPERTY2 LIKE " + value + @") OR
                    (ZPROPERTY3 LIKE " + value + @") OR
                    (ZPROPERTY4 LIKE " + value + @") OR
                    (ZPROPERTY5 LIKE " + value + @") OR
                    (ZPROPERTY6 LIKE " + value + @") OR
                    (ZPROPERTY7 LIKE " + value + @") OR
                    (ZPROPERTY8 LIKE " + value + @") OR
                    (ZPROPERTY9 LIKE " + value + @") OR
                    (ZPROPERTY10 LIKE " + value + @")
                )";
        }

        /// <summary>
        /// Order matters: the source key wins over a mapped field of the same name, and a mapped
        /// column wins over relation metadata. Any other key falls through to the fields table and
        /// is matched by ZKEY.
        /// </summary>
        private string GetTableName(string key)
        {
            if (key == SourceKey)
            {
                return SourceTable;
            }

            if (_fieldMapper.ContainsKey(key))
            {
                return _mainTable; // key is source field (e.g. AccountType or Direction)
            }

            if (_relationsTable != null && _metadata.GetRelationFieldDef(key) != null)
            {
                return _relationsTable; // key is a relation (e.g. ownerUserid)
            }

            return _fieldsTable; // key is in Fields or in Result fields
        }

        private string Statement(ReferenceFilterNode node)
        {
            // returns: SELECT DISTINCT _recordId FROM ZCONTACT | ZCONTACTFIELD | ZCONTACTRELATIONSHIP 
            //             WHERE (someWhereClause...)

            var key = Escape(node.Left);
            // The table is chosen from the raw Left, while the escaped key is what goes into the
            // ZKEY literal.
            var table = GetTableName(node.Left);
            var where = WhereClause(node);

            if (table == SourceTable)
            {
                // syncedTo = Clause
                if (!_filterType)
                {
                    // Main rows match when their ZSOURCE points at a ZSOURCE row whose ZTYPE
                    // satisfies the condition from WhereClause.
                    return "SELECT DISTINCT " + _pk + " FROM " + _mainTable + " WHERE ZSOURCE IN (SELECT DISTINCT ZIDENTIFIER FROM ZSOURCE WHERE " + where + ")";
                }
                else
                {
                    return "SELECT DISTINCT " + _pk + " FROM " + _mainTable + " WHERE ZTYPE = '" + _dbType + "' AND ZSOURCE IN (SELECT DISTINCT ZIDENTIFIER FROM ZSOURCE WHERE (" + where + "))";
                }
            }
            else if (table == _mainTable)
            {
                // Property
                if (!_filterType)
                {
                    return "SELECT DISTINCT " + _pk + " FROM " + _mainTable + " WHERE " + where;
                }
                else
                {
                    return "SELECT DISTINCT " + _pk + " FROM " + _mainTable + " WHERE ZTYPE = '" + _dbType + "' AND (" + where + ")";
                }
            }

            // An EQUAL test against null or empty must also match records that have no row at all
            // for this key, which the plain fields-table query cannot see.
            var isEmptySearch = node.Operator == "EQUAL" && (node.Right == null || node.Right is string s && string.IsNullOrEmpty(s));
            if (table == _fieldsTable)
            {
                var statement = "SELECT DISTINCT " + _fkFields + " FROM " + table + " WHERE (ZKEY='" + key + "' AND (" + where + "))";

                if (isEmptySearch)
                {
                    // Example: Title EQUAL '' on Contact unions ids whose Title row has null or
                    // empty ZVALUE with ids from NullRowClause that have no Title row.
                    return "SELECT * FROM (" + statement + " UNION ALL " + NullRowClause(node, _fieldsTable, _fkFields) + ")";
                }

                return statement;
            }
            else if (table == _relationsTable)
            {
                // Relation rows match on ZIDENTIFIER, the related record's id.
                return "SELECT DISTINCT " + _fkRelations + " FROM " + table + " WHERE (ZKEY='" + key + "' AND (" + where + "))";
            }

            // Reached only when the table equals none of the known ones.
            return string.Empty;
        }

        /// <summary>
        /// Builds a condition on one column of the table GetTableName picks: the mapped column for
        /// main-table keys, ZVALUE for field rows, ZIDENTIFIER for relations, ZTYPE for source
        /// rows.
        /// </summary>
        private string WhereClause(ReferenceFilterNode node)
        {
            var key = node.Left;
            var table = GetTableName(key);

            string field = string.Empty;
            if (table == _mainTable)
            {
                field = _fieldMapper[key];
            }
            if (table == _fieldsTable)
            {
                field = "ZVALUE";
            }
            if (table == _relationsTable)
            {
                field = "ZIDENTIFIER";
            }
            if (table == SourceTable)
            {
                field = "ZTYPE";
            }

            string value = string.Empty;
            var op = Escape(node.Right);

            // Marks values stored as JSON text, compared with their surrounding double quotes:
            // field rows always, and for custom objects the main-table property columns too.
            var nopJson = _isCustomObject
                ? table == _mainTable || table == _fieldsTable
                : table == _fieldsTable;

            switch (node.Operator)
            {
                // text
                case "CONTAINS":
                {
                    if (nopJson)
                    {
                        // json value
                        return field + " LIKE '\"%" + op + "%\"'";
                    }
                    return field + " LIKE '%" + op + "%'";
                }

                case "BEGINSWITH":
                {
                    if (nopJson)
                    {
                        return field + " LIKE '\"" + op + "%\"'";
                    }
                    return field + " LIKE '" + op + "%'";
                }

                case "ENDSWITH":
                {
                    if (nopJson)
                    {
                        return field + " LIKE '\"%" + op + "\"'";
                    }
                    return field + " LIKE '%" + op + "'";
                }

                // text, numeric, boolean
                case "EQUAL":
                {
                    // Null and empty both count as absent, so NULL or an empty string matches.
                    if (node.Right == null || node.Right is string rstr && string.IsNullOrEmpty(rstr))
                    {
                        return $"({field} IS NULL OR {field} = '')";
                    }

                    // Booleans match either numeric storage, 1 or 0 and quoted for JSON columns,
                    // or the JSON words. Example: true on a field row gives (ZVALUE = '1' OR
                    // ZVALUE LIKE 'true').
                    if (node.Right is bool b)
                    {
                        var zed = b ? 1 : 0;
                        var json = b ? "true" : "false";
                        if (nopJson)
                        {
                            return $"({field} = '{zed}' OR {field} LIKE '{json}')";
                        }
                        else
                        {
                            return $"({field} = {zed} OR {field} LIKE '{json}')";
                        }
                    }

                    value = "=";
                    break;
                }

                case "NOTEQUAL":
                {
                    if (node.Right == null || node.Right is string rstr && string.IsNullOrEmpty(rstr))
                    {
                        return $"(NOT ({field} IS NULL OR {field} = ''))";
                    }

                    if (node.Right is bool b)
                    {
                        var zed = b ? 1 : 0;
                        var json = b ? "true" : "false";
                        if (nopJson)
                        {
                            return $"NOT({field} = '{zed}' OR {field} LIKE '{json}')";
                        }
                        else
                        {
                            return $"NOT({field} = {zed} OR {field} LIKE '{json}')";
                        }
                    }

                    value = "<>";
                    break;
                }

                // numeric
                case "GREATERTHAN":
                    value = ">";
                    break;

                case "GREATERTHANOREQUAL":
                    value = ">=";
                    break;

                case "LESSERTHAN":
                    value = "<";
                    break;

                case "LESSERTHANOREQUAL":
                    value = "<=";
                    break;

                default:
                    // AND, OR, NOT and SEARCH are handled in ToSql, so any other operator name
                    // reaching here is rejected.
                    throw new NotSupportedException(node.Operator + " operator not supported by Query Builder");
            }

            // Comparison cases arrive here with value holding the SQL operator.
            if (!nopJson)
            {
                // default CRM value - no cast on numbers
                if (!(node.Right is string))
                {
                    // Example: Amount GREATERTHAN 1000 on Opportunity gives ZAMOUNT > 1000.
                    return field + " " + value + " " + NumericLiteral(node.Right);
                }
                return field + " " + value + " '" + op + "'";
            }
            else if (!(node.Right is string))
            {
                // JSON-stored numbers are cast so the comparison is numeric rather than textual;
                // example: GREATERTHAN 5 on a field row gives CAST(ZVALUE AS NUMERIC) > 5.
                return " CAST(" + field + " AS NUMERIC) " + value + " " + NumericLiteral(node.Right);
            }
            else
            {
                // json value - otherwise no proper LIKE comparison - e.g. a value of '{item}' finds '{item}' & '{items}'
                return field + " " + value + " '\"" + op + "\"'";
            }
        }

        /// <summary>
        /// Returns foreign keys present in the table that have no row whose ZKEY is the key, so a
        /// record with no rows in that table at all is not returned. Only EQUAL is accepted, and
        /// Statement calls it only for empty EQUAL tests.
        /// </summary>
        private string NullRowClause(ReferenceFilterNode node, string table, string fk)
        {
            var field = Escape(node.Left);

            if (node.Operator == "EQUAL")
            {
                var statement = $@"SELECT DISTINCT {fk}
                          FROM   {table}
                          WHERE  {fk} NOT IN (
                            SELECT DISTINCT {fk}
                            FROM {table}
                            WHERE ZKEY = '{field}')";

                return statement;
            }

            throw new InvalidOperationException("NullRowClause not valid for " + node.Operator);
        }
    }
}
