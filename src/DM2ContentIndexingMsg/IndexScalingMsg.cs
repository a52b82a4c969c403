using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace DM2ContentIndexingMsg
{
    public enum ScaleIndexOperation
    {
        all = 0,
        pre_configure = 1,
        post_configure = 2
    }

    /// <summary>
    /// success is 0, so a core whose status was not given is not taken as failed.
    /// </summary>
    public enum EJobStatus
    {
        success = 0,
        failed = 1
    }

    public class ScaleIndexReq
    {
        public long jobId;
        public ScaleIndexOperation operationType;
        public CvEntitiesMsg.ClientEntity indexServerClient;
        public CvEntitiesMsg.ClientEntity sourceClient;
        public CvEntitiesMsg.ClientEntity destinationClient;
        public List<ScaleIndexCoreInfo> coresInfo;
    }

    public class ScaleIndexResp
    {
        public Error err;
        public List<ScaleIndexCoreInfo> coresInfo;
    }

    public class ScaleIndexCoreInfo
    {
        public string coreName;
        public string srcFolder;
        public string destFolder;
        public EJobStatus coreStatus;
        public Error err;
    }

    public class SEDataSourceRoutes
    {
        public List<SEDataSourceRoutesFDS> routes;
    }

    public class SEDataSourceRoutesFDS
    {
        public int federatedDataSourceId;
        public List<SEDataSourceRouteEntry> entries;
    }

    public class SEDataSourceRouteEntry
    {
        public string coreName;
        public int attribute;
        public SEDataSourceRouteNode routeNode;
    }

    public class SEDataSourceRouteNode
    {
        public CvEntitiesMsg.ClientEntity clientEntity;
        public int portNumber;
    }

    /// <summary>
    /// Passed on to the web server: elements and attributes other than the named members are kept.
    /// </summary>
    public class SEGetDataSourceRoutesReq
    {
        public List<int> federatedDataSourceIds;
        public List<string> coreNames;
        public CvEntitiesMsg.ClientEntity clientEntity;
        [XmlAnyElement]
        public XmlElement[] anyElements;
        [XmlAnyAttribute]
        public XmlAttribute[] anyAttributes;

        // Decoding leaves empty lists for absent elements; these keep them out of the forwarded XML.
        public bool ShouldSerializefederatedDataSourceIds() { return federatedDataSourceIds?.Count > 0; }
        public bool ShouldSerializecoreNames() { return coreNames?.Count > 0; }
    }

    public class SEGetDataSourceRoutesResp
    {
        public Error error;
        public SEDataSourceRoutes routes;
        [XmlAnyElement]
        public XmlElement[] anyElements;
        [XmlAnyAttribute]
        public XmlAttribute[] anyAttributes;
    }

    /// <summary>
    /// Body of the commit point requests sent to an index server node.
    /// </summary>
    public class SolrBackUpResponse
    {
        public List<BackUpCollectionInfo> dataCollections;
    }

    public class BackUpCollectionInfo
    {
        public string coreName;
        public string nodeUrl;
    }

    /// <summary>
    /// Reply of an index server node to a commit point request.
    /// </summary>
    public class SolrIndexBackup
    {
        public SolrIndexStatus error;
        public List<SolrIndexFileInfo> indexFileList;
    }

    public class SolrIndexFileInfo
    {
        public string coreName;
        public SolrIndexStatus status;
    }

    public class SolrIndexStatus
    {
        public int errorCode;
        public string errorMessage;
    }

    public class SECollectionInfo
    {
        public int coreId;
        public string coreName;
        public string computedCoreName;
        public string schemaType;
    }

    public class GetCollectionsResp
    {
        public Error error;
        public List<SECollectionInfo> collections;
    }
}
