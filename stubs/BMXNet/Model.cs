// Stand-in for the RPC broker client library's model (GalvoZa.BMXNet.Model): the EHR context, that is
// the shell's current patient and visit ([session] patient and visit) as the server stand-in's data
// holds them, and the arguments of the events that tell of its changes.
using System;
using MSC.VC.Common;
using Stubs.Server;
using Shell = MSC.VC.Common.VueCentric.Context;

namespace GalvoZa.BMXNet.Model
{
    /// <summary>The shell's current patient and visit, read anew on each access.</summary>
    public class Context
    {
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
                Record record = RpcServer.Current.Data.Find("patient", "ien", Shell.Current("patient"));
                return record == null ? null : new Patient(record);
            }
        }

        /// <summary>The visit that [session] visit names, or null when it names none.</summary>
        public Visit Visit
        {
            get
            {
                string ien = Shell.Current("visit");
                return ien == "" ? null : new Visit(ien);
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
        internal Visit(string ien)
        {
            Ien = ien;
        }

        public string Ien { get; private set; }

        /// <summary>A visit the shell holds but the server has no record of yet.</summary>
        public bool IsStub
        {
            get { return RpcServer.Current.Data.Find("visit", "ien", Ien) == null; }
        }

        /// <summary>
        /// Makes a stub visit real: adds its [visit] record for the shell's patient, location and
        /// user, dated now. Fails (false) when the shell has no location to create it at.
        /// </summary>
        public bool Create()
        {
            if (!IsStub)
                return true;
            if (Shell.Current("location") == "")
                return false;
            Record visit = RpcServer.Current.Data.Add("visit");
            visit["ien"] = Ien;
            visit["patient"] = Shell.Current("patient");
            visit["date"] = DateFunctions.DateToFMDateStr(DateTime.Now);
            visit["location"] = Shell.Current("location");
            visit["provider"] = Shell.Current("user");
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
