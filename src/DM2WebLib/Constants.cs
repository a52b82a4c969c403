namespace DM2WebLib
{
    /// <summary>
    /// Settings names shared with the global Constants class.
    /// </summary>
    public static class Constants
    {
        public const string ADMIN_DELETE_ALLOWABLE_APPTYPES = "ADMIN_DELETE_ALLOWABLE_APPTYPES";
    }
}
