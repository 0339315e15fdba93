// Under Mono, Windows Forms loads GTK 2 and OpenCV's native library loads GTK 3: GTK 2 starting after GTK 3 is loaded
// ends the process. The test assembly starts Windows Forms before any test can reach OpenCV.
using System;
using System.Runtime.CompilerServices;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace WeldingCommon.Tests
{
    internal static class WinFormsFirst
    {
        [ModuleInitializer]
        internal static void Start()
        {
            new System.Windows.Forms.Control().Dispose();
        }
    }
}
