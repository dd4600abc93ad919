namespace NORVOTRO.Model
{
    /// <summary>
    /// A server entry's IEN (as text) with its text.
    /// </summary>
    public class StringId
    {
        public StringId(string sien, string str)
        {
            SIEN = sien;
            Str = str;
        }

        public string SIEN { get; private set; }
        public string Str { get; private set; }
    }
}
