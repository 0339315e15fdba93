/*
 * Extends the in-memory history with JSON persistence to one file. Append projects each incoming
 * TIn to a TView and queues it on the base service, whose pump moves it into the visible
 * collections and calls OnChanged. OnChanged and Clear set a dirty flag and start a background
 * DispatcherTimer, and the timer's tick writes every key's list to disk. On construction the file
 * is read back and seeded newest first, and Dispose writes any pending change before stopping the
 * base pump.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Windows.Threading;
using WeldingCommon.Data.Services.History;

namespace WeldingCommon.Data.History
{
    public class SavedHistoryService<TKey, TIn, TView> : HistoryService<TKey, TView>, IHistoryWriter<TKey, TIn>
    {
        private readonly Func<TIn, TView> _projector;
        private readonly string _filePath;
        private readonly Func<TKey, string> _keyToString;
        private readonly Func<string, TKey> _stringToKey;

        private readonly DispatcherTimer _saveTimer;
        /// <summary>
        /// Dirty is set on a change and cleared only after a successful save on the timer tick.
        /// </summary>
        private volatile bool _dirty;

        public SavedHistoryService(
            string filePath,
            Func<TIn, TView> projector,
            int maxCount = 50,
            int pumpMs = 100,
            int saveDebounceMs = 500,
            Func<TKey, string> keyToString = null,
            Func<string, TKey> stringToKey = null)
            : base(maxCount, pumpMs)
        {
            _filePath = filePath ?? throw new ArgumentNullException(nameof(filePath));
            _projector = projector ?? throw new ArgumentNullException(nameof(projector));

            _keyToString = keyToString ?? (k => k.ToString());
            // The default converter handles only enum and string keys, so any other TKey needs a
            // stringToKey delegate.
            _stringToKey = stringToKey ?? DefaultStringToKey;

            Directory.CreateDirectory(Path.GetDirectoryName(_filePath));

            // Loading runs before the save timer exists. This works because Seed does not call
            // OnChanged, so loading never schedules a save.
            LoadFromDisk();

            _saveTimer = new DispatcherTimer(DispatcherPriority.Background)
            {
                Interval = TimeSpan.FromMilliseconds(saveDebounceMs)
            };
            _saveTimer.Tick += SaveTimer_Tick;
        }

        /// <summary>
        /// TIn 스냅샷을 저장용 TView로 투영한 뒤 Append
        /// </summary>
        public void Append(TKey key, TIn snapshot)
        {
            // The projection runs on the caller's thread. The view item reaches the collection
            // only on a later pump tick.
            var viewItem = _projector(snapshot);
            base.Append(key, viewItem); // base.Append 호출
        }

        public override void Clear(TKey key)
        {
            base.Clear(key);   // UI 초기화 + 큐 비우기
            MarkDirtyAndScheduleSave();
        }

        protected override void OnChanged()
        {
            // base pump에서 처리된 경우도 저장 예약
            MarkDirtyAndScheduleSave();
        }

        private void MarkDirtyAndScheduleSave()
        {
            _dirty = true;
            // The timer is not restarted while it runs, so a burst of changes leads to one save.
            // For example, with 500 ms and changes at 0, 100 and 300 ms, a single save happens
            // near 500 ms.
            if (!_saveTimer.IsEnabled) _saveTimer.Start();
        }

        private void SaveTimer_Tick(object sender, EventArgs e)
        {
            if (!_dirty)
            {
                _saveTimer.Stop();
                return;
            }

            SaveToDisk();
            _dirty = false;
            _saveTimer.Stop();
        }

        private void LoadFromDisk()
        {
            if (!File.Exists(_filePath)) return;

            try
            {
                string json = File.ReadAllText(_filePath, Encoding.UTF8);

                // The file holds a JSON object that maps each key string to its view items, newest
                // first.
                var dict = JsonConvert.DeserializeObject<Dictionary<string, List<TView>>>(json);
                if (dict == null) return;

                foreach (var kv in dict)
                {
                    var key = _stringToKey(kv.Key);
                    var list = kv.Value ?? new List<TView>();
                    // Seed keeps at most maxCount items per key. Any exception, such as an unknown
                    // enum name, is swallowed, and keys seeded before it stay loaded.
                    Seed(key, list);
                }
            }
            catch
            {
            }
        }

        private void SaveToDisk()
        {
            // UI 스레드에서 ObservableCollection을 직접 직렬화하면 깨질 수 있으니
            // 스냅샷을 먼저 뽑는다.
            Dictionary<string, List<TView>> snapshot;
            lock (_lock)
            {
                // The copy is taken under the same lock the base service uses. Serialization then
                // runs outside the lock, and each key is capped at 500000 items.
                snapshot = Keys.ToDictionary(
                    k => _keyToString(k),
                    k => _collections[k].Take(500000).ToList() // 안전하게 복사 (List)
                );
            }

            // Only the visible collections are written. Items still waiting in the base queues are
            // not in this snapshot.
            string json = JsonConvert.SerializeObject(snapshot, Formatting.Indented);

            // 원자적 저장
            string tmp = _filePath + ".tmp";
            // Writing to a .tmp file first means a failed write leaves the existing file
            // untouched.
            File.WriteAllText(tmp, json, Encoding.UTF8);

            if (File.Exists(_filePath))
            {
                string bak = _filePath + ".bak";
                // .NET Framework에서 Replace 권장 (백업 파일 지정 가능)
                File.Replace(tmp, _filePath, bak, true);
            }
            else
            {
                // On the first save there is no target to replace, so the temporary file is simply
                // renamed.
                File.Move(tmp, _filePath);
            }
        }

        private TKey DefaultStringToKey(string s)
        {
            var t = typeof(TKey);
            // Enum.Parse here is case-sensitive and throws on names that are not defined.
            if (t.IsEnum) return (TKey)Enum.Parse(t, s);
            if (t == typeof(string)) return (TKey)(object)s;
            throw new InvalidOperationException(
                $"TKey가 enum/string이 아니면 stringToKey 델리게이트를 제공해야 합니다. TKey={t.FullName}");
        }

        public override void Dispose()
        {
            // 종료 직전 저장 보장
            _saveTimer.Stop();
            _saveTimer.Tick -= SaveTimer_Tick;

            // The timer is stopped first, so a tick cannot run a second save alongside this one.
            if (_dirty)
            {
                SaveToDisk();
            }

            base.Dispose();
        }
    }
}
