using System;
using System.IO;
using System.Windows.Forms;
using Stubs.Server;

namespace Example
{
    /// <summary>
    /// Example.exe &lt;part&gt; [data file]: starts the server stand-in on the data file (by default
    /// data.txt beside the program) and does a caller's or a host's part for one of the parts.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            string part = args.Length > 0 ? args[0] : "";
            string data = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.txt");
            RpcServer.Start(data);
            Application.EnableVisualStyles();
            switch (part)
            {
                case "pick-list":
                {
                    // The shell's part: its session holds the data file's patient and visit; it creates
                    // the component and hosts it on a form.
                    var form = new Form { Text = "Prenatal Pick List", Size = new System.Drawing.Size(800, 360) };
                    form.Controls.Add(new GARRALIN.PN.EHR.PrenatalPickList.PrenatalPickListComponent { Dock = DockStyle.Fill });
                    Application.Run(form);
                    return 0;
                }
                default:
                    Console.Error.WriteLine("usage: Example.exe <part> [data file]");
                    return 2;
            }
        }
    }
}
