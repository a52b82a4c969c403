/*
 * Drives the asynchronous search-and-update task endpoints end to end. Each request is
 * XML-encoded, posted to the service host under the operation name, and the reply is decoded into
 * an AsyncTaskResp. A task is started with BeginAsyncTask, polled with PollAsyncTaskStatus until
 * it leaves IN_PROCESS, and closed with EndAsyncTask, after which a poll for the same task id is
 * rejected. The first test checks the updated field directly in the index server's edge_11
 * collection. The second checks that errors are reported either when the task begins or after
 * polling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AppMsg;
using CvEntitiesMsg;
using DM2ContentIndexingMsg;
using DM2WebLib;
using Newtonsoft.Json.Linq;
using XmlManagedMsg;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// xUnit does not run classes of the same collection in parallel with each other, so these
    /// tests and the central index tests take turns on the service host.
    /// </summary>
    [Collection("service")]
    public class AsyncTaskTests
    {
        private readonly ServiceHost host;

        public AsyncTaskTests(ServiceHost host)
        {
            this.host = host;
        }

        /// <summary>
        /// The operation name becomes the URL path, and the reply element is turned back into text
        /// and decoded into a new AsyncTaskResp.
        /// </summary>
        private async Task<AsyncTaskResp> Call(string operation, AsyncTaskReq req)
        {
            return XMLDecoder.ReadXml((await host.PostXml("/" + operation, XMLEncoder.encode(req))).ToString(), new AsyncTaskResp());
        }

        /// <summary>
        /// Every task started here sets REVIEWED to yes on whatever the search finds. A null search
        /// is passed through unchanged, and the second test relies on that.
        /// </summary>
        private async Task<AsyncTaskResp> Begin(CVSearchReq search)
        {
            var update = new NameValueMaps();
            update.AddValue("REVIEWED", "yes");
            return await Call("BeginAsyncTask", new AsyncTaskReq { taskType = AsyncTaskType.SEARCH_AND_UPDATE, searchAndUpdateReq = new SearchAndUpdateReq { searchReq = search, updateFields = update } });
        }

        private async Task<AsyncTaskResp> PollUntilDone(string taskId)
        {
            AsyncTaskResp resp;
            int tries = 0;
            // Polls at least once and stops at the first state other than IN_PROCESS, or after 100
            // replies with 99 waits of 200 ms (about 20 seconds). On timeout the last IN_PROCESS
            // reply is returned, so the caller's state assertion fails instead of hanging.
            while ((resp = await Call("PollAsyncTaskStatus", new AsyncTaskReq { taskId = taskId })).state == AsyncTaskState.IN_PROCESS && ++tries < 100)
            {
                await Task.Delay(200);
            }
            return resp;
        }

        /// <summary>
        /// Restricts the keyword search to app id 11. With withCoreType false, queryParams is null,
        /// so the ENABLE_MIXEDVIEW parameter is left out.
        /// </summary>
        private static CVSearchReq Search(string keyword, bool withCoreType = true)
        {
            return new CVSearchReq
            {
                advSearchGrp = new CVAdvSearchGroup
                {
                    cvSearchKeyword = new CVSearchKeyword { keyword = keyword },
                    galaxyFilter = new List<CVGalaxySecurityGroup> { new CVGalaxySecurityGroup { appIdList = new List<int> { 11 } } }
                },
                searchProcessingInfo = new CVSearchProcessingInfo
                {
                    queryParams = withCoreType ? new List<SearchParameters> { new SearchParameters { param = "ENABLE_MIXEDVIEW", value = "true" } } : null
                }
            };
        }

        [Fact]
        public async Task SearchAndUpdateSetsTheFieldsOfTheFoundItemsOnly()
        {
            // A fresh mark for each run keeps the search from matching items left behind by
            // earlier runs.
            string mark = Guid.NewGuid().ToString("N");
            var items = Enumerable.Range(0, 4).Select(i =>
            {
                var props = new NameValueMaps();
                // Three items carry the exact mark and the fourth carries the mark plus x. A
                // MARK:mark search finds 3 of the 4, while the later MARK:mark* index query would
                // also catch the fourth if it had been updated.
                props.AddValue("MARK", i < 3 ? mark : mark + "x");
                return new CVCentralIndexItem { itemPath = $"\\\\w5\\{mark}\\f{i}.txt", guid = Guid.NewGuid().ToString(), customProperties = props };
            }).ToList();
            await host.PostXml("/InsertNewItems", XMLEncoder.encode(new CVCentralIndexItemReq { appId = new GenericEntity { subclientId = 11 }, indexItems = items }));

            AsyncTaskResp begin = await Begin(Search("MARK:" + mark));
            Assert.Equal(AsyncTaskState.INITIATED, begin.state);
            AsyncTaskResp done = await PollUntilDone(begin.taskId);
            Assert.Equal(AsyncTaskState.COMPLETED, done.state);
            Assert.Equal(3, done.searchAndUpdateResp.numFound);
            Assert.Equal(3, done.searchAndUpdateResp.numUpdated);
            // Reads the index server directly instead of going through the service. Only documents
            // with REVIEWED:yes and a MARK starting with the mark come back, and all three must
            // have the exact mark, which shows the fourth item was left untouched.
            JObject index = JObject.Parse(await host.Client.GetStringAsync($"{host.IndexServerUrls[0]}/solr/edge_11/select?q=REVIEWED:yes AND MARK:{mark}*&fl=MARK&wt=json"));
            Assert.Equal(new[] { mark, mark, mark }, index["response"]["docs"].Select(d => (string)d["MARK"]));

            // EndAsyncTask reports the final state and forgets the task, so a later poll with the
            // same id returns BadParameters.
            Assert.Equal(AsyncTaskState.COMPLETED, (await Call("EndAsyncTask", new AsyncTaskReq { taskId = begin.taskId })).state);
            AsyncTaskResp unknown = await Call("PollAsyncTaskStatus", new AsyncTaskReq { taskId = begin.taskId });
            Assert.Equal(CVResponse.BadParameters, unknown.errorCode);
        }

        [Fact]
        public async Task MissingSearchAndFailedSearchAreReported()
        {
            // A null search is refused at begin time, so there is no task to poll.
            Assert.Equal(CVResponse.SearchAndUpdateBeginError, (await Begin(null)).errorCode);

            // Without a core-type parameter the search itself fails, in the background.
            AsyncTaskResp failed = await PollUntilDone((await Begin(Search("*:*", false))).taskId);
            Assert.Equal(AsyncTaskState.FAILED, failed.state);
            Assert.Equal(CVResponse.SearchAndUpdateError, failed.errorCode);
        }
    }
}
