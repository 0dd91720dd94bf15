// Stand-in for the bot store server, which can't be had. It serves the bot store's SOAP contract
// over HTTP and keeps bots in memory. Sign-in is not rebuilt: the tokens it is given are taken.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.Threading;
using CyneRex.ProjectPublications.BotStoreServiceReference;

namespace BotStoreServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    public class BotStoreService : BotStoreSoap
    {
        private readonly List<BotInfo> bots = new List<BotInfo>();
        private readonly Dictionary<int, string> contents = new Dictionary<int, string>();

        public BotInfo[] GetBotList(string gToken, string uToken)
        {
            lock (bots)
            {
                return bots.ToArray();
            }
        }

        public string CreateBot(string gToken, string uToken, string botName, string fileName, string comment)
        {
            lock (bots)
            {
                var bot = new BotInfo { Id = bots.Count + 1, Name = botName, FileName = fileName, Comment = comment };
                bots.Add(bot);
                return bot.Id.ToString();
            }
        }

        public string UploadBotContent(string gToken, string uToken, int botId, string botContent, string comment)
        {
            lock (bots)
            {
                if (!bots.Any(bot => bot.Id == botId))
                {
                    throw new FaultException($"Bot {botId} not found");
                }
                contents[botId] = botContent;
                return $"Bot {botId}: {botContent?.Length ?? 0} characters uploaded";
            }
        }

        /// <summary>
        /// Opens the service on the bot store endpoint that the program's App.config sets.
        /// </summary>
        public static ServiceHost Start()
        {
            var client = (ClientSection)ConfigurationManager.GetSection("system.serviceModel/client");
            var host = new ServiceHost(new BotStoreService(), client.Endpoints[0].Address);
            host.AddServiceEndpoint(typeof(BotStoreSoap), new BasicHttpBinding(), "");
            host.Open();
            return host;
        }

        private static void Main()
        {
            ServiceHost host = Start();
            Console.WriteLine($"Bot store stand-in listening on {host.BaseAddresses[0]}; Ctrl+C stops it.");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
