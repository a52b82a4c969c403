/*
 * Data classes for the metadata of an action-log item. IdxMetadata holds an optional Dynamics 365
 * record described by D365Data, and a D365ObjectType gives the kind of that record.
 */
using System;

namespace IdxMetadataMsg
{
    /// <summary>
    /// Application metadata of an action-log item.
    /// </summary>
    public class IdxMetadata
    {
        /// <summary>
        /// Null unless set, as on a new IdxMetadata.
        /// </summary>
        public D365Data d365Data;
    }

    /// <summary>
    /// Dynamics 365 metadata of an item; times are Unix seconds.
    /// </summary>
    public class D365Data
    {
        public D365ObjectType type;
        public string id;
        public string name;
        public string displayName;
        public string entityId;
        public string entityName;
        public string instanceId;
        public string instanceName;
        public string createdByGuid;
        public string createdByName;
        public string modifiedByGuid;
        public string modifiedByName;
        public string ownerGuid;
        public string ownerName;
        public string contenthash;
        public string internalDetails;
        public uint flags;
        public int createdTime;
        public int deletedTime;
    }

    public enum D365ObjectType
    {
        /// <summary>
        /// A new D365Data has this type, since its type field starts at zero.
        /// </summary>
        DEFAULT = 0,
        INSTANCE = 1,
        ENTITY = 2,
        ATTACHMENT = 3,
        RICHTEXT_IMAGE_ATTACHMENT = 4
    }
}
