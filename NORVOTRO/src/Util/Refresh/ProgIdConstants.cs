/*
 * Holds three ProgID-style strings as constants, so callers share one spelling of each.
 */
namespace NORVOTRO.Util.Refresh
{
    public static class ProgIdConstants
    {
        public const string TriageSummary = "IHSBGOTRIAGESUMMARY.BGOTRIAGESUMMARY";
        public const string Education = "IHSBGOPATIENTED.BGOPATED";
        public const string BGOVPOV = "IHSBGOVPOV.BGOVPOV";
    }
}
