// Stand-in for the EHR desktop shell's COM server (CIA_CSS.CSS_Server) and the patient and encounter
// events it sends to the components it hosts (CSS_Patient, CSS_Encounter). The shell is a host
// program this project does not rebuild: its one session holds the current user, patient, visit and
// location, read from the server stand-in's data file ([session] user, patient, visit, location).
using Stubs.Server;

namespace CIA_CSS
{
    /// <summary>The shell's COM server: every instance hands out the running shell's one session.</summary>
    public class CSS_Server
    {
        private static readonly CSS_Session _session = new CSS_Session();

        public CSS_Session Session
        {
            get { return _session; }
        }
    }

    /// <summary>The shell's session: its current context is the data file's [session] record.</summary>
    public class CSS_Session
    {
        /// <summary>The data the shell's context is read from: the current server stand-in's.</summary>
        public DataFile Data
        {
            get { return RpcServer.Current.Data; }
        }

        /// <summary>The [session] record: user, patient, visit and location (empty values when it has none).</summary>
        public Record Record
        {
            get { return Data.First("session") ?? new Record("session"); }
        }
    }
}

namespace CSS_Patient
{
    /// <summary>What the shell asks and tells a hosted component about a change of the current patient.</summary>
    public interface ICSS_PatientEvents
    {
        /// <summary>The patient is about to change: "Cancel" vetoes the change, "" lets it go ahead.</summary>
        string Pending(bool Silent);
        void Committed();
        void Canceled();
    }
}

namespace CSS_Encounter
{
    /// <summary>What the shell asks and tells a hosted component about a change of the current visit.</summary>
    public interface ICSS_EncounterEvents
    {
        /// <summary>The visit is about to change: "Cancel" vetoes the change, "" lets it go ahead.</summary>
        string Pending(bool Silent);
        void Committed();
        void Canceled();
    }
}
