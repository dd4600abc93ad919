namespace NORVOTRO.View
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using NORVOTRO.Base;
    using NORVOTRO.Model;
    using NORVOTRO.ViewModel;

    /// <summary>
    /// Interaction logic for ProblemView.xaml
    /// </summary>
    public partial class ProblemView : BaseDialogView
    {
        /// <summary>
        /// Captured once in the constructor so SizeChanged can double the height or restore it
        /// without compounding on each resize.
        /// </summary>
        private readonly double _origMinHeight;
        
        public ProblemView()
        {
            this.InitializeComponent();
            // Read after InitializeComponent so the value set in XAML is the one kept.
            this._origMinHeight = this.MinHeight;
        }

        /// <summary>
        /// The base dialog view_ loaded.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void BaseDialogView_Loaded(object sender, RoutedEventArgs e)
        {
            ProblemViewModel vm = (ProblemViewModel)this.DataContext;
            // In edit mode the problem already has a term, so focus goes to the hint box only when
            // a new problem is being entered.
            if (!vm.InEditMode) Keyboard.Focus(TextHint);
        }

        /// <summary>
        /// The provider text_ text changed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void ProviderText_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox t = (TextBox)sender;
            // Pushes the bound source value back into the box on each keystroke, so the displayed
            // text always follows the view model.
            t.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
        }

        /// <summary>
        /// The base dialog view_ size changed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void BaseDialogView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A problem with a SNOMED concept ID needs twice the original minimum height;
            // otherwise the XAML value comes back. This runs on every resize, before the early
            // return.
            this.MinHeight = ((ProblemViewModel)this.DataContext).Problem.HasSNOMEDConceptID ? this._origMinHeight * 2 : this._origMinHeight;

            // A previous height of zero means this is the first layout pass, so there is nothing
            // to re-centre from.
            if (e.PreviousSize.Height.Equals(0)) return;
            // Moves Top by half the height change so the dialog grows or shrinks about its centre.
            // Example: 400 to 600 high gives Top minus 100.
            if (e.HeightChanged)
            {
                // Calculate new Top
                this.Top = this.Top + (e.PreviousSize.Height - e.NewSize.Height) / 2;
            }
            // Same half-difference rule for Left. A narrower window moves right, and a wider one
            // moves left.
            if (e.WidthChanged)
            {
                // Calculate new Left
                this.Left = this.Left + (e.PreviousSize.Width - e.NewSize.Width) / 2;
            }
            this.Focus();
        }

        /// <summary>
        /// The finding site_ tool tip opening.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void FindingSite_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            // Rebuilds the tooltip string each time it opens, so it reflects the current
            // selections. If FindingSites is null or empty, the previous text stays as it was.
            ProblemViewModel vm = (ProblemViewModel)this.DataContext;
            if (vm.FindingSites != null && vm.FindingSites.Count > 0)
            {
                // Only qualifiers with IsSelected true are listed, one term per line under the
                // heading.
                List<QualifierRecord> FindingSiteQuals = vm.FindingSites.FindAll(qr => qr.IsSelected == true);
                string Text;
                if (FindingSiteQuals.Count > 0)
                {
                    Text = "__Finding Site__";
                    foreach (QualifierRecord myQualRec in FindingSiteQuals)
                    {
                        Text = Text + "\r\n" + myQualRec.Term;
                    }
                }
                else
                {
                    Text = "None selected";
                }
                vm.SelectedFindingSites = Text;
            }
        }

        /// <summary>
        /// The clinical course_ tool tip opening.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void ClinicalCourse_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            // Same pattern as the finding-site tooltip. A null or empty list leaves
            // SelectedClinicalCourses unchanged.
            ProblemViewModel vm = (ProblemViewModel)this.DataContext;
            if (vm.ClinicalCourses != null && vm.ClinicalCourses.Count > 0)
            {
                List<QualifierRecord> CoursesQuals = vm.ClinicalCourses.FindAll(qr => qr.IsSelected == true);
                string Text;
                if (CoursesQuals.Count > 0)
                {
                    Text = "#__Clinical Course__#";
                    foreach (QualifierRecord myQualRec in CoursesQuals)
                    {
                        Text = Text + "\r\n" + myQualRec.Term;
                    }
                }
                else
                {
                    Text = "None selected";
                }
                vm.SelectedClinicalCourses = Text;
            }
        }

        /// <summary>
        /// The goal notes grid_ mouse right button up.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void GoalNotesGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            ProblemViewModel vm = (ProblemViewModel)this.DataContext;
            // The two-letter codes GN, CP and VI tell the view model which grid a context-menu
            // command is meant for.
            vm.SelectedGridColumn = "GN";            
        }
        
        /// <summary>
        /// The care plans grid_ mouse right button up.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void CarePlansGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            ProblemViewModel vm = (ProblemViewModel)this.DataContext;
            vm.SelectedGridColumn = "CP";            
        }
        
        /// <summary>
        /// The visit instructions grid_ mouse right button up.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void VisitInstructionsGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            ProblemViewModel vm = (ProblemViewModel)this.DataContext;
            vm.SelectedGridColumn = "VI";            
        }

        /// <summary>
        /// The goal notes grid_ preview mouse left button down.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void GoalNotesGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the preview as handled stops left clicks from reaching the grid, so
            // selection is not changed by a left click there.
            e.Handled = true;
        }

        /// <summary>
        /// The care plans grid_ preview mouse left button down.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void CarePlansGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// The visit instructions grid_ preview mouse left button down.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void VisitInstructionsGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// The goal notes grid_ selection changed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void GoalNotesGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ProblemViewModel vm = (ProblemViewModel)this.DataContext;
            // Selection also sets the grid code, so commands act on the grid whose row was chosen
            // last.
            vm.SelectedGridColumn = "GN";
            // Reset first so a cleared selection, with a null item, never keeps the delete right
            // of the row chosen before.
            vm.ProviderCanDelete = false;
            if (vm.SelectedGoalNote != null)
            {
                vm.ProviderCanDelete = vm.SelectedGoalNote.UserCanDelete;
            }
        }

        /// <summary>
        /// The care plans grid_ selection changed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void CarePlansGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ProblemViewModel vm = (ProblemViewModel)this.DataContext;
            vm.SelectedGridColumn = "CP";
            vm.ProviderCanDelete = false;
            if (vm.SelectedCarePlan != null) vm.ProviderCanDelete = vm.SelectedCarePlan.UserCanDelete;
        }

        /// <summary>
        /// The visit instructions grid_ selection changed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void VisitInstructionsGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ProblemViewModel vm = (ProblemViewModel)this.DataContext;
            vm.SelectedGridColumn = "VI";
            vm.ProviderCanDelete = false;
            if (vm.SelectedVisitInstruction != null) vm.ProviderCanDelete = vm.SelectedVisitInstruction.UserCanDelete;
        }

        /// <summary>
        /// The injury hint text_ key down.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void InjuryHintText_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return) 
            {
                // Enter runs the resolve button's command with the typed text, the same as a
                // click. It throws if the button has no command bound.
                this.BtnInjuryResolve.Command.Execute(this.InjuryHintText.Text);
             }
        }
        
        /// <summary>
        /// The comment grid_ selection changed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void CommentGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // All selected rows are copied into a new list, so multiple comments can be acted on
            // together. An empty selection gives an empty list, not null.
            List<CommentRecord> selectedComments = this.CommentGrid.SelectedItems.Cast<CommentRecord>().ToList();            
            ProblemViewModel vm = (ProblemViewModel)this.DataContext;
            vm.SelectedComments = selectedComments; 
        }

        /// <summary>
        /// The text hint_ key down.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void TextHint_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return) 
            {
                ProblemViewModel vm = (ProblemViewModel)this.DataContext;
                // Enter starts the SNOMED lookup with the bound hint text.
                vm.GetSNOMEDCommand.Execute(vm.HintText);
            }
        }
        
        /// <summary>
        /// The base dialog view_ activated.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void BaseDialogView_Activated(object sender, System.EventArgs e)
        {
            this.Focus();
        }

        /// <summary>
        /// The select current item.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        protected void SelectCurrentItem(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Selects a list item as soon as it or a child takes keyboard focus, so tabbing into
            // an item also selects it.
            ListBoxItem item = (ListBoxItem)sender;
            item.IsSelected = true;
        }
    }
}
