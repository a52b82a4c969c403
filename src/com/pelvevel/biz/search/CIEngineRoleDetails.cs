namespace com.pelvevel.biz.search
{
    /// <summary>
    /// The index engine role (CIEngineRole) and core type a search asks for.
    /// </summary>
    public class CIEngineRoleDetails
    {
        public CIEngineRoleDetails(string role, AppMsg.IndexCoreType coreType)
        {
            Role = role;
            CoreType = coreType;
        }

        public string Role { get; private set; }

        public AppMsg.IndexCoreType CoreType { get; private set; }
    }
}
