using System;
using System.Globalization;
using System.Text.RegularExpressions;
using MSC.VC.Common;

namespace NORVOTRO.Model
{
    /// <summary>
    /// A date the user entered or the server sent, with the text it is shown as.
    /// </summary>
    public class IPDate
    {
        public DateTime DateTime { get; private set; }

        /// <summary>The date as shown to the user, e.g. "12/14/2026".</summary>
        public string Display { get { return DateTime.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture); } }

        public IPDate IPAddDays(int days)
        {
            return new IPDate { DateTime = DateTime.AddDays(days) };
        }

        /// <summary>
        /// Reads a FileMan date (YYYMMDD[.HHMMSS]) or a date as the user's culture writes it; null
        /// when the text is neither.
        /// </summary>
        public static IPDate ToIPDate(string text)
        {
            if (Regex.IsMatch(text, @"^\d{7}(\.\d+)?$")) return new IPDate { DateTime = DateFunctions.FMDateStrToDateTime(text) };
            DateTime date;
            return DateTime.TryParse(text, out date) ? new IPDate { DateTime = date } : null;
        }
    }
}
