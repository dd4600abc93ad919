/*
 * Template kinds numbered 0 to 10. TtEnd, at 11, follows the last kind.
 */
namespace NORVOTRO.Model
{
    public enum TemplateType
    {
        TtNone = 0,
        TtMyRoot = 1,
        TtRoot = 2,
        TtTitles = 3,
        TtConsults = 4,
        TtProcedures = 5,
        TtClass = 6,
        TtDoc = 7,
        TtGroup = 8,
        TtDocEx = 9,
        TtGroupEx = 10,
        TtEnd = 11,
    }
}
