// Stand-in for the RPC broker client library's model (GalvoZa.BMXNet.Model): the EHR context, that is
// the shell session's current patient and visit as the server stand-in's data holds them, and the
// arguments of the events that tell of its changes.
using System;
using System.Globalization;
using CIA_CSS;
using Stubs.Server;

namespace GalvoZa.BMXNet.Model
{
    /// <summary>The current patient and visit of the shell's session, read anew on each access.</summary>
    public class Context
    {
        private readonly CSS_Session _session;

        public Context(CSS_Session session)
        {
            _session = session;
        }

        /// <summary>The patient or the visit has changed (raised by the framework when the shell commits a change).</summary>
        public event EventHandler<ContextChangedArgs> Changed;

        internal void OnChanged(ContextChangedArgs e)
        {
            if (Changed != null)
                Changed(this, e);
        }

        public bool HasPatient
        {
            get { return Patient != null; }
        }

        public bool HasVisit
        {
            get { return Visit != null; }
        }

        /// <summary>The [patient] record that [session] patient names, or null.</summary>
        public Patient Patient
        {
            get
            {
                Record record = _session.Data.Find("patient", "ien", _session.Record["patient"]);
                return record == null ? null : new Patient(record);
            }
        }

        /// <summary>The visit that [session] visit names, or null when it names none.</summary>
        public Visit Visit
        {
            get
            {
                string ien = _session.Record["visit"];
                return ien == "" ? null : new Visit(_session, ien);
            }
        }
    }

    public class Patient
    {
        private readonly Record _record;

        internal Patient(Record record)
        {
            _record = record;
        }

        public string Ien
        {
            get { return _record["ien"]; }
        }

        public string Sex
        {
            get { return _record["sex"]; }
        }
    }

    public class Visit
    {
        private readonly CSS_Session _session;

        internal Visit(CSS_Session session, string ien)
        {
            _session = session;
            Ien = ien;
        }

        public string Ien { get; private set; }

        /// <summary>A visit the shell holds but the server has no record of yet.</summary>
        public bool IsStub
        {
            get { return _session.Data.Find("visit", "ien", Ien) == null; }
        }

        /// <summary>
        /// Makes a stub visit real: adds its [visit] record for the session's patient, location and
        /// user, dated now. Fails (false) when the session has no location to create it at.
        /// </summary>
        public bool Create()
        {
            if (!IsStub)
                return true;
            Record session = _session.Record;
            if (session["location"] == "")
                return false;
            DateTime now = DateTime.Now;
            Record visit = _session.Data.Add("visit");
            visit["ien"] = Ien;
            visit["patient"] = session["patient"];
            visit["date"] = (now.Year - 1700).ToString(CultureInfo.InvariantCulture) + now.ToString("MMdd.HHmm", CultureInfo.InvariantCulture);
            visit["location"] = session["location"];
            visit["provider"] = session["user"];
            return true;
        }
    }

    public class ContextChangedArgs : EventArgs
    {
        public bool IsPatientChange { get; set; }
        public bool IsVisitChange { get; set; }
        public Context AfterContext { get; set; }
    }

    public class ContextChangingArgs : EventArgs
    {
        public bool IsPatientChange { get; set; }
        public bool IsVisitChange { get; set; }
        public Context BeforeContext { get; set; }
        public bool Cancel { get; set; }
    }

    /// <summary>An event of the shell that the local session passes on to its subscribers.</summary>
    public class LocalEventArgs : EventArgs
    {
    }
}
