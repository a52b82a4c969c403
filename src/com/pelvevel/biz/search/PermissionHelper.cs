using System.Collections.Generic;
using DM2WebDB;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Names of the index fields that hold an item's share permissions: allow or deny, view or
    /// edit, for users and for groups, plus the flag telling whether permissions were set.
    /// </summary>
    public static class PermissionHelper
    {
        public const string IS_PERMISSION_SET_FIELD = "IS_PERMISSION_SET";

        private const string ALLOW_VIEW_USERS = "ALLOW_VIEW_USERS";
        private const string ALLOW_VIEW_GROUPS = "ALLOW_VIEW_GROUPS";
        private const string ALLOW_EDIT_USERS = "ALLOW_EDIT_USERS";
        private const string ALLOW_EDIT_GROUPS = "ALLOW_EDIT_GROUPS";
        private const string DENY_VIEW_USERS = "DENY_VIEW_USERS";
        private const string DENY_VIEW_GROUPS = "DENY_VIEW_GROUPS";
        private const string DENY_EDIT_USERS = "DENY_EDIT_USERS";
        private const string DENY_EDIT_GROUPS = "DENY_EDIT_GROUPS";

        /// <summary>
        /// The eight permission fields and the permission-set flag.
        /// </summary>
        public static readonly List<string> PermissionFields = new List<string>
        {
            ALLOW_VIEW_USERS, ALLOW_VIEW_GROUPS, ALLOW_EDIT_USERS, ALLOW_EDIT_GROUPS,
            DENY_VIEW_USERS, DENY_VIEW_GROUPS, DENY_EDIT_USERS, DENY_EDIT_GROUPS,
            IS_PERMISSION_SET_FIELD
        };

        public static bool IsPermissionsEnabled(int subclientId)
        {
            return new dmClient().GetEnablePermissionCheck(subclientId);
        }

        public static string GetUserPermissionField(bool allow, bool view)
        {
            if (allow)
            {
                return view ? ALLOW_VIEW_USERS : ALLOW_EDIT_USERS;
            }
            return view ? DENY_VIEW_USERS : DENY_EDIT_USERS;
        }

        public static string GetGroupPermissionField(bool allow, bool view)
        {
            if (allow)
            {
                return view ? ALLOW_VIEW_GROUPS : ALLOW_EDIT_GROUPS;
            }
            return view ? DENY_VIEW_GROUPS : DENY_EDIT_GROUPS;
        }
    }
}
