/*
 * Holds one table row as a dictionary of data values plus a CDbKey, builds SELECT, INSERT, UPDATE
 * and DELETE text from them, and runs it through CDbObjectFactory. A caller sets DbObjectFactory
 * and TableName, adds key and data elements, and then calls SelectDb, InsertDb, UpdateDb or
 * DeleteDb, each either on a new connection from the factory or on a supplied transaction's
 * connection. Optional optimistic locking marks a date and a user attribute: UPDATE stamps them,
 * and IsLocked compares the stored date with the loaded one. Except for IsLocked, database
 * failures are traced and surface as a false result.
 */
using Allador.Diagnostics;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using Properties = Allador.Data.Common.Properties;

 namespace Allador.Data.Common {

    /// <summary>
    /// The row is identified only through m_DbKey: SELECT, UPDATE, DELETE and the lock check all
    /// use its WHERE clause, while m_DbValueList supplies the columns read or written.
    /// </summary>
    public class CDbRow {
        #region Private Members

        /// <summary>
        /// Data elements, never key elements, keyed by AttributeName. The name-based AddDataElement
        /// overloads store it lowercased, and the lookup methods lowercase their argument first.
        /// Adding a name twice throws ArgumentException from Dictionary.Add.
        /// </summary>
        private Dictionary<String, CDbValueBase> m_DbValueList = new Dictionary<String, CDbValueBase>();
        /// <summary>
        /// Supplies commands, connections, the product type and the user name; while it is null,
        /// the database methods trace a NullReferenceException and return false.
        /// </summary>
        private CDbObjectFactory m_DbObjectFactory;
        private String m_sTableName;
        private CDbKey m_DbKey;
        /// <summary>
        /// Set by EnableOptimisticLocking; it makes GetAttributeClause overwrite the date and user
        /// attributes and makes IsLocked query the database.
        /// </summary>
        private Boolean m_bOptimisticLocking;
        private String m_sUserAttribute;
        private String m_sDateAttribute;
        /// <summary>
        /// When non-empty, written into the user attribute on UPDATE in place of the factory's
        /// Username.
        /// </summary>
        private String m_sFixedUserName;

        #endregion

        #region Public Interface

        #region Constructors
        /// <summary>
        /// Leaves TableName, DbObjectFactory and FixedUserName null; the statement builders read
        /// TableName and DbObjectFactory.Database, so both must be set first.
        /// </summary>
        public CDbRow() {
            m_DbKey = new CDbKey();
            m_bOptimisticLocking = false;
            m_sUserAttribute = String.Empty;
            m_sDateAttribute = String.Empty;
        }
        #endregion

        // public setters / getters
        #region Setters / Getters
        public CDbKey DbKey {
            get {
                return m_DbKey;
            }
            set {
                m_DbKey = value;
            }
        }

        /// <summary>
        /// Returns the field's own dictionary, so entries changed through it change the generated
        /// statements.
        /// </summary>
        public Dictionary<String, CDbValueBase> DbValues {
            get {
                return m_DbValueList;
            }            
        }
      

        public CDbObjectFactory DbObjectFactory {
            get {
                return m_DbObjectFactory;
            }
            set {
                m_DbObjectFactory = value;
            }
        }

        public String TableName {
            get {
                return m_sTableName;
            }
            set {
                m_sTableName = value;
            }
        }

        public String KeyAttributes {
            get {
                return GetKeyAttributes();
            }
        }

        /// <summary>
        /// Lists every data attribute, null values included, separated by commas.
        /// </summary>
        public String DataAttributes {
            get {
                return GetDataAttributes(false);
            }
        }

        public String FixedUserName {
            get {
                return m_sFixedUserName;
            }
            set {
                m_sFixedUserName = value;
            }
        }
        #endregion

        #region Public methods for construction phase

        /// <summary>
        /// Keys the element by dbValue.AttributeName exactly as given; the lookups lowercase their
        /// argument, so a mixed-case name added here is not found by GetDbValue or SetDbValue.
        /// </summary>
        public void AddDataElement(CDbValueBase dbValue) {
            m_DbValueList.Add(dbValue.AttributeName, dbValue);
        }

        /// <summary>
        /// Creates a typed element through CDbValueFactory under the lowercased name and returns
        /// it, so the caller can configure it further.
        /// </summary>
        public CDbValueBase AddDataElement(String sAttributeName, Type type, Boolean bNullable) {
            CDbValueBase dbValue = CDbValueFactory.CreateDbValue(sAttributeName.ToLower(), type);
            dbValue.Nullable = bNullable;
            m_DbValueList.Add(dbValue.AttributeName, dbValue);

            return dbValue;
        }

        public CDbValueBase AddDataElement(String sAttributeName, Type type, Boolean bNullable, Object value) {
            CDbValueBase dbValue = CDbValueFactory.CreateDbValue(sAttributeName.ToLower(), type);
            dbValue.Nullable = bNullable;
            dbValue.Value = value;
            m_DbValueList.Add(dbValue.AttributeName, dbValue);

            return dbValue;
        }
        // Adding key elements
        public CDbValueBase AddKeyElement(CDbValueBase dbValue) {
            m_DbKey.AddKeyElement(dbValue);
            return dbValue;
        }

        /// <summary>
        /// Key elements live in m_DbKey, not in m_DbValueList, so SetDbValue cannot reach them; set
        /// their Value through the returned object.
        /// </summary>
        public CDbValueBase AddKeyElement(String sAttributeName, Type type) {
            CDbValueBase dbValue = CDbValueFactory.CreateDbValue(sAttributeName.ToLower(), type);
            m_DbKey.AddKeyElement(dbValue);

            return dbValue;
        }

        public CDbValueBase AddKeyElement(String sAttributeName, Type type, Object value) {
            CDbValueBase dbValue = CDbValueFactory.CreateDbValue(sAttributeName.ToLower(), type);
            dbValue.Value = value;
            m_DbKey.AddKeyElement(dbValue);

            return dbValue;
        }

        // Identity Keys need no type and/or value - these will be filled out later upon insert
        public CDbValueBase AddIdentityKeyElement(String sIdentityAttributeName) {
            // Returns the key element at index 0, the one InsertDb later fills with the generated
            // identity value.
            m_DbKey.AddIdentityKeyElement(sIdentityAttributeName);
            return m_DbKey.GetDbValue(0);
        }

        /// <summary>
        /// The name is used as given, not lowercased; a name that is not present is ignored.
        /// </summary>
        public void RemoveDataElement(String sAttributeName) {
            m_DbValueList.Remove(sAttributeName);
        }

        public void RemoveKeyElement(String sAttributeName) {
            m_DbKey.RemoveKeyElement(sAttributeName);
        }
        #endregion

        #region Protected methods for Get Attribute Helpers
        /// <summary>
        /// Joins attribute names in dictionary order; with bSkipNulls, elements whose IsNull is
        /// true are left out. Example: a=1, b=null, c=2 gives 'a, b, c', or 'a, c' when skipping.
        /// GetSqlInsertClause walks the same dictionary with the same rule, so INSERT columns and
        /// values line up.
        /// </summary>
        protected String GetDataAttributes(Boolean bSkipNulls) {
            String sDatas = String.Empty;

            foreach (KeyValuePair<String, CDbValueBase> kvp in m_DbValueList) {
                CDbValueBase dbValue = kvp.Value;

                if (!(dbValue.IsNull && bSkipNulls)) {
                    if (sDatas == String.Empty)
                        sDatas += dbValue.AttributeName;
                    else
                        sDatas += ", " + dbValue.AttributeName;
                }
            }

            return sDatas;
        }

        protected String GetKeyAttributes() {
            return m_DbKey.KeyAttributes;
        }
        #endregion

        #region Public methods for GetString, ContainsAttribute and GetDbValue
        /// <summary>
        /// Exact-case lookup, first among the data elements and then in the key; callers pass
        /// lowercase names.
        /// </summary>
        public Boolean ContainsAttribute(String sAttributeName) {
            Boolean bContains = false;

            if (m_DbValueList.ContainsKey(sAttributeName))
                bContains = true;
            else // Its possible the attribute is a key instead
                bContains = m_DbKey.ContainsAttribute(sAttributeName);

            return bContains;
        }

        /// <summary>
        /// A data element wins over a key element of the same name.
        /// </summary>
        public String GetString(String sAttributeName) {
            sAttributeName = sAttributeName.ToLower();
            if (m_DbValueList.ContainsKey(sAttributeName)) {
                return m_DbValueList[sAttributeName].GetString();
            }
            return m_DbKey.GetString(sAttributeName);
        }

        public CDbValueBase GetDbValue(String sAttributeName) {
            sAttributeName = sAttributeName.ToLower();
            if (m_DbValueList.ContainsKey(sAttributeName)) {
                return m_DbValueList[sAttributeName];
            }
            return m_DbKey.GetDbValue(sAttributeName);
        }

        /// <summary>
        /// Returns null when the name is not a data element, even if the key has it.
        /// </summary>
        public CDbValueBase GetDbValueNoKey(String sAttributeName) {
            sAttributeName = sAttributeName.ToLower();
            if (m_DbValueList.ContainsKey(sAttributeName)) {
                return m_DbValueList[sAttributeName];
            }
            // Does not look in the Key 
            return null;
        }

        /// <summary>
        /// Only data elements can be set; a key name or unknown name throws ArgumentException with
        /// the lowercased name appended.
        /// </summary>
        public void SetDbValue(String sAttributeName, Object value) {
            sAttributeName = sAttributeName.ToLower();
            if (m_DbValueList.ContainsKey(sAttributeName))
                m_DbValueList[sAttributeName].Value = value;
            else
                throw new ArgumentException(Properties.Resources.IDS_INVALID_ATTRIBUTE_NAME + ": " + sAttributeName);
        }
        #endregion

        #region Select Methods
        /// <summary>
        /// Reads every data attribute, nulls included, for the row matched by the key's WHERE
        /// clause.
        /// </summary>
        public String GetSelectStatement() {
            return String.Format("SELECT {0} FROM {1} WHERE {2}", GetDataAttributes(false), TableName, m_DbKey.GetSqlWhereClause(TableName, DbObjectFactory.Database));
        }

        /// <summary>
        /// Runs the SELECT on a new connection from the factory and copies each returned column
        /// into the element of that name. Returns true only when exactly one row comes back; no row
        /// leaves the values untouched and gives false.
        /// </summary>
        public Boolean SelectDb() {
            Boolean bSuccess = false;
            DbCommand dbCommand = null;
            DbDataReader dbDataReader = null;
            String sQuery = String.Empty;

            try {
                if (m_DbObjectFactory != null) {
                    sQuery = GetSelectStatement();

                    dbCommand = m_DbObjectFactory.CreateCommand(sQuery);

                    dbCommand.Connection.Open();

                    dbDataReader = dbCommand.ExecuteReader();

                    if ((dbDataReader != null) && dbDataReader.Read()) {
                        for (int i = 0; i < dbDataReader.FieldCount; ++i) {
                            // The lookup uses the column name the provider reports, lowercased by
                            // GetDbValue, so it matches whatever case the database returns names
                            // in.
                            GetDbValue(dbDataReader.GetName(i)).Value = dbDataReader.GetValue(i);
                        }

                        // A second row throws inside the try, so the result is false, but the
                        // values of the first row have already been assigned.
                        if (dbDataReader.Read()) {
                            throw new ArgumentOutOfRangeException(Properties.Resources.IDS_RESULTSET_SIZE_ERROR);
                        } else {
                            bSuccess = true;
                        }
                    }
                } else {
                    throw new NullReferenceException(Properties.Resources.IDS_DBOBJECTFACTORY_IS_NULL);
                }
            } catch (DbException e) {
                CTrace.TraceException(e.StackTrace, e.Message, sQuery);
            } catch (Exception ex) {
                CTrace.TraceException(ex.StackTrace, ex.Message, String.Empty);
            } finally {
                if ((dbDataReader != null) && (dbDataReader.IsClosed == false)) {
                    dbDataReader.Close();
                }

                if ((dbCommand != null) && (dbCommand.Connection != null)) {
                    dbCommand.Connection.Close();
                }
            }

            return bSuccess;
        }

        /// <summary>
        /// Same as SelectDb, but the command runs on the transaction's connection and is enlisted
        /// in it; that connection is neither opened nor closed here. A null dbTransaction is traced
        /// and gives false.
        /// </summary>
        public Boolean SelectDb(DbTransaction dbTransaction) {
            Boolean bSuccess = false;
            DbDataReader dbDataReader = null;
            String sQuery = String.Empty;

            try {
                if (m_DbObjectFactory != null) {
                    sQuery = GetSelectStatement();

                    // The command comes from the transaction's connection, not from the factory,
                    // so no separate connection is created.
                    DbCommand dbCommand = dbTransaction.Connection.CreateCommand();

                    dbCommand.CommandText = sQuery;

                    dbCommand.Transaction = dbTransaction;

                    dbDataReader = dbCommand.ExecuteReader();

                    if ((dbDataReader != null) && dbDataReader.Read()) {
                        for (int i = 0; i < dbDataReader.FieldCount; ++i) {
                            GetDbValue(dbDataReader.GetName(i)).Value = dbDataReader.GetValue(i);
                        }

                        if (dbDataReader.Read()) {
                            throw new ArgumentOutOfRangeException(Properties.Resources.IDS_RESULTSET_SIZE_ERROR);
                        } else {
                            bSuccess = true;
                        }
                    }

                    // Closing the reader here frees the transaction's connection for its next
                    // command; the finally block closes it only when an exception skipped this
                    // line.
                    if (dbDataReader != null)
                        dbDataReader.Close();
                } else {
                    throw new NullReferenceException(Properties.Resources.IDS_DBOBJECTFACTORY_IS_NULL);
                }
            } catch (DbException e) {
                CTrace.TraceException(e.StackTrace, e.Message, sQuery);
            } catch (Exception ex) {
                CTrace.TraceException(ex.StackTrace, ex.Message, String.Empty);
            } finally {
                if ((dbDataReader != null) && (dbDataReader.IsClosed == false)) {
                    dbDataReader.Close();
                }
            }

            return bSuccess;
        }
        #endregion

        #region Methods for setting/resetting optimistic locking
        /// <summary>
        /// Makes sure the date attribute exists as a nullable DateTime data element, since IsLocked
        /// reads it and UPDATE writes it, and sets eShortDateTimeExact on it in both branches. The
        /// user attribute is not added; it is stamped on UPDATE only if it is already a data
        /// element.
        /// </summary>
        public void EnableOptimisticLocking(String sUserAttribute, String sDateAttribute) {
            if (!ContainsAttribute(sDateAttribute.ToLower()))
            {
                CDbValueDateTime dbValue = (CDbValueDateTime)AddDataElement(sDateAttribute, typeof(DateTime), true);
                dbValue.DateTimeFormat = CDbValueDateTime.DtFormat.eShortDateTimeExact;
            }
            else
            {
                // GetDbValue may return a key element of that name; an element that is not a
                // CDbValueDateTime makes this cast throw to the caller.
                CDbValueDateTime dbValue = (CDbValueDateTime)GetDbValue(sDateAttribute);
                dbValue.DateTimeFormat = CDbValueDateTime.DtFormat.eShortDateTimeExact;
            }
                

            m_bOptimisticLocking = true;
            // Stored lowercased, as the names of the elements they are compared with.
            m_sUserAttribute = sUserAttribute.ToLower();
            m_sDateAttribute = sDateAttribute.ToLower();
        }

        /// <summary>
        /// Also stores a fixed name that UPDATE writes into the user attribute in place of the
        /// connection's Username.
        /// </summary>
        public void EnableOptimisticLocking(String sUserAttribute, String sDateAttribute, String sFixedUserName) {
            EnableOptimisticLocking(sUserAttribute, sDateAttribute);
            m_sFixedUserName = sFixedUserName;
        }

        /// <summary>
        /// Turns off the special handling in GetAttributeClause and IsLocked; the date element
        /// added by EnableOptimisticLocking stays in the row and is written like any other value.
        /// </summary>
        public void DisableOptimisticLocking() {
            m_bOptimisticLocking = false;
            m_sUserAttribute = String.Empty;
            m_sDateAttribute = String.Empty;
        }

        public Boolean IsLocked() {
            return IsLocked(null);
        }

        /// <summary>
        /// True when the stored row's date attribute is later than the value held here, meaning
        /// another writer updated it after it was read. Example: loaded 10:00, stored 10:05 gives a
        /// count of 1 and true. With locking off it returns false without a query. Having no catch,
        /// it passes errors to the caller.
        /// </summary>
        public Boolean IsLocked(DbTransaction dbTransaction) {
            Boolean bLocked = false;

            if (m_bOptimisticLocking == true) {
                CDbValueDateTime dateTimeVal = (CDbValueDateTime)GetDbValue(m_sDateAttribute);
                String sQuery = String.Format("SELECT COUNT(*) FROM {0} WHERE {1} AND {2} > {3}", m_sTableName, m_DbKey.GetSqlWhereClause(TableName, DbObjectFactory.Database), m_sDateAttribute, dateTimeVal.GetSqlString(m_DbObjectFactory.Database));
                DbCommand dbCommand = m_DbObjectFactory.CreateCommand(sQuery);

                // With a transaction the command moves to its connection and is enlisted; the
                // factory's own connection is then never opened.
                if (dbTransaction != null) {
                    dbCommand.Connection = dbTransaction.Connection;
                    dbCommand.Transaction = dbTransaction;
                } else {
                    dbCommand.Connection.Open();
                }

                Object oExists;
                try {
                    oExists = dbCommand.ExecuteScalar();
                } finally {
                    // The connection opened here is closed even when ExecuteScalar throws.
                    if (dbTransaction == null) {
                        dbCommand.Connection.Close();
                    }
                }

                bLocked = (Convert.ToInt32(oExists) > 0);
            }

            return bLocked;
        }
        #endregion

        #region Update Methods
        /// <summary>
        /// Builds 'name = value' for one UPDATE column. With locking on, the date attribute gets
        /// the product's current-timestamp keyword, so the server stamps the change; the user
        /// attribute gets FixedUserName when non-empty, else the factory's Username; everything
        /// else uses the element's own SQL text. The fixed-name test must come before the general
        /// user test, or it would never be reached.
        /// </summary>
        protected String GetAttributeClause(CDbValueBase dbValue) {
            String nameValue = String.Empty;

            if (m_bOptimisticLocking && (dbValue.AttributeName == m_sDateAttribute))
                nameValue = dbValue.AttributeName + " = " + CDbObjectFactory.GetDbKeyword(CDbObjectFactory.DbKeyword.eCurrentTimestamp, DbObjectFactory.Database);
            else if (m_bOptimisticLocking && (dbValue.AttributeName == m_sUserAttribute) && !String.IsNullOrEmpty(m_sFixedUserName))
                nameValue = dbValue.AttributeName + " = " + CDbHelper.ToSqlString(DbObjectFactory, m_sFixedUserName);
            else if (m_bOptimisticLocking && (dbValue.AttributeName == m_sUserAttribute))
                nameValue = dbValue.AttributeName + " = " + CDbHelper.ToSqlString(DbObjectFactory, DbObjectFactory.Username);
            else
                nameValue = dbValue.AttributeName + " = " + dbValue.GetSqlString(DbObjectFactory.Database);

            return nameValue;
        }

        protected String GetSqlUpdateClause() {
            String sClause = String.Empty;
            // Every data element is written, null ones included; key elements never appear, so an
            // UPDATE cannot change the key.
            foreach (KeyValuePair<String, CDbValueBase> kvp in m_DbValueList) {
                CDbValueBase dbValue = kvp.Value;
                if (sClause == String.Empty)
                    sClause += GetAttributeClause(dbValue);
                else
                    sClause += ", " + GetAttributeClause(dbValue);
            }

            return sClause;
        }

        /// <summary>
        /// UpdateDb does not call IsLocked; a caller that wants the optimistic check runs it first.
        /// </summary>
        public String GetUpdateStatement() {
            return String.Format("UPDATE {0} SET {1} WHERE {2}", TableName, GetSqlUpdateClause(), m_DbKey.GetSqlWhereClause(TableName, DbObjectFactory.Database));
        }

        public Boolean UpdateDb() {
            return UpdateDb(null);
        }

        /// <summary>
        /// Runs the UPDATE on a new connection, or on dbTransaction's connection inside that
        /// transaction. True means the statement ran without an exception; the affected-row count
        /// is not read, so a key matching no row still gives true.
        /// </summary>
        public Boolean UpdateDb(DbTransaction dbTransaction) {
            Boolean bSuccess = false;
            String sQuery = String.Empty;
            DbCommand dbCommand = null;

            try {
                if (m_DbObjectFactory != null) {
                    sQuery = GetUpdateStatement();

                    dbCommand = m_DbObjectFactory.CreateCommand(sQuery);

                    if (dbTransaction != null) {
                        dbCommand.Connection = dbTransaction.Connection;
                        dbCommand.Transaction = dbTransaction;
                    } else {
                        dbCommand.Connection.Open();
                    }

                    dbCommand.ExecuteNonQuery();

                    bSuccess = true;
                } else {
                    throw new NullReferenceException(Properties.Resources.IDS_DBOBJECTFACTORY_IS_NULL);
                }
            } catch (DbException e) {
                CTrace.TraceException(e.StackTrace, e.Message, sQuery);
            } catch (Exception ex) {
                CTrace.TraceException(ex.StackTrace, ex.Message, String.Empty);
            } finally {
                // Only a connection opened here is closed, also after a failed statement.
                if ((dbTransaction == null) && (dbCommand != null) && (dbCommand.Connection != null)) {
                    dbCommand.Connection.Close();
                }
            }

            return bSuccess;
        }
        #endregion

        #region Insert Methods
        /// <summary>
        /// Renders values in the same order and with the same null rule as GetDataAttributes,
        /// giving the VALUES list for its column list.
        /// </summary>
        protected String GetSqlInsertClause(CDbObjectFactory.DatabaseProduct dbProduct, Boolean bSkipNulls) {
            String sClause = String.Empty;
            foreach (KeyValuePair<String, CDbValueBase> kvp in m_DbValueList) {
                CDbValueBase dbValue = kvp.Value;

                if (!(dbValue.IsNull && bSkipNulls)) {
                    if (sClause == String.Empty)
                        sClause += dbValue.GetSqlString(dbProduct);
                    else
                        sClause += ", " + dbValue.GetSqlString(dbProduct);
                }
            }

            return sClause;
        }

        /// <summary>
        /// An identity key is left out of both lists and '; SELECT SCOPE_IDENTITY()' is appended,
        /// so the same batch returns the new value. Otherwise key columns come first, then non-null
        /// data columns. Example with key id and data name and a null note: 'INSERT INTO t (id,
        /// name) VALUES (&lt;id&gt;, &lt;name&gt;)'; with an identity key: 'INSERT INTO t (name)
        /// VALUES (&lt;name&gt;); SELECT SCOPE_IDENTITY()'.
        /// </summary>
        public String GetInsertStatement() {
            String sQuery = String.Empty;
            String sAttributeClause = m_DbKey.IsIdentity ? String.Empty : m_DbKey.KeyAttributes;

            if (sAttributeClause != String.Empty) {
                String sData = GetDataAttributes(true);
                // The length check avoids a trailing comma when every data value is null.
                if (sData.Length > 0) {
                    sAttributeClause = sAttributeClause + ", " + sData;
                }
            } else {
                sAttributeClause = GetDataAttributes(true);
            }

            String sValuesClause = m_DbKey.IsIdentity ? String.Empty : m_DbKey.GetSqlInsertClause(DbObjectFactory.Database);

            if (sValuesClause != String.Empty) {
                String sData = GetSqlInsertClause(DbObjectFactory.Database, true);

                if (sData.Length > 0) {
                    sValuesClause = sValuesClause + ", " + sData;
                }
            } else {
                sValuesClause = GetSqlInsertClause(DbObjectFactory.Database, true);
            }

            if (m_DbKey.IsIdentity) {
                sQuery = String.Format("INSERT INTO {0} ({1}) VALUES ({2}); SELECT SCOPE_IDENTITY()", TableName, sAttributeClause, sValuesClause);
            } else {
                sQuery = String.Format("INSERT INTO {0} ({1}) VALUES ({2})", TableName, sAttributeClause, sValuesClause);
            }

            return sQuery;
        }

        public Boolean InsertDb() {
            return InsertDb(null);
        }

        /// <summary>
        /// Runs the INSERT with the same connection handling as UpdateDb. For an identity key it
        /// reads the SCOPE_IDENTITY scalar, converts it to Int32 and stores it in key element 0, so
        /// later SELECT, UPDATE and DELETE can address the new row.
        /// </summary>
        public Boolean InsertDb(DbTransaction dbTransaction) {
            Boolean bSuccess = false;
            String sQuery = String.Empty;
            DbCommand dbCommand = null;

            try {
                if (m_DbObjectFactory != null) {
                    sQuery = GetInsertStatement();

                    dbCommand = m_DbObjectFactory.CreateCommand(sQuery);
                    if (dbTransaction != null) {
                        dbCommand.Connection = dbTransaction.Connection;
                        dbCommand.Transaction = dbTransaction;
                    } else {
                        dbCommand.Connection.Open();
                    }

                    if (m_DbKey.IsIdentity) {
                        Object retValue = dbCommand.ExecuteScalar();
                        m_DbKey.GetDbValue(0).Value = Convert.ToInt32(retValue);
                    } else {
                        dbCommand.ExecuteNonQuery();
                    }

                    bSuccess = true;
                } else {
                    throw new NullReferenceException(Properties.Resources.IDS_DBOBJECTFACTORY_IS_NULL);
                }
            } catch (DbException e) {
                CTrace.TraceException(e.StackTrace, e.Message, sQuery);
            } catch (Exception ex) {
                CTrace.TraceException(ex.StackTrace, ex.Message, String.Empty);
            } finally {
                // Only a connection opened here is closed, also after a failed statement.
                if ((dbTransaction == null) && (dbCommand != null) && (dbCommand.Connection != null)) {
                    dbCommand.Connection.Close();
                }
            }

            return bSuccess;
        }

        /// <summary>
        /// Non-identity keys are passed to m_DbKey.QueryNewKey with this row's table and factory,
        /// and its result is returned.
        /// </summary>
        public Boolean QueryNewKey() {
            Boolean bRes = false;

            if (m_DbKey.IsIdentity) {
                bRes = true; // The query is handled automatically in the Insert method in this case
            } else {
                bRes = m_DbKey.QueryNewKey(TableName, m_DbObjectFactory);
            }
            return bRes;
        }
        #endregion

        #region Delete Methods
        public Boolean DeleteDb() {
            return DeleteDb(null);
        }

        /// <summary>
        /// Deletes the rows matched by the key's WHERE clause, with the same connection,
        /// transaction and error handling as UpdateDb.
        /// </summary>
        public Boolean DeleteDb(DbTransaction dbTransaction) {
            Boolean bSuccess = false;
            String sQuery = String.Empty;
            DbCommand dbCommand = null;

            try {
                if (m_DbObjectFactory != null) {
                    sQuery = GetDeleteStatement();

                    dbCommand = m_DbObjectFactory.CreateCommand(sQuery);
                    if (dbTransaction != null) {
                        dbCommand.Connection = dbTransaction.Connection;
                        dbCommand.Transaction = dbTransaction;
                    } else {
                        dbCommand.Connection.Open();
                    }

                    dbCommand.ExecuteNonQuery();

                    bSuccess = true;
                } else {
                    throw new NullReferenceException(Properties.Resources.IDS_DBOBJECTFACTORY_IS_NULL);
                }
            } catch (DbException e) {
                CTrace.TraceException(e.StackTrace, e.Message, sQuery);
            } catch (Exception ex) {
                CTrace.TraceException(ex.StackTrace, ex.Message, String.Empty);
            } finally {
                // Only a connection opened here is closed, also after a failed statement.
                if ((dbTransaction == null) && (dbCommand != null) && (dbCommand.Connection != null)) {
                    dbCommand.Connection.Close();
                }
            }

            return bSuccess;
        }

        public String GetDeleteStatement() {
            // DELETE FROM is accepted by every supported product.
            return String.Format("DELETE FROM {0} WHERE {1}", TableName, m_DbKey.GetSqlWhereClause(TableName, DbObjectFactory.Database));
        }
        #endregion

        #endregion


    }
}
