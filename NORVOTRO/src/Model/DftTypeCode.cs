namespace NORVOTRO.Model
{
    /// <summary>
    /// A template field type with the code that stands for it in a field's definition (piece 2
    /// of the header line), e.g. "E" for an edit box.
    /// </summary>
    public class DftTypeCode
    {
        public readonly TemplateFieldType Type;
        public readonly string Code;

        /// <summary>The name and abbreviation are the type's display names; nothing here shows them.</summary>
        public DftTypeCode(TemplateFieldType type, string code, string name, string abbreviation)
        {
            Type = type;
            Code = code;
        }
    }
}
