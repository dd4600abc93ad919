using System;

namespace NORVOTRO.Model
{
    /// <summary>
    /// The injury a visit's diagnosis is for. A field set to "@" is to be cleared on the server.
    /// </summary>
    public class InjuryRecord
    {
        public DateTime Date { get; set; }
        public IPDate Onset { get; set; }
        public string AssociatedWith { get; set; }
        public string Cause { get; set; }
        public string Code { get; set; }
        public string Place { get; set; }
        public string Episodicity { get; set; }
        public int VisitIEN { get; set; }
    }
}
