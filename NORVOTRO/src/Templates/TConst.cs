/*
 * Shared constants for the template code: text markers, a field-ID delimiter and length, an
 * end-of-line character, field begin and end signatures, default names, an entry width limit and a
 * lock message.
 */
namespace NORVOTRO.Templates
{
    public class TConst
    {
        public const string OBJ_MARKER       = "^@@^";
        public const string DLG_PROP_MARKER  = "^@=";
        public const string NO_TEXT_MARKER   = "<@>";
        public const string NEW_TEMPLATE_FIELD = "NEW TEMPLATE FIELD";
        public const string CRLF             = "\r\n";
        public const int MAX_ENTRY_WIDTH     = 80;
        public const string FIELD_ID_DELIM   = "`";
        public const char EOL_MARKER         = '¶';
        public const string NEW_LINE         = "NL";

        public const string TEMPLATE_FIELD_BEGIN_SIG = "{FLD:";
        public const string TEMPLATE_FIELD_END_SIG = "}";
        public const string NEW_TEMPLATE_NAME = "New Template";
        /// <summary>
        /// The %s slot is not a string.Format item.
        /// </summary>
        public const string TEMPLATE_LOCKED_TEXT = "Template %s is currently being edited by another user.";

        public const int FIELD_ID_LEN = 6;
    }
}
