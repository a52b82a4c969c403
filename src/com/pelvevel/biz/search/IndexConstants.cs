/*
 * Names of index fields, kept in one place so callers use a constant instead of spelling the
 * field. The top-level keys place an item in its archive file and in the job that wrote it, and
 * the nested class groups the fields of Dynamics 365 items.
 */
namespace com.pelvevel.biz.search
{
    public static class IndexConstants
    {
        /// <summary>
        /// Index fields of the archive file that holds an item's backed-up data, and of the job
        /// that wrote it.
        /// </summary>
        public const string ArchiveFileIdKey = "ARCHIVE_FILE_ID";
        public const string ArchiveFileOffsetKey = "ARCHIVE_FILE_OFFSET";
        public const string JobIdKey = "JOBID";

        /// <summary>
        /// Index fields of Dynamics 365 items.
        /// </summary>
        public static class D365Field
        {
            /// <summary>
            /// The stored field name is the constant's value, not the member name, and every value
            /// here starts with D365_.
            /// </summary>
            public const string ObjectKey = "D365_OBJECT_TYPE";
            public const string IdKey = "D365_ID";
            public const string NameKey = "D365_NAME";
            public const string DisplayNameKey = "D365_DISPLAY_NAME";
            public const string EntityId = "D365_ENTITY_ID";
            public const string EntityName = "D365_ENTITY_NAME";
            public const string InstanceId = "D365_INSTANCE_ID";
            public const string InstanceName = "D365_INSTANCE_NAME";
            public const string CreatedById = "D365_CREATED_BY_ID";
            public const string CreatedByName = "D365_CREATED_BY_NAME";
            public const string ModifiedById = "D365_MODIFIED_BY_ID";
            public const string ModifiedByName = "D365_MODIFIED_BY_NAME";
            public const string OwnerById = "D365_OWNER_ID";
            public const string OwnerByName = "D365_OWNER_NAME";
            public const string ContentHash = "D365_CONTENT_HASH";
            public const string InternalDetails = "D365_INTERNAL_DETAILS";
            public const string Attributes = "D365_ATTRIBUTES";
            /// <summary>
            /// The field is stored as D365_CREATED_TIME, with no FILE in it, so queries must use
            /// the value rather than the member name.
            /// </summary>
            public const string FileCreatedTimeKey = "D365_CREATED_TIME";
        }
    }
}
