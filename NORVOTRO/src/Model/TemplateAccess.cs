/*
 * Access levels 0 to 3, as parsed by GetTemplateAccess; TaAll is also its default for unparsable
 * replies.
 */
namespace NORVOTRO.Model
{
    public enum TemplateAccess
    {
        TaAll = 0,
        TaReadOnly = 1,
        TaNone = 2,
        TaEditor = 3,
    }
}
