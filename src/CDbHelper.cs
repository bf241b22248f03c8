/*
 * Runs single SQL statements and queries and converts their results into nullable scalars,
 * strings, lists or a DataTable. Each helper gets its command either from a CDbObjectFactory, in
 * which case it opens the command's connection itself and closes it in a finally block, or from an
 * existing DbTransaction, in which case it uses the transaction's connection as the caller left it
 * and never opens or closes it. Most failures are caught, traced through CTrace.TraceException and
 * turned into a false, null or unchanged result rather than an exception. The ExecuteScalar and
 * ExecuteNonQuery helpers also store the failure text in the shared LastErrorMessage property; the
 * Read helpers do not.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.Common;

namespace Allador.Data.Common {
    public static class CDbHelper {

        /// <summary>
        /// Holds the message of the most recent failed ExecuteScalar or ExecuteNonQuery call; a
        /// successful call does not clear it, so it can describe an older failure. It is one static
        /// value for the whole process, shared by every caller.
        /// </summary>
        public static string LastErrorMessage {
            get { return s_sLastErrorMessage; }
            private set { s_sLastErrorMessage = value; }
        }

        /// <summary>
        /// A null value becomes the literal text null; any other value is wrapped by
        /// CDbValueFactory according to its runtime type, and that wrapper renders it for the
        /// factory's Database.
        /// </summary>
        public static string ToSqlString(CDbObjectFactory dbObjectFactory, object value) {
            if (value != null) {
                return
                    CDbValueFactory.CreateDbValue(
                        string.Empty, value.GetType(), true, value).GetSqlString(dbObjectFactory.Database);
            } else {
                return "null";
            }
        }

        /// <summary>
        /// Same conversion as above, with dtFormat passed through to the value wrapper; no null
        /// branch is needed because DateTime is a value type.
        /// </summary>
        public static string ToSqlString(
                                CDbObjectFactory dbObjectFactory, 
                                DateTime value, 
                                CDbValueDateTime.DtFormat dtFormat) {
            return
                CDbValueFactory.CreateDbValue(
                    string.Empty, value.GetType(), true, value, dtFormat).GetSqlString(dbObjectFactory.Database);
        }

        /// <summary>
        /// Opens the factory command's connection, runs the query and converts the first column of
        /// the first row with Convert.ToInt32. No row or a database NULL gives nResult null and
        /// still returns true. A decimal 2.5 becomes 2 and 3.5 becomes 4, since Convert rounds
        /// halves to even; text such as abc throws, is caught, returns false and leaves nResult as
        /// the caller passed it.
        /// </summary>
        public static bool ExecuteScalar(
            CDbObjectFactory dbObjectFactory, string sSelectCommand, ref int? nResult) {

            bool bRet = false;

            DbCommand dbCommand = null;
            try {
                dbCommand = dbObjectFactory.CreateCommand(sSelectCommand);

                // If the command has no connection, the NullReferenceException here is caught by
                // the generic handler and the call returns false.
                dbCommand.Connection.Open();
                object oResult = dbCommand.ExecuteScalar();

                // ExecuteScalar gives null when there is no row and DBNull.Value when the column
                // holds NULL; both map to a null result.
                if (oResult != null && oResult != DBNull.Value) {
                    nResult = Convert.ToInt32(oResult);
                } else {
                    nResult = null;
                }

                bRet = true;

            } catch (DbException ex) {
                LastErrorMessage = ex.Message;
                Diagnostics.CTrace.TraceException(
                    ex.StackTrace, ex.Message, dbCommand == null ? "": dbCommand.CommandText);
            } catch (Exception ex) {
                LastErrorMessage = ex.Message;
                Diagnostics.CTrace.TraceException(ex.StackTrace, ex.Message, string.Empty);
            } finally {
                // Runs after success and failure alike, so the connection opened above is closed
                // even when the query threw; the null checks cover a failed CreateCommand.
                if (dbCommand != null && dbCommand.Connection != null) {
                    dbCommand.Connection.Close();
                }
            }

            return bRet;
        }

        /// <summary>
        /// Takes the command text from the factory but replaces its connection with the
        /// transaction's and binds it to the transaction. The connection is neither opened nor
        /// closed here, and there is no finally block, so its state stays as the caller had it.
        /// </summary>
        public static bool ExecuteScalar(
            CDbObjectFactory dbObjectFactory,
            DbTransaction dbTransaction, string sSelectCommand, ref int? nResult) {

            bool bRet = false;

            DbCommand dbCommand = null;
            try {
                dbCommand = dbObjectFactory.CreateCommand(sSelectCommand);

                // The transaction is assigned before the connection is swapped for the
                // transaction's own, so both refer to the same connection when the query runs.
                dbCommand.Transaction = dbTransaction;
                dbCommand.Connection = dbTransaction.Connection;
                object oResult = dbCommand.ExecuteScalar();
                if (oResult != null && oResult != DBNull.Value) {
                    nResult = Convert.ToInt32(oResult);
                } else {
                    nResult = null;
                }

                bRet = true;

            } catch (DbException ex) {
                LastErrorMessage = ex.Message;
                Diagnostics.CTrace.TraceException(
                    ex.StackTrace, ex.Message, dbCommand == null ? "" : dbCommand.CommandText);
            } catch (Exception ex) {
                LastErrorMessage = ex.Message;
                Diagnostics.CTrace.TraceException(ex.StackTrace, ex.Message, string.Empty);
            }

            return bRet;
        }

        /// <summary>
        /// Same flow as the int? overload, but the string result has no null state: no row or NULL
        /// gives string.Empty, so an empty column value and a missing one look alike.
        /// </summary>
        public static bool ExecuteScalar(
            CDbObjectFactory dbObjectFactory, string sSelectCommand, ref string sResult) {

            bool bRet = false;

            DbCommand dbCommand = null;
            try {
                dbCommand = dbObjectFactory.CreateCommand(sSelectCommand);

                dbCommand.Connection.Open();
                object oResult = dbCommand.ExecuteScalar();

                if (oResult != null && oResult != DBNull.Value) {
                    sResult = Convert.ToString(oResult);
                } else {
                    sResult = string.Empty;
                }

                bRet = true;

            } catch (DbException ex) {
                LastErrorMessage = ex.Message;
                Diagnostics.CTrace.TraceException(
                    ex.StackTrace, ex.Message, dbCommand == null ? "" : dbCommand.CommandText);
            } catch (Exception ex) {
                LastErrorMessage = ex.Message;
                Diagnostics.CTrace.TraceException(ex.StackTrace, ex.Message, string.Empty);
            } finally {
                if (dbCommand != null && dbCommand.Connection != null) {
                    dbCommand.Connection.Close();
                }
            }

            return bRet;
        }

        public static bool ExecuteScalar(
            CDbObjectFactory dbObjectFactory, string sSelectCommand, ref double? dResult) {

            bool bRet = false;

            DbCommand dbCommand = null;
            try {
                dbCommand = dbObjectFactory.CreateCommand(sSelectCommand);

                dbCommand.Connection.Open();
                object oResult = dbCommand.ExecuteScalar();

                if (oResult != null && oResult != DBNull.Value) {
                    dResult = Convert.ToDouble(oResult);
                } else {
                    dResult = null;
                }
                
                bRet = true;

            } catch (DbException ex) {
                LastErrorMessage = ex.Message;
                Diagnostics.CTrace.TraceException(
                    ex.StackTrace, ex.Message, dbCommand == null ? "" : dbCommand.CommandText);
            } catch (Exception ex) {
                LastErrorMessage = ex.Message;
                Diagnostics.CTrace.TraceException(ex.StackTrace, ex.Message, string.Empty);
            } finally {
                if (dbCommand != null && dbCommand.Connection != null) {
                    dbCommand.Connection.Close();
                }
            }

            return bRet;
        }

        /// <summary>
        /// Converts with Convert.ToDateTime, so a date column comes back as is and a string column
        /// is parsed with the current culture; text it cannot parse throws and yields false.
        /// </summary>
        public static bool ExecuteScalar(
            CDbObjectFactory dbObjectFactory, string sSelectCommand, ref DateTime? dtResult) {

            bool bRet = false;

            DbCommand dbCommand = null;
            try {
                dbCommand = dbObjectFactory.CreateCommand(sSelectCommand);

                dbCommand.Connection.Open();
                object oResult = dbCommand.ExecuteScalar();

                if (oResult != null && oResult != DBNull.Value) {
                    dtResult = Convert.ToDateTime(oResult);
                } else {
                    dtResult = null;
                }

                bRet = true;

            } catch (DbException ex) {
                LastErrorMessage = ex.Message;
                Diagnostics.CTrace.TraceException(
                    ex.StackTrace, ex.Message, dbCommand == null ? "" : dbCommand.CommandText);
            } catch (Exception ex) {
                LastErrorMessage = ex.Message;
                Diagnostics.CTrace.TraceException(ex.StackTrace, ex.Message, string.Empty);
            } finally {
                if (dbCommand != null && dbCommand.Connection != null) {
                    dbCommand.Connection.Close();
                }
            }

            return bRet;
        }

        /// <summary>
        /// Converts with Convert.ToBoolean, which maps numeric 0 to false and any other number to
        /// true, and accepts the strings True and False.
        /// </summary>
        public static bool ExecuteScalar(
            CDbObjectFactory dbObjectFactory, string sSelectCommand, ref bool? bResult) {

            bool bRet = false;

            DbCommand dbCommand = null;
            try {
                dbCommand = dbObjectFactory.CreateCommand(sSelectCommand);

                dbCommand.Connection.Open();
                object oResult = dbCommand.ExecuteScalar();

                if (oResult != null && oResult != DBNull.Value) {
                    bResult = Convert.ToBoolean(oResult);
                } else {
                    bResult = null;
                }

                bRet = true;

            } catch (DbException ex) {
                LastErrorMessage = ex.Message;
                Diagnostics.CTrace.TraceException(
                    ex.StackTrace, ex.Message, dbCommand == null ? "" : dbCommand.CommandText);
            } catch (Exception ex) {
                LastErrorMessage = ex.Message;
                Diagnostics.CTrace.TraceException(ex.StackTrace, ex.Message, string.Empty);
            } finally {
                if (dbCommand != null && dbCommand.Connection != null) {
                    dbCommand.Connection.Close();
                }
            }

            return bRet;
        }

        /// <summary>
        /// Builds a command on the transaction's own connection instead of using a factory, binds
        /// it to the transaction and sets the text. A null dbTransaction throws inside the try, so
        /// it is caught and the call returns false.
        /// </summary>
        public static bool ExecuteScalar(
            DbTransaction dbTransaction, string sSelectCommand, ref int? nResult) {

            bool bRet = false;

            DbCommand dbCommand = null;
            try {
                dbCommand = dbTransaction.Connection.CreateCommand();
                dbCommand.Transaction = dbTransaction;
                dbCommand.Connection = dbTransaction.Connection;
                dbCommand.CommandText = sSelectCommand;
                object oResult = dbCommand.ExecuteScalar();
                if (oResult != null && oResult != DBNull.Value) {
                    nResult = Convert.ToInt32(oResult);
                } else {
                    nResult = null;
                }

                bRet = true;

            } catch (DbException ex) {
                LastErrorMessage = ex.Message;
                Diagnostics.CTrace.TraceException(
                    ex.StackTrace, ex.Message, dbCommand == null ? "" : dbCommand.CommandText);
            } catch (Exception ex) {
                LastErrorMessage = ex.Message;
                Diagnostics.CTrace.TraceException(ex.StackTrace, ex.Message, string.Empty);
            }

            return bRet;
        }

        /// <summary>
        /// String variant of the transaction overloads: no row or NULL yields string.Empty, and a
        /// failure leaves sResult untouched.
        /// </summary>
        public static bool ExecuteScalar(
            DbTransaction dbTransaction, string sSelectCommand, ref string sResult) {

            bool bRet = false;

            DbCommand dbCommand = null;
            try {
                dbCommand = dbTransaction.Connection.CreateCommand();
                dbCommand.Transaction = dbTransaction;
                dbCommand.Connection = dbTransaction.Connection;
                dbCommand.CommandText = sSelectCommand;
                object oResult = dbCommand.ExecuteScalar();

                if (oResult != null && oResult != DBNull.Value) {
                    sResult = Convert.ToString(oResult);
                } else {
                    sResult = string.Empty;
                }

                bRet = true;

            } catch (DbException ex) {
                LastErrorMessage = ex.Message;
                Diagnostics.CTrace.TraceException(
                    ex.StackTrace, ex.Message, dbCommand == null ? "" : dbCommand.CommandText);
            } catch (Exception ex) {
                LastErrorMessage = ex.Message;
                Diagnostics.CTrace.TraceException(ex.StackTrace, ex.Message, string.Empty);
            }

            return bRet;
        }

        /// <summary>
        /// Double variant; the conversion and null handling match the factory overload that takes
        /// double?.
        /// </summary>
        public static bool ExecuteScalar(
            DbTransaction dbTransaction, string sSelectCommand, ref double? dResult) {

            bool bRet = false;

            DbCommand dbCommand = null;
            try {
                dbCommand = dbTransaction.Connection.CreateCommand();
                dbCommand.Transaction = dbTransaction;
                dbCommand.Connection = dbTransaction.Connection;
                dbCommand.CommandText = sSelectCommand;
                object oResult = dbCommand.ExecuteScalar();

                if (oResult != null && oResult != DBNull.Value) {
                    dResult = Convert.ToDouble(oResult);
                } else {
                    dResult = null;
                }

                bRet = true;

            } catch (DbException ex) {
                LastErrorMessage = ex.Message;
                Diagnostics.CTrace.TraceException(
                    ex.StackTrace, ex.Message, dbCommand == null ? "" : dbCommand.CommandText);
            } catch (Exception ex) {
                LastErrorMessage = ex.Message;
                Diagnostics.CTrace.TraceException(ex.StackTrace, ex.Message, string.Empty);
            }

            return bRet;
        }

        /// <summary>
        /// DateTime variant; as in every transaction overload, nothing is closed afterwards because
        /// nothing here opened the connection.
        /// </summary>
        public static bool ExecuteScalar(
            DbTransaction dbTransaction, string sSelectCommand, ref DateTime? dtResult) {

            bool bRet = false;

            DbCommand dbCommand = null;
            try {
                dbCommand = dbTransaction.Connection.CreateCommand();
                dbCommand.Transaction = dbTransaction;
                dbCommand.Connection = dbTransaction.Connection;
                dbCommand.CommandText = sSelectCommand;
                object oResult = dbCommand.ExecuteScalar();

                if (oResult != null && oResult != DBNull.Value) {
                    dtResult = Convert.ToDateTime(oResult);
                } else {
                    dtResult = null;
                }

                bRet = true;

            } catch (DbException ex) {
                LastErrorMessage = ex.Message;
                Diagnostics.CTrace.TraceException(
                    ex.StackTrace, ex.Message, dbCommand == null ? "" : dbCommand.CommandText);
            } catch (Exception ex) {
                LastErrorMessage = ex.Message;
                Diagnostics.CTrace.TraceException(ex.StackTrace, ex.Message, string.Empty);
            }

            return bRet;
        }

        /// <summary>
        /// Boolean variant with the same Convert.ToBoolean rules as the factory overload.
        /// </summary>
        public static bool ExecuteScalar(
            DbTransaction dbTransaction, string sSelectCommand, ref bool? bResult) {

            bool bRet = false;

            DbCommand dbCommand = null;
            try {
                dbCommand = dbTransaction.Connection.CreateCommand();
                dbCommand.Transaction = dbTransaction;
                dbCommand.Connection = dbTransaction.Connection;
                dbCommand.CommandText = sSelectCommand;
                object oResult = dbCommand.ExecuteScalar();
                if (oResult != null && oResult != DBNull.Value) {
                    bResult = Convert.ToBoolean(oResult);
                } else {
                    bResult = null;
                }

                bRet = true;

            } catch (DbException ex) {
                LastErrorMessage = ex.Message;
                Diagnostics.CTrace.TraceException(
                    ex.StackTrace, ex.Message, dbCommand == null ? "" : dbCommand.CommandText);
            } catch (Exception ex) {
                LastErrorMessage = ex.Message;
                Diagnostics.CTrace.TraceException(ex.StackTrace, ex.Message, string.Empty);
            }

            return bRet;
        }

        /// <summary>
        /// Discards the affected-row count and keeps the command's default timeout.
        /// </summary>
        public static bool ExecuteNonQuery(CDbObjectFactory dbObjectFactory, string sSqlCommand) {
            int nAffected = 0;
            return ExecuteNonQuery(dbObjectFactory, sSqlCommand, ref nAffected);
        }

        public static bool ExecuteNonQuery(
                            CDbObjectFactory dbObjectFactory, string sSqlCommand, ref int nAffectedRowCount) {

            // -1 is the value the four-argument overload reads as leaving CommandTimeout
            // unchanged.
            return ExecuteNonQuery(dbObjectFactory, sSqlCommand, ref nAffectedRowCount, -1);
        }

        public static bool ExecuteNonQuery(
                            CDbObjectFactory dbObjectFactory, 
                            string sSqlCommand, ref int nAffectedRowCount, int nCommandTimeout) {

            bool bRet = false;

            DbCommand dbCommand = null;
            try {
                dbCommand = dbObjectFactory.CreateCommand(sSqlCommand);

                // Only the exact value -1 keeps the default; every other value, 0 included, is
                // written to CommandTimeout.
                if (nCommandTimeout != -1) {
                    dbCommand.CommandTimeout = nCommandTimeout;
                }

                dbCommand.Connection.Open();
                // On failure nAffectedRowCount keeps the value the caller passed in, because this
                // assignment never completes.
                nAffectedRowCount = dbCommand.ExecuteNonQuery();

                bRet = true;

            } catch (DbException ex) {
                LastErrorMessage = ex.Message;
                Diagnostics.CTrace.TraceException(
                    ex.StackTrace, ex.Message, dbCommand == null ? "" : dbCommand.CommandText);
            } catch (Exception ex) {
                LastErrorMessage = ex.Message;
                Diagnostics.CTrace.TraceException(ex.StackTrace, ex.Message, string.Empty);
            } finally {
                if (dbCommand != null && dbCommand.Connection != null) {
                    dbCommand.Connection.Close();
                }
            }

            return bRet;
        }

        /// <summary>
        /// Unlike the other helpers, the command is built before the try block, so a null
        /// transaction or a failure in CreateCommand propagates as an exception instead of
        /// returning false. Inside the try, a DbException is traced with sSqlCommand itself rather
        /// than the command's text.
        /// </summary>
        public static bool ExecuteNonQuery(
                            DbTransaction dbTransaction, string sSqlCommand, ref int nAffectedRowCount) {

            bool bRet = false;

            DbCommand dbCommand = dbTransaction.Connection.CreateCommand();
            dbCommand.Transaction = dbTransaction;
            dbCommand.Connection = dbTransaction.Connection;
            dbCommand.CommandText = sSqlCommand;
            try {
                nAffectedRowCount = dbCommand.ExecuteNonQuery();

                bRet = true;

            } catch (DbException ex) {
                LastErrorMessage = ex.Message;
                Diagnostics.CTrace.TraceException(
                    ex.StackTrace, ex.Message, sSqlCommand);
            } catch (Exception ex) {
                LastErrorMessage = ex.Message;
                Diagnostics.CTrace.TraceException(ex.StackTrace, ex.Message, string.Empty);
            }

            return bRet;
        }

        /// <summary>
        /// Returns an empty list when the query yields no rows and null on any failure, so callers
        /// must tell the two apart. Only column 0 is read; a NULL there makes GetInt32 throw and
        /// discards the whole list, not just that row.
        /// </summary>
        public static List<int> ReadInt32List(CDbObjectFactory dbObjectFactory, string sSelectCommand) {
            List<int> nRet = null;
            DbCommand dbCommand = null;
            DbDataReader dbDataReader = null;

            try {
                dbCommand = dbObjectFactory.CreateCommand(sSelectCommand);

                dbCommand.Connection.Open();
                dbDataReader = dbCommand.ExecuteReader();

                // The list is created only after the reader exists, and the catch blocks reset it
                // to null, so rows read before a failure are never returned.
                nRet = new List<int>();
                while (dbDataReader.Read()) {
                    nRet.Add(dbDataReader.GetInt32(0));
                }

            } catch (DbException ex) {
                Diagnostics.CTrace.TraceException(ex.StackTrace, ex.Message, sSelectCommand);
                nRet = null;
            } catch (Exception ex) {
                Diagnostics.CTrace.TraceException(ex.StackTrace, ex.Message, string.Empty);
                nRet = null;
            } finally {
                // The reader is closed before the connection it reads from; IsClosed keeps it from
                // being closed twice.
                if (dbDataReader != null && dbDataReader.IsClosed == false) {
                    dbDataReader.Close();
                }
                if (dbCommand != null && dbCommand.Connection != null) {
                    dbCommand.Connection.Close();
                }
            }
            return nRet;
        }

        /// <summary>
        /// Like ReadInt32List, but NULL entries become string.Empty instead of failing: three rows
        /// whose middle one is NULL come back as three items with an empty middle item. A non-text
        /// column makes GetString throw, and the result is null.
        /// </summary>
        public static List<string> ReadStringList(CDbObjectFactory dbObjectFactory, string sSelectCommand) {
            List<string> sRet = null;
            DbCommand dbCommand = null;
            DbDataReader dbDataReader = null;

            try {
                dbCommand = dbObjectFactory.CreateCommand(sSelectCommand);

                dbCommand.Connection.Open();
                dbDataReader = dbCommand.ExecuteReader();

                sRet = new List<string>();
                while (dbDataReader.Read()) {
                    // IsDBNull is checked first because GetString throws on a NULL column.
                    sRet.Add(dbDataReader.IsDBNull(0) ? string.Empty : dbDataReader.GetString(0));
                }

            } catch (DbException ex) {
                Diagnostics.CTrace.TraceException(ex.StackTrace, ex.Message, sSelectCommand);
                sRet = null;
            } catch (Exception ex) {
                Diagnostics.CTrace.TraceException(ex.StackTrace, ex.Message, string.Empty);
                sRet = null;
            } finally {
                if (dbDataReader != null && dbDataReader.IsClosed == false) {
                    dbDataReader.Close();
                }
                if (dbCommand != null && dbCommand.Connection != null) {
                    dbCommand.Connection.Close();
                }
            }
            return sRet;
        }

        /// <summary>
        /// Reads column 0 as an int key and column 1 as a string value, in row order; duplicate
        /// keys are kept because the result is a list, not a dictionary. A NULL key fails the whole
        /// call, while a NULL value becomes string.Empty.
        /// </summary>
        public static List<KeyValuePair<int, string>>
                    ReadKeyValuePairList(CDbObjectFactory dbObjectFactory, string sSelectCommand) {

            List<KeyValuePair<int, string>> nsRet = null;
            DbCommand dbCommand = null;
            DbDataReader dbDataReader = null;

            try {
                dbCommand = dbObjectFactory.CreateCommand(sSelectCommand);

                dbCommand.Connection.Open();
                dbDataReader = dbCommand.ExecuteReader();

                nsRet = new List<KeyValuePair<int, string>>();
                while (dbDataReader.Read()) {
                    nsRet.Add(
                        new KeyValuePair<int, string>(
                            dbDataReader.GetInt32(0), 
                            dbDataReader.IsDBNull(1) ? string.Empty : dbDataReader.GetString(1)));
                }

            } catch (DbException ex) {
                Diagnostics.CTrace.TraceException(ex.StackTrace, ex.Message, sSelectCommand);
                nsRet = null;
            } catch (Exception ex) {
                Diagnostics.CTrace.TraceException(ex.StackTrace, ex.Message, string.Empty);
                nsRet = null;
            } finally {
                if (dbDataReader != null && dbDataReader.IsClosed == false) {
                    dbDataReader.Close();
                }
                if (dbCommand != null && dbCommand.Connection != null) {
                    dbCommand.Connection.Close();
                }
            }
            return nsRet;
        }

        /// <summary>
        /// Loads every row and column of the query into a new DataTable. Failures return null and,
        /// unlike the scalar helpers, leave LastErrorMessage unchanged.
        /// </summary>
        public static DataTable ReadDataTable(
                                    CDbObjectFactory dbObjectFactory, 
                                    string sSelectCommand, 
                                    int ?nTimeOutInSeconds = null) {

            DataTable dtRet = null;
            DbCommand dbCommand = null;

            try {
                dbCommand = dbObjectFactory.CreateCommand(sSelectCommand);
                // With no timeout given, the command's own CommandTimeout is written back
                // unchanged; any given value, including 0, replaces it.
                dbCommand.CommandTimeout =
                    nTimeOutInSeconds.HasValue ? nTimeOutInSeconds.Value : dbCommand.CommandTimeout;
                dbCommand.Connection.Open();
                DbDataReader dbDataReader = dbCommand.ExecuteReader();
                dtRet = new DataTable();
                dtRet.Load(dbDataReader);

            } catch (DbException ex) {
                Diagnostics.CTrace.TraceException(
                    ex.StackTrace, ex.Message, dbCommand == null ? "" : dbCommand.CommandText);
                dtRet = null;
            } catch (Exception ex) {
                Diagnostics.CTrace.TraceException(ex.StackTrace, ex.Message, string.Empty);
                dtRet = null;
            } finally {
                if (dbCommand != null && dbCommand.Connection != null) {
                    dbCommand.Connection.Close();
                }
            }
            return dtRet;
        }

        #region private members --------------------------------------------------------------------------

        /// <summary>
        /// Starts as an empty string, so LastErrorMessage reads empty until the first failure.
        /// </summary>
        private static string s_sLastErrorMessage = string.Empty;

        #endregion // private members ---------------------------------------------------------------------
    }
}
