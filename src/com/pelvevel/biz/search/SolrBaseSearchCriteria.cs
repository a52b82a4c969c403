using System;
using System.Collections.Generic;
using System.IO;
using DM2ContentIndexingMsg;
using Pelvevel.InfoRetrieval;
using com.pelvevel.biz.export;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Search criteria on Solr index servers: takes a search request (init), runs it on the
    /// request's index servers and gives the response, a result stream, an export or a compare.
    /// </summary>
    public class SolrBaseSearchCriteria
    {
        /// <summary>
        /// The index servers the criteria works on (the request's listOfCIServer after init).
        /// </summary>
        protected List<CIServer> ciServers;

        /// <summary>
        /// The subclient (APPID) the criteria works for.
        /// </summary>
        protected int apid;

        /// <summary>
        /// True when the index servers form a cloud that routes by key instead of by collection.
        /// </summary>
        protected bool IsCloudMode;

        /// <summary>
        /// The routing key (e.g. a mailbox guid) of searches in cloud mode.
        /// </summary>
        protected string indexRoutingKey;

        protected object GetCloudRoutingKeyForSearch()
        {
            return indexRoutingKey;
        }

        /// <summary>
        /// Makes the given index servers the ones the criteria works on.
        /// </summary>
        protected void InitSearchEngine(List<CIServer> servers)
        {
            ciServers = servers;
        }

        /// <summary>
        /// The query layer the criteria builds and runs its queries with.
        /// </summary>
        public IQueryLayer QueryLayer { get; set; }

        /// <summary>
        /// Not null after init; init puts the errors it finds in its errList.
        /// </summary>
        public CVSearchResp SearchResponse { get; protected set; }

        public virtual void init(CVSearchReq req)
        {
            throw new NotImplementedException();
        }

        public virtual void InitiateSearch()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The index servers' raw result stream; the caller disposes it.
        /// </summary>
        public virtual Stream ExecuteStream()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Exports all results through exportInput.reportWriter; returns an ExportStream.
        /// </summary>
        public virtual Stream Export(ExportType exportType, ExportResultsInput exportInput)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Compares the results of the request's two time ranges; returns an ExportStream, or the
        /// raw stream when exportInput.rawMode is set.
        /// </summary>
        public virtual Stream CompareResults(PITCompareSearchReq compareReq, ExportResultsInput exportInput)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Whether the search spans more than one index server.
        /// </summary>
        public virtual bool GetIsMultiNode()
        {
            return ciServers != null && ciServers.Count > 1;
        }
    }
}
