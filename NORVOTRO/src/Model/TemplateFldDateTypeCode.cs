namespace NORVOTRO.Model
{
    /// <summary>
    /// A date field's kind with the code that stands for it in a field's definition (piece 16 of
    /// the header line), e.g. "C" for a date combo.
    /// </summary>
    public class TemplateFldDateTypeCode
    {
        public readonly TmplFldDateType Type;
        public readonly string Code;

        /// <summary>The name and abbreviation are the kind's display names; nothing here shows them.</summary>
        public TemplateFldDateTypeCode(TmplFldDateType type, string code, string name, string abbreviation)
        {
            Type = type;
            Code = code;
        }
    }
}
