using System.Collections.Specialized;

namespace Allador.Data.Common
{
    /// <summary>
    /// Performs and reports on permission handling tasks.
    /// </summary>
    public static class CDbPermissions
    {
        /// <summary>
        /// Lazily created on first use; the unguarded check is not synchronized, so two threads
        /// reading Instance at once may each build an instance.
        /// </summary>
        private static CDbPermissionsImpl m_Instance = null;

        /// <summary>
        /// The implementation behind every static method here; replacing it through
        /// SetDbPermissionImpl changes all later calls.
        /// </summary>
        public static CDbPermissionsImpl Instance
        {
            get
            {
                if (m_Instance == null)
                {
                    m_Instance = new CDbPermissionsImpl();
                }

                return m_Instance;
            }
        }

        /// <summary>
        /// Passing null makes the next read of Instance build a fresh default implementation.
        /// </summary>
        public static void SetDbPermissionImpl(CDbPermissionsImpl dbPermissionImpl)
        {
            m_Instance = dbPermissionImpl;
        }

        /// <summary>
        /// Gets whether a user is a member of the specific role.
        /// </summary>
        /// <param name="sUsername">Database username to check.</param>
        /// <param name="sRolename">Role name.</param>
        /// <param name="dbObjectFactory">DB Object Factory.</param>
        /// <returns>True if role relation exists, false otherwise.</returns>
        public static bool IsRoleMember(string sUsername, string sRolename, CDbObjectFactory dbObjectFactory)
        {
            // All methods forward to the current Instance at call time, so a replacement takes
            // effect for the very next call.
            return Instance.IsRoleMember(sUsername, sRolename, dbObjectFactory);
        }

        /// <summary>
        /// Gets whether the Windows impersonated user is a member of the specific role.
        /// </summary>
        /// <param name="sRolename">Role name.</param>
        /// <param name="dbObjectFactory">DB Object Factory.</param>
        /// <returns>True if role relation exists, false otherwise.</returns>
        public static bool IsRoleMember(string sRolename, CDbObjectFactory dbObjectFactory)
        {
            return Instance.IsRoleMember(sRolename, dbObjectFactory);
        }

        /// <summary>
        /// Gets the roles to which the specific user belongs.
        /// </summary>
        /// <param name="sUsername">Username to impersonate.</param>
        /// <param name="dbObjectFactory">DB Object Factory.</param>
        /// <returns>Collection of strings.</returns>
        public static StringCollection GetUserRoles(string sUsername, CDbObjectFactory dbObjectFactory)
        {
            return Instance.GetUserRoles(sUsername, dbObjectFactory);
        }

        /// <summary>
        /// Gets the roles to which the Windows impersonated user belongs.
        /// </summary>
        /// <param name="dbObjectFactory">DB Object Factory.</param>
        /// <returns>Collection of strings.</returns>
        public static StringCollection GetUserRoles(CDbObjectFactory dbObjectFactory)
        {
            return Instance.GetUserRoles(dbObjectFactory);
        }

        /// <summary>
        /// Gets whether the Windows impersonated user has the specific permission on an object.
        /// </summary>
        /// <param name="sObjectName">Object.</param>
        /// <param name="sSqlPermission">Privilege.</param>
        /// <param name="dbObjectFactory">DB Object Factory.</param>
        /// <returns>True if permission exists, false otherwise.</returns>
        public static bool HasObjectPermission(string sObjectName, string sSqlPermission, CDbObjectFactory dbObjectFactory)
        {
            return Instance.HasObjectPermission(sObjectName, sSqlPermission, dbObjectFactory);
        }

        /// <summary>
        /// Adds the specific database permissions to a user.
        /// </summary>
        /// <param name="sUsername">A username registered into the database.</param>
        /// <param name="sRolename">Role name.</param>
        /// <param name="dbObjectFactory">DB Object Factory.</param>
        /// <returns>True if operation is successful, false otherwise.</returns>
        public static bool GrantRole(string sUsername, string sRolename, CDbObjectFactory dbObjectFactory)
        {
            return Instance.GrantRole(sUsername, sRolename, dbObjectFactory);
        }

        /// <summary>
        /// Removes the database permissions to a user.
        /// </summary>
        /// <param name="sUsername">A username registered into the database.</param>
        /// <param name="sRolename">Role name.</param>
        /// <param name="dbObjectFactory">DB Object Factory.</param>
        /// <returns>True if operation is successful, false otherwise.</returns>
        public static bool RevokeRole(string sUsername, string sRolename, CDbObjectFactory dbObjectFactory)
        {
            return Instance.RevokeRole(sUsername, sRolename, dbObjectFactory);
        }
    }
}
