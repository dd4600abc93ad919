/*
 * Values 3 to 5 match TemplateType's TtTitles, TtConsults and TtProcedures.
 */
namespace NORVOTRO.Model
{
    public enum TemplateLinkTypes
    {
        TtTitles = 3,
        TtConsults = 4,
        TtProcedures = 5,
    }
}
