using System.Runtime.Serialization;
using System.ServiceModel;

namespace CyneRex.ProjectPublications.BotStoreServiceReference
{
    /// <summary>
    /// What the bot store returns for a bot: its id and what was given when it was created.
    /// </summary>
    [DataContract(Namespace = "http://tempuri.org/")]
    public class BotInfo
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public string Comment { get; set; }
    }

    /// <summary>
    /// The bot store's SOAP contract. The operations are synchronous: Mono's WCF puts wrong names
    /// on the wire for Task-returning operations.
    /// </summary>
    [ServiceContract(Namespace = "http://tempuri.org/", ConfigurationName = "BotStoreServiceReference.BotStoreSoap")]
    public interface BotStoreSoap
    {
        [OperationContract(Name = "GetBotList", Action = "http://tempuri.org/GetBotList")]
        BotInfo[] GetBotList(string gToken, string uToken);

        [OperationContract(Name = "CreateBot", Action = "http://tempuri.org/CreateBot")]
        string CreateBot(string gToken, string uToken, string botName, string fileName, string comment);

        [OperationContract(Name = "UploadBotContent", Action = "http://tempuri.org/UploadBotContent")]
        string UploadBotContent(string gToken, string uToken, int botId, string botContent, string comment);
    }
}
