/*
 * Checks how the service answers bad input: an unknown status token, and a body that is not valid
 * XML, after which the service must still answer.
 */
using System.Threading.Tasks;
using System.Xml.Linq;
using DM2WebLib;
using Xunit;

namespace Backend.Tests
{
    [Collection("service")]
    public class StartTests
    {
        private readonly ServiceHost host;

        public StartTests(ServiceHost host)
        {
            this.host = host;
        }

        [Fact]
        public async Task UnknownTokenAnswersItsError()
        {
            XElement status = await host.PostXml("/GetIndexOperationStatus?token=nosuch");
            Assert.Equal("GenericAsyncResp", status.Name.LocalName);
            Assert.Contains("FAILED", status.ToString());
            Assert.Contains(">" + CVResponse.ERRCODE_INVALID_TOKEN + "<", status.ToString());
        }

        [Fact]
        public async Task BodyThatIsNotTheMessageGetsAnErrorReply()
        {
            // The malformed body must give 400, and the next request must still get a normal
            // reply.
            var (status, _) = await host.Post("/FetchGUID", "<not xml");
            Assert.Equal(400, status);
            XElement still = await host.PostXml("/GetIndexOperationStatus?token=nosuch");
            Assert.Equal("GenericAsyncResp", still.Name.LocalName);
        }
    }
}
