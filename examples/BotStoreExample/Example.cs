/*
 * Drives the BotLoader singleton through a sample session. It creates two bots, uploads content to
 * the first, prints each bot that GetBotsAsync returns, then uploads to id 999 and prints the
 * message of any FaultException that raises.
 */
using System;
using System.ServiceModel;
using System.Threading.Tasks;
using CyneRex.ProjectPublications;

namespace BotStoreExample
{
    internal static class Example
    {
        private static async Task Main()
        {
            BotLoader loader = BotLoader.Instance;
            string first = await loader.CreateBotAsync("Fisher", "fisher.bot", "first bot");
            Console.WriteLine($"Created Fisher: {first}");
            string second = await loader.CreateBotAsync("Miner", "miner.bot", "second bot");
            Console.WriteLine($"Created Miner: {second}");
            // The id comes from parsing the string CreateBotAsync returned, so a non-numeric
            // result makes int.Parse throw before any upload.
            Console.WriteLine($"Upload: {await loader.UploadBotContentAsync(int.Parse(first), "cast; wait; reel", "v1")}");
            foreach (var bot in await loader.GetBotsAsync())
            {
                Console.WriteLine($"Bot {bot.Id}: {bot.Name} ({bot.FileName}, {bot.Comment})");
            }
            try
            {
                await loader.UploadBotContentAsync(999, "nothing", "");
            }
            catch (FaultException error)
            {
                Console.WriteLine($"Upload to 999: {error.Message}");
            }
        }
    }
}
