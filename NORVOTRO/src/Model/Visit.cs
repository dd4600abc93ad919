namespace NORVOTRO.Model
{
    public class Visit
    {
        public int IEN { get; set; }
        public bool IsLocked { get; set; }
        /// <summary>The visit's identity for the server: "location;FM date;service category".</summary>
        public string VisitStr { get; set; }
        public StringId Provider { get; set; }
        public System.DateTime ResolvedVisitDate { get; set; }
    }
}
