// Stands in for System.Runtime.InteropServices.TypeIdentifierAttribute while this project compiles the project's own
// Excel interop declarations (src/Microsoft/Office/Interop/Excel/ExcelLibrary.cs). That attribute marks an embedded
// interop copy, and C# hides such types from every assembly that references the one holding them (CS0246 in
// WeldingCommon). Being [Conditional], this one is never written into the assembly, so the declarations stay
// ordinary ComImport interfaces that WeldingCommon sees and the stand-in classes implement.
using System.Diagnostics;

namespace System.Runtime.InteropServices
{
    [Conditional("EXCEL_EMBEDDED_INTEROP")]
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Enum | AttributeTargets.Struct | AttributeTargets.Delegate, Inherited = false)]
    internal sealed class TypeIdentifierAttribute : Attribute
    {
        public TypeIdentifierAttribute() { }
        public TypeIdentifierAttribute(string scope, string identifier) { }
    }
}
