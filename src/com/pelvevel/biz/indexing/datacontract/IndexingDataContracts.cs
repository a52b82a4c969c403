/*
 * Defines the request and response shapes exchanged with indexing services. They cover creating
 * and deleting collections, changing a collection's schema fields and copy-field rules, describing
 * field types, and passing config or leader-node details. Fields marked DataMember are what the
 * DataContract serializer sends, and no class here has any logic. Errors travel inside responses
 * as ErrorInfo, used by CollectionResp, SchemaError and SchemaResponse, rather than as exceptions.
 */
using System;
using System.Net;
using System.Runtime.Serialization;
using AppMsg;
using CVInfoRetrievalService.DataContract;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.indexing.datacontract
{
    /// <summary>
    /// Indexing data contracts
    /// </summary>
    class IndexingDC
    {
    }

    /// <summary>
    /// Error info
    /// </summary>
    [DataContract]
    public class ErrorInfo
    {
        /// <summary>
        /// Numeric code paired with errorMsg; this type serves as the error part of several
        /// responses below.
        /// </summary>
        [DataMember]
        public Int32 errorCode;

        [DataMember]
        public string errorMsg;
    }

    [DataContract]
    public class NameValuePair
    {
        /// <summary>
        /// Plain name and value strings, used for the extra property lists of the collection
        /// requests.
        /// </summary>
        [DataMember]
        public string name;

        [DataMember]
        public string value;
    }

    /// <summary>
    /// Targets a role by roleName and clientName, where CollectionReq names a collection and data
    /// source directly.
    /// </summary>
    [DataContract]
    public class RoleCollectionReq
    {
        [DataMember]
        public int cloudId;

        [DataMember]
        public int indexServerClientId;

        [DataMember]
        public string roleName;

        [DataMember]
        public string clientName;

        [DataMember]
        public System.Collections.Generic.List<NameValuePair> additionalCollectionProperty;
    }

    /// <summary>
    /// Collection request for role (indexing area)
    /// </summary>
    [DataContract]
    public class CollectionReq
    {
        [DataMember]
        public Int32 cloudId;

        [DataMember]
        public Int32 indexServerClientId;
        
        [DataMember]
        public string collectionName;

        [DataMember]
        public string dataSourceName;

        [DataMember]
        public CloudSourceType sourceType;

        [DataMember]
        public CloudSubSourceType subSourceType;

        /// <summary>
        /// Left at 0 when the sender does not set it, like numberOfShards below; these classes
        /// supply no defaults of their own.
        /// </summary>
        [DataMember]
        public int replicationFactor;

        [DataMember]
        public int numberOfShards;

        [DataMember]
        public System.Collections.Generic.List<NameValuePair> additionalCollectionProperty;

        /// <summary>
        /// False unless the sender sets it.
        /// </summary>
        [DataMember]
        public bool reuseIfExists;
    }

    [DataContract]
    public class CollectionResp
    {
        /// <summary>
        /// Data source id for the collection; failures come back in error instead.
        /// </summary>
        [DataMember]
        public Int32 datasourceId;

        [DataMember]
        public ErrorInfo error;
    }

    [DataContract]
    public class DeleteCollectionReq
    {
        [DataMember]
        public int datasourceId;

        [DataMember]
        public int cloudId;

        /// <summary>
        /// False unless the sender sets it.
        /// </summary>
        [DataMember]
        public bool forceDelete;

        [DataMember]
        public string collectionName;

        [DataMember]
        public CloudSourceType sourceType;

        [DataMember]
        public CloudSubSourceType subSourceType;

        [DataMember]
        public System.Collections.Generic.List<NameValuePair> collectionProperty;
    }

    /// <summary>
    /// Schema error
    /// </summary>
    [DataContract]
    public class SchemaError
    {
        [DataMember]
        public System.Collections.Generic.List<string> custom;

        /// <summary>
        /// Uses the standard System.Net HttpStatusCode enum, alongside the custom string list and
        /// ErrorInfo.
        /// </summary>
        [DataMember]
        public HttpStatusCode httpErrorCode;

        [DataMember]
        public ErrorInfo error;
    }

    /// <summary>
    /// Schema request
    /// </summary>
    [DataContract]
    public class SchemaRequest
    {
        [DataMember]
        public Int32 datasourceId;

        [DataMember]
        public int cloudId;

        [DataMember]
        public string collectionName;

        /// <summary>
        /// Regular fields, dynamic fields and copy-field rules travel in three separate lists, and
        /// any of them may be null when not sent.
        /// </summary>
        [DataMember]
        public System.Collections.Generic.List<FieldObject> fieldObjects;

        [DataMember]
        public System.Collections.Generic.List<FieldObject> dynamicFieldObjects;

        [DataMember]
        public System.Collections.Generic.List<CopyFieldObject> copyFieldObjects;

        [DataMember]
        public IndexServerLanguage indexServerLanguage;
    }

    public class CopyFieldObject
    {
        [DataMember]
        public string fieldName;

        [DataMember]
        public int status;

        /// <summary>
        /// Destination field names to add to, and remove from, the copy rule of fieldName.
        /// </summary>
        [DataMember]
        public System.Collections.Generic.List<string> addDestFieldNames;

        [DataMember]
        public System.Collections.Generic.List<string> removeDestFieldNames;
    }

    [DataContract]
    public class FieldType
    {
        /// <summary>
        /// field type name
        /// </summary>
        [DataMember]
        public string fieldTypeName;

        /// <summary>
        /// "ADD, UPDATE, DELETE"
        /// </summary>
        [DataMember]
        public FieldOperationType operation;

        /// <summary>
        /// json definition
        /// </summary>
        [DataMember]
        public string jsonTypeInfo;

        // I/P purpose only.
        [DataMember]
        public int status;
        /// <summary>
        /// Plain integer with no enum; FieldObject carries the same status and attribute pair.
        /// </summary>
        [DataMember]
        public int attribute;
    }

    [DataContract]
    public class FieldObject
    { 
        [DataMember]
        public string fieldName;

        /// <summary>
        /// "ADD, UPDATE, DELETE"
        /// </summary>
        [DataMember]
        public FieldOperationType operation;

        /// <summary>
        /// analysis type as text etc.
        /// </summary>
        [DataMember]
        public string datatype;

        /// <summary>
        /// Feature settings for the field; internalFeature holds a separate list type.
        /// </summary>
        [DataMember]
        public FeatureList features;

        [DataMember]
        public InternalFeatureList internalFeature;

        [DataMember]
        public string defaultValue;

        // I/P purpose only.
        [DataMember]
        public int status;
        [DataMember]
        public int attribute;
    }

    /// <summary>
    /// schema result from info retrieval
    /// </summary>
    [DataContract]
    public class SchemaResponse
    {
        [DataMember]
        public SchemaInfo schemaInfo;

        [DataMember]
        public ErrorInfo error;
    }

    /// <summary>
    /// Config request
    /// </summary>
    [DataContract]
    public class ConfigRequest
    {
        /// <summary>
        /// Data source the config applies to; the config itself travels in requestWrapper.
        /// </summary>
        [DataMember]
        public Int32 datasourceId;

        [DataMember]
        public ConfigRequestWrapper requestWrapper;
    }

    /// <summary>
    /// Identifies a leader node by client id, host name and server URL.
    /// </summary>
    [DataContract]
    public class LeaderNodeInfo
    {
        [DataMember]
        public int clientId;

        [DataMember]
        public string hostName;

        [DataMember]
        public string serverUrl;
    }
}
