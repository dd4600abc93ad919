using System;

namespace NORVOTRO.Model
{
    /// <summary>
    /// A multi-line text, sent to the server one line a row.
    /// </summary>
    public class WordProcessingField
    {
        public string Value { get; set; } = "";

        /// <summary>Adds a line at the end of the text.</summary>
        public void AddRow(string row)
        {
            Value = Value.Length == 0 ? row : Value + "\r\n" + row;
        }

        public string[] GetRows()
        {
            return Value.Split(new[] { "\r\n" }, StringSplitOptions.None);
        }
    }
}
