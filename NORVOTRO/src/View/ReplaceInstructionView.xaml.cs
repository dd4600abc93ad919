/*
 * Backs a dialog for rewriting an instruction: on load the original text is copied, with line
 * breaks flattened, into the editable box, and a context menu is filled with stored templates of
 * the category the view model's cell name picks. Each template item runs the view model's template
 * selection command, and a button opens the menu over the window.
 */
namespace NORVOTRO.View
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    using MSC.VC.Common.Service.Message;

    using NORVOTRO.Base;
    using NORVOTRO.Model.Repository;
    using NORVOTRO.ViewModel;

    /// <summary>
    /// Interaction logic for ReplaceInstructionView.xaml
    /// </summary>
    public partial class ReplaceInstructionView : BaseDialogView
    {
        /// <summary>
        /// Set in the Loaded handler; LoadContextMenu reads it for every item's data context,
        /// parameter and command, so the menu must be built only after it is assigned.
        /// </summary>
        private ReplaceInstructionViewModel _vm;
        public ReplaceInstructionView()
        {
            this.InitializeComponent();
            this.Loaded += this.ReplaceInstructionView_Loaded;
        }

        /// <summary>
        /// The replace instruction view_ loaded.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void ReplaceInstructionView_Loaded(object sender, RoutedEventArgs e)
        {
            // Each CRLF pair becomes one space, so "Eat less\r\nWalk daily" arrives as "Eat less
            // Walk daily"; a lone "\n" is left as is.
            this.ReplacingTextBox.Text = this.OriginalTextBox.Text.Replace("\r\n", " ");
            this.ReplacingTextBox.Focus();
            this.ReplacingTextBox.CaretIndex = this.ReplacingTextBox.Text.Length + 1;

            this._vm = (ReplaceInstructionViewModel)this.DataContext;
            // "Goal" loads GOAL templates, "CarePlan" loads CARE and "Visit" loads VISIT; any
            // other cell name adds no items.
            if (this._vm.CellName == "Goal")
            {
                List<string> Instructions = ProblemRepos.GetTemplates("GOAL");
                this.LoadContextMenu(this.InstContext, Instructions);
            }
            else if (this._vm.CellName == "CarePlan")
            {
                List<string> Instructions = ProblemRepos.GetTemplates("CARE");
                this.LoadContextMenu(this.InstContext, Instructions);
            }
            else if (this._vm.CellName == "Visit")
            {
                List<string> Instructions = ProblemRepos.GetTemplates("VISIT");
                this.LoadContextMenu(this.InstContext, Instructions);
            }
        }

        private void LoadContextMenu (ContextMenu contextMenu, List<string> templates)
        {
            Brush lb = this.Background;

            // The "Templates" and "Cancel" entries have no command and take the window's
            // background, so they act as labels around the template items.
            MenuItem top = new MenuItem() { Header = "Templates", Background = lb };
            contextMenu.Items.Add(top);

            foreach (string t in templates)
            {
                try
                {
                    // The parameter is the whole template plus "^" and the note group of the cell
                    // (GN, CP or VI). The header shows piece 2 of the template, split on "^".
                    MenuItem item = new MenuItem
                        {
                            DataContext = this._vm,
                            CommandParameter = t + "^" + this._vm.NoteGroup,
                            Header = NORVOTRO.Util.StringExtensions.Piece(t, "^", 2),
                            Icon = new Image { Source = new BitmapImage(new Uri(@"../Images/List.ico", UriKind.Relative)), Width = 15, Height = 25 },
                            Command = this._vm.TemplateSelectionCommand
                        };
                    contextMenu.Items.Add(item);
                }
                catch (Exception ex)
                {
                    // A template that fails to build is reported and skipped, and the loop goes on
                    // with the rest.
                    MessageService.ErrorMessage(ex, "Load Context Menu error");
                }
            }

            MenuItem bottom = new MenuItem() { Header = "Cancel", Background = lb };
            contextMenu.Items.Add(bottom);
        }

        /// <summary>
        /// The button_ click_2.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            // The menu is placed against the whole window rather than the clicked button.
            this.InstContext.PlacementTarget = this;
            this.InstContext.IsOpen = true;
        } 
    }
}
