// Stand-in for the host framework's alarm service (Aurora.Api.Manager.IAlarmService, Aurora.Framework.Alarm):
// keeps a description table (code, level, name, text) and the set of current alarms; set and clear publish the
// host's SYS_ALARM_* events.
using System.Collections.Generic;
using System.Linq;
using Aurora.Api;
using Aurora.Framework.Alarm;

namespace Aurora.Framework.Alarm
{
    public enum AlarmLevel
    {
        Minor,
        Major,
        Fatal,
    }

    public partial class AlarmDescription
    {
        public int Code { get; set; }
        public AlarmLevel Level { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }
}

namespace Aurora.Api.Manager
{
    public partial interface IAlarmService
    {
        List<int> GetCurrentAlarmCodes();
        bool SetAlarm(int code, bool report);
        AlarmDescription GetAlarmDescription(int code);
        void ClearAlarm(int code);
        void ClearAllAlarm();
    }

    public partial class AlarmService : IAlarmService
    {
        private readonly IEventPublisher _publisher;
        private readonly Dictionary<int, AlarmDescription> _descriptions = new Dictionary<int, AlarmDescription>();
        private readonly List<int> _current = new List<int>();

        public AlarmService(IEventPublisher publisher) { _publisher = publisher; }

        public void AddDescription(int code, AlarmLevel level, string name, string description = null)
        {
            lock (_descriptions)
                _descriptions[code] = new AlarmDescription { Code = code, Level = level, Name = name, Description = description ?? name };
        }

        /// <summary>Reads the description table: one "code,level,name[,description]" line per alarm (level Minor, Major or Fatal).</summary>
        public void LoadDescriptions(string csvPath)
        {
            foreach (string line in System.IO.File.ReadAllLines(csvPath))
            {
                string[] f = line.Split(new[] { ',' }, 4);
                if (f.Length >= 3 && int.TryParse(f[0].Trim(), out int code) && System.Enum.TryParse(f[1].Trim(), true, out AlarmLevel level))
                    AddDescription(code, level, f[2].Trim(), f.Length > 3 ? f[3].Trim() : null);
            }
        }

        public AlarmDescription GetAlarmDescription(int code)
        {
            lock (_descriptions)
                return _descriptions.TryGetValue(code, out AlarmDescription d) ? d : null;
        }

        public List<int> GetCurrentAlarmCodes()
        {
            lock (_current)
                return _current.ToList();
        }

        public bool SetAlarm(int code, bool report)
        {
            lock (_current)
            {
                if (_current.Contains(code))
                    return false;
                _current.Add(code);
            }
            _publisher?.Publish(new EventMessage("AlarmService", "SYS_ALARM_SET_ALARM", code));
            return true;
        }

        public void ClearAlarm(int code)
        {
            bool removed;
            lock (_current)
                removed = _current.Remove(code);
            if (removed)
                _publisher?.Publish(new EventMessage("AlarmService", "SYS_ALARM_RESET_ALARM", code));
        }

        public void ClearAllAlarm()
        {
            List<AlarmDescription> cleared;
            lock (_current)
            {
                cleared = _current.Select(c => GetAlarmDescription(c) ?? new AlarmDescription { Code = c }).ToList();
                _current.Clear();
            }
            _publisher?.Publish(new EventMessage("AlarmService", "SYS_ALARM_RESET_ALL_ALARM", cleared));
        }
    }
}
