/*
 * Reads and changes role membership and object permissions for SQL Server and Oracle, choosing the
 * SQL text by dbObjectFactory.Database. Each method that talks to the database builds its
 * statement, gets a command from CDbObjectFactory.CreateCommand, opens that command's connection,
 * runs it, and closes the connection in finally. Exceptions raised inside those methods go to
 * CTrace.TraceException and are swallowed, so callers see false or a possibly partial collection
 * instead of an exception. The overloads without a user name take it from the factory's Username
 * and throw ArgumentException, outside any catch, when it is empty. Names reach the SQL through
 * CDbHelper.ToSqlString, through quote doubling in EscapeLiteral, or, for Oracle GRANT and REVOKE,
 * only after IsPlainIdentifier accepts them.
 */
using System;
using System.Collections.Specialized;
using System.Data.Common;
using Allador.Diagnostics;
using Properties = Allador.Data.Common.Properties;

namespace Allador.Data.Common {
    /// <summary>
    /// Every public member is virtual, so a subclass can replace the SQL for one product and keep
    /// the rest.
    /// </summary>
    public class CDbPermissionsImpl {
        #region Public methods for querying permissions...
        /// <summary>
        /// Returns true when the chosen query yields a value above zero. The user name is compared
        /// with dbObjectFactory.Username to decide whether the session's own membership is asked
        /// for; any other user is looked up in the catalog views. A null user name, an unsupported
        /// product or a database error is traced and gives false.
        /// </summary>
        public virtual bool IsRoleMember(String sUsername, String sRolename, CDbObjectFactory dbObjectFactory) {
            bool bResult = false;
            String sQuery = String.Empty;
            DbCommand dbCommand = null;

            try {
                if (dbObjectFactory.Database == CDbObjectFactory.DatabaseProduct.eSqlServer) {
                    // The comparison goes through ToUpper, so 'Scott' and 'SCOTT' both count as
                    // the connected user and the IS_MEMBER check for the session is used; ISNULL
                    // turns a NULL from IS_MEMBER into 0.
                    if (sUsername.ToUpper() == dbObjectFactory.Username.ToUpper()) {
                        // Check if the current user fits the parameter role...
                        sQuery = String.Format("SELECT ISNULL(IS_MEMBER({0}), 0)", CDbHelper.ToSqlString(dbObjectFactory, sRolename));
                    } else {
                        // Check if the user in sUsername parameter belongs...
                        sQuery = String.Format("SELECT " +
                                                "    COUNT(*) " +
                                            "FROM " +
                                                "    sys.database_role_members members, " +
                                                "    sys.database_principals users, " +
                                                "    sys.database_principals roles " +
                                            "WHERE " +
                                                "    members.member_principal_id = users.principal_id AND " +
                                                "    members.role_principal_id = roles.principal_id AND " +
                                                "    lower(users.name) = lower({0}) AND " +
                                                "    lower(roles.name) = lower({1}) ",
                                               CDbHelper.ToSqlString(dbObjectFactory, sUsername),
                                               CDbHelper.ToSqlString(dbObjectFactory, sRolename));
                    }
                } else if (dbObjectFactory.Database == CDbObjectFactory.DatabaseProduct.eOracle) {
                    // Oracle's user_role_privs lists only the roles of the connected user and
                    // needs no user filter; dba_role_privs covers any grantee and is filtered by
                    // name.
                    if (sUsername.ToUpper() == dbObjectFactory.Username.ToUpper()) {
                        // Check if the current user fits the parameter role...
                        sQuery = String.Format("SELECT " +
                                                    "    COUNT(*) " +
                                             "FROM " +
                                                    "    user_role_privs " +
                                             "WHERE " +
                                                    "    upper(granted_role) = upper({0}) ",
                                               CDbHelper.ToSqlString(dbObjectFactory, sRolename));
                    } else {
                        // Check if the user in sUsername parameter belongs...
                        sQuery = String.Format("SELECT " +
                                                    "    COUNT(*) " +
                                             "FROM " +
                                                    "    dba_role_privs " +
                                             "WHERE " +
                                                    "    upper(grantee) = upper({0}) AND " +
                                                    "    upper(granted_role) = upper({1}) ",
                                               CDbHelper.ToSqlString(dbObjectFactory, sUsername),
                                               CDbHelper.ToSqlString(dbObjectFactory, sRolename));
                    }
                } else {
                    // Thrown inside the try, so the catch below traces it and the method returns
                    // false rather than passing it on.
                    throw new NotImplementedException(Properties.Resources.IDS_DB_NOT_SUPPORTED);
                }

                dbCommand = dbObjectFactory.CreateCommand(sQuery);

                // The connection is closed in finally, also when ExecuteScalar throws.
                dbCommand.Connection.Open();

                // Convert.ToInt32 accepts whichever numeric type the provider returns for the
                // single value; a count of 2 gives true just as 1 does.
                int iResult = Convert.ToInt32(dbCommand.ExecuteScalar());

                bResult = iResult > 0;
            } catch (DbException e) {
                // A DbException is traced together with the SQL text, so the failing statement is
                // logged; other exceptions are logged without it.
                CTrace.TraceException(e.StackTrace, e.Message, sQuery);
            } catch (Exception ex) {
                CTrace.TraceException(ex.StackTrace, ex.Message, String.Empty);
            } finally {
                // dbCommand stays null when CreateCommand failed, and then there is no connection
                // to close.
                if (dbCommand != null) {
                    dbCommand.Connection.Close();
                }
            }

            return bResult;
        }


