/*
 * Wraps an existing DbCommand and forwards every property and method to it, so the wrapper can
 * stand wherever a DbCommand is expected. The public execution methods change one thing: an
 * exception from the wrapped command is passed to CTrace.TraceException with its stack trace,
 * message and command text, and a neutral value is returned instead of the exception. The
 * protected overrides that DbCommand requires forward plainly, so calls made through a DbCommand
 * reference reach the wrapped command without that catch.
 */
using System;
using System.Data.Common;

namespace Allador.Data.Common {
    public class CDbCommand : DbCommand {
        /// <summary>
        /// No null check is made here; a null argument shows up later as a NullReferenceException
        /// from the first member that forwards to m_dbCommand.
        /// </summary>
        public CDbCommand(DbCommand dbCommand) {
            m_dbCommand = dbCommand;
        }

        /// <summary>
        /// Returns the same instance given to the constructor, so changes made through it are seen
        /// by this wrapper too.
        /// </summary>
        public DbCommand DbCommand {
            get { return m_dbCommand; }
        }

        #region DbCommand Members ------------------------------------------------------------------------

        public override string CommandText {
            get { return m_dbCommand.CommandText; }
            set { m_dbCommand.CommandText = value; }
        }

        public override Int32 CommandTimeout {
            get { return m_dbCommand.CommandTimeout; }
            set { m_dbCommand.CommandTimeout = value; }
        }

        public override System.Data.CommandType CommandType {
            get { return m_dbCommand.CommandType; }
            set { m_dbCommand.CommandType = value; }
        }

        /// <summary>
        /// Connection, Parameters, Transaction, CreateParameter, Dispose and ExecuteReader are
        /// declared with new. They run only when the caller holds a CDbCommand reference; through a
        /// DbCommand reference, the base class members run instead, and the base Dispose reaches
        /// the wrapped command through Dispose(bool).
        /// </summary>
        public new DbConnection Connection {
            get { return m_dbCommand.Connection; }
            set { m_dbCommand.Connection = value; }
        }

        public new DbParameterCollection Parameters {
            get { return m_dbCommand.Parameters; }
        }

        public override Boolean DesignTimeVisible {
            get { return m_dbCommand.DesignTimeVisible; }
            set { m_dbCommand.DesignTimeVisible = value; }
        }

        public new DbTransaction Transaction {
            get { return m_dbCommand.Transaction; }
            set { m_dbCommand.Transaction = value; }
        }

        public override System.Data.UpdateRowSource UpdatedRowSource {
            get { return m_dbCommand.UpdatedRowSource; }
            set { m_dbCommand.UpdatedRowSource = value; }
        }

        public override void Cancel() {
            m_dbCommand.Cancel();
        }

        public new DbParameter CreateParameter() {
            return m_dbCommand.CreateParameter();
        }

        /// <summary>
        /// A using block or a DbCommand reference calls the base Dispose, which disposes the
        /// wrapped command through Dispose(bool) below.
        /// </summary>
        public new void Dispose() {
            m_dbCommand.Dispose();
        }

        protected override void Dispose(bool disposing) {
            if (disposing)
                m_dbCommand.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// A failure is traced and reported as 0 affected rows, so a caller cannot tell a failed
        /// statement from one that changed nothing.
        /// </summary>
        public override Int32 ExecuteNonQuery() {
            try {
                return m_dbCommand.ExecuteNonQuery();
            } catch (Exception ex) {
                Diagnostics.CTrace.TraceException(ex.StackTrace, ex.Message, m_dbCommand.CommandText);
                return 0;
            }
        }

        /// <summary>
        /// Returns null instead of throwing, so a caller must check the reader before calling Read
        /// on it.
        /// </summary>
        public new System.Data.Common.DbDataReader ExecuteReader() {
            try {
                return m_dbCommand.ExecuteReader();
            } catch (Exception ex) {
                Diagnostics.CTrace.TraceException(ex.StackTrace, ex.Message, m_dbCommand.CommandText);
                return null;
            }
        }

        public new System.Data.Common.DbDataReader ExecuteReader(System.Data.CommandBehavior behavior) {
            try {
                return m_dbCommand.ExecuteReader(behavior);
            } catch (Exception ex) {
                Diagnostics.CTrace.TraceException(ex.StackTrace, ex.Message, m_dbCommand.CommandText);
                return null;
            }
        }

        /// <summary>
        /// On failure this returns null, the same value the wrapped command gives when the query
        /// returns no row, so the two cases look alike to the caller.
        /// </summary>
        public override object ExecuteScalar() {
            try {
                return m_dbCommand.ExecuteScalar();
            } catch (Exception ex) {
                Diagnostics.CTrace.TraceException(ex.StackTrace, ex.Message, m_dbCommand.CommandText);
                return null;
            }
        }

        /// <summary>
        /// Errors are traced and swallowed; nothing tells the caller that Prepare failed.
        /// </summary>
        public override void Prepare() {
            try {
                m_dbCommand.Prepare();
            } catch (Exception ex) {
                Diagnostics.CTrace.TraceException(ex.StackTrace, ex.Message, m_dbCommand.CommandText);
            }
        }

        #endregion // DbCommand Members -------------------------------------------------------------------

        #region Abstract DbCommand Members ---------------------------------------------------------------

        /// <summary>
        /// The base class routes its Connection property here, so a DbCommand reference and the new
        /// Connection above both read and write the wrapped command's connection.
        /// </summary>
        protected override DbConnection DbConnection {
            get {
                return m_dbCommand.Connection;
            }
            set {
                m_dbCommand.Connection = value;
            }
        }

        protected override DbParameterCollection DbParameterCollection {
            get { return m_dbCommand.Parameters; }
        }

        protected override DbTransaction DbTransaction {
            get {
                return m_dbCommand.Transaction;
            }
            set {
                m_dbCommand.Transaction = value;
            }
        }

        protected override DbParameter CreateDbParameter() {
            return m_dbCommand.CreateParameter();
        }

        /// <summary>
        /// This is the path taken when ExecuteReader is called through a DbCommand reference;
        /// unlike the new ExecuteReader above it has no catch, so exceptions reach the caller.
        /// </summary>
        protected override System.Data.Common.DbDataReader
                    ExecuteDbDataReader(System.Data.CommandBehavior behavior) {
            return m_dbCommand.ExecuteReader(behavior);
        }

        #endregion // Abstract DbCommand Members ----------------------------------------------------------

        #region Members ----------------------------------------------------------------------------------

        /// <summary>
        /// Assigned only by the constructor; every forwarding member dereferences it directly.
        /// </summary>
        protected DbCommand m_dbCommand;

        #endregion // Members -----------------------------------------------------------------------------
    }

}
