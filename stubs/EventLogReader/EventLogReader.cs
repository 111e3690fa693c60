// Stands in for System.Diagnostics.Eventing.Reader (EventLogQuery, EventLogSession, EventLogReader, EventRecord,
// EventProperty), which Mono lacks (TypeLoadException at run time). It hands on to the classic EventLog, which Mono
// keeps in files with MONO_EVENTLOG_TYPE=local:<dir>. A log name with '/' is read as the one with '_' (Mono cannot
// name a log with '/'). Only the members WindowEventLogsMon and EventViewerLogs use.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;

namespace CyreRa.eventReader
{
    public enum PathType { LogName = 1, FilePath = 2 }

    public class EventLogSession
    {
        public readonly string machineName;

        public EventLogSession(string machineName)
        {
            this.machineName = machineName;
        }
    }

    public class EventLogQuery
    {
        public readonly string path;
        public readonly string query;
        public EventLogSession Session { get; set; }

        public EventLogQuery(string path, PathType pathType, string query)
        {
            this.path = path;
            this.query = query;
        }
    }

    public class EventProperty
    {
        public object Value { get; }

        public EventProperty(object value)
        {
            Value = value;
        }
    }

    // The entries of the query's log whose time lies inside the query's @SystemTime bounds (>=, <=), oldest first
    public class EventLogReader
    {
        private static readonly Regex BOUND = new Regex(@"@SystemTime\s*(>=|<=)\s*'([^']+)'");
        private readonly List<EventRecord> records = new List<EventRecord>();
        private int next = 0;

        public EventLogReader(EventLogQuery eventQuery)
        {
            DateTime from = DateTime.MinValue, to = DateTime.MaxValue;
            foreach (Match m in BOUND.Matches(eventQuery.query ?? ""))
            {
                DateTime bound = DateTime.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
                if (m.Groups[1].Value == ">=") from = bound; else to = bound;
            }
            string logName = eventQuery.path.Replace('/', '_');
            using (EventLog log = (eventQuery.Session == null) ? new EventLog(logName) : new EventLog(logName, eventQuery.Session.machineName))
            {
                foreach (EventLogEntry entry in log.Entries)
                {
                    DateTime time = entry.TimeGenerated.ToUniversalTime();
                    if (time >= from && time <= to)
                        records.Add(new EventRecord(entry, log.Log));
                }
            }
        }

        public EventRecord ReadEvent()
        {
            return (next < records.Count) ? records[next++] : null;
        }
    }

    public class EventRecord
    {
        private readonly string message;

        public EventRecord(EventLogEntry entry, string logName)
        {
            Properties = new List<EventProperty>();
            foreach (string value in entry.ReplacementStrings ?? new string[0])
                Properties.Add(new EventProperty(value));
            Id = (int)entry.InstanceId;
            RecordId = entry.Index;
            ProviderName = entry.Source;
            Level = (entry.EntryType == EventLogEntryType.Error) ? (byte)2 : (entry.EntryType == EventLogEntryType.Warning) ? (byte)3
                : (entry.EntryType == EventLogEntryType.Information) ? (byte)4 : (byte)0;
            LevelDisplayName = entry.EntryType.ToString();
            Task = entry.CategoryNumber;
            TaskDisplayName = entry.Category;
            TimeCreated = entry.TimeGenerated;
            MachineName = entry.MachineName;
            LogName = logName;
            UserId = String.IsNullOrEmpty(entry.UserName) ? null : entry.UserName;
            message = entry.Message;
        }

        public IList<EventProperty> Properties { get; }
        public int Id { get; }
        public long? RecordId { get; }
        public string ProviderName { get; }
        public byte? Level { get; }
        public string LevelDisplayName { get; }
        public int? Task { get; }
        public string TaskDisplayName { get; }
        public DateTime? TimeCreated { get; }
        public string MachineName { get; }
        public string LogName { get; }
        public string UserId { get; }

        // not kept by the classic event log
        public Guid? ActivityId => null;
        public Guid? RelatedActivityId => null;
        public Guid? ProviderId => null;
        public long? Keywords => null;
        public IEnumerable<string> KeywordsDisplayNames => null;
        public short? Opcode => null;
        public string OpcodeDisplayName => null;
        public int? ProcessId => null;
        public int? ThreadId => null;
        public byte? Version => null;

        public string FormatDescription()
        {
            return message;
        }
    }
}
