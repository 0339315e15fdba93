// Stand-in for the host framework's stream service (Aurora.Api.Services StreamPub, StreamSub, StreamJsonParser): an
// in-process broker. A publisher sends its data as JSON on a topic; every subscriber whose filter matches the topic
// ("#" matches all) gets it, parsed by the parser it added for that topic (else the JSON text), with the publisher's
// service name.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Aurora.Api.Services
{
    public interface IStreamParser
    {
        object Parse(string json);
    }

    public partial class StreamJsonParser<T> : IStreamParser
    {
        public object Parse(string json) => JsonConvert.DeserializeObject<T>(json);
    }

    public partial class StreamPub
    {
        public StreamPub(string serviceName) { ServiceName = serviceName; }

        public string ServiceName { get; }

        public bool Publish(object data, string topic)
        {
            if (string.IsNullOrEmpty(topic)) return false;
            string json = JsonConvert.SerializeObject(data);
            foreach (StreamSub sub in StreamSub.Active())
                sub.Deliver(ServiceName, topic, json);
            return true;
        }
    }

    public partial class StreamSub
    {
        private static readonly List<StreamSub> _subs = new List<StreamSub>();
        private readonly Dictionary<string, IStreamParser> _parsers = new Dictionary<string, IStreamParser>();
        private Action<string, string, dynamic> _listener;

        public StreamSub(string serviceName, string topicFilter)
        {
            ServiceName = serviceName;
            TopicFilter = topicFilter;
            lock (_subs) _subs.Add(this);
        }

        public string ServiceName { get; }
        public string TopicFilter { get; }

        internal static List<StreamSub> Active() { lock (_subs) return new List<StreamSub>(_subs); }

        public void AddParser(string topic, IStreamParser parser) { lock (_parsers) _parsers[topic] = parser; }

        public void SetListener(Action<string, string, dynamic> listener) => _listener = listener;

        public void Close() { lock (_subs) _subs.Remove(this); }

        internal void Deliver(string from, string topic, string json)
        {
            if (TopicFilter != "#" && TopicFilter != topic) return;
            IStreamParser parser;
            lock (_parsers) _parsers.TryGetValue(topic, out parser);
            _listener?.Invoke(from, topic, parser != null ? parser.Parse(json) : json);
        }
    }
}
