namespace NORVOTRO.Model
{
    /// <summary>
    /// An E&amp;M level of service and the CPT code it bills as.
    /// </summary>
    public class EMLevelOfService
    {
        public EMLevelOfService(string ien, string code, string description, string cptCode, string name)
        {
            IEN = ien;
            Code = code;
            Description = description;
            CPTCode = cptCode;
            Name = name;
        }

        public string IEN { get; private set; }
        public string Code { get; private set; }
        public string Description { get; private set; }
        public string CPTCode { get; private set; }
        public string Name { get; private set; }
    }
}
