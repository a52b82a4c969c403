namespace com.pelvevel.biz.sea
{
    /// <summary>
    /// Valid Capability that we support.
    /// </summary>
    public enum DCubeCapability
    {
        /// <summary>
        /// Numbers are stored as given; USER_MANAGEMENT does not follow the 2xx sequence.
        /// </summary>
        NONE = 0,
        VIEW = 201,
        EDIT = 202,
        DELETE = 203,
        EXECUTE = 204,
        USER_MANAGEMENT = 107
    }
}
