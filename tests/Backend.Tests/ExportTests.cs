/*
 * Tests the export endpoints, point-in-time comparison and index import against the shared
 * service, reusing the static Index, Item and Req helpers of SearchTests. Each test indexes items
 * that carry its own tag and builds a search request that matches only that tag. It posts the
 * request to an operation and reads the reply either as text lines or as XML. The export tests
 * check the header row, the order of rows and how stored values are turned into display text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AppMsg;
using DM2ContentIndexingMsg;
using DM2WebLib;
using Newtonsoft.Json.Linq;
using XmlManagedMsg;
using Xunit;
using static Backend.Tests.SearchTests;

namespace Backend.Tests
{
    /// <summary>
    /// Being in the "service" collection gives every test the one shared ServiceHost, and xUnit
    /// runs the tests of one collection one after another.
    /// </summary>
    [Collection("service")]
    public class ExportTests
    {
        private readonly ServiceHost host;
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a fresh tag and its items
        /// cannot be matched by another test's query.
        /// </summary>
        private readonly string tag = Guid.NewGuid().ToString("N");

        public ExportTests(ServiceHost host)
        {
            this.host = host;
        }

        /// <summary>
        /// Item i gets the path \e\{tag}\f{i}.txt and its own properties plus TAG. Two property
        /// lists give f0 and f1, both in the given subclient.
        /// </summary>
        private Task IndexTagged(int subclient, params (string name, string value)[][] items) =>
            Index(host, subclient, items.Select((props, i) => Item($@"\e\{tag}\f{i}.txt", props.Append(("TAG", tag)).ToArray())).ToArray());

        /// <summary>
        /// The mixed-view flag is put first on every request because a search without a core-type
        /// flag is refused, as SearchTests shows.
        /// </summary>
        private CVSearchReq TagReq(params (string param, string value)[] queryParams) =>
            Req("TAG:" + tag, 0, queryParams.Prepend(("ENABLE_MIXEDVIEW", "true")).ToArray());

        private async Task<string[]> Lines(string operation, object req)
        {
            var (status, body) = await host.Post(operation, XMLEncoder.encode(req));
            // The reply body becomes the failure message, so a refused request shows the service's
            // own error text.
            Assert.True(status == 200, body);
            // Splits on '\n', drops empty lines and strips a trailing '\r', so CRLF and LF replies
            // compare alike and a final newline adds no row.
            return body.Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => l.TrimEnd('\r')).ToArray();
        }

        [Fact]
        public async Task ExportWritesAHeaderAndOneConvertedRowPerItem()
        {
            // Sizes 10 and 9 are indexed in that order, and the SORTFIELD makes 9 come first in
            // the output.
            await IndexTagged(11, new[] { ("SIZEINKB", "10"), ("CLIENT_ID", "2"), ("ISARCHIVE", "1") }, new[] { ("SIZEINKB", "9"), ("CLIENT_ID", "2"), ("ISARCHIVE", "0") });
            CVSearchReq req = TagReq(("RESPONSE_FIELD_LIST", "SIZEINKB,CLIENT_ID,ISARCHIVE"), ("SORTFIELD", "SIZEINKB"), ("INTEGER_TO_YES_NO_FIELDS", "ISARCHIVE"));
            // The galaxy filter's client list supplies the name that CLIENT_ID 2 is shown as.
            // ISARCHIVE is listed in INTEGER_TO_YES_NO_FIELDS, so 1 becomes Yes and 0 becomes No.
            req.advSearchGrp.galaxyFilter[0].clients = new List<CVGalaxySecurityClient> { new CVGalaxySecurityClient { clientId = 2, clientName = "fileserver1" } };
            Assert.Equal(new[] { "SIZEINKB,CLIENT_ID,ISARCHIVE", "9,fileserver1,No", "10,fileserver1,Yes" }, await Lines("/Export?writer=" + (int)CVExportSearchWriter.csv, req));
        }

        [Fact]
        public async Task RawExportGivesTheIndexRows()
        {
            await IndexTagged(11, new[] { ("SIZEINKB", "7") });
            string[] rows = await Lines("/Export?writer=" + (int)CVExportSearchWriter.RAW, TagReq());
            // The raw writer gives one JSON object per line, so the single row is parsed and its
            // SIZEINKB read back as "7".
            Assert.Equal("7", (string)JObject.Parse(rows.Single())["SIZEINKB"]);
        }

        [Fact]
        public async Task ExportWithoutWriterOrFieldListIsRefused()
        {
            // A request with a field list but no writer, and one with writer 1 but no field list,
            // are both answered with 400.
            Assert.Equal(400, (await host.Post("/Export", XMLEncoder.encode(TagReq(("RESPONSE_FIELD_LIST", "CI_URL"))))).status);
            Assert.Equal(400, (await host.Post("/Export?writer=1", XMLEncoder.encode(TagReq()))).status);
        }

        [Fact]
        public async Task DisplayNamesHeadTheColumnsAndTheAddedSortColumnIsLeftOut()
        {
            // RANK 9 belongs to size 6 and RANK 10 to size 5, so sorting by RANK puts 6 first.
            // RANK is absent from the field list and gets no column, and the display name replaces
            // SIZEINKB in the header.
            await IndexTagged(11, new[] { ("SIZEINKB", "5"), ("RANK", "10") }, new[] { ("SIZEINKB", "6"), ("RANK", "9") });
            CVSearchReq req = TagReq(("RESPONSE_FIELD_LIST", "SIZEINKB"), ("RESPONSE_FIELD_DISP_NAME_LIST", "Size (KB)"), ("SORTFIELD", "RANK"));
            Assert.Equal(new[] { "Size (KB)", "6", "5" }, await Lines("/Export?writer=1", req));
        }

        [Fact]
        public async Task TimesAndPathsAreConverted()
        {
            await IndexTagged(11, new[] { ("MODIFIEDTIME", "1700000000"), ("FILE_FOLDER_PATH", @"\\?\C:\data\") });
            var fields = ("RESPONSE_FIELD_LIST", "MODIFIEDTIME,FILE_FOLDER_PATH");
            // The Unix seconds 1700000000 and the long-path form \\?\C:\data\ must come out as
            // this text, with the prefix and trailing backslash removed. With Asia/Kolkata given,
            // the time shown is 5 hours 30 minutes later.
            Assert.Equal(@"2023-11-14 22:13:20,C:\data", (await Lines("/Export?writer=1", TagReq(fields)))[1]);
            Assert.StartsWith("2023-11-15 03:43:20,", (await Lines("/Export?writer=1", TagReq(fields, ("JAVA_CLIENT_TIMEZONE_ID", "Asia/Kolkata"))))[1]);
        }

        [Fact]
        public async Task PITCompareGivesTheAddedDeletedAndModifiedItems()
        {
            (string, string)[] At(string file, int backup, int modified) =>
                new[] { ("NAME", file), ("BACKUPTIME", backup.ToString()), ("MODIFIEDTIME", modified.ToString()) };
            // Both loads use the path \p\{tag}\{NAME}, so "same" and "changed" are the same items
            // at a later backup time. Here p[0] is the NAME pair built by At.
            await Index(host, 11, new[] { At("same", 900, 1), At("changed", 900, 1), At("gone", 900, 1) }.Select(p => Item($@"\p\{tag}\{p[0].Item2}", p.Append(("TAG", tag)).ToArray())).ToArray());
            await Index(host, 11, new[] { At("same", 1100, 1), At("changed", 1100, 2), At("new", 1100, 2) }.Select(p => Item($@"\p\{tag}\{p[0].Item2}", p.Append(("TAG", tag)).ToArray())).ToArray());
            // Range 1 (800 to 1000) holds the backup at 900 and range 2 (1000 to 2000) the one at
            // 1100. "changed" differs in MODIFIEDTIME, "gone" is only in range 1 and "new" only in
            // range 2, while the unchanged "same" gives no row.
            var compare = new PITCompareSearchReq
            {
                searchReq = TagReq(("RESPONSE_FIELD_LIST", "NAME")),
                timeRange1 = new CVSearchTimeRange { fromTime = 800, toTime = 1000 },
                timeRange2 = new CVSearchTimeRange { fromTime = 1000, toTime = 2000 }
            };
            string[] lines = await Lines("/PITCompareResults?writer=1", compare);
            Assert.Equal("NAME,CHANGE_TYPE", lines[0]);
            // Row order is not part of the contract, so the data rows are sorted before comparing.
            Assert.Equal(new[] { "changed,MODIFIED", "gone,DELETED", "new,ADDED" }, lines.Skip(1).OrderBy(l => l));
        }

        [Fact]
        public async Task ImportIndexCopiesTheSourceItemsIntoTheDestinationSubclient()
        {
            await IndexTagged(11, new[] { ("SIZEINKB", "3") }, new[] { ("SIZEINKB", "4") });
            var import = new CVImportIndexReq { jobId = 7, destinationAppId = 17, importOpType = ImportIndexOpType.CAPTURE_N_IMPORT, searchReq = TagReq() };
            // Success is judged only by the absence of an error element in the reply.
            Assert.Null((await host.PostXml("/ImportIndex", XMLEncoder.encode(import))).Element("error"));
            CVSearchReq search = TagReq();
            // Searching subclient 17 instead of 11 counts the two copied items.
            search.advSearchGrp.galaxyFilter[0].appIdList[0] = 17;
            Assert.Contains("<totalHits>2</totalHits>", (await host.PostXml("/Search", XMLEncoder.encode(search))).ToString());

            import.destinationAppId = 99;
            Assert.Contains(">" + CVResponse.ImportIndexOpDestSubclientNotFound + "<", (await host.PostXml("/ImportIndex", XMLEncoder.encode(import))).ToString());
        }
    }
}
