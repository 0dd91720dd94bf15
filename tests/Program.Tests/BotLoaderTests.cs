using System;
using System.ServiceModel;
using System.Threading.Tasks;
using BotStoreServer;
using CyneRex.ProjectPublications;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Runs the stand-in bot store on the endpoint that App.config sets, for the tests that use it.
    /// </summary>
    public sealed class BotStoreFixture : IDisposable
    {
        /// <summary>
        /// The host opens when the fixture is built, so the endpoint listens before any test runs.
        /// </summary>
        private readonly ServiceHost host = BotStoreService.Start();

        public void Dispose()
        {
            host.Close();
        }
    }

    public class BotLoaderTests : IClassFixture<BotStoreFixture>
    {
        [Fact]
        public async Task CreatedBotIsListedWithItsName()
        {
            string id = await BotLoader.Instance.CreateBotAsync("listed", "listed.bot", "first");

            var bots = await BotLoader.Instance.GetBotsAsync();

            Assert.Contains(bots, bot => bot.Id.ToString() == id && bot.Name == "listed" && bot.FileName == "listed.bot");
        }

        [Fact]
        public async Task UploadToCreatedBotIsAccepted()
        {
            int id = int.Parse(await BotLoader.Instance.CreateBotAsync("uploaded", "uploaded.bot", ""));

            string answer = await BotLoader.Instance.UploadBotContentAsync(id, "content", "v1");

            Assert.Contains(id.ToString(), answer);
        }

        [Fact]
        public async Task UploadToUnknownIdGivesTheServersError()
        {
            // The store numbers bots upward from 1, so 987654 matches no bot here and the server
            // faults.
            var error = await Assert.ThrowsAnyAsync<FaultException>(() => BotLoader.Instance.UploadBotContentAsync(987654, "content", ""));

            Assert.Contains("987654", error.Message);
        }
    }
}
