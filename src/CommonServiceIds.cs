/*
 * Three groups of string names for streaming: service identifiers, stream service names, and topic
 * names. Every value equals its field name, so the constant and its text can be used
 * interchangeably.
 */
namespace WeldingCommon
{
    public class CommonServiceIds
    {
        public const string StreamPubTest = "StreamPubTest";
        public const string StreamSubTest = "StreamSubTest";
        public const string StreamServerTest = "StreamServerTest";
        public const string StreamClientTest = "StreamClientTest";
        public const string StreamBroadcastPub = "StreamBroadcastPub";
        public const string StreamBroadcastSub = "StreamBroadcastSub";
        public const string StreamLBADClient = "StreamLBADClient";
    }

    public class CommonStreamServiceNames
    {
        public const string PubSubTest = "PubSubTest";
        public const string LBADSubTest = "LBADSubTest";
        public const string LBADRPC = "LBADRPC";
        public const string LBADFeatureServer = "LBADFeatureServer";
    }

    /// <summary>
    /// It holds a single topic name.
    /// </summary>
    public class CommonStreamTopicNames
    {
        public const string TOPIC1 = "TOPIC1";
    }
}
