// Stand-in for the host framework's event bus (Aurora.Api.EventMessage, EventPublisher, EventObservable): a
// published message reaches every subscriber of its subject, on the publishing thread.
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Aurora.Api
{
    public partial class EventMessage
    {
        public EventMessage(string from, string subject) : this(from, subject, null) { }

        public EventMessage(string from, string subject, object param)
        {
            From = from;
            Subject = subject;
            Param = param;
        }

        public string From { get; set; }
        public string Subject { get; set; }
        public object Param { get; set; }
    }

    public partial interface IEventPublisher
    {
        void Publish(EventMessage message);
    }

    public partial interface IEventObservable
    {
        IObservable<EventMessage> AsObservable(string subject);
    }

    /// <summary>The host's bus: one subject per message subject.</summary>
    public partial class EventBus : IEventPublisher, IEventObservable
    {
        private readonly Subject<EventMessage> _all = new Subject<EventMessage>();

        public void Publish(EventMessage message)
        {
            lock (_all)
                _all.OnNext(message);
        }

        public IObservable<EventMessage> AsObservable(string subject) => _all.Where(m => m.Subject == subject);

        public IObservable<EventMessage> All => _all;
    }
}
