// Stand-in of the video-management host's SDK (assembly VideoOS.Platform): the messages that the
// environment delivers, and the ids that the plug-in listens for.
namespace VideoOS.Platform.Messaging
{
    /// <summary>
    /// Receives a message; the host ignores the return value of these handlers.
    /// </summary>
    public delegate object MessageReceiver(Message message, FQID destination, FQID source);

    public class Message
    {
        public Message(string messageId)
        {
            MessageId = messageId;
        }

        public string MessageId { get; }
    }

    public class MessageIdFilter
    {
        public MessageIdFilter(string messageId)
        {
            MessageId = messageId;
        }

        public string MessageId { get; }
    }

    public static class MessageId
    {
        public static class SmartClient
        {
            public const string ThemeChangedIndication = "SmartClient.ThemeChangedIndication";
        }

        public static class Server
        {
            public const string ConfigurationChangedIndication = "Server.ConfigurationChangedIndication";
        }
    }
}
