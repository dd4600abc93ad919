/*
 * Code-behind for a dialog that shows problems in a data grid and adds a per-cell context menu,
 * click-to-edit behaviour, row hover highlighting and switching of the education controls on and
 * off. A right-click finds the cell and row under the pointer. It matches the clicked text to an
 * entry of the row's ProblemViewModel and builds a menu whose commands come from a
 * POVChildMenuViewModel; each command gets an action that commits the grid's pending edit. Two
 * mouse-down handlers share _editingCell and _count to decide when a repeated click on one cell
 * starts editing. Every handler that reads DataContext casts it straight to POVViewModel.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using NORVOTRO.Base;
using NORVOTRO.Model;
using NORVOTRO.ViewModel;
using MSC.VC.Common.Service.Logging;
using Action = System.Action;
using MenuItem = System.Windows.Controls.MenuItem;

namespace NORVOTRO.View
{
    /// <summary>
    /// Interaction logic for POVView.xaml
    /// </summary>
    public partial class POVView : BaseDialogView
    {
        /// <summary>
        /// Cell hit by the most recent left mouse-down handled below, compared by reference to
        /// detect a repeated click on the same cell.
        /// </summary>
        private DataGridCell _editingCell;
        /// <summary>
        /// Click state shared by the two mouse-down handlers: 1 after a cell was recorded by a
        /// click, 2 after the dock panel handler ran on a click on the recorded cell.
        /// </summary>
        private int _count;
        /// <summary>
        /// Text of the cell under the last right-click, or empty when none was found; used to pick
        /// the matching note of the row.
        /// </summary>
        public string Ctext;
        /// <summary>
        /// Background of the row last entered by the mouse, restored when the mouse leaves; a
        /// single field, so it relies on enter and leave arriving in pairs.
        /// </summary>
        private Brush _oldColor;
        
        public POVView()
        {
            InitializeComponent();
        }

        #region Events

        /// <summary>
        /// Current method open the context menu on POVDataGrid cells
        /// Call to POV_ContextMenu
        /// </summary>
        private void POVDataGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A read-only cell is hit on its TextBlock; in edit mode the hit is somewhere inside a
            // TextBox, so the walk climbs until it reaches one or runs out of parents (null).
            var originalSource = (DependencyObject)e.OriginalSource;
            #region get Text from cells    
            //if is a textblock cell
            if (!(originalSource is TextBlock))
                //if is a textbox during edit mode
                if (sender is DataGrid)
                    while (originalSource != null && !(originalSource is TextBox)) 
                        originalSource = VisualTreeHelper.GetParent(originalSource);
            // Any other hit, including a failed climb, leaves Ctext empty, which later clears the
            // row's selected note instead of matching one.
            if (originalSource is TextBlock)
                Ctext = ((TextBlock)originalSource).Text;
            else if (originalSource is TextBox)
            {
                if (((TextBox)originalSource).Text != null)
                    Ctext = ((TextBox)originalSource).Text;
            }
            else
                Ctext = "";

            // The text search above may have moved or nulled the variable, so the search for the
            // cell starts again from the real hit.
            originalSource = (DependencyObject)e.OriginalSource;

            // A Run is a text element rather than a Visual, and VisualTreeHelper.GetParent throws
            // for non-Visual objects, so such a hit is ignored.
            if (originalSource.GetType() == typeof(Run))
                return;
            #endregion

            // Climbs to the nearest cell or column header; header clicks and hits outside any cell
            // end the handler without a menu.
            while (originalSource != null
                    && !(originalSource is DataGridCell)
                    && !(originalSource is DataGridColumnHeader))
                originalSource = VisualTreeHelper.GetParent(originalSource);

            
            if (originalSource == null)
                return;
            if (originalSource is DataGridColumnHeader)
                return;
            if (!(originalSource is DataGridCell))
                return;

            var cell = originalSource as DataGridCell;

            // The row is needed because its Item is the ProblemViewModel the menu acts on.
            while (originalSource != null && !(originalSource is DataGridRow)) {
                originalSource = VisualTreeHelper.GetParent(originalSource);
            }

            if (originalSource == null)
                return;

            var row = originalSource as DataGridRow;

           
            // Column headers are TextBlocks whose Tag holds the column key; a column without such
            // a header gets no menu.
            var tb = cell.Column.Header as TextBlock;
            if (tb == null || tb.Tag == null)
                return;

            POVViewModel vm = (POVViewModel)DataContext;
            string cellName = ((TextBlock)cell.Column.Header).Tag.ToString();

            // Only these six column keys get a menu; every other column does nothing on
            // right-click.
            if (cellName == "Goal" || cellName == "CarePlan" || cellName == "Treatment"
                || cellName == "Visit" || cellName == "ProviderText" || cellName == "OBNote")
                {
                    ProblemViewModel item = (ProblemViewModel)row.Item;
                    // Passed as CommandParameter to every menu command so the command can commit
                    // the grid's pending edit.
                    var action = new Action(() => this.POVDataGrid.CommitEdit());
                    // Picks the entry whose text equals the clicked text: with duplicates
                    // FirstOrDefault takes the first, with no match it yields null. Treatment and
                    // ProviderText have no case, so their selection is left as it was.
                    switch (((TextBlock)cell.Column.Header).Tag.ToString())
                    {
                        case "Goal":
                            if (Ctext != "")
                                item.SelectedGoalNote =
                                    item.GoalNotes.FirstOrDefault(gn => gn.Texts.Value == Ctext);
                            else
                                item.SelectedGoalNote = null;
                            break;
                        case "CarePlan":
                            if (Ctext != "")
                                item.SelectedCarePlan =
                                    item.CarePlans.FirstOrDefault(cp => cp.Texts.Value == Ctext);
                            else
                                item.SelectedCarePlan = null;
                            break;
                        case "Visit":
                            if (Ctext != "")
                                item.SelectedVisitInstruction = 
                                    item.VisitInstructions.FirstOrDefault(vi => vi.Texts.Value == Ctext);
                            else
                                item.SelectedVisitInstruction = null;
                            break;
                        case "OBNote":
                            if (Ctext != "")
                                item.SelectedOBNote =
                                    item.OBNotes.FirstOrDefault(ob => ob.Texts.Value == Ctext);
                            else
                                item.SelectedOBNote = null;
                            break;
                    }
                    // PointFromScreen(0,0) gives the screen origin relative to the cell, so
                    // negating it gives the cell's top-left corner; a cell at (400, 200) gives
                    // (-400, -200), so Left = 430 and Top = 230.
                    POVChildMenuViewModel menu = new POVChildMenuViewModel(vm, item)
                    {
                        CellName = ((TextBlock)cell.Column.Header).Tag.ToString(),
                        Left =
                            cell.PointFromScreen(new System.Windows.Point(0, 0)).X*-1 + 30,
                        Top =
                            cell.PointFromScreen(new System.Windows.Point(0, 0)).Y*-1+30
                    };

                    MenuItem menuAdd = new MenuItem
                    {
                        Header = "Add...",
                        Icon = new Image
                        {
                            Source = new BitmapImage(
                                new Uri(@"pack://application:,,,/BEHPovCVG;component/Images/add.png")),
                            Width = 16,
                            Height = 16
                        },
                        Command = menu.ExecuteOpenAddWindowCommand,
                        CommandParameter = action
                    };

                    MenuItem menuReplace = new MenuItem
                    {
                        Header = "Replace...",
                        Icon = new Image
                        {
                            Source = new BitmapImage(
                                new Uri(@"pack://application:,,,/BEHPovCVG;component/Images/accept.png")),
                            Width = 16,
                            Height = 16
                        },
                        Command = menu.ExecuteShowReplaceWindowCommand,
                        CommandParameter = action
                    };

                    MenuItem menuInactivate = new MenuItem
                    {
                        Header = "Inactivate...",
                        Icon = new Image
                        {
                            Source = new BitmapImage(
                                new Uri(@"pack://application:,,,/BEHPovCVG;component/Images/minus.png")),
                            Width = 16,
                            Height = 16
                        },
                        Command = menu.ExecuteInactivateCommand,
                        CommandParameter = action
                    };

                    // The provider text column uses its own delete command; all other columns
                    // share the general one.
                    MenuItem menuDelete = new MenuItem
                    {
                        Header = "Delete...",
                        Icon = new Image
                        {
                            Source = new BitmapImage(
                                new Uri(@"pack://application:,,,/BEHPovCVG;component/Images/delete.png")),
                            Width = 16,
                            Height = 16
                        },
                        Command = 
                            //result of provider text
                            (((TextBlock)cell.Column.Header).Tag.ToString() == "ProviderText") ? 
                                                    menu.DeleteProviderTextCommand : 
                                                                menu.ExecuteDeleteCommand,
                        CommandParameter = action
                    };

                    MenuItem menuSign = new MenuItem
                    {
                        Header = "Sign...",
                        Icon = new Image
                        {
                            Source = new BitmapImage(
                                new Uri(@"pack://application:,,,/BEHPovCVG;component/Images/check.png")),
                            Width = 16,
                            Height = 16
                        },
                        Command = menu.ExecuteSignCommand,
                        CommandParameter = action
                    };

                    // The menu's DataContext is the child menu view model the item commands were
                    // taken from.
                    ContextMenu cm = new ContextMenu
                    {
                        DataContext = menu
                    };
                    cm.Items.Add(menuAdd);
                    cm.Items.Add(menuReplace);
                    cm.Items.Add(menuSign);
                    // Visit and OBNote menus have no Inactivate item, so their menu holds Add,
                    // Replace, Sign, a separator and Delete.
                    if (((TextBlock)cell.Column.Header).Tag.ToString() != "Visit" && ((TextBlock)cell.Column.Header).Tag.ToString() != "OBNote")
                        cm.Items.Add(menuInactivate);
                    cm.Items.Add(new Separator());
                    cm.Items.Add(menuDelete);
                    // The menu opens only when a problem is selected and the cell's column sits at
                    // display index 6 to 11. DisplayIndex follows the current column order, so
                    // moving columns changes which ones open it.
                    if (vm.SelectedProblemViewModel != null)
                    {
                        if (cell.Column.DisplayIndex == 6 
                            || cell.Column.DisplayIndex == 7 
                            || cell.Column.DisplayIndex == 8 
                            || cell.Column.DisplayIndex == 9 
                            || cell.Column.DisplayIndex == 10 
                            || cell.Column.DisplayIndex == 11)
                        {
                            cm.IsOpen = true;
                        }
                    }
                    else
                    {
                        cm.IsOpen = false;
                    }
                }
        }

        /// <summary>
        /// Enables the comprehension, duration and readiness inputs when "apply to all" is checked
        /// or the selected problem has any education, and disables them when neither holds.
        /// </summary>
        private void POVDataGrid_Selected(object sender, RoutedEventArgs e)
        {
            try
            {
                POVViewModel vm;
               
               vm = (POVViewModel)DataContext;
                // With IsChecked null (an indeterminate checkbox) neither condition can be true
                // through the checkbox, so the enabled state then follows only HasAnyEducation.
                if (ChkApplyToAllEducations.IsChecked == false && !vm.SelectedProblemViewModel.HasAnyEducation)
                {
                    //disable combos
                    ComboComprehension.IsEnabled = false;
                    TextEducationDuration.IsEnabled = false;
                    ComboReadiness.IsEnabled = false;
                }
               
                if (ChkApplyToAllEducations.IsChecked == true || vm.SelectedProblemViewModel.HasAnyEducation)
                {
                    //enable combos
                    ComboComprehension.IsEnabled = true;
                    TextEducationDuration.IsEnabled = true;
                    ComboReadiness.IsEnabled = true;
                }
                // A duration of "0" is shown as an empty box.
                if (TextEducationDuration.Text == "0")
                    TextEducationDuration.Text = null;
            }
            catch (Exception ex)
            {
                LogService.Error(ex);
                // The exception is logged and then rethrown, so the failure still reaches the
                // caller.
                throw;
            }
        }

        private void POVDataGrid_CurrentCellChanged(object sender, EventArgs e)
        {
            POVViewModel vm = (POVViewModel)DataContext;
            // Runs on every change of the current cell so the instructions follow the selected
            // problem; the action lets the command commit the pending edit first.
            var action = new Action(() => POVDataGrid.CommitEdit());
            //update instructions first by problem selected
            vm.UpdateInstructionsCommand.Execute(action);
        }

        private void POVDataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            POVViewModel vm = (POVViewModel)DataContext;
            // Inpatient mode hides the episodicity and provider text columns and the primary POV
            // control with its label; outpatient mode shows them.
            if (vm.IsInpatient)
            {
                ColumnEpisodicity.Visibility = System.Windows.Visibility.Collapsed;
                ColumnProviderText.Visibility = System.Windows.Visibility.Collapsed;
                PrimaryPOV.Visibility = System.Windows.Visibility.Collapsed;
                PrimaryPOVLabel.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                ColumnEpisodicity.Visibility = System.Windows.Visibility.Visible;
                ColumnProviderText.Visibility = System.Windows.Visibility.Visible;
                PrimaryPOV.Visibility = System.Windows.Visibility.Visible;
                PrimaryPOVLabel.Visibility = System.Windows.Visibility.Visible;
            }

            // Selecting the first row gives SelectedProblemViewModel a value before it is read on
            // the next line; with no rows it stays null and there is no education.
            POVDataGrid.SelectedItem = POVDataGrid.Items.Count == 0 ? null : POVDataGrid.Items[0];
            vm.HasAnyEducation = vm.SelectedProblemViewModel != null && vm.SelectedProblemViewModel.HasAnyEducation;
        }

        private void EducationCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // The checkbox content, upper-cased, is the education mnemonic passed to the row; for
            // example content "Diet" gives "DIET".
            var ckb = (CheckBox) sender;

            if (ckb == null)
                return;
            var edu = ckb.Content.ToString().ToUpper();

            POVViewModel vm = (POVViewModel)DataContext;
            var check = false;
            // An indeterminate (null) IsChecked is treated as unchecked.
            if (ckb.IsChecked != null) check = (bool) ckb.IsChecked;
            vm.SelectedProblemViewModel.UpdateEducationsByMnemonic(edu, check);

            // After the update, the inputs' enabled state and the comprehension panel's visibility
            // both follow whether the problem has any education left.
            ComboComprehension.IsEnabled = vm.SelectedProblemViewModel.HasAnyEducation;
            TextEducationDuration.IsEnabled = vm.SelectedProblemViewModel.HasAnyEducation;
            ComboReadiness.IsEnabled = vm.SelectedProblemViewModel.HasAnyEducation;

            ComprehensionControlsGrid.Visibility = vm.SelectedProblemViewModel.HasAnyEducation ? 
                System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        private void chkApplyToAllEducations_Click(object sender, RoutedEventArgs e)
        {
            POVViewModel pvm = (POVViewModel)DataContext;
            // Checking enables the inputs; unchecking disables them only when the selected problem
            // has no education, otherwise they stay enabled.
            if (ChkApplyToAllEducations.IsChecked == true)
            {
                ComboComprehension.IsEnabled = true;
                ComboReadiness.IsEnabled = true;
                TextEducationDuration.IsEnabled = true;
            }
            else
            {
                if (ChkApplyToAllEducations.IsChecked == false && !pvm.SelectedProblemViewModel.HasAnyEducation)
                {
                    ComboComprehension.IsEnabled = false;
                    ComboReadiness.IsEnabled = false;
                    TextEducationDuration.IsEnabled = false;
                }
            }
        }

        private void POVView_Loaded(object sender, RoutedEventArgs e)
        {
            // Selecting the first row as soon as the view loads gives the education handlers a
            // selected problem to read; with no rows the selection is cleared.
            POVDataGrid.SelectedItem = POVDataGrid.Items.Count == 0 ? null : POVDataGrid.Items[0];
        }

        /// <summary>
        /// First click on a cell records it with _count 1; a later click on the same recorded cell
        /// while _count is still 1 puts it into edit mode, and a click on another cell records that
        /// cell instead.
        /// </summary>
        private void TextBlock_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            var originalSource = (DependencyObject)e.OriginalSource;

            if (originalSource.GetType() == typeof(Run))
                return;

            while (originalSource != null
                    && !(originalSource is DataGridCell)
                    && !(originalSource is DataGridColumnHeader))
                originalSource = VisualTreeHelper.GetParent(originalSource);

            if (originalSource == null)
                return;
            if (originalSource is DataGridColumnHeader)
                return;

            var cell = originalSource as DataGridCell;

            if (_editingCell != null)
            {
                if (Equals(cell, _editingCell))
                {
                    if (_count == 1)
                    {
                        cell.IsEditing = true;
                        _editingCell = cell;
                    }
                }
                else
                {
                    _editingCell = cell;
                    _count = 1;
                }
            }
            else
            {
                _editingCell = cell;
                _count = 1;
            }
        }

        private void DockPanel_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // _count is set to 2 before the check below, so a click here on the recorded cell does
            // not start editing and also stops the next TextBlock click on it from doing so. Only
            // a click on a different cell resets _count to 1.
            _count = 2;
            var originalSource = (DependencyObject)e.OriginalSource;

            if (originalSource.GetType() == typeof(Run))
                return;

            while (originalSource != null
                    && !(originalSource is DataGridCell)
                    && !(originalSource is DataGridColumnHeader))
                originalSource = VisualTreeHelper.GetParent(originalSource);

            if (originalSource == null)
                return;
            if (originalSource is DataGridColumnHeader)
                return;

            var cell = originalSource as DataGridCell;

            if (_editingCell != null)
            {
                if (Equals(cell, _editingCell))
                {
                    if (_count == 1)
                    {
                        cell.IsEditing = true;
                        _editingCell = cell;
                    }
                }
                else
                {
                    _editingCell = cell;
                    _count = 1;
                }
            }
            else
            {
                _editingCell = cell;
                _count = 1;
            }
        }

        private void POVCheckBox_Click(object sender, RoutedEventArgs e)
        {
            POVViewModel vm = (POVViewModel)DataContext;
            vm.UpdateHasAbNormPVMs();
        }
        #endregion 

        #region row highlight

        private void Row_MouseEnter(object sender, MouseEventArgs e)
        {
            //Check we are dealing with a row
            var dataGridRow = e.Source as DataGridRow;
            if (dataGridRow != null)
            {
                // Focusing the row on hover moves keyboard focus with the mouse, which also raises
                // the dialog's GotFocus handler.
                dataGridRow.Focus();
                _oldColor = dataGridRow.Background;
                // Change appearance of row
                dataGridRow.Background = Brushes.Cornsilk;
            }
        }

        private void Row_MouseLeave(object sender, MouseEventArgs e)
        {
            var dataGridRow = e.Source as DataGridRow;
            if (dataGridRow != null)
            {
                // Change appearance of row to the old background color.
                dataGridRow.Background = _oldColor;
            }
        }

        #endregion

        #region asthma

        /// <summary>
        /// GotFocus is a routed event that bubbles from child elements, so the asthma flags are
        /// refreshed whenever focus moves anywhere inside the dialog.
        /// </summary>
        private void BaseDialogView_GotFocus(object sender, RoutedEventArgs e)
        {
            POVViewModel vm = (POVViewModel) DataContext;
            vm.UpdateHasAnyAsthmaRelated();
        }

        #endregion
    }
}
