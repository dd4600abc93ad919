using System;

namespace NORVOTRO.Model
{
    /// <summary>
    /// A multi-line text, sent to the server one line a row.
    /// </summary>
    public class WordProcessingField
    {
        public string Value { get; set; } = "";

        public string[] GetRows()
        {
            return Value.Split(new[] { "\r\n" }, StringSplitOptions.None);
        }
    }
}
