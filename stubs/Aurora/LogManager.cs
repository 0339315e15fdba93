// Stand-in for the host framework's logger factory (Aurora.Api.LogManager): a logger named after the type.
namespace Aurora.Api
{
    public static partial class LogManager
    {
        public static Logger CreateLogger<T>() => new Logger(typeof(T).Name);
    }
}

namespace Aurora.Api
{
    // A value the running sequence keeps in its context (PutValue), or null when it is not running or has none.
    public partial interface ISequence
    {
        object SearchContext(string key);
    }

    public partial class Sequence
    {
        public object SearchContext(string key)
        {
            SequenceContext context = _context;
            return context != null && context.TryGetValue(key, out object value) ? value : null;
        }
    }
}
