namespace NORVOTRO.Model
{
    /// <summary>
    /// A SNOMED qualifier of a problem. Type is E (episodicity), S (severity), C (clinical course)
    /// or F (finding site); Delete is "1" when the qualifier is to be removed.
    /// </summary>
    public class QualifierRecord
    {
        public string Type { get; set; }
        public string Term { get; set; }
        public string SNOMEDDescID { get; set; }
        public string SNOMEDConceptID { get; set; }
        public long EnteredByIEN { get; set; }
        public string EnteredDate { get; set; }
        public string Delete { get; set; }
        public string IEN { get; set; }
        public string EnteredBy { get; set; }
        public bool IsSelected { get; set; }
    }
}
