using System;

namespace NORVOTRO.Model
{
    /// <summary>
    /// A pick list search: the list, the location, clinic, provider and provider class picked (each
    /// empty until one is picked), the date range and the most hits to return.
    /// </summary>
    public class PickListQueryRecord
    {
        public PickListRecord PickList { get; set; }
        public StringId HospitalLocation { get; set; } = new StringId("", "");
        public StringId ClinicStop { get; set; } = new StringId("", "");
        public StringId Provider { get; set; } = new StringId("", "");
        public StringId ProviderClass { get; set; } = new StringId("", "");
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int MaxHits { get; set; }
    }
}
