namespace DM2WebLib
{
    /// <summary>
    /// Columns of the email policy association; the member name is used as the parameter name.
    /// </summary>
    public enum EAPPEmailConfigPolicyAssoc
    {
        USER_GUID
    }
}
