// The server stand-in's answers to the note templates (NORVOTRO's TemplateRepo): the
// template tree, a template's boilerplate, the boilerplate with its objects filled in for the
// patient and visit, and the template fields' definitions. Each reply is computed from the data
// file's records:
//   [template] ien, type (P personal root, R shared root, TF titles, CF consults, OF procedures,
//              C class, T template, G group), status (A active, I inactive), name, owner (the user
//              of a personal root), exclude, gap (blank lines between items), dialog, displayonly,
//              firstline, oneitem, hidedlgitems, indentitems (flags: 1), reminder (IEN|name of a
//              reminder dialog), comobject, filelink, item (repeated: the child IENs in order),
//              text (repeated: the boilerplate's lines)
//   [object] name, field = kind|key (a |NAME| in boilerplate becomes the key's value in the
//            call's patient or visit record)
//   [templatefield] ien, name, type (E edit box, C combo box, B button, X check boxes, R radio
//              buttons, D date, N number, H hyperlink, W word processing, T display text),
//              inactive, maxlen, default, defaultitem (1-based), required, seplines, textlen,
//              indent, pad, min, max, increment, datetype (D date, T date and time, R date and
//              required time, C date combo, Y year, M year and month), url, description and item
//              (repeated)
using System.Collections.Generic;
using System.Linq;

namespace Stubs.Server
{
    public partial class RpcServer
    {
        /// <summary>
        /// A template as the tree lists it: IEN^type^status^name^exclude^gap^^children (1 active,
        /// 2 inactive, 3 both)^dialog^display only^first line^one item^hide dialog items^^indent
        /// items^reminder IEN^reminder name^^COM object^^file link.
        /// </summary>
        private string TemplateRow(Record t)
        {
            var kids = t.All("item").Select(i => Find("template", i)).Where(k => k != null).ToList();
            int children = (kids.Any(k => k["status"] == "A") ? 1 : 0) + (kids.Any(k => k["status"] != "A") ? 2 : 0);
            var reminder = t["reminder"].Split('|');
            return Row(t["ien"], t["type"], t["status"], t["name"], t["exclude"], t["gap"], "", children, t["dialog"], t["displayonly"],
                       t["firstline"], t["oneitem"], t["hidedlgitems"], "", t["indentitems"], reminder[0], reminder.ElementAtOrDefault(1),
                       "", t["comobject"], "", t["filelink"]);
        }

        /// <summary>(user): the shared roots and the user's own root.</summary>
        [Rpc("TIU TEMPLATE GETROOTS")]
        private List<string> TemplateRoots(object[] a)
        {
            var roots = new[] { "R", "TF", "CF", "OF" };
            return Data.Of("template").Where(t => roots.Contains(t["type"]) || (t["type"] == "P" && t["owner"] == Arg(a, 0)))
                       .Select(TemplateRow).ToList();
        }

        /// <summary>(template IEN): its children, in order.</summary>
        [Rpc("TIU TEMPLATE GETITEMS")]
        private List<string> TemplateItems(object[] a)
        {
            var t = Find("template", Arg(a, 0));
            return t == null ? new List<string>() : t.All("item").Select(i => Find("template", i)).Where(k => k != null).Select(TemplateRow).ToList();
        }

        [Rpc("TIU TEMPLATE GETBOIL")]
        private List<string> TemplateBoilerplate(object[] a)
        {
            var t = Find("template", Arg(a, 0));
            return t == null ? new List<string>() : t.All("text").ToList();
        }

        /// <summary>
        /// (patient, "visit string;visit IEN", lines): the number of lines, then the lines with each
        /// |OBJECT| filled in from the patient's or the visit's record.
        /// </summary>
        [Rpc("TIU TEMPLATE GETTEXT")]
        private List<string> TemplateText(object[] a)
        {
            var visit = Arg(a, 1);
            var records = new Dictionary<string, Record>
            {
                { "patient", Find("patient", Arg(a, 0)) },
                { "visit", Find("visit", visit.Substring(visit.LastIndexOf(';') + 1)) }
            };
            var lines = Rows(a, 2).Select(line =>
            {
                foreach (var o in Data.Of("object"))
                {
                    var field = o["field"].Split('|');
                    Record r;
                    if (records.TryGetValue(field[0], out r) && r != null && field.Length > 1)
                        line = line.Replace("|" + o["name"] + "|", r[field[1]]);
                }
                return line;
            }).ToList();
            lines.Insert(0, lines.Count.ToString());
            return lines;
        }

        /// <summary>
        /// (field name): its IEN; name^type^inactive^max length^default^^default item^required^separate
        /// lines^text length^indent^pad^min^max^increment^date type; then D^description, U^URL and
        /// I^item lines. An unknown name gives "0" alone.
        /// </summary>
        [Rpc("TIU FIELD LOAD")]
        private List<string> LoadTemplateField(object[] a)
        {
            var f = Data.Find("templatefield", "name", Arg(a, 0));
            if (f == null) return Reply("0");
            var reply = Reply(f["ien"], string.Join("^", f["name"], f["type"], f["inactive"], f["maxlen"], f["default"], "", f["defaultitem"],
                                                    f["required"], f["seplines"], f["textlen"], f["indent"], f["pad"], f["min"], f["max"],
                                                    f["increment"], f["datetype"]));
            reply.AddRange(f.All("description").Select(d => "D^" + d));
            if (f["url"].Length > 0) reply.Add("U^" + f["url"]);
            reply.AddRange(f.All("item").Select(i => "I^" + i));
            return reply;
        }
    }
}
