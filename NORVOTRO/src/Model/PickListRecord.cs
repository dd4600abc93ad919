namespace NORVOTRO.Model
{
    /// <summary>
    /// A pick list: its IEN and name, and whether its items may be set as purposes of visit.
    /// </summary>
    public class PickListRecord
    {
        public StringId Record { get; set; }
        public bool CanUseAsPOV { get; set; }
    }
}
