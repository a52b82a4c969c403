/*
 * Tests search against the shared service and supplies helpers that other test classes use. Index
 * posts items to InsertNewItems, Item builds one item from name–value pairs, Req builds a search
 * request limited to one subclient, and Ok checks a generic reply. Each test indexes items tagged
 * with its own fresh tag, searches by that tag and reads values back from the decoded
 * CVSearchResp. The last test calls SearchUtils directly and needs no service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AppMsg;
using com.pelvevel.biz.search;
using DM2ContentIndexingMsg;
using DM2WebLib;
using Pelvevel.InfoRetrieval.Constants;
using XmlManagedMsg;
using Xunit;

namespace Backend.Tests
{
    [Collection("service")]
    public class SearchTests
    {
        private readonly ServiceHost host;
        /// <summary>
        /// A new value per test instance, so the items of one test never match another test's
        /// query.
        /// </summary>
        private readonly string tag = Guid.NewGuid().ToString("N");

        public SearchTests(ServiceHost host)
        {
            this.host = host;
        }

        /// <summary>
        /// Indexes files a0..a{count-1} (SIZEINKB = Sizes[position], TAG = this test's tag) under subclient 11.
        /// </summary>
        private Task Index(int count, string body = null) =>
            Index(host, 11, Enumerable.Range(0, count).Select(i => Item($@"\s\{tag}\a{i}.txt", ("TAG", tag), ("SIZEINKB", Sizes[i]), ("BODY", body))).ToArray());

        // Numbers of different digit counts, sent as text: they must still sort as numbers.
        private static readonly string[] Sizes = { "9", "10", "100", "1000", "10000" };

        /// <summary>
        /// Indexes the items under the subclient through InsertNewItems.
        /// </summary>
        internal static async Task Index(ServiceHost host, int subclient, params CVCentralIndexItem[] items)
        {
            // The subclient goes into appId.subclientId, and all items are sent in a single
            // request.
            var req = new CVCentralIndexItemReq { appId = new CvEntitiesMsg.GenericEntity { subclientId = subclient }, indexItems = items.ToList() };
            // Fails the test unless the reply's errorCode is 0 or absent.
            Ok(await host.PostXml("/InsertNewItems", XMLEncoder.encode(req)));
        }

        /// <summary>
        /// Each item gets a new GUID and datatype 1. Pairs with a null value are dropped, so
        /// ("BODY", null) adds no property.
        /// </summary>
        internal static CVCentralIndexItem Item(string path, params (string name, string value)[] props) => new CVCentralIndexItem
        {
            itemPath = path, guid = Guid.NewGuid().ToString(), datatype = 1,
            customProperties = new NameValueMaps { nameValues = props.Where(p => p.value != null).Select(p => new NameValueMap { name = p.name, value = p.value }).ToList() }
        };

        /// <summary>
        /// A reply without an errorCode element counts as success and is read as "0".
        /// </summary>
        internal static void Ok(System.Xml.Linq.XElement genericResp) => Assert.Equal("0", genericResp.Element("errorCode")?.Value ?? "0");

        /// <summary>
        /// The galaxy filter always starts with subclient 11 in appIdList; tests overwrite
        /// appIdList[0] to search another subclient. Query parameters are copied in the order
        /// given.
        /// </summary>
        internal static CVSearchReq Req(string keyword, int pageSize, params (string param, string value)[] queryParams) => new CVSearchReq
        {
            advSearchGrp = new CVAdvSearchGroup
            {
                cvSearchKeyword = new CVSearchKeyword { keyword = keyword },
                galaxyFilter = new List<CVGalaxySecurityGroup> { new CVGalaxySecurityGroup { appIdList = new List<int> { 11 } } }
            },
            searchProcessingInfo = new CVSearchProcessingInfo
            {
                pageSize = pageSize,
                queryParams = queryParams.Select(p => new SearchParameters { param = p.param, value = p.value }).ToList()
            }
        };

        /// <summary>
        /// With no request an empty body is posted, and the reply XML is decoded into a new
        /// CVSearchResp.
        /// </summary>
        private async Task<CVSearchResp> Post(string operation, object req = null) =>
            XMLDecoder.ReadXml((await host.PostXml(operation, req == null ? "" : XMLEncoder.encode(req))).ToString(), new CVSearchResp());

        /// <summary>
        /// Returns the first value of the named property, or null when the item lacks it.
        /// </summary>
        private static string Prop(GResultItem item, string name) => item.customProperties.nameValues.FirstOrDefault(n => n.name == name)?.value;

        [Fact]
        public async Task SearchFindsByKeywordOrFieldPagedSortedWithTheFieldsAsked()
        {
            // Every item's BODY contains the tag as a word.
            await Index(5, "quarterly " + tag);
            CVSearchReq req = Req("TAG:" + tag, 2, ("ENABLE_MIXEDVIEW", "true"), ("RESPONSE_FIELD_LIST", "CONTENTID,SIZEINKB"), ("SORTFIELD", "SIZEINKB"));
            // Sorted as numbers the sizes are 9, 10, 100, 1000, 10000, so offset 2 with page size
            // 2 gives 100 and 1000. A text sort would give 1000 and 10000 instead.
            req.searchProcessingInfo.resultOffset = 2;
            CVSearchResp resp = await Post("/Search", req);
            // totalHits counts all five matches, not just the page.
            Assert.Equal(5, resp.proccessingInfo.totalHits);
            Assert.Equal(new[] { "100", "1000" }, resp.searchResult.resultItem.Select(i => Prop(i, "SIZEINKB")));
            // Only the two requested fields come back on each item.
            Assert.All(resp.searchResult.resultItem, i => Assert.Equal(new[] { "CONTENTID", "SIZEINKB" }, i.customProperties.nameValues.Select(n => n.name).OrderBy(n => n)));

            // A bare keyword with no field name also finds all five items.
            CVSearchResp byKeyword = await Post("/Search", Req(tag, 10, ("ENABLE_MIXEDVIEW", "true")));
            Assert.Equal(5, byKeyword.proccessingInfo.totalHits);
        }

        [Fact]
        public async Task StreamedSearchIsReadPageByPageToTheEndThenForgotten()
        {
            await Index(5);
            // Five items in pages of 2: the first reply already holds page one, the following
            // calls give 2 and then 1 item, and a further call returns the empty-page error.
            CVSearchResp first = await Post("/Search", Req("TAG:" + tag, 2, ("ENABLE_MIXEDVIEW", "true"), (SolrBaseSearchCriteria.StreamResultsParam, "true")));
            Assert.Equal(2, first.searchResult.resultItem.Count);
            string next = "/GetNextSearchResults?resultId=" + first.streamResultId;
            Assert.Equal(2, (await Post(next)).searchResult.resultItem.Count);
            Assert.Single((await Post(next)).searchResult.resultItem);
            Assert.Equal(CVResponse.EmptyPageError, (await Post(next)).errList.Single().errorCode);

            // Ending the read drops the result id, so a later page request answers
            // NoStreamResultsId.
            Ok(await host.PostXml("/EndReadSearchResults?resultId=" + first.streamResultId));
            Assert.Equal(CVResponse.NoStreamResultsId, (await Post(next)).errList.Single().errorCode);
        }

        [Fact]
        public async Task EraseByQueryHidesWhatTheQueryMatches()
        {
            await Index(3);
            // Of sizes 9, 10 and 100 the query matches 9 and 100, leaving only 10 visible.
            CVSearchReq erase = Req($"TAG:{tag} AND SIZEINKB:(9 OR 100)", 0);
            Ok(await host.PostXml("/EraseByQuery", XMLEncoder.encode(erase)));
            CVSearchResp resp = await Post("/Search", Req("TAG:" + tag, 10, ("ENABLE_MIXEDVIEW", "true"), ("RESPONSE_FIELD_LIST", "SIZEINKB")));
            Assert.Equal(new[] { "10" }, resp.searchResult.resultItem.Select(i => Prop(i, "SIZEINKB")));
        }

        [Fact]
        public async Task SearchWithoutCoreTypeOrGalaxyFilterIsRefused()
        {
            // Without a core-type flag such as ENABLE_MIXEDVIEW, search preparation fails. Setting
            // the flag but leaving the galaxy filter null fails the same way.
            Assert.Equal(CVResponse.SearchPreperationFailed, (await Post("/Search", Req("*:*", 1))).errList.Single().errorCode);
            CVSearchReq noFilter = Req("*:*", 1, ("ENABLE_MIXEDVIEW", "true"));
            noFilter.advSearchGrp.galaxyFilter = null;
            Assert.Equal(CVResponse.SearchPreperationFailed, (await Post("/Search", noFilter)).errList.Single().errorCode);
        }

        [Fact]
        public void CoreTypeComesFromTheQueryParametersAndRoleFromTheSubclient()
        {
            // Sets each given flag to "true" on a request for subclient 11 and returns only the
            // core type.
            IndexCoreType CoreType(params string[] flags) =>
                SearchUtils.GetCIEngineRoleDetails(Req("", 0, flags.Select(f => (f, "true")).ToArray())).CoreType;
            // ALL_VERSIONS with EXTENT_SEARCH gives the extent type, and adding MIXEDVIEW turns it
            // into the version type. ALL_VERSIONS with MIXEDVIEWSEARCH also gives the version
            // type, and MIXEDVIEWSEARCH alone gives the latest type.
            Assert.Equal(IndexCoreType.Extent3DFS, CoreType("ENABLE_ALL_VERSIONS", "ENABLE_EXTENT_SEARCH"));
            Assert.Equal(IndexCoreType.Version3DFS, CoreType("ENABLE_EXTENT_SEARCH", "ENABLE_ALL_VERSIONS", "ENABLE_MIXEDVIEW"));
            Assert.Equal(IndexCoreType.Version3DFS, CoreType("ENABLE_MIXEDVIEWSEARCH", "ENABLE_ALL_VERSIONS"));
            Assert.Equal(IndexCoreType.Latest3DFS, CoreType("ENABLE_MIXEDVIEWSEARCH"));
            // A request whose only flag is ENABLE_ALL_VERSIONS set to false yields no role details
            // at all.
            Assert.Null(SearchUtils.GetCIEngineRoleDetails(Req("", 0, ("ENABLE_ALL_VERSIONS", "false"))));

            string Role(int subclient)
            {
                CVSearchReq req = Req("", 0, ("ENABLE_MIXEDVIEW", "true"));
                // The role follows the subclient in the galaxy filter: 11, 12 and 13 give the
                // three roles asserted below.
                req.advSearchGrp.galaxyFilter[0].appIdList[0] = subclient;
                return SearchUtils.GetCIEngineRoleDetails(req).Role;
            }
            Assert.Equal(CIEngineRole.EdgeRole, Role(11));
            Assert.Equal(CIEngineRole.FSRole, Role(12));
            Assert.Equal(CIEngineRole.ExchangeRole, Role(13));
        }
    }
}
