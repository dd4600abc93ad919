using System;
using System.Windows.Input;
using NORVOTRO.Base;
using NORVOTRO.Interface.ViewModel;

namespace NORVOTRO.ViewModel
{
    /// <summary>
    /// Replaces the text of a goal note, care plan, visit instruction or OB note; CellName is the POV
    /// grid's column it was asked from. OldText is shown, NewText edited; CloseCallback receives
    /// NewText on save and null on close. A template's text is added to NewText through the care
    /// plan dialog's template command, for the note group of the column.
    /// </summary>
    public class ReplaceInstructionViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider
    {
        private string _newText = "";

        public ProblemViewModel PVM { get; set; }
        public string CellName { get; set; }
        public string OldText { get; set; }

        public string NewText
        {
            get { return _newText; }
            set
            {
                _newText = value ?? "";
                NotifyPropertyChanged("NewText");
            }
        }

        /// <summary>The note group of the column (GN, CP, VI or OB): the last piece of a template menu item's parameter.</summary>
        public string NoteGroup { get { return POVChildMenuViewModel.NoteGroup(CellName); } }

        public Action<string> CloseCallback { get; set; }

        public bool IsClosing { get; private set; }

        /// <summary>The parameter is "template^GROUP"; the template's text is added on a line of its own.</summary>
        public ICommand TemplateSelectionCommand
        {
            get
            {
                return GetCommand("TemplateSelectionCommand", cp =>
                {
                    var cvg = new CVGViewModel(PVM) { Problem = PVM.Problem };
                    cvg.TemplateSelectionCommand.Execute(cp);
                    string text = POVChildMenuViewModel.Texts(cvg, NoteGroup).Value;
                    if (text.Length > 0) NewText = NewText.Length > 0 ? NewText + "\r\n" + text : text;
                }, cp => true);
            }
        }

        public ICommand CloseCommand
        {
            get
            {
                return GetCommand("CloseCommand", _ =>
                {
                    IsClosing = true;
                    if (CloseCallback != null) CloseCallback(null);
                }, _ => true);
            }
        }

        public ICommand SaveCommand
        {
            get
            {
                return GetCommand("SaveCommand", _ =>
                {
                    if (CloseCallback != null) CloseCallback(NewText.Trim());
                }, _ => NewText.Trim().Length > 0);
            }
        }
    }
}
