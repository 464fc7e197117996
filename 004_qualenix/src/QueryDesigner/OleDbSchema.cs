/*
 * Reads a database's structure through OLE DB into the inherited Tables and Relations collections.
 * GetSchema opens one connection and loads tables and views as column-only DataTables first, then
 * foreign-key relations, then single-column primary keys, then stored procedures with their
 * parameter lists. Relations and keys only touch tables already loaded, so this order matters. Two
 * static helpers map OleDbType values to CLR types and provider type names to OleDbType values.
 * The second helper is used when parsing Access parameter declarations.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Collections.Generic;

namespace QueryDesigner {
    class OleDbSchema : DbSchema {

        /// <summary>
        /// Picks a CLR type for each OleDbType by a direct switch. Several provider types share one
        /// CLR type: for example, VarChar, WChar and BSTR all give String. Any value not listed,
        /// such as Chapter, falls through to String.
        /// </summary>
        public static Type GetType(OleDbType oleDbType) {
            switch (oleDbType) {
                case OleDbType.Empty:
                    return typeof(Nullable);
                case OleDbType.SmallInt:
                    return typeof(Int16);
                case OleDbType.Integer:
                    return typeof(Int32);
                case OleDbType.Single:
                    return typeof(Single);
                case OleDbType.Double:
                    return typeof(Double);
                case OleDbType.Currency:
                    return typeof(Decimal);
                case OleDbType.Date:
                    return typeof(DateTime);
                case OleDbType.BSTR:
                    return typeof(String);
                case OleDbType.IDispatch:
                    return typeof(Object);
                case OleDbType.Error:
                    return typeof(Exception);
                case OleDbType.Boolean:
                    return typeof(Boolean);
                case OleDbType.Variant:
                    return typeof(Object);
                case OleDbType.IUnknown:
                    return typeof(Object);
                case OleDbType.Decimal:
                    return typeof(Decimal);
                case OleDbType.TinyInt:
                    // TinyInt is signed, so it maps to SByte, while UnsignedTinyInt maps to Byte.
                    return typeof(SByte);
                case OleDbType.UnsignedTinyInt:
                    return typeof(Byte);
                case OleDbType.UnsignedSmallInt:
                    return typeof(UInt16);
                case OleDbType.UnsignedInt:
                    return typeof(UInt32);
                case OleDbType.BigInt:
                    return typeof(Int64);
                case OleDbType.UnsignedBigInt:
                    return typeof(UInt64);
                case OleDbType.Filetime:
                    return typeof(DateTime);
                case OleDbType.Guid:
                    return typeof(Guid);
                case OleDbType.Binary:
                    return typeof(Byte[]);
                case OleDbType.Char:
                    return typeof(String);
                case OleDbType.WChar:
                    return typeof(String);
                case OleDbType.Numeric:
                    return typeof(Decimal);
                case OleDbType.DBDate:
                    return typeof(DateTime);
                case OleDbType.DBTime:
                    return typeof(TimeSpan);
                case OleDbType.DBTimeStamp:
                    return typeof(DateTime);
                case OleDbType.PropVariant:
                    return typeof(Object);
                case OleDbType.VarNumeric:
                    return typeof(Decimal);
                case OleDbType.VarChar:
                    return typeof(String);
                case OleDbType.LongVarChar:
                    return typeof(String);
                case OleDbType.VarWChar:
                    return typeof(String);
                case OleDbType.LongVarWChar:
                    return typeof(String);
                case OleDbType.VarBinary:
                    return typeof(Byte[]);
                case OleDbType.LongVarBinary:
                    return typeof(Byte[]);
                default: //OleDbType.Chapter
                    return typeof(String);
            }
        }

        /// <summary>
        /// Maps a type name to an OleDbType after lower-casing it with the current culture, so
        /// "Long" and "LONG" both give BigInt. Names that look alike can map differently: "float"
        /// gives Single, "real" gives Double and "byte" gives the signed TinyInt. Any name not
        /// listed, including "varchar", falls back to VarChar.
        /// </summary>
        public static OleDbType GetOleDbType(string typeName) {
            switch (typeName.ToLower()) {
                case "bool":
                case "boolean":
                case "bit":
                    return OleDbType.Boolean;
                case "byte":
                case "tinyint":
                    return OleDbType.TinyInt;
                case "smallint":
                case "short":
                    return OleDbType.SmallInt;
                case "integer":
                case "int":
                    return OleDbType.Integer;
                case "long":
                case "bigint":
                    return OleDbType.BigInt;
                case "currency":
                    return OleDbType.Currency;
                case "float":
                case "ieeesingle":
                    return OleDbType.Single;
                case "real":
                case "ieeedouble":
                    return OleDbType.Double;
                case "datetime":
                    return OleDbType.Date;
                case "text":
                    return OleDbType.VarChar;
                case "numeric":
                    return OleDbType.Numeric;
                case "decimal":
                    return OleDbType.Decimal;
                case "char":
                    return OleDbType.Char;
                default:
                    return OleDbType.VarChar;
            }
        }

        /// <summary>
        /// Reset runs before anything is read, and constraint enforcement is switched off before
        /// relations and keys are added. Tables and views must be loaded before GetRelations and
        /// GetConstraints, because both skip names missing from Tables.
        /// </summary>
        protected override void GetSchema() {
            Reset();
            EnforceConstraints = false;
            // The using block disposes the connection even if one of the loading steps throws
            // partway through.
            using (OleDbConnection conn = new OleDbConnection(_connString)) {
                conn.Open();
                GetTables(conn, OleDbSchemaGuid.Tables);
                GetTables(conn, OleDbSchemaGuid.Views);
                GetRelations(conn);
                GetConstraints(conn);
                GetStoredProcedures(conn);
                conn.Close();
            }
        }


        /// <summary>
        /// Runs once for the Tables rowset and once for the Views rowset. A name already in Tables
        /// is skipped, so the first rowset to list a name decides its entry.
        /// </summary>
        private void GetTables(OleDbConnection conn, Guid schema) {
            DataTable schTables = conn.GetOleDbSchemaTable(schema, null);
            foreach (DataRow dr in schTables.Rows) {
                string tableName = (string)dr[TABLE_NAME];
                if (!Tables.Contains(tableName)) {
                    //Get table type
                    string type = schema != OleDbSchemaGuid.Views ? (string)dr[TABLE_TYPE] : VIEW;
                    // Rows whose type is not TABLE, VIEW or LINK are ignored.
                    if (type != TABLE && type != VIEW && type != LINK) continue;                
                    
                    DataTable t = new DataTable(tableName);
                    t.ExtendedProperties[TABLE_TYPE] = type;
                    // Every column of the schema row is copied into ExtendedProperties after
                    // TABLE_TYPE is set. If the rowset has its own TABLE_TYPE column, that
                    // column's value replaces the one set just above.
                    foreach (DataColumn dc in schTables.Columns) {
                        t.ExtendedProperties[dc.ColumnName] = dr[dc];
                    }
                    try {
                        // FillSchema loads only column definitions, not rows, from the statement
                        // GetSelectStatement builds. If either step throws, the table is left out
                        // of Tables entirely.
                        OleDbDataAdapter da = new OleDbDataAdapter(GetSelectStatement(t), conn);
                        da.FillSchema(t, SchemaType.Mapped);
                        //The Mapped option adds any additional columns 
                        //that may be defined in the table, but are 
                        //not supplied by the select statement.
                        Tables.Add(t);
                    } catch {
                        // Don't add a table if we can't open a valid adapter!
                    }
                }
            }
        }

        /// <summary>
        /// Turns each procedure in the Procedures rowset into a DataTable. Names starting with "~"
        /// or "dt_" (in any case) are skipped, as are procedures whose schema is "sys".
        /// </summary>
        private void GetStoredProcedures(OleDbConnection conn) {
            DataTable schema = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Procedures, null);
            //Enumerate stored procedures
            foreach (DataRow dr in schema.Rows) {
                string procName = dr[PROCEDURE_NAME] as string;
                //Ignore procedures if: 
                if (procName.StartsWith("~", StringComparison.Ordinal)
                    || procName.StartsWith("dt_", StringComparison.OrdinalIgnoreCase)
                    || dr[PROCEDURE_SCHEMA] as string == "sys") {
                    continue;
                }
                //Here we need to strip out the random ;12345 on
                //stored procedure names. This is what OleDbCommand
                //is adding for some reason. I'm sure there's a 
                //method to get the true name, but this is simpler.
                int offset = procName.LastIndexOf(';');
                int temp;
                // Only a numeric suffix after the last ';' is removed. For example, "GetOrders;1"
                // becomes "GetOrders", but "a;b" is kept as it is.
                if (offset > -1 && int.TryParse(procName.Substring(offset + 1), out temp)) {
                    procName = procName.Substring(0, offset);
                }
                DataTable t = new DataTable(procName);
                List<OleDbParameter> list = new List<OleDbParameter>();
                // The list is attached to the table before it is filled. Parameters added by
                // either parser are therefore visible through ExtendedProperties.
                t.ExtendedProperties[PROCEDURE_PARAMETERS] = list;
                //Access only returns the parameter 'signature,'
                //only SQL GUIDs return parameter names as well.
                if (!conn.Provider.Contains("SQLOLEDB")) {
                    // The provider check is a case-sensitive substring test on "SQLOLEDB". Every
                    // other provider goes through the Access text parser.
                    GetAccessParameters(dr, list);
                } else {
                    // The restriction array puts the procedure name in the third position, which
                    // filters Procedure_Parameters to that one procedure.
                    DataTable pSchema = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Procedure_Parameters, new object[] { null, null, procName, null });
                    if (!GetSqlServerParameters(pSchema, list)) {
                        // A procedure whose parameter rows have no return-value row is dropped
                        // here, before its table is added.
                        continue; //next stored procedure
                    }
                }
                try {
                    // Unlike GetTables, a procedure is added even when FillSchema throws. In that
                    // case its table has no columns.
                    OleDbDataAdapter da = new OleDbDataAdapter(GetSelectStatement(t), conn);
                    da.FillSchema(t, SchemaType.Mapped);
                } catch (Exception) { };
                Tables.Add(t);
            }
        }

        /// <summary>
        /// Parses the procedure's definition text when it starts with PARAMETERS. The text from
        /// index 11 up to the first ';' is split on commas, and each piece is split at its last
        /// space into a trimmed name and a type name. For example, "[Start] DateTime, Id Long"
        /// gives "[Start]" as Date and "Id" as BigInt.
        /// </summary>
        private void GetAccessParameters(DataRow dr, List<OleDbParameter> list) {
            string paramDef = dr[PROCEDURE_DEFINITION] as string;
            if (paramDef != null && paramDef.StartsWith(PARAMETERS, StringComparison.OrdinalIgnoreCase)) {
                int offset = paramDef.IndexOf(';');
                // Requires the ';' to come after index 11, so the substring length is positive.
                if (offset > 11) {
                    string[] arrParms = paramDef.Substring(11, offset - 11).Split(',');
                    for (int i = 0; i < arrParms.Length; i++) {
                        offset = arrParms[i].LastIndexOf(' ');
                        // A piece with no space has no type part and is dropped.
                        if (offset > -1) {
                            OleDbParameter parm = new OleDbParameter();
                            parm.ParameterName = arrParms[i].Substring(0, offset).Trim();
                            parm.OleDbType = GetOleDbType(arrParms[i].Substring(offset + 1));
                            list.Add(parm);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds parameters from SQL Server Procedure_Parameters rows and drops the first
        /// character of each name. The return-value rows are not added as parameters. The method
        /// reports whether one was seen, and the caller uses that to decide whether the object is
        /// kept.
        /// </summary>
        private bool GetSqlServerParameters(DataTable dtParms, List<OleDbParameter> list) {
            bool isProc = false;
            foreach (DataRow parm in dtParms.Rows) {
                string paramName = ((string)parm[PARAMETER_NAME]).Substring(1);
                if (paramName == RETURN_VALUE || paramName == TABLE_RETURN_VALUE) {
                    isProc = true;
                } else {
                    OleDbParameter op = new OleDbParameter(paramName, (OleDbType)parm[DATA_TYPE]);
                    // A default that is not a string, including DBNull, becomes null here and is
                    // then replaced with an empty string.
                    op.Value = parm[PARAMETER_DEFAULT] as string;
                    if (op.Value == null) {
                        op.Value = string.Empty;
                    }
                    list.Add(op);
                }
            }
            return isProc;
        }

        private void GetRelations(OleDbConnection conn) {
            DataTable schFks = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Foreign_Keys, null);
            foreach (DataRow dr in schFks.Rows) {
                string PKTABLE_NAME = (string)dr[PK_TABLE_NAME];
                string FKTABLE_NAME = (string)dr[FK_TABLE_NAME];
                // Both ends must be loaded tables, and a self-reference is skipped. A key over
                // several columns has a row per column; the row of its first column (ORDINAL 1)
                // makes the relation.
                if (Tables.Contains(PKTABLE_NAME)
                    && Tables.Contains(FKTABLE_NAME)
                    && PKTABLE_NAME != FKTABLE_NAME
                    && Convert.ToInt64(dr["ORDINAL"]) == 1) {
                    // Each foreign key becomes its own relation, so a repeated name gets the
                    // relation count appended, for example "Orders_Items5".
                    string relationName = PKTABLE_NAME + "_" + FKTABLE_NAME;
                    if (Relations.Contains(relationName)) {
                        relationName += Relations.Count.ToString();
                    }
                    List<DataColumn> parentCols = new List<DataColumn>();
                    List<DataColumn> childCols = new List<DataColumn>();
                    // Rescans all foreign-key rows to gather every column of the same FK_NAME
                    // between the same two tables. Parent and child columns are therefore paired
                    // in rowset order.
                    foreach (DataRow col in schFks.Rows) {
                        if (Equals(col["FK_NAME"], dr["FK_NAME"]) && (string)col[PK_TABLE_NAME] == PKTABLE_NAME && (string)col[FK_TABLE_NAME] == FKTABLE_NAME) {
                            parentCols.Add(Tables[PKTABLE_NAME].Columns[(string)col[PK_COLUMN_NAME]]);
                            childCols.Add(Tables[FKTABLE_NAME].Columns[(string)col[FK_COLUMN_NAME]]);
                        }
                    }
                    // Passing true also creates the matching unique and foreign-key constraints
                    // for the relation.
                    Relations.Add(relationName, parentCols.ToArray(), childCols.ToArray(), true);
                }
            }
        }

        /// <summary>
        /// Applies primary keys only where a loaded table has exactly one key column. Each key row
        /// toggles its table's entry, so a table with one row keeps its column and a table with two
        /// rows is dropped.
        /// </summary>
        private void GetConstraints(OleDbConnection conn) {
            DataTable schPks = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Primary_Keys, null);
            Dictionary<string, string> tableList = new Dictionary<string, string>();

            foreach (DataRow row in schPks.Rows) {
                string tableName = row[TABLE_NAME].ToString();
                string colList = row[COLUMN_NAME].ToString();
                if (Tables.Contains(tableName)) {
                    if (tableList.ContainsKey(tableName)) {
                        tableList.Remove(tableName);
                    } else {
                        tableList[tableName] = colList;
                    }
                }
            }
            foreach (string key in tableList.Keys) {
                string colList = tableList[key];
                DataColumn dc = Tables[key].Columns[colList];
                // The key column is made unique and non-null before it becomes the table's primary
                // key.
                dc.Unique = true;
                dc.AllowDBNull = false;
                // Only Int16, Int32, Int64 and Decimal columns, which DataColumn auto-increments
                // without changing their type, are made read-only auto-increment. A setter that
                // throws is ignored, and the unique, non-null and primary-key settings still apply.
                if (dc.DataType == typeof(Int16) || dc.DataType == typeof(Int32)
                    || dc.DataType == typeof(Int64) || dc.DataType == typeof(Decimal)) {
                    try {
                        dc.AutoIncrement = true;
                        dc.ReadOnly = true;
                    } catch {
                    } //end try...catch
                } //end if
                // The primary key is always a single column, because tables with multi-column keys
                // were removed from tableList above.
                Tables[key].PrimaryKey = new DataColumn[] { dc };
            } //end foreach
        }
        /// <summary>
        /// Allows any table in the schema to be queried using the same connection settings.
        /// </summary>
        /// <param name="expression">A SELECT or FROM expression</param>
        /// <returns>DbDataAdapter</returns>
        public override DbDataAdapter getDataAdapter(string expression) {
            // The adapter is built from the stored connection string rather than GetSchema's
            // connection, which is closed and disposed once GetSchema returns.
            return new OleDbDataAdapter(expression, _connString);
        }
    }
}
