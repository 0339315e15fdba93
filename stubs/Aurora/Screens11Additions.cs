// Stand-in for the host framework's logger factory (Aurora.Api.LogManager): a logger named after the type.
namespace Aurora.Api
{
    public static partial class LogManager
    {
        public static Logger CreateLogger<T>() => new Logger(typeof(T).Name);
    }
}
