/*
 * Keeps a capped, UI-observable history list per key, fed from any thread. Append only enqueues
 * under _lock. A DispatcherTimer on the constructing thread's dispatcher drains the queues into
 * the RollingCollections, so collection-changed events fire on that thread. Readers get a
 * ReadOnlyObservableCollection wrapper that stays live. Derived classes hook OnChanged after a
 * tick that moved items, and use Seed to preload and _lock to read the collections consistently.
 */
using WeldingCommon.Data.Services.History.Collection;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;

namespace WeldingCommon.Data.Services.History
{
    public class HistoryService<TKey, T> : IHistoryWriter<TKey, T>, IHistoryReader<TKey, T>, IDisposable
    {
        private readonly int _maxCount;
        private readonly DispatcherTimer _pump;

        /// <summary>
        /// Guards the three dictionaries. EnsureKey and any access to them must run inside this
        /// lock.
        /// </summary>
        protected readonly object _lock = new object(); // 자식 저장도 같은 락 쓰게 공개
        protected readonly Dictionary<TKey, RollingCollection<T>> _collections = new Dictionary<TKey, RollingCollection<T>>();
        protected readonly Dictionary<TKey, ReadOnlyObservableCollection<T>> _readOnly = new Dictionary<TKey, ReadOnlyObservableCollection<T>>();
        protected readonly Dictionary<TKey, ConcurrentQueue<T>> _queues = new Dictionary<TKey, ConcurrentQueue<T>>();

        public HistoryService(int maxCount = 50, int pumpMs = 100)
        {
            _maxCount = maxCount;

            _pump = new DispatcherTimer(DispatcherPriority.Background)
            {
                Interval = TimeSpan.FromMilliseconds(pumpMs)
            };
            _pump.Tick += Pump_Tick;
            // The pump starts in the constructor and runs until Dispose.
            _pump.Start();
        }

        public IEnumerable<TKey> Keys
        {
            get
            {
                lock (_lock)
                {
                    // Returns a copy, so callers can enumerate while other threads add keys.
                    return _collections.Keys.ToList();
                }
            }
        }

        public ReadOnlyObservableCollection<T> GetHistory(TKey key)
        {
            lock (_lock)
            {
                // Asking for an unknown key creates an empty history for it, so the returned
                // wrapper is the same live object later appends fill.
                EnsureKey(key);
                return _readOnly[key];
            }
        }

        public virtual void Append(TKey key, T snapshot)
        {
            lock (_lock) { EnsureKey(key); _queues[key].Enqueue(snapshot); }
        }

        public virtual void Clear(TKey key)
        {
            // Invoke blocks until the dispatcher thread runs the clear, so the UI-bound collection
            // changes only on that thread.
            _pump.Dispatcher.Invoke(new Action(() =>
            {
                lock (_lock)
                {
                    EnsureKey(key);
                    _collections[key].Clear();

                    // 펌프에서 UI 접근하니까 queue도 비워야 재등장 방지
                    while (_queues[key].TryDequeue(out _)) { }
                }
            }));
        }

        protected void Seed(TKey key, IEnumerable<T> itemsNewestFirst)
        {
            lock (_lock)
            {
                EnsureKey(key);
                _collections[key].Clear();
                // Items are appended in the given order, so the first item lands at index 0. This
                // matches the newest-first order the pump produces with PrependRolling, and
                // anything beyond maxCount is discarded.
                foreach (var it in itemsNewestFirst.Take(_maxCount))
                {
                    _collections[key].AddRolling(it);
                }
            }
        }

        private void EnsureKey(TKey key)
        {
            if (_collections.ContainsKey(key)) return;

            var col = new RollingCollection<T>(_maxCount);
            _collections[key] = col;
            _readOnly[key] = new ReadOnlyObservableCollection<T>(col);
            // All three entries are created together, so any key in _collections also has a
            // wrapper and a queue.
            _queues[key] = new ConcurrentQueue<T>();
        }

        private void Pump_Tick(object sender, EventArgs e)
        {
            // UI 스레드에서 queue -> collection 반영
            List<TKey> keys;
            lock (_lock) { keys = _queues.Keys.ToList(); }

            bool anyChanged = false;

            foreach (var key in keys)
            {
                ConcurrentQueue<T> q;
                RollingCollection<T> col;
                lock (_lock) { q = _queues[key]; col = _collections[key]; }
                // Each key drains at most 30 items per tick, and the rest waits for later ticks.
                // For example, 45 queued items appear as 30 now and 15 on the next tick, about 100
                // ms later by default.
                anyChanged |= Drain(q, col, 30);
            }

            if (anyChanged)
                OnChanged(); // 파생 클래스에서 저장 예약
        }

        private bool Drain(ConcurrentQueue<T> q, RollingCollection<T> col, int maxPerTick)
        {
            int count = 0;
            bool changed = false;
            while (count < maxPerTick && q.TryDequeue(out var t))
            {
                // Prepending puts the newest item at index 0. Once the cap is reached, the oldest
                // item falls off the end.
                col.PrependRolling(t);
                count++;
                changed = true;
            }
            return changed;
        }

        // 파생 서비스에서 override로 저장 예약하도록
        protected virtual void OnChanged() { }

        public virtual void Dispose()
        {
            _pump.Stop();
            _pump.Tick -= Pump_Tick;
        }
    }
}
