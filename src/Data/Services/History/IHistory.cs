/*
 * Splits keyed snapshot history into a reader, which exposes each key's entries as read-only
 * observable collections, and a writer, which appends or clears entries per key.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

namespace WeldingCommon.Data.Services.History
{
    public interface IHistoryReader<TKey, T>
    {
        ReadOnlyObservableCollection<T> GetHistory(TKey key);

        IEnumerable<TKey> Keys { get; }
    }

    // Writer 인터페이스
    public interface IHistoryWriter<TKey, T>
    {
        void Append(TKey key, T snapshot);
        void Clear(TKey key);
    }
}
