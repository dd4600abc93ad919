// Stand-in for the EHR desktop shell's COM server (CIA_CSS.CSS_Server) and the patient and encounter
// events it sends to the components it hosts (CSS_Patient, CSS_Encounter). The shell is a host
// program this project does not rebuild: its one session is the one in VueCentric.cs, whose context
// is the data file's [session] record and which passes the server's events on to their subscribers.
namespace CIA_CSS
{
    /// <summary>The shell's COM server: every instance hands out the running shell's session.</summary>
    public class CSS_Server
    {
        public MSC.VC.Common.VueCentric.Session Session
        {
            get { return MSC.VC.Common.VueCentric.Context.Session; }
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