        /// <summary>
        /// Checks the factory's own user. On SQL Server a session whose CurrentUserName is dbo gets
        /// true without a query; otherwise the factory's Username is passed to the three-argument
        /// overload.
        /// </summary>
        public virtual bool IsRoleMember(String sRolename, CDbObjectFactory dbObjectFactory) {
            bool bResult = false;

            if ((dbObjectFactory.Database == CDbObjectFactory.DatabaseProduct.eSqlServer) &&
                (dbObjectFactory.CurrentUserName == "dbo")) {
                // The database owner counts as member of every role.
                bResult = true;
            } else {
                String sUsername = dbObjectFactory.Username;

                // An empty Username throws ArgumentException, which, unlike the errors inside the
                // overload, is not caught and reaches the caller.
                if (sUsername != String.Empty) {
                    bResult = IsRoleMember(sUsername, sRolename, dbObjectFactory);
                } else {
                    throw new ArgumentException(Properties.Resources.IDS_EMPTY_USERNAME);
                }
            }

            return bResult;
        }


        /// <summary>
        /// Returns the name of each role granted to sUsername, one per row of the query's first
        /// column. SQL Server reads database role memberships from sys.database_role_members;
        /// Oracle uses the same current-user versus other-user split as IsRoleMember. On failure
        /// the error is traced and the collection holds whatever rows were read before it, possibly
        /// none.
        /// </summary>
        public virtual StringCollection GetUserRoles(String sUsername, CDbObjectFactory dbObjectFactory) {
            StringCollection scRoles = new StringCollection();
            DbCommand dbCommand = null;
            DbDataReader dbDataReader = null;
            String sQuery = String.Empty;

            try {
                if (dbObjectFactory.Database == CDbObjectFactory.DatabaseProduct.eSqlServer) {
                    sQuery = String.Format("SELECT " +
                                                "    roles.name " +
                                            "FROM " +
                                                "    sys.database_role_members members, " +
                                                "    sys.database_principals users, " +
                                                "    sys.database_principals roles " +
                                            "WHERE " +
                                                "    members.member_principal_id = users.principal_id AND " +
                                                "    members.role_principal_id = roles.principal_id AND " +
                                                "    lower(users.name) = lower({0})",
                                            CDbHelper.ToSqlString(dbObjectFactory, sUsername));
                } else if (dbObjectFactory.Database == CDbObjectFactory.DatabaseProduct.eOracle) {
                    // A case-insensitive match with the factory's user selects the view that needs
                    // no user filter.
                    if (sUsername.ToUpper() == dbObjectFactory.Username.ToUpper()) {
                        // Check if the current user fits the parameter role...
                        sQuery = String.Format("SELECT " +
                                                    "    granted_role " +
                                             "FROM " +
                                                    "    user_role_privs");

                    } else {
                        // Check if the user in sUsername parameter belongs...
                        sQuery = String.Format("SELECT " +
                                                    "    granted_role " +
                                             "FROM " +
                                                    "    dba_role_privs " +
                                             "WHERE " +
                                                    "    upper(grantee) = upper({0})",
                                                CDbHelper.ToSqlString(dbObjectFactory, sUsername));
                    }
                } else {
                    throw new NotImplementedException(Properties.Resources.IDS_DB_NOT_SUPPORTED);
                }

                dbCommand = dbObjectFactory.CreateCommand(sQuery);

                dbCommand.Connection.Open();

                dbDataReader = dbCommand.ExecuteReader();

                while (dbDataReader.Read()) {
                    // The cast expects a string; a NULL or non-string value throws, and the catch
                    // below ends the loop with the roles read so far kept.
                    scRoles.Add((String)dbDataReader.GetValue(0));
                }
            } catch (DbException e) {
                CTrace.TraceException(e.StackTrace, e.Message, sQuery);
            } catch (Exception ex) {
                CTrace.TraceException(ex.StackTrace, ex.Message, String.Empty);
            } finally {
                // The reader is closed before its connection; the IsClosed test keeps it from
                // being closed twice.
                if ((dbDataReader != null) && (dbDataReader.IsClosed == false)) {
                    dbDataReader.Close();
                }

                if ((dbCommand != null) && (dbCommand.Connection != null)) {
                    dbCommand.Connection.Close();
                }
            }

            return scRoles;
        }


