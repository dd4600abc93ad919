/*
 * Holds an asthma classification's text together with its VAsthmaIEN.
 */
namespace NORVOTRO.Model
{
    public class AsthmaClassRecord
    {
        public string Classification { get; set; }
        public int VAsthmaIEN { get; set; }
    }
}
