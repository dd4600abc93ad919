// Stand-in for the back-end server's database (an M database on the real site): the records the
// server stand-in answers from, held in memory and loaded from a plain text file.
//
// File format: a line "[kind]" opens a new record of that kind; each "key = value" line below it
// adds a value to that record (a key may repeat, giving a list); lines starting with '#' and blank
// lines are skipped. Inside a value, '|' separates the fields of a compound value.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Stubs.Server
{
    public class Record
    {
        private readonly List<KeyValuePair<string, string>> _values = new List<KeyValuePair<string, string>>();

        public Record(string kind) { Kind = kind; }

        public string Kind { get; private set; }

        /// <summary>The first value of the key, or "" when the record has none.</summary>
        public string this[string key]
        {
            get { return All(key).FirstOrDefault() ?? ""; }
            set
            {
                _values.RemoveAll(kv => kv.Key == key);
                if (value != null) _values.Add(new KeyValuePair<string, string>(key, value));
            }
        }

        public IList<string> All(string key)
        {
            return _values.Where(kv => kv.Key == key).Select(kv => kv.Value).ToList();
        }

        public void Add(string key, string value) { _values.Add(new KeyValuePair<string, string>(key, value)); }
    }

    public class DataFile
    {
        private readonly List<Record> _records = new List<Record>();

        public static DataFile Load(string path)
        {
            var data = new DataFile();
            Record current = null;
            int lineNo = 0;
            foreach (var raw in File.ReadAllLines(path))
            {
                lineNo++;
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = data.Add(line.Substring(1, line.Length - 2).Trim());
                    continue;
                }
                int eq = line.IndexOf('=');
                if (current == null || eq < 0)
                    throw new FormatException(path + ":" + lineNo + ": expected [kind] or key = value");
                current.Add(line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim());
            }
            return data;
        }

        public IEnumerable<Record> Of(string kind) { return _records.Where(r => r.Kind == kind).ToList(); }

        /// <summary>The first record of the kind whose key holds the value, or null.</summary>
        public Record Find(string kind, string key, string value)
        {
            return _records.FirstOrDefault(r => r.Kind == kind && r[key] == value);
        }

        public Record First(string kind) { return _records.FirstOrDefault(r => r.Kind == kind); }

        public Record Add(string kind)
        {
            var r = new Record(kind);
            _records.Add(r);
            return r;
        }

        public void Remove(Record record) { _records.Remove(record); }

        /// <summary>One more than the largest numeric value of the key among the records of the kind.</summary>
        public int NextId(string kind, string key = "ien")
        {
            int max = 0, n;
            foreach (var r in Of(kind))
                if (int.TryParse(r[key], out n) && n > max) max = n;
            return max + 1;
        }
    }
}
