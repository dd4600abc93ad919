/*
 * Date field kinds numbered 0 to 6, with DtUnknown as the 0 default.
 */
namespace NORVOTRO.Model
{
    public enum TmplFldDateType
    {
        DtUnknown = 0,
        DtDate = 1,
        DtDateTime = 2,
        DtDateReqTime = 3,
        DtCombo = 4,
        DtYear = 5,
        DtYearMonth = 6,
    }
}
