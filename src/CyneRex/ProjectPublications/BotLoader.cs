/*
 * Exposes one shared, lazily created object that reads two tokens from the registry once and hands
 * both to a SOAP bot store client on every call. Each async method forwards its arguments plus
 * both tokens to the matching client operation and returns the server's reply unchanged.
 */
using System;
using System.Threading.Tasks;
using CyneRex.ProjectPublications.SmartSoapClients;
using CyneRex.ProjectPublications.BotStoreServiceReference;

namespace CyneRex.ProjectPublications
{
    public class BotLoader
    {
        /// <summary>
        /// Set through ref by the registry read in the constructor and never changed afterwards.
        /// </summary>
        private string gToken;
        private string uToken;
        private SmartBotStoreSoapClient service;

        /// <summary>
        /// Lazy&lt;T&gt; defaults to thread-safe creation, so the constructor runs at most once per
        /// process.
        /// </summary>
        private static readonly Lazy<BotLoader> lazyInstance = new Lazy<BotLoader>(() => new BotLoader());

        /// <summary>
        /// Private so that instances come only through Instance.
        /// </summary>
        private BotLoader()
        {
            // Получаем токены
            Global.UserAuthInfo.GetAuthInfoFromRegistry("Catching", ref gToken, ref uToken);
            service = new SmartBotStoreSoapClient();
        }

        public static BotLoader Instance => lazyInstance.Value;

        /// <summary>
        /// Метод для получения списка ботов
        /// </summary>
        public async Task<BotInfo[]> GetBotsAsync()
        {
            var result = await service.GetBotListAsync(gToken, uToken);
            return result;
        }

        /// <summary>
        /// Метод для создания бота на сервере
        /// </summary>
        public async Task<string> CreateBotAsync(string botName, string fileName, string comment)
        {
            var result = await service.CreateBotAsync(gToken, uToken, botName, fileName, comment);
            return result;
        }

        /// <summary>
        /// Метод для выгрузки содержимого бота на сервер
        /// </summary>
        public async Task<string> UploadBotContentAsync(int botId, string botContent, string comment)
        {
            var result = await service.UploadBotContentAsync(gToken, uToken, botId, botContent, comment);
            return result;
        }
    }
}
