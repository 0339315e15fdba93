// Stand-in for the host framework's logger (Aurora.Api.Logger): writes each line to the console, tagged with its level and owner.
using System;
using System.Runtime.CompilerServices;

namespace Aurora.Api
{
    public class Logger
    {
        private readonly string _name;

        public Logger(string name) { _name = name; }

        private void Write(string level, string msg, string func)
            => Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} [{level}] {_name}{(func == null ? "" : "." + func)}: {msg}");

        public void E(string msg, string func = null) => Write("E", msg, func);
        public void W(string msg, string func = null) => Write("W", msg, func);
        public void I(string msg, string func = null) => Write("I", msg, func);
        public void D(string msg, string func = null) => Write("D", msg, func);
        public void V(string msg, string func = null) => Write("V", msg, func);
        public void FuncE(string msg = "", [CallerMemberName] string func = null) => Write("E", msg, func);
        public void FuncI(string msg = "", [CallerMemberName] string func = null) => Write("I", msg, func);
        public void FuncV(string msg = "", [CallerMemberName] string func = null) => Write("V", msg, func);
    }
}
