// Stand-in for the small outside helpers the scout-field window uses: LASA.LASARecipeHelper (a recipe's named
// values: what was set is given back, else the default) and Hermes.Functional (ForEach over a sequence).
using System;
using System.Collections.Generic;

namespace LASA
{
    public static partial class LASARecipeHelper
    {
        private static readonly Dictionary<string, object> _Values = new Dictionary<string, object>();

        public static void SetValue(string key, object value) => _Values[key] = value;

        public static object GetValue(string key, object defaultValue) => _Values.TryGetValue(key, out object value) ? value : defaultValue;
    }
}

namespace Hermes.Functional
{
    public static partial class FunctionalExt
    {
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (T item in items)
                action(item);
        }
    }
}
