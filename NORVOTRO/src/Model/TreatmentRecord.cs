/*
 * A treatment given for a problem at a visit. From a T row, ProblemRecord.FromRecords fills only
 * the IEN, the three SNOMED fields and VisitIEN, so the other fields keep their defaults.
 */
using System;

namespace NORVOTRO.Model
{
    public class TreatmentRecord
    {
        public long IEN { get; set; }
        public string SNOMEDDesc { get; set; }
        public string SNOMEDDescID { get; set; }
        public string SNOMEDConceptID { get; set; }
        public string ICD { get; set; }
        public string Status { get; set; }
        public string Group { get; set; }
        /// <summary>
        /// Treatments read from a T row come in already selected.
        /// </summary>
        public bool IsSelected { get; set; }
        public long VisitIEN { get; set; }
        public long ProblemIEN { get; set; }
        public long PatientIEN { get; set; }
        public long ProviderIEN { get; set; }
        public DateTime EnteredDate { get; set; }
        /// <summary>The treatment given at the visit is to be removed.</summary>
        public bool Delete { get; set; }
    }
}
