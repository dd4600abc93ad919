/*
 * Four link kinds numbered 0 to 3, from none to procedure.
 */
namespace NORVOTRO.Model
{
    public enum TemplateLinkType
    {
        LtNone = 0,
        LtTitle = 1,
        LtConsult = 2,
        LtProcedure = 3,
    }
}
