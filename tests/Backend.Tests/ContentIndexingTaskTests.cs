/*
 * Tests queue content-indexing tasks and check what reached the index. Each instance makes its own
 * restore folder, which CreateTask posts to get a referenceKey. Item writes a file holding a
 * unique word, and DoTask first inserts the items' documents and then posts the task for them.
 * Found counts edge_11 documents whose BODY matches a word, so 0 or 1 shows whether that one
 * file's text was indexed, even though the index is shared.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// CreateCITask, DoCITask and EndCITask over HTTP, with the message broker (stubs/activemq/start.sh)
    /// and the content extractor stand-in; items of subclient 11 (collection edge_11 on node 101).
    /// </summary>
    [Collection("service")]
    public class ContentIndexingTaskTests
    {
        private readonly ServiceHost host;
        private readonly string restorePath;

        public ContentIndexingTaskTests(ServiceHost host)
        {
            this.host = host;
            // Each test gets a new folder named with 32 hex digits under work/restore. The
            // EndCITask test expects the service to delete it.
            restorePath = Path.Combine(host.WorkFolder, "restore", "ci-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(restorePath);
        }

        private async Task<string> CreateTask()
        {
            XElement resp = await host.PostXml("/CreateCITask",
                $"<CITaskMsgReq><ciOptions>1</ciOptions><restorePath>{restorePath}</restorePath></CITaskMsgReq>");
            // The explicit string cast returns null when referenceKey is absent.
            return (string)resp.Element("referenceKey");
        }

        /// <summary>
        /// Puts the items' documents into the index (InsertNewItems), then runs the task on them with
        /// the ciOptions given (1: extract the text).
        /// </summary>
        private async Task<XElement> DoTask(string key, int ciOptions, params XElement[] items)
        {
            // The same appId element goes into both the insert and the task request.
            XElement appId = new XElement("appId", new XElement("subclientId", 11));
            // Only each item's guid child is inserted, so the document exists before the task
            // updates it; for example, the missing file's document later shows CI_STATUS 2.
            await host.PostXml("/InsertNewItems", new XElement("CVCentralIndexItemReq", appId,
                new XElement("indexItems", items.Select(i => new XElement("CVCentralIndexItem", i.Element("guid"))))).ToString());
            // With no items, indexItems is sent empty.
            var req = new XElement("CITaskMsgReq", new XElement("referenceKey", key), new XElement("ciOptions", ciOptions),
                new XElement("centralIndex", appId, new XElement("indexItems", items)));
            return await host.PostXml("/DoCITask", req.ToString());
        }

        /// <summary>
        /// An item whose file under the restore path holds the word (no file when word is null).
        /// </summary>
        private XElement Item(string guid, string word, int? indexingFlag = null)
        {
            // The path is returned even when no file is written, so a null word yields an item
            // whose file does not exist.
            string path = Path.Combine(restorePath, guid + ".txt");
            if (word != null)
            {
                File.WriteAllText(path, "some text with " + word + " in it");
            }
            // A null indexingFlag leaves the element out, so the task's ciOptions apply to that
            // item.
            return new XElement("CVCentralIndexItem", new XElement("itemPath", path), new XElement("guid", guid),
                indexingFlag == null ? null : new XElement("indexingFlag", indexingFlag));
        }

        private async Task<int> Found(string word)
        {
            return (await CI.Select(host, "edge_11", "BODY:" + word)).Count;
        }

        private static string NewWord()
        {
            // "N" format drops the hyphens, giving "w" plus 32 hex digits that no other test's
            // file contains.
            return "w" + Guid.NewGuid().ToString("N");
        }

        [Fact]
        public async Task CreateCITaskQueuesTheTask()
        {
            string key = await CreateTask();
            Assert.False(string.IsNullOrEmpty(key));
            // A task with no items still echoes the key and returns errorCode 0.
            XElement resp = await DoTask(key, 1);
            Assert.Equal(key, (string)resp.Element("referenceKey"));
            Assert.Equal("0", (string)resp.Element("status").Element("errorCode"));
        }

        [Fact]
        public async Task DoCITaskIndexesTheFilesAndFailsTheMissingOne()
        {
            string key = await CreateTask();
            string word1 = NewWord(), word2 = NewWord();
            string missing = Guid.NewGuid().ToString();
            // The middle item has no file. The two others must succeed and the missing one must be
            // the single failed item.
            XElement resp = await DoTask(key, 1, Item(Guid.NewGuid().ToString(), word1), Item(missing, null), Item(Guid.NewGuid().ToString(), word2));
            Assert.Equal(key, (string)resp.Element("referenceKey"));
            Assert.Equal(2, resp.Element("ciSuccessItems").Elements().Count());
            Assert.Equal(missing, (string)resp.Element("ciFailedItems").Elements().Single().Element("guid"));
            Assert.Equal(1, await Found(word1));
            Assert.Equal(1, await Found(word2));
            Assert.Equal("2", (string)(await CI.Doc(host, "edge_11", missing))["CI_STATUS"]);
        }

        [Fact]
        public async Task ItemsOwnIndexingFlagIsKeptOverTheTasksOptions()
        {
            // ciOptions 0 asks for no text; the second item asks for it itself.
            string key = await CreateTask();
            string word1 = NewWord(), word2 = NewWord();
            // With ciOptions 0, word1 must stay unindexed, while the second item's own flag 1 gets
            // word2 indexed.
            await DoTask(key, 0, Item(Guid.NewGuid().ToString(), word1), Item(Guid.NewGuid().ToString(), word2, 1));
            Assert.Equal(0, await Found(word1));
            Assert.Equal(1, await Found(word2));
        }

        [Fact]
        public async Task DoCITaskWithoutAQueuedKeyIndexesNothing()
        {
            // An empty referenceKey is refused with errorCode 1001.
            XElement noKey = await DoTask("", 1);
            Assert.Equal("1001", (string)noKey.Element("status").Element("errorCode"));

            string word = NewWord();
            // A key that CreateCITask never returned gives a response without referenceKey, and
            // the item's text never reaches the index.
            XElement notQueued = await DoTask(Guid.NewGuid().ToString(), 1, Item(Guid.NewGuid().ToString(), word));
            Assert.Null(notQueued.Element("referenceKey"));
            Assert.Equal(0, await Found(word));
        }

        [Fact]
        public async Task AnIndexServerErrorWhileMarkingAFailedItemAbortsTheTask()
        {
            // A file where subclient 19's core folder goes makes the index server answer 500. The first
            // file is not text, so its extraction fails and the item is marked failed in the index.
            File.WriteAllText(Path.Combine(host.WorkFolder, "node1", "edge_19"), "");
            string binary = Path.Combine(restorePath, "b.dat");
            // The NUL character makes the file not text, so its extraction fails.
            File.WriteAllText(binary, "a\0b");
            // next is the second item, written as a normal text file. Its preview folder under
            // restore/GeneratedPreviews is the check that it was never extracted.
            string next = Guid.NewGuid().ToString();
            // Built by hand for subclient 19 without InsertNewItems, so the first index write
            // happens while marking the failed binary item.
            var req = new XElement("CITaskMsgReq", new XElement("referenceKey", await CreateTask()), new XElement("ciOptions", 1),
                new XElement("centralIndex", new XElement("appId", new XElement("subclientId", 19)), new XElement("indexItems",
                    new XElement("CVCentralIndexItem", new XElement("itemPath", binary), new XElement("guid", Guid.NewGuid().ToString())),
                    Item(next, NewWord()))));
            XElement resp = await host.PostXml("/DoCITask", req.ToString());
            // The index server error ends the task with errorCode 1003.
            Assert.Equal("1003", (string)resp.Element("status").Element("errorCode"));
            // The item after the failure is not extracted.
            Assert.False(Directory.Exists(Path.Combine(host.WorkFolder, "restore", "GeneratedPreviews", next)));
        }

        [Fact]
        public async Task EndCITaskRemovesTheMessageAndTheRestoreFolder()
        {
            string key = await CreateTask();
            // Both the key and the restore path are sent, and the service must remove the folder
            // as well as the queued message.
            XElement resp = await host.PostXml("/EndCITask",
                $"<CITaskMsgReq><referenceKey>{key}</referenceKey><restorePath>{restorePath}</restorePath></CITaskMsgReq>");
            Assert.Equal("0", (string)resp.Element("status").Element("errorCode"));
            Assert.False(Directory.Exists(restorePath));
            // After EndCITask the key behaves like one never queued: DoTask returns no
            // referenceKey.
            Assert.Null((await DoTask(key, 1)).Element("referenceKey"));
        }
    }
}
