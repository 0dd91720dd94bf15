using System.ServiceModel;
using System.Threading.Tasks;
using CyneRex.ProjectPublications.BotStoreServiceReference;

namespace CyneRex.ProjectPublications.SmartSoapClients
{
    /// <summary>
    /// SOAP client of the bot store, on the endpoint that App.config sets. Each call runs the
    /// synchronous operation on the thread pool.
    /// </summary>
    public class SmartBotStoreSoapClient : ClientBase<BotStoreSoap>
    {
        public Task<BotInfo[]> GetBotListAsync(string gToken, string uToken)
        {
            return Task.Run(() => Channel.GetBotList(gToken, uToken));
        }

        public Task<string> CreateBotAsync(string gToken, string uToken, string botName, string fileName, string comment)
        {
            return Task.Run(() => Channel.CreateBot(gToken, uToken, botName, fileName, comment));
        }

        public Task<string> UploadBotContentAsync(string gToken, string uToken, int botId, string botContent, string comment)
        {
            return Task.Run(() => Channel.UploadBotContent(gToken, uToken, botId, botContent, comment));
        }
    }
}
