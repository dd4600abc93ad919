/*
 * String helpers for line lists, parsing, caret-separated pieces, quoting and substrings, plus
 * exception flattening and IEN-keyed edits of problem collections, and a converter that turns a
 * numeric value into ListBox visibility. The list helpers match items by IEN, edit the collection
 * in place and stop at the first match, so one call never touches more than one item. The string
 * helpers use CRLF as the line separator, so ToList and ToStr work as a pair.
 */
namespace NORVOTRO.Util
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;
    using NORVOTRO.Model;
    using NORVOTRO.ViewModel;
    using MSC.VC.Common;

    public static class StringExtensions
    {
        /// <summary>
        /// CRLF pairs become spaces before the cut, so ("ab\r\ncd", 4) gives "ab c"; a maxLen above
        /// the length returns the whole string.
        /// </summary>
        public static string MaxStr(this string text, int maxLen)
        {
            string str = text.Replace("\r\n", " ");
            int min = Math.Min(str.Length, maxLen);
            return str.Substring(0, min);
        }

        public static string RemoveInvalidChars(this string text, string invalidChars)
        {
            // Where runs over the string as it was when the loop began, and each match drops every
            // copy of that character, so ("a-b-c", "-") gives "abc".
            foreach (char ch in text.Where(ch => invalidChars.Contains(ch.ToString())))
                text = text.Replace(ch.ToString(), "");
            return text;
        }

        public static List<string> ToList(this string str)
        {
            string[] separator = { "\r\n" };
            // A trailing CRLF yields an empty last item, so "a\r\n" becomes ["a", ""].
            string[] strArray = str.Split(separator, StringSplitOptions.None);
            List<string> list = new List<string>();
            list.AddRange(strArray);
            return list;
        }

        public static string ToStr(this List<string> list)
        {
            string str = "";
            // Every line, the last one included, is followed by CRLF, so ["a", "b"] gives
            // "a\r\nb\r\n".
            foreach (string line in list)
                str = str + line + "\r\n";
            return str;
        }

        public static int ToIntDef(this string data, int defaultValue = 0)
        {
            // Text that does not parse as a whole number, such as "12.5", null or "", yields
            // defaultValue.
            return int.TryParse(data,  out var result) ? result : defaultValue;
        }

        public static long ToLongDef(this string data, long defaultValue = -1L)
        {
            return long.TryParse(data,  out var result) ? result : defaultValue;
        }

        public static string Piece(this string data, int pos)
        {
            // Uses "^" as the delimiter; the other overloads take the delimiter as an argument.
            return MFunctions.Piece(data, "^", pos);
        }

        public static string Piece(this string data, string delim, int start)
        {
            return MFunctions.Piece(data, delim, start);
        }

        public static string Piece(this string data, string delim, int start, int end)
        {
            return MFunctions.Piece(data, delim, start, end);
        }

        public static int PieceCount(this string data, string delim)
        {
            return MFunctions.PieceCount(data, delim);
        }

        public static string ToTitleCase(this string s)
        {
            // The text is lowercased first, so "JOHN SMITH" comes back as "John Smith" under the
            // current thread culture.
            return System.Threading.Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(s.ToLower());
        }

        public static bool IsNullOrWhiteSpace(this string s)
        {
            // Null, empty, or text that Trim reduces to nothing gives true.
            var isEmpty = string.IsNullOrEmpty(s);
            if (!isEmpty)
            {
                isEmpty = s.Trim().Length == 0;
            }
            return isEmpty;
        }

        public static bool IsSimpleNumber(this string s)
        {
            var str = s.Trim();
            foreach (var ch in str)
            {
                var cat = CharUnicodeInfo.GetUnicodeCategory(ch);
                // Only the kind of each character is checked: digits and '.' pass, while '-', ','
                // or a space inside the text give false; text that trims to nothing gives true.
                if (cat != UnicodeCategory.DecimalDigitNumber && ch != '.') return false;
            }
            return true;
        }

        public static string Format(this string s, params object[] args)
        {
            return string.Format(s, args);
        }

        public static string AddBraces(this string s)
        {
            return "{ " + s + " }";
        }

        public static string AddQuotes(this string s)
        {
            var sb = new System.Text.StringBuilder(s);
            // Embedded quotes get a backslash before the string is wrapped, so a"b becomes "a\"b".
            if (sb.ToString().Contains("\"")) sb.Replace("\"", "\\\"");
            return "\"" + sb + "\"";
        }

        public static string Repeat(this string s, int reps)
        {
            // Zero or negative reps return an empty string; the capacity is computed before that
            // check, so a negative count is taken as zero there.
            var sb = new System.Text.StringBuilder(Math.Max(reps, 0) * s.Length);
            if (reps > 0)
            {
                for (int i = 0; i < reps; i++)
                    sb.Append(s);
            }
            return sb.ToString();
        }

        public static string TextBefore(this string s,string stop)
        {
            var result = string.Empty;
            // An empty or null stop returns "" without searching.
            if (string.IsNullOrEmpty(stop)) return result;

            var index = s.IndexOf(stop, StringComparison.Ordinal);
            // When stop is missing the whole string is returned, so ("key=val", "=") gives "key"
            // and ("key", "=") gives "key".
            result = index >= 0 ? s.Substring(0, index) : s;
            return result;
        }

        public static string TextAfter(this string s, string stop)
        {
            var result = string.Empty;
            if (string.IsNullOrEmpty(stop)) return result;

            var index = s.IndexOf(stop, StringComparison.Ordinal);
            // When stop is missing the result stays "", so ("key=val", "=") gives "val" and
            // ("key", "=") gives "".
            if (index >= 0)
                result = s.Substring(index + stop.Length);
            return result;
        }
        public static List<Exception> Unwind(this Exception ex, bool reverseOrder = true)
        {
            var result = new List<Exception>();

            // An AggregateException is listed before its inner exceptions. Each inner one is
            // unwound recursively in forward order, and only the outermost call reverses the list.
            if (ex is AggregateException aggregateException)
            {
                result.Add(aggregateException);
                foreach (var e in aggregateException.InnerExceptions)
                {
                    result.AddRange(e.Unwind(false));
                }
            }
            else
            {
                // A plain exception adds itself and then each InnerException down the chain, so
                // outer A over B over C gives [A, B, C], and [C, B, A] once reversed.
                for (Exception e = ex; e != null; e = e.InnerException)
                {
                    result.Add(e);
                }
            }
            
            if (reverseOrder)
            {
                result.Reverse();
            }

            return result;
        }

        /// <summary>
        /// Remove the item with the same IEN from the list and insert at the same index position
        /// </summary>
        /// <param name="me"></param>
        /// <param name="target"></param>
        public static void AddOrReplace(this ObservableCollection<ProblemViewModel> me,ProblemViewModel target)
        {
            for (int i = 0; i < me.Count; i++)
            {
                var item = me.ElementAt(i);
                // The first match is swapped in place, so its index stays the same; with no match
                // the target is appended to the end.
                if (item.Problem.IEN == target.Problem.IEN)
                {
                    me.RemoveAt(i);
                    me.Insert(i, target);
                    return;
                }
            }
            me.Add(target);
        }

        /// <summary>
        /// Remove an item from a ProblemViewModel collection. Pass in a ProblemViewModel object
        /// </summary>
        /// <param name="me"></param>
        /// <param name="target"></param>
        public static void RemoveByIEN(this ObservableCollection<ProblemViewModel> me , ProblemViewModel target)
        {
            for (int i = 0; i < me.Count; i++)
            {
                var item = me.ElementAt(i);
                // Only the first item with the same IEN is removed; with no match the collection
                // is left unchanged.
                if (item.Problem.IEN == target.Problem.IEN)
                {
                    me.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Remove an item from a ProblemViewModel collection. Pass in a ProblemModel object
        /// </summary>
        /// <param name="me"></param>
        /// <param name="target"></param>
        public static void RemoveByIEN(this ObservableCollection<ProblemViewModel> me , ProblemRecord target)
        {
            for (int i = 0; i < me.Count; i++)
            {
                var item = me.ElementAt(i);
                if (item.Problem.IEN == target.IEN)
                {
                    me.RemoveAt(i);
                    return;
                }
            }
        }
        /// <summary>
        /// Remove an item from a ProblemModel collection. Pass in a ProblemModel object
        /// </summary>
        /// <param name="me"></param>
        /// <param name="target"></param>
        public static void RemoveByIEN(this ObservableCollection<ProblemRecord> me, ProblemRecord target)
        {
            for (int i = 0; i < me.Count; i++)
            {
                var item = me.ElementAt(i);
                if (item.IEN == target.IEN)
                {
                    me.RemoveAt(i);
                    return;
                }
            }
        }
        
    }
    public class HideAListBox : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
           // Any value whose text is 0 or is not a whole number collapses the ListBox, so "0" and
           // "abc" give Collapsed and "3" gives Visible.
           return value.ToString().ToIntDef(0) == 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The conversion is one way, so bindings that write back through it fail.
            throw new NotSupportedException();
        }
    }
}
