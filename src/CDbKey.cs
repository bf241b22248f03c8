/*
 * Holds the named column values that identify one database row, and turns them into SQL text for
 * WHERE, SET and VALUES clauses and into a readable string. Elements are kept in a dictionary
 * keyed by attribute name. Every clause builder walks that dictionary in its enumeration order and
 * joins each element's name with the text its GetSqlString returns for the chosen database
 * product. An identity element may only be the first one added, and it makes QueryNewKey refuse to
 * run. Otherwise QueryNewKey fills the first element from a stored procedure on SQL Server or
 * Oracle, catching every error into LastErrorMessage instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Allador.Data.Common.Properties;

namespace Allador.Data.Common
{
    public class CDbKey
    {
        //
        // Instance variables
        //
        private Dictionary<string, CDbValueBase> m_DbValueList = new Dictionary<string, CDbValueBase>();
        /// <summary>
        /// Assigned only in QueryNewKey's catch blocks and never cleared, so after a later
        /// successful call it can still hold the text of an earlier failure.
        /// </summary>
        private string m_sLastErrorMessage = string.Empty;
        /// <summary>
        /// Set by AddIdentityKeyElement or through the IsIdentity setter; Clone copies it, and
        /// QueryNewKey throws internally (and returns false) while it is true.
        /// </summary>
        private bool m_bIsIdentity = false;

        //
        // Constructors
        //
        public CDbKey()
        {
        }

        public CDbKey(CDbValueBase dbValue)
        {
            AddKeyElement(dbValue);
        }

        public CDbKey(string sAttributeName, Type type)
        {
            AddKeyElement(sAttributeName, type);
        }

        /// <summary>
        /// Builds a key whose single element is an Int32 value, with IsIdentity set to true.
        /// </summary>
        public CDbKey(string sIdentityAttributeName)
        {
            AddIdentityKeyElement(sIdentityAttributeName);
        }

        //
        // Public methods
        //
        public void AddKeyElement(CDbValueBase dbValue)
        {
            // The value's own AttributeName becomes the dictionary key, and Dictionary.Add throws
            // ArgumentException for a name already present, so a column can appear only once.
            m_DbValueList.Add(dbValue.AttributeName, dbValue);
        }

        public void AddKeyElement(string sAttributeName, Type type)
        {
            CDbValueBase dbValueBase = CDbValueFactory.CreateDbValue(sAttributeName, type);
            m_DbValueList.Add(sAttributeName, dbValueBase);
        }

        public void AddIdentityKeyElement(string sIdentityAttributeName)
        {
            CDbValueInt32 dbValue;

            // The identity element must be the first one added; later AddKeyElement calls do not
            // check IsIdentity, so more elements can still follow it.
            if (m_DbValueList.Count == 0)
            {
                IsIdentity = true;
                dbValue = new CDbValueInt32(sIdentityAttributeName);
                m_DbValueList.Add(sIdentityAttributeName, dbValue);
            }
            else
            {
                throw new ArgumentException(Resources.IDS_IDENTITY_COLUMN_COUNT_ERROR);
            }
        }
        /// <summary>
        /// Dictionary.Remove does nothing for an unknown name, and IsIdentity is left unchanged
        /// even if the identity element is removed.
        /// </summary>
        public void RemoveKeyElement(string sAttributeName)
        {
            m_DbValueList.Remove(sAttributeName);
        }

        private string GetKeyAttributes()
        {
            // Elements ID and LINE give "ID, LINE"; an empty key gives an empty string.
            string sAttributes = string.Empty;

            foreach (KeyValuePair<string, CDbValueBase> kvp in m_DbValueList)
            {
                CDbValueBase dbValue = kvp.Value;

                if (sAttributes == string.Empty)
                {
                    sAttributes = sAttributes + dbValue.AttributeName;
                }
                else
                {
                    sAttributes = sAttributes + ", " + dbValue.AttributeName;
                }
            }
            return sAttributes;
        }

        public bool ContainsAttribute(string sAttributeName)
        {
            // Exact, case-sensitive key lookup, unlike GetString and GetDbValue, which trim both
            // names before comparing.
            return m_DbValueList.ContainsKey(sAttributeName);
        }

        //
        // SQL syntax-aware methods
        //
        public string GetSqlWhereClause(CDbObjectFactory.DatabaseProduct dbProduct)
        {
            // Joins name = value pairs with AND, for example "ID = 5 AND LINE = 2" when
            // GetSqlString renders those numbers plainly; an empty key returns an empty string.
            string sWhere = string.Empty;

            foreach (KeyValuePair<string, CDbValueBase> kvp in m_DbValueList)
            {
                CDbValueBase dbValue = kvp.Value;

                if (sWhere == string.Empty)
                {
                    sWhere = sWhere + dbValue.AttributeName + " = " + dbValue.GetSqlString(dbProduct);
                }
                else
                {
                    sWhere = sWhere + " AND " + dbValue.AttributeName + " = " + dbValue.GetSqlString(dbProduct);
                }
            }
            return sWhere;
        }

        public string GetSqlWhereClause(string sTableName, CDbObjectFactory.DatabaseProduct dbProduct)
        {
            string sWhere = string.Empty;

            foreach (KeyValuePair<string, CDbValueBase> kvp in m_DbValueList)
            {
                CDbValueBase dbValue = kvp.Value;
                // Names that already contain a dot are kept as they are, so with table ORDERS the
                // name ID becomes ORDERS.ID while O.ID stays O.ID.
                string sQualifiedName = dbValue.AttributeName.Contains(".") ? dbValue.AttributeName : sTableName + "." + dbValue.AttributeName;

                if (sWhere == string.Empty)
                {
                    sWhere = sWhere + sQualifiedName + " = " + dbValue.GetSqlString(dbProduct);
                }
                else
                {
                    sWhere = sWhere + " AND " + sQualifiedName + " = " + dbValue.GetSqlString(dbProduct);
                }
            }
            return sWhere;
        }

        public string GetSqlUpdateClause(CDbObjectFactory.DatabaseProduct dbProduct)
        {
            // The same pairs as the unqualified WHERE clause but joined with commas, as in a SET
            // list, so the key columns themselves are assigned.
            string sUpdate = string.Empty;

            foreach (KeyValuePair<string, CDbValueBase> kvp in m_DbValueList)
            {
                CDbValueBase dbValue = kvp.Value;

                if (sUpdate == string.Empty)
                {
                    sUpdate = sUpdate + dbValue.AttributeName + " = " + dbValue.GetSqlString(dbProduct);
                }
                else
                {
                    sUpdate = sUpdate + ", " + dbValue.AttributeName + " = " + dbValue.GetSqlString(dbProduct);
                }
            }
            return sUpdate;
        }

        public string GetSqlInsertClause(CDbObjectFactory.DatabaseProduct dbProduct)
        {
            // Emits only the values, comma-separated, in the same dictionary order KeyAttributes
            // uses for the names, so the two strings line up position by position.
            string sInsert = string.Empty;

            foreach (KeyValuePair<string, CDbValueBase> kvp in m_DbValueList)
            {
                CDbValueBase dbValue = kvp.Value;

                if (sInsert == string.Empty)
                {
                    sInsert = sInsert + dbValue.GetSqlString(dbProduct);
                }
                else
                {
                    sInsert = sInsert + ", " + dbValue.GetSqlString(dbProduct);
                }
            }
            return sInsert;
        }

        public override string ToString()
        {
            // Uses each value's GetString text rather than its SQL form, giving for example "ID =
            // 5, LINE = 2".
            string sValue = string.Empty;

            foreach (KeyValuePair<string, CDbValueBase> kvp in m_DbValueList)
            {
                CDbValueBase dbValue = kvp.Value;

                if (sValue == string.Empty)
                {
                    sValue = sValue + dbValue.AttributeName + " = " + dbValue.GetString();
                }
                else
                {
                    sValue = sValue + ", " + dbValue.AttributeName + " = " + dbValue.GetString();
                }
            }
            return sValue;
        }

        public string GetString(string sAttributeName)
        {
            foreach (KeyValuePair<string, CDbValueBase> kvp in m_DbValueList)
            {
                CDbValueBase dbValue = kvp.Value;

                // Both names are trimmed, so a lookup for " ID" finds an element stored as "ID".
                if (dbValue.AttributeName.Trim() == sAttributeName.Trim())
                {
                    return dbValue.GetString();
                }
            }
            // Reached only when no element matched; the requested name is appended to the message.
            throw new ArgumentException(Resources.IDS_INVALID_ATTRIBUTE_NAME + ": " + sAttributeName);
        }

        public CDbValueBase GetDbValue(string sAttributeName)
        {
            foreach (KeyValuePair<string, CDbValueBase> kvp in m_DbValueList)
            {
                CDbValueBase dbValue = kvp.Value;

                if (dbValue.AttributeName.Trim() == sAttributeName.Trim())
                {
                    return dbValue;
                }
            }
            throw new ArgumentException(Resources.IDS_INVALID_ATTRIBUTE_NAME + ": " + sAttributeName);
        }

        public CDbValueBase GetDbValue(int iIndex)
        {
            List<CDbValueBase> list = GetDbValuesAsList();

            // The index follows GetDbValuesAsList order; an index at or past Count raises
            // ArgumentException with the index appended.
            if (iIndex < list.Count)
            {
                return list[iIndex];
            }
            throw new ArgumentException(Resources.IDS_ARGUMENT_OUT_OF_RANGE + ": " + iIndex);
        }

        public bool QueryNewKey(string sSequenceName, CDbObjectFactory dbObjectFactory)
        {
            // Becomes true only when a supported database filled the first element. Every
            // exception inside is caught and turned into false plus LastErrorMessage, including
            // the identity check and the index error an empty key raises at dbValueList[0].
            bool bRetVal = false;
            // Declared outside the try so the DbException handler can put the procedure name into
            // the stored message and the trace.
            string sCommand = string.Empty;

            try
            {
                if (IsIdentity)
                {
                    throw new InvalidOperationException(Resources.IDS_IDENTITY_INVALID_OPERATION);
                }

                List<CDbValueBase> dbValueList = GetDbValuesAsList();
                // Only the first element receives the new number; any further elements of a
                // multi-column key are left as they were.
                CDbValueBase dbValueBase = dbValueList[0];

                // An exact type match, so a class derived from CDbValueInt32 takes the
                // unsupported-type branch.
                if (dbValueBase.GetType() == typeof(CDbValueInt32))
                {
                    // Both supported products call the same procedure and differ only in parameter
                    // naming: @-prefixed names on SQL Server, p_-prefixed names on Oracle. For any
                    // other product neither branch runs, so the method returns false without
                    // setting LastErrorMessage.
                    if (dbObjectFactory.Database == CDbObjectFactory.DatabaseProduct.eSqlServer)
                    {
                        sCommand = "sp_sequence_nextval";

                        DbCommand commandGetNextValue = dbObjectFactory.CreateCommand(sCommand);

                        commandGetNextValue.CommandType = CommandType.StoredProcedure;

                        DbParameter parameterSequenceName = dbObjectFactory.CreateParameter();

                        parameterSequenceName.ParameterName = "@sequence_name";
                        parameterSequenceName.Direction = ParameterDirection.Input;
                        parameterSequenceName.DbType = DbType.String;
                        parameterSequenceName.Value = sSequenceName;

                        DbParameter parameterNextValue = dbObjectFactory.CreateParameter();

                        parameterNextValue.ParameterName = "@next_value";
                        parameterNextValue.Direction = ParameterDirection.Output;
                        parameterNextValue.DbType = DbType.Int32;

                        commandGetNextValue.Parameters.Add(parameterSequenceName);
                        commandGetNextValue.Parameters.Add(parameterNextValue);
                        // The method opens the command's connection itself and closes it in the
                        // finally block, so a failing ExecuteNonQuery does not leave it open.
                        commandGetNextValue.Connection.Open();

                        try
                        {
                            commandGetNextValue.ExecuteNonQuery();
                        }
                        finally
                        {
                            commandGetNextValue.Connection.Close();
                        }

                        // The output parameter is read after the connection is closed, and its
                        // object is stored in Value as returned.
                        dbValueBase.Value = parameterNextValue.Value;
                        bRetVal = true;
                    }
                    else if (dbObjectFactory.Database == CDbObjectFactory.DatabaseProduct.eOracle)
                    {
                        sCommand = "sp_sequence_nextval";

                        DbCommand commandGetNextValue = dbObjectFactory.CreateCommand(sCommand);

                        commandGetNextValue.CommandType = CommandType.StoredProcedure;

                        DbParameter parameterSequenceName = dbObjectFactory.CreateParameter();

                        parameterSequenceName.ParameterName = "p_sequence_name";
                        parameterSequenceName.Direction = ParameterDirection.Input;
                        parameterSequenceName.DbType = DbType.String;
                        parameterSequenceName.Value = sSequenceName;

                        DbParameter parameterNextValue = dbObjectFactory.CreateParameter();

                        parameterNextValue.ParameterName = "p_next_value";
                        parameterNextValue.Direction = ParameterDirection.Output;
                        parameterNextValue.DbType = DbType.Int32;

                        commandGetNextValue.Parameters.Add(parameterSequenceName);
                        commandGetNextValue.Parameters.Add(parameterNextValue);
                        commandGetNextValue.Connection.Open();

                        try
                        {
                            commandGetNextValue.ExecuteNonQuery();
                        }
                        finally
                        {
                            commandGetNextValue.Connection.Close();
                        }

                        dbValueBase.Value = parameterNextValue.Value;
                        bRetVal = true;
                    }
                }
                else
                {
                    throw new ArgumentException(String.Format(Resources.IDS_UNSUPPORTED_DATA_TYPE, dbValueBase.GetType().ToString()));
                }
            }
            catch (DbException db)
            {
                // DbException is caught before the general Exception so the message can add the
                // failing call on a new line, for example the provider text followed by
                // "sp_sequence_nextval(ORDER_SEQ)".
                m_sLastErrorMessage = db.Message + "\r\n" + sCommand + "(" + sSequenceName + ")";
                Allador.Diagnostics.CTrace.TraceException(db.StackTrace, db.Message, sCommand + "(" + sSequenceName + ")");
            }
            catch (Exception ex)
            {
                m_sLastErrorMessage = ex.Message;
                Allador.Diagnostics.CTrace.TraceException(ex.StackTrace, ex.Message, string.Empty);
            }
            return bRetVal;
        }

        public bool ValueEquals(CDbKey other)
        {
            // Elements are compared by position, not by name, so with equal counts, {ID = 5} and
            // {CUSTOMER_ID = 5} are equal whenever their elements' ValueEquals accepts them.
            bool result = true;

            if (other == null)
            {
                return false;
            }

            if (this.m_DbValueList.Count != other.m_DbValueList.Count)
            {
                return false;
            }

            //
            // Note: The keys of the Dictionary do NOT play into the equality operation because we are implementing POCOs and
            //       we are not concerned with joins, only the values, so if the list has the same number of elements, the
            //       same column values are all that we care about.
            //
            List<CDbValueBase> dbValueList1 = GetDbValuesAsList();
            List<CDbValueBase> dbValueList2 = other.GetDbValuesAsList();

            for (int i = 0; i < dbValueList1.Count; i++)
            {
                // The && short-circuits, so after the first mismatch the remaining element
                // comparisons are skipped and result stays false.
                result = result && dbValueList1[i].ValueEquals(dbValueList2[i]);
            }

            return result;
        }

        public virtual object Clone()
        {
            // Each element goes through its own Clone, so changing values in the copy leaves this
            // key untouched; LastErrorMessage is not copied.
            CDbKey key = new CDbKey();

            foreach (KeyValuePair<string, CDbValueBase> kvp in m_DbValueList)
            {
                CDbValueBase dbValue = kvp.Value;

                key.AddKeyElement(dbValue.Clone() as CDbValueBase);
            }
            // Set after the elements are added, because AddKeyElement never sets the flag.
            key.IsIdentity = this.IsIdentity;

            return key;
        }
        
        public List<CDbValueBase> GetDbValuesAsList()
        {
            // A new list on each call, so adding to or removing from it does not change the key,
            // but the elements themselves are shared with it.
            List<CDbValueBase> list = new List<CDbValueBase>();

            foreach (KeyValuePair<string, CDbValueBase> kvp in m_DbValueList)
            {
                list.Add(kvp.Value);
            }
            return list;
        }


        /// <summary>
        /// Keeps every element and name and clears only each element's value, so the key can be
        /// filled again with the same columns; IsIdentity is unchanged.
        /// </summary>
        public void ClearValues()
        {
            foreach (KeyValuePair<string, CDbValueBase> kvp in m_DbValueList)
            {
                CDbValueBase dbValue = kvp.Value;

                dbValue.ClearValue();
            }
        }

        //
        // Properites
        //
        public string KeyAttributes
        {
            get { return GetKeyAttributes(); }
        }

        /// <summary>
        /// Returns the live dictionary, so callers can add or remove elements directly, outside the
        /// ordering rule that AddIdentityKeyElement keeps.
        /// </summary>
        public Dictionary<string, CDbValueBase> DbValues 
        {
            get { return m_DbValueList; }
        }

        public string LastErrorMessage
        {
            get { return m_sLastErrorMessage; }
        }

        public bool IsIdentity
        {
            get { return m_bIsIdentity; }
            set { m_bIsIdentity = value; }
        }

        public bool IsNull
        {
            get
            {
                // Becomes true if any element is null, and an empty key reports false; |=
                // evaluates every element's IsNull even after the first true.
                bool bIsNull = false;

                foreach (KeyValuePair<string, CDbValueBase> kvp in m_DbValueList)
                {
                    bIsNull |= kvp.Value.IsNull;
                }
                return bIsNull;
            }
        }
    }
}