        public virtual StringCollection GetUserRoles(CDbObjectFactory dbObjectFactory) {
            String sUsername = dbObjectFactory.Username;

            if (sUsername != String.Empty) {
                return GetUserRoles(sUsername, dbObjectFactory);
            } else {
                throw new ArgumentException(Properties.Resources.IDS_EMPTY_USERNAME);
            }
        }
        #endregion

        #region Public methods for querying permissions for Sql Server or Oracle...
        /// <summary>
        /// Returns true when the current login holds sSqlPermission, such as SELECT or EXECUTE, on
        /// sObjectName. SQL Server asks fn_my_permissions for the object's effective permissions
        /// and keeps only object-level rows, where subentity_name is empty, so column-level grants
        /// do not count. Oracle counts privileges granted to USER directly plus those from roles
        /// granted directly to USER, matching the table name case-insensitively but the privilege
        /// text exactly as given.
        /// </summary>
        public virtual bool HasObjectPermission(String sObjectName, String sSqlPermission, CDbObjectFactory dbObjectFactory) {
            String sQuery = String.Empty;
            bool bResult = false;
            DbCommand dbCommand = null;

            try {
                // Both arguments sit inside single-quoted literals, which is why EscapeLiteral
                // doubles their quotes first.
                if (dbObjectFactory.Database == CDbObjectFactory.DatabaseProduct.eSqlServer) {
                    // SELECT , INSERT , UPDATE , DELETE , REFERENCES , EXECUTE 
                    sQuery = String.Format("SELECT COUNT(*) FROM fn_my_permissions('{0}', 'OBJECT') WHERE subentity_name = '' AND upper(permission_name) = upper('{1}')", EscapeLiteral(sObjectName), EscapeLiteral(sSqlPermission));
                } else if (dbObjectFactory.Database == CDbObjectFactory.DatabaseProduct.eOracle) {
                    // SELECT , INSERT , UPDATE , DELETE , REFERENCES , EXECUTE 
                    sQuery = String.Format("SELECT COUNT(*) FROM ( " +
                                                                "  SELECT " +
                                                                "    rp.grantee grantee, 'Object Privilege From Role ' || rp.granted_role description, table_name object_name, op.privilege privilege " +
                                                                "  FROM " +
                                                                "    dba_role_privs rp, dba_tab_privs op " +
                                                                "  WHERE " +
                                                                "    rp.granted_role = op.grantee AND " +
                                                                "    rp.grantee = USER AND " +
                                                                "    UPPER(table_name) = UPPER('{0}') AND " +
                                                                "    op.privilege = '{1}' " +
                                                                "  UNION ALL " +
                                                                "  SELECT " +
                                                                "    grantee, 'Explicit Object Privilege' description, table_name object_name, privilege " +
                                                                "  FROM " +
                                                                "    dba_tab_privs " +
                                                                "  WHERE " +
                                                                "    grantee = USER AND " +
                                                                "    UPPER(table_name) = UPPER('{0}') AND " +
                                                                "    privilege = '{1}')", EscapeLiteral(sObjectName), EscapeLiteral(sSqlPermission));
                }

                dbCommand = dbObjectFactory.CreateCommand(sQuery);

                dbCommand.Connection.Open();

                int iResult = Convert.ToInt32(dbCommand.ExecuteScalar());

                bResult = iResult > 0;
            } catch (DbException e) {
                CTrace.TraceException(e.StackTrace, e.Message, sQuery);
            } catch (Exception ex) {
                CTrace.TraceException(ex.StackTrace, ex.Message, String.Empty);
            } finally {
                if (dbCommand != null) {
                    dbCommand.Connection.Close();
                }
            }

            return bResult;
        }
        #endregion

