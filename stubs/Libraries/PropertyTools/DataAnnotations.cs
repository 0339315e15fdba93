// Stand-in for PropertyTools.Wpf's DataAnnotations attributes (not served here): they only carry what the
// setting classes state for the property grid.
using System;

namespace PropertyTools.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class)]
    public partial class BrowsableAttribute : Attribute
    {
        public BrowsableAttribute(bool browsable) { Browsable = browsable; }
        public bool Browsable { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public partial class ReadOnlyAttribute : Attribute
    {
        public ReadOnlyAttribute(bool isReadOnly) { IsReadOnly = isReadOnly; }
        public bool IsReadOnly { get; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class)]
    public partial class CategoryAttribute : Attribute
    {
        public CategoryAttribute(string category) { Category = category; }
        public string Category { get; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class)]
    public partial class DisplayNameAttribute : Attribute
    {
        public DisplayNameAttribute(string displayName) { DisplayName = displayName; }
        public string DisplayName { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public partial class InputFilePathAttribute : Attribute
    {
        public InputFilePathAttribute() { }
        public InputFilePathAttribute(string filter) { Filter = filter; }
        public string Filter { get; }
    }
}
