// Stand-in for the EHR desktop shell's common library (MSC.VC.Common): M string functions,
// FileMan dates, message helpers, the session accessor and the shell's RPC parameter types. The
// shell is a host program that is not rebuilt here; these do the same work on plain .NET.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MSC.VC.Common.Service.Message;
using MSC.VC.Common.VueCentric;

namespace MSC.VC.Common
{
    /// <summary>M's $PIECE and $LENGTH: pieces are numbered from 1; a piece past the end is "".</summary>
    public static class MFunctions
    {
        public static string Piece(string data, string delim, int pos)
        {
            return Piece(data, delim, pos, pos);
        }

        /// <summary>The pieces from start to end, with their delimiters between them.</summary>
        public static string Piece(string data, string delim, int start, int end)
        {
            if (string.IsNullOrEmpty(data) || string.IsNullOrEmpty(delim)) return "";
            var pieces = data.Split(new[] { delim }, StringSplitOptions.None);
            start = Math.Max(start, 1);
            end = Math.Min(end, pieces.Length);
            return start > end ? "" : string.Join(delim, pieces, start - 1, end - start + 1);
        }

        /// <summary>The number of pieces; an empty text has none.</summary>
        public static int PieceCount(string data, string delim)
        {
            if (string.IsNullOrEmpty(data)) return 0;
            return data.Split(new[] { delim }, StringSplitOptions.None).Length;
        }

        /// <summary>Sets pieces start to end (an end before start: piece start alone) to the value, adding delimiters as needed.</summary>
        public static void SetPiece(ref string data, string delim, string value, int start, int end)
        {
            var pieces = (data ?? "").Split(new[] { delim }, StringSplitOptions.None).ToList();
            end = Math.Max(end, start);
            while (pieces.Count < end) pieces.Add("");
            pieces.RemoveRange(start - 1, end - start + 1);
            pieces.Insert(start - 1, value);
            data = string.Join(delim, pieces);
        }

        /// <summary>M's $TRANSLATE: each character of from becomes the one at its place in to, or is dropped past to's end.</summary>
        public static string Xlate(string data, string from, string to)
        {
            var result = new System.Text.StringBuilder();
            foreach (var c in data)
            {
                int i = from.IndexOf(c);
                if (i < 0) result.Append(c);
                else if (i < to.Length) result.Append(to[i]);
            }
            return result.ToString();
        }
    }

    public static class Utility
    {
        public static void ShowError(string msg, string caption)
        {
            MessageService.Show(msg, caption, QuestionType.OK, System.Windows.Forms.MessageBoxIcon.Error);
        }

        public static void ShowError(string msg)
        {
            ShowError(msg, "Error");
        }

        /// <summary>The value held within low to high.</summary>
        public static int EnforceRange(int value, int low, int high)
        {
            return Math.Min(Math.Max(value, low), high);
        }

        public static void ShowWarning(string msg, string caption)
        {
            MessageService.Show(msg, caption, QuestionType.OK, System.Windows.Forms.MessageBoxIcon.Warning);
        }

        public static void ShowInfo(string msg, string caption)
        {
            MessageService.Show(msg, caption, QuestionType.OK, System.Windows.Forms.MessageBoxIcon.Information);
        }
    }

    /// <summary>FileMan dates: YYYMMDD.HHMMSS, where YYY is the year less 1700 (2026 is 326).</summary>
    public static class DateFunctions
    {
        public static double DateToFMDate(DateTime date)
        {
            return double.Parse(DateToFMDateStr(date), CultureInfo.InvariantCulture);
        }

        /// <summary>The date and, when it is not midnight, the time (trailing zeros dropped).</summary>
        public static string DateToFMDateStr(DateTime date)
        {
            var day = ((date.Year - 1700) * 10000 + date.Month * 100 + date.Day).ToString(CultureInfo.InvariantCulture);
            var time = date.ToString("HHmmss", CultureInfo.InvariantCulture).TrimEnd('0');
            return time.Length == 0 ? day : day + "." + time;
        }

        /// <summary>A date as shown to the user (e.g. "12/14/2026"), with or without its time.</summary>
        public static string DateToFMDateStr(string display, bool withTime)
        {
            var date = DateTime.Parse(display, CultureInfo.InvariantCulture);
            return DateToFMDateStr(withTime ? date : date.Date);
        }

        /// <summary>
        /// A date as FileMan takes it in: an FM date ("3261214.0930"), today or now ("T", "NOW",
        /// with "+n"/"-n" days), or a shown date ("12/14/2026"); 0 when it is none of these.
        /// </summary>
        public static double FMDateStrToFMDate(string text)
        {
            double fm;
            text = text.Trim().ToUpperInvariant();
            if (double.TryParse(text, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out fm)) return fm;
            var rel = System.Text.RegularExpressions.Regex.Match(text, @"^(T|TODAY|N|NOW)\s*(([+-])\s*(\d+))?$");
            if (rel.Success)
            {
                var date = rel.Groups[1].Value.StartsWith("N") ? DateTime.Now : DateTime.Today;
                if (rel.Groups[2].Success) date = date.AddDays(int.Parse(rel.Groups[3].Value + rel.Groups[4].Value));
                return DateToFMDate(date);
            }
            DateTime shown;
            return DateTime.TryParse(text.Replace('@', ' '), CultureInfo.InvariantCulture, DateTimeStyles.None, out shown) ? DateToFMDate(shown) : 0;
        }

        public static DateTime FMDateStrToDateTime(string fmDate)
        {
            var parts = fmDate.Split('.');
            int day = int.Parse(parts[0], CultureInfo.InvariantCulture);
            var time = (parts.Length > 1 ? parts[1] : "").PadRight(6, '0');
            return new DateTime(day / 10000 + 1700, day / 100 % 100, day % 100,
                int.Parse(time.Substring(0, 2)), int.Parse(time.Substring(2, 2)), int.Parse(time.Substring(4, 2)));
        }
    }

    public static class VCInit
    {
        public static Session VCSession()
        {
            return Context.Session;
        }

        /// <summary>The reply's lines into the list.</summary>
        public static void CallRPCList(string rpcName, System.Collections.ArrayList list, params object[] args)
        {
            list.AddRange(RpcClient.CallList(rpcName, args).ToList());
        }

        public static string CallRPCStr(string rpcName, params object[] args)
        {
            return RpcClient.CallString(rpcName, args);
        }
    }

    /// <summary>Word-processing text (one line a row), sent to the server as one list parameter.</summary>
    public class WPList : List<string>
    {
        public List<string> GetAsParamList()
        {
            return this.ToList();
        }
    }

    /// <summary>An M multiple: values under subscripts, sent to the server as one parameter.</summary>
    public class TMultList : Dictionary<string, string>
    {
        public void Add(string[] subscripts, string value)
        {
            this[string.Join(",", subscripts)] = value;
        }
    }
}
