using System;
using System.Windows.Input;
using NORVOTRO.Base;

namespace NORVOTRO.ViewModel
{
    /// <summary>
    /// The context menu of a cell of the POV grid, for the problem of the row: CellName is the
    /// column's tag, Left and Top where a dialog it opens goes. Each command first runs the Action it
    /// is given, which commits the grid's edit. Add on the Treatment column opens the POV dialog's
    /// treatment dialog. The dialogs that add, replace, sign, inactivate and delete goal notes, care
    /// plans, visit instructions, OB notes and provider text are not joined to the menu: those
    /// items stay disabled.
    /// </summary>
    public class POVChildMenuViewModel : BaseViewModel
    {
        private readonly POVViewModel _povViewModel;
        private readonly ProblemViewModel _problemViewModel;

        public POVChildMenuViewModel(POVViewModel povViewModel, ProblemViewModel problemViewModel)
        {
            _povViewModel = povViewModel;
            _problemViewModel = problemViewModel;
        }

        public string CellName { get; set; }
        public double Left { get; set; }
        public double Top { get; set; }

        public ICommand ExecuteOpenAddWindowCommand
        {
            get
            {
                return GetCommand("ExecuteOpenAddWindowCommand", commitEdit =>
                {
                    CommitEdit(commitEdit);
                    _povViewModel.SelectedProblemViewModel = _problemViewModel;
                    _povViewModel.AddTreatmentCommand.Execute(null);
                }, _ => CellName == "Treatment");
            }
        }

        public ICommand ExecuteShowReplaceWindowCommand { get { return GetCommand("ExecuteShowReplaceWindowCommand", CommitEdit, _ => false); } }
        public ICommand ExecuteSignCommand { get { return GetCommand("ExecuteSignCommand", CommitEdit, _ => false); } }
        public ICommand ExecuteInactivateCommand { get { return GetCommand("ExecuteInactivateCommand", CommitEdit, _ => false); } }
        public ICommand ExecuteDeleteCommand { get { return GetCommand("ExecuteDeleteCommand", CommitEdit, _ => false); } }
        public ICommand DeleteProviderTextCommand { get { return GetCommand("DeleteProviderTextCommand", CommitEdit, _ => false); } }

        private static void CommitEdit(object commitEdit)
        {
            var action = commitEdit as Action;
            if (action != null) action();
        }
    }
}
