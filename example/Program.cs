using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using GalvoZa.BMXNet;
using GalvoZa.SNOMEDCTSearch;
using Stubs.Server;

namespace Example
{
    /// <summary>
    /// Example.exe &lt;part&gt; [data file] [problem IEN]: starts the server stand-in on the data file
    /// (by default data.txt beside the program) and does a caller's or a host's part for one of the
    /// parts; the problem IEN is for the problem entry dialog.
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
                case "snomed":
                    return Snomed();
                case "icd9":
                    return Icd9();
                case "pov":
                    return Pov();
                case "problem":
                    return Problem(args.Length > 2 ? args[2] : null);
                case "pick-list":
                    return PickList();
                case "picklist":
                    return ProblemPickList();
                default:
                    Console.Error.WriteLine("usage: Example.exe <part> [data file] [problem IEN]");
                    return 2;
            }
        }

        /// <summary>
        /// Opens the SNOMED CT search as a problem entry form would: with the text typed so far, the
        /// problem list's subset preselected and laterality prompting on; prints what it returns.
        /// </summary>
        private static int Snomed()
        {
            using (var lookup = new DSNOMEDCTLookup())
            {
                lookup.SNOMEDCTRemoteSession = new RemoteSession();
                lookup.SearchValue = "pain";
                lookup.SelectedSubset = new ArrayList { "GARRALIN Problem List" };
                lookup.EnableLaterality = true;
                lookup.ShowDialog();
                Console.WriteLine("ConceptID: " + lookup.ConceptID);
                Console.WriteLine("DescriptionID: " + lookup.DescriptionID);
                Console.WriteLine("Description: " + lookup.Description);
                Console.WriteLine("ICD: " + lookup.ICD);
                Console.WriteLine("DefaultStatus: " + lookup.DefaultStatus);
                Console.WriteLine("RequireEpisodicity: " + lookup.RequireEpisodicity);
                Console.WriteLine("DisplayLaterality: " + lookup.DisplayLaterality);
                Console.WriteLine("InternalLateralityValues: " + lookup.InternalLateralityValues);
                Console.WriteLine("ExternalLateralityValues: " + lookup.ExternalLateralityValues);
                Console.WriteLine("NumberofRecords: " + lookup.NumberofRecords);
            }
            return 0;
        }

        /// <summary>Opens the ICD-9 to SNOMED CT lookup on an ICD-9 code and prints what it returns.</summary>
        private static int Icd9()
        {
            using (var lookup = new ICD9ToSNOMEDCTLookup())
            {
                lookup.SNOMEDCTRemoteSession = new RemoteSession();
                lookup.SearchValue = "250.00";
                lookup.ShowDialog();
                Console.WriteLine("ConceptID: " + lookup.ConceptID);
                Console.WriteLine("DescriptionID: " + lookup.DescriptionID);
                Console.WriteLine("Description: " + lookup.Description);
                Console.WriteLine("SearchValue: " + lookup.SearchValue);
            }
            return 0;
        }

        /// <summary>
        /// The shell's part for the prenatal pick list (PrenatalPickList): the shell's session holds the data file's
        /// patient and visit; the component is created and hosted on a form.
        /// </summary>
        private static int PickList()
        {
            var form = new Form { Text = "Prenatal Pick List", Size = new System.Drawing.Size(800, 360) };
            form.Controls.Add(new GARRALIN.PN.EHR.PrenatalPickList.PrenatalPickListComponent { Dock = DockStyle.Fill });
            Application.Run(form);
            return 0;
        }

        /// <summary>
        /// The host's part for NORVOTRO's purpose-of-visit dialog: the problem list of the data file's
        /// patient at its visit (MainViewModel), every problem selected, and POVView on a
        /// POVViewModel of them. WPF does not run on Mono: this is compiled, not run, here.
        /// </summary>
        private static int Pov()
        {
            var mvm = new NORVOTRO.ViewModel.MainViewModel();
            mvm.SelectedProblemViewModels = new System.Collections.Generic.List<NORVOTRO.ViewModel.ProblemViewModel>(mvm.AllProblems);
            var visit = new NORVOTRO.Model.VisitContext { Visit = new NORVOTRO.Model.Visit { IEN = MSC.VC.Common.VueCentric.Context.Encounter.Handle } };
            var vm = new NORVOTRO.ViewModel.POVViewModel(mvm, visit)
            {
                ProblemViewModels = new System.Collections.ObjectModel.ObservableCollection<NORVOTRO.ViewModel.ProblemViewModel>(mvm.SelectedProblemViewModels)
            };
            var view = new NORVOTRO.View.POVView { Context = vm };
            vm.CloseCallback = saved =>
            {
                Console.WriteLine(saved ? "saved" : "cancelled");
                view.Close();
            };
            view.ShowDialog();
            return 0;
        }

        /// <summary>
        /// The host's part for NORVOTRO's problem entry dialog: ProblemView on a new problem of the data
        /// file's patient at its visit or, given its IEN, on one of the patient's problems as the
        /// problem list opens it (from MainViewModel, with its instructions); prints what was saved.
        /// WPF does not run on Mono: this is compiled, not run, here.
        /// </summary>
        private static int Problem(string ien)
        {
            NORVOTRO.ViewModel.ProblemViewModel vm;
            if (ien == null)
                vm = new NORVOTRO.ViewModel.ProblemViewModel
                {
                    Title = "Add a Problem",
                    Problem = new NORVOTRO.Model.ProblemRecord { Visit = new NORVOTRO.Model.Visit { IEN = MSC.VC.Common.VueCentric.Context.Encounter.Handle } }
                };
            else
            {
                vm = new NORVOTRO.ViewModel.MainViewModel().AllProblems.Find(p => p.Problem.IEN.ToString() == ien);
                if (vm == null)
                {
                    Console.Error.WriteLine("no problem " + ien + " of the patient");
                    return 2;
                }
                vm.Title = "Edit a Problem";
            }
            var view = new NORVOTRO.View.ProblemView { Context = vm };
            vm.CloseCallback = problem =>
            {
                Console.WriteLine(problem == null ? "cancelled" : "saved problem " + problem.IEN + ": " + problem.SNOMEDDesc);
                view.Close();
            };
            view.ShowDialog();
            return 0;
        }

        /// <summary>
        /// A caller's part for NORVOTRO's pick list dialog: PickListViewModel.Init for the data file's user
        /// and location over the patient's problems, then PickListView; prints the items picked. WPF
        /// does not run on Mono: this is compiled, not run, here.
        /// </summary>
        private static int ProblemPickList()
        {
            var vm = NORVOTRO.ViewModel.PickList.PickListViewModel.Get();
            vm.Init("Pick List", false, new System.Collections.ObjectModel.ObservableCollection<NORVOTRO.Model.ProblemRecord>(NORVOTRO.Model.Repository.ProblemRepos.GetProblemRecords(false)));
            var view = new NORVOTRO.View.PickList.PickListView { Context = vm };
            vm.CloseCallback = items =>
            {
                if (items == null) Console.WriteLine("cancelled");
                else foreach (var item in items)
                    Console.WriteLine(item.SNOMEDConceptID + " " + item.SNOMEDDesc + " " + item.LateralityInfo.SNOMEDConceptID + (item.SetToPOV ? " POV" : ""));
                view.Close();
            };
            view.ShowDialog();
            return 0;
        }
    }
}
