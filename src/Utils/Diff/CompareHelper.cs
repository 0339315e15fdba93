using System;
using System.Collections.ObjectModel;

namespace WeldingCommon.Utils.Diff
{
    /// <summary>
    /// One field whose value differs between two versions of an item.
    /// </summary>
    public class PropertyDiff
    {
        public string Name { get; set; }
        public object Before { get; set; }
        public object After { get; set; }

        public override string ToString()
        {
            return $"{Name}: {Before} -> {After}";
        }
    }

    public static class CompareHelper
    {
        /// <summary>
        /// A field to compare: its name and how to read it from an item.
        /// </summary>
        public class FieldSpec<T>
        {
            public FieldSpec(string name, Func<T, object> getter)
            {
                Name = name;
                Getter = getter;
            }

            public string Name { get; }
            public Func<T, object> Getter { get; }
        }

        /// <summary>
        /// Adds to diffs one entry for each given field whose value differs between before and after.
        /// </summary>
        public static void Fill<T>(T before, T after, ObservableCollection<PropertyDiff> diffs, params FieldSpec<T>[] fields)
        {
            foreach (FieldSpec<T> field in fields)
            {
                object b = field.Getter(before);
                object a = field.Getter(after);
                if (!Equals(b, a))
                    diffs.Add(new PropertyDiff { Name = field.Name, Before = b, After = a });
            }
        }
    }
}
