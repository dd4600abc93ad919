using NORVOTRO.Model;

namespace NORVOTRO.Templates
{
    /// <summary>
    /// State shared by all templates while a dialog's text is built: whether dialog text is being
    /// built, the current indent level, the count of dialogs built (so each gets its own unique IDs
    /// for templates without a numeric ID) and the last unique ID handed out; and the file link
    /// globals that tell a template's link type.
    /// </summary>
    public static class TMShared
    {
        public static bool GettingDialogText { get; set; }
        public static int UIndentLevel { get; set; }
        public static int UDlgCount { get; set; }
        public static int UUniqueIDNum { get; set; }

        /// <summary>A file's global root, found in a template's file link, and the link type it gives.</summary>
        public class LtTypeCode
        {
            public readonly string Global;
            public readonly TemplateLinkType Type;

            public LtTypeCode(string global, TemplateLinkType type)
            {
                Global = global;
                Type = type;
            }
        }

        /// <summary>The file links held as "IEN;global root": note titles, consult services and procedures.</summary>
        public static readonly LtTypeCode[] LinkGlobal =
        {
            new LtTypeCode("TIU(8925.1,", TemplateLinkType.LtTitle),
            new LtTypeCode("GMR(123.5,", TemplateLinkType.LtConsult),
            new LtTypeCode("GMR(123.3,", TemplateLinkType.LtProcedure)
        };
    }
}
