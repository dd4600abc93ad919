namespace NORVOTRO.Model.Const
{
    /// <summary>
    /// The e-signature item types this product registers under each signature group. The CVG group
    /// holds visit instructions (835), goal notes (836), care plans (837) and OB notes (838).
    /// </summary>
    public static class SigGroups
    {
        public const int ProblemList = 832;
        public const int POV = 833;
        public const int PRB = 834;
        public static readonly int[] CVG = { 835, 836, 837, 838 };
    }
}