        #region Public methods for granting and revoking roles to/from users...
        /// <summary>
        /// Adds sUsername to role sRolename and returns true once the statement ran without an
        /// exception; any failure, including the name check below, is traced and gives false.
        /// </summary>
        public virtual bool GrantRole(String sUsername, String sRolename, CDbObjectFactory dbObjectFactory) {
            bool bResult = false;
            String sQuery = String.Empty;
            DbCommand dbCommand = null;

            try {
                if (dbObjectFactory.Database == CDbObjectFactory.DatabaseProduct.eSqlServer) {
                    // sp_addrolemember takes the role first and the member second; both go into
                    // N'...' Unicode literals with quotes doubled, so ab'c becomes N'ab''c'.
                    sQuery = String.Format("EXEC sp_addrolemember N'{0}', N'{1}'", EscapeLiteral(sRolename), EscapeLiteral(sUsername));
                } else if (dbObjectFactory.Database == CDbObjectFactory.DatabaseProduct.eOracle) {
                    // Oracle GRANT takes bare identifiers, not literals, so both names must
                    // consist only of letters, digits, _, $ and #: app_user passes, 'app user' is
                    // rejected.
                    if (!IsPlainIdentifier(sRolename) || !IsPlainIdentifier(sUsername)) {
                        throw new ArgumentException("Invalid role or user name.");
                    }
                    sQuery = String.Format("GRANT {0} TO {1}", sRolename, sUsername);
                } else {
                    throw new NotImplementedException(Properties.Resources.IDS_DB_NOT_SUPPORTED);
                }

                dbCommand = dbObjectFactory.CreateCommand(sQuery);

                dbCommand.Connection.Open();

                dbCommand.ExecuteNonQuery();

                bResult = true;
            } catch (DbException e) {
                CTrace.TraceException(e.StackTrace, e.Message, sQuery);
            } catch (Exception ex) {
                CTrace.TraceException(ex.StackTrace, ex.Message, String.Empty);
            } finally {
                if (dbCommand != null) {
                    dbCommand.Connection.Close();
                }
            }

            return bResult;
        }


        /// <summary>
        /// Removes sUsername from sRolename, with the same argument order, name rules, result and
        /// error handling as GrantRole.
        /// </summary>
        public virtual bool RevokeRole(String sUsername, String sRolename, CDbObjectFactory dbObjectFactory) {
            bool bResult = false;
            String sQuery = String.Empty;
            DbCommand dbCommand = null;

            try {
                if (dbObjectFactory.Database == CDbObjectFactory.DatabaseProduct.eSqlServer) {
                    // sp_droprolemember also takes the role before the member.
                    sQuery = String.Format("EXEC sp_droprolemember N'{0}', N'{1}'", EscapeLiteral(sRolename), EscapeLiteral(sUsername));
                } else if (dbObjectFactory.Database == CDbObjectFactory.DatabaseProduct.eOracle) {
                    if (!IsPlainIdentifier(sRolename) || !IsPlainIdentifier(sUsername)) {
                        throw new ArgumentException("Invalid role or user name.");
                    }
                    sQuery = String.Format("REVOKE {0} FROM {1}", sRolename, sUsername);
                } else {
                    throw new NotImplementedException(Properties.Resources.IDS_DB_NOT_SUPPORTED);
                }

                dbCommand = dbObjectFactory.CreateCommand(sQuery);

                dbCommand.Connection.Open();

                dbCommand.ExecuteNonQuery();

                bResult = true;
            } catch (DbException e) {
                CTrace.TraceException(e.StackTrace, e.Message, sQuery);
            } catch (Exception ex) {
                CTrace.TraceException(ex.StackTrace, ex.Message, String.Empty);
            } finally {
                if (dbCommand != null) {
                    dbCommand.Connection.Close();
                }
            }

            return bResult;
        }
        #endregion

        #region Private helpers
        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal: it's becomes
        /// it''s. Null is returned as is, and String.Format then writes it as empty text.
        /// </summary>
        private static String EscapeLiteral(String sValue) {
            return (sValue == null) ? sValue : sValue.Replace("'", "''");
        }

        /// <summary>
        /// Accepts only non-empty names made of letters or digits plus _, $ and #; null or empty
        /// gives false. Char.IsLetterOrDigit follows Unicode, so accented letters pass as well.
        /// </summary>
        private static bool IsPlainIdentifier(String sName) {
            if (String.IsNullOrEmpty(sName)) {
                return false;
            }

            foreach (char c in sName) {
                if (!(Char.IsLetterOrDigit(c) || c == '_' || c == '$' || c == '#')) {
                    return false;
                }
            }

            return true;
        }
        #endregion

    }
}
