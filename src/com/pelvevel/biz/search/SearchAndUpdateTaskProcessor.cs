using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DM2ContentIndexingMsg;
using DM2WebLib;
using Newtonsoft.Json.Linq;
using Pelvevel.InfoRetrieval;
using com.pelvevel.biz.common;
using com.pelvevel.biz.legacy;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// SEARCH_AND_UPDATE: finds the documents of the request's search, page by page, then sets the
    /// request's fields on them (Solr atomic set) and commits once at the end.
    /// </summary>
    public class SearchAndUpdateTaskProcessor : IAsyncTaskProcessor
    {
        const int PAGE_SIZE = 1000;

        private AsyncTaskState state = AsyncTaskState.INITIATED;
        private string error;
        private long numFound;
        private long numUpdated;

        public void EnsureValidRequest(AsyncTaskReq req)
        {
            if (req?.searchAndUpdateReq?.searchReq == null)
            {
                throw new CustomException(CVResponse.SearchAndUpdateBeginError, "The search of the request is missing");
            }
            if ((req.searchAndUpdateReq.updateFields?.nameValues?.Count ?? 0) == 0)
            {
                throw new CustomException(CVResponse.SearchAndUpdateBeginError, "The request has no fields to update");
            }
        }

        public void process(AsyncTaskReq req)
        {
            state = AsyncTaskState.IN_PROCESS;
            Task.Factory.StartNew(() => SearchAndUpdate(req.searchAndUpdateReq));
        }

        public AsyncTaskResp getStatus()
        {
            return new AsyncTaskResp
            {
                state = state,
                errorCode = state == AsyncTaskState.FAILED ? CVResponse.SearchAndUpdateError : 0,
                error = error,
                searchAndUpdateResp = new SearchAndUpdateResp { numFound = Interlocked.Read(ref numFound), numUpdated = Interlocked.Read(ref numUpdated) }
            };
        }

        public AsyncTaskResp finish()
        {
            return getStatus();
        }

        private void SearchAndUpdate(SearchAndUpdateReq req)
        {
            string taskName = "SearchAndUpdateTaskProcessor:SearchAndUpdate";
            try
            {
                // All ids are collected before the first update, so updated documents that no longer
                // match do not shift the pages.
                List<string> documentIds = FindDocuments(req.searchReq);
                SolrQueryLayer updateLayer = (SolrQueryLayer)QueryLayerFactory.GetQueryLayer(SearchProvider.SOLR, QueryLayerType.SearchAndUpdate);
                updateLayer.Servers = req.searchReq.listOfCIServer;
                foreach (List<string> batch in documentIds.Partition(PAGE_SIZE))
                {
                    updateLayer.Update(new JArray(batch.Select(id => CentralIndexSearchCriteria.SetFields(id, req.updateFields, false))), false);
                    Interlocked.Add(ref numUpdated, batch.Count);
                }
                updateLayer.Update(new JArray(), true);
                GlobalInitializer.getLogger().DebugLvl(taskName, 4, "numFound [{0}] numUpdated [{1}]", numFound, numUpdated);
                state = AsyncTaskState.COMPLETED;
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(taskName, ex);
                error = ex.Message;
                state = AsyncTaskState.FAILED;
            }
        }

        /// <summary>
        /// Runs the search as the Search operation does (which fills the request's index servers)
        /// and returns the ids of all documents it matches. Each server pages on its own, so the
        /// offset moves by a whole page until no server returns more.
        /// </summary>
        private List<string> FindDocuments(CVSearchReq searchReq)
        {
            List<string> documentIds = new List<string>();
            SearchImpl search = new SearchImpl();
            searchReq.searchProcessingInfo = searchReq.searchProcessingInfo ?? new CVSearchProcessingInfo();
            searchReq.searchProcessingInfo.pageSize = PAGE_SIZE;
            searchReq.searchProcessingInfo.resultOffset = 0;
            List<GResultItem> page;
            do
            {
                CVSearchResp resp = search.Search(searchReq);
                if (resp.errList?.Count > 0)
                {
                    throw new CustomException(resp.errList[0].errorCode, resp.errList[0].errLogMessage);
                }
                Interlocked.Exchange(ref numFound, resp.proccessingInfo.totalHits);
                page = resp.searchResult.resultItem;
                documentIds.AddRange(page.Select(item => item.documentId));
                searchReq.searchProcessingInfo.resultOffset += PAGE_SIZE;
            }
            while (page.Count > 0 && documentIds.Count < numFound);
            return documentIds;
        }
    }
}
