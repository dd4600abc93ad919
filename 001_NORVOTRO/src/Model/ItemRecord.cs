namespace NORVOTRO.Model
{
    /// <summary>
    /// An entry of a lookup list: its IEN, its description and the ICD code it maps to.
    /// </summary>
    public class ItemRecord
    {
        public int IEN { get; set; }
        public string SNOMEDDesc { get; set; }
        public string MappedICD { get; set; }
    }
}
