/*
 * Code-behind for a dialog that edits a problem's visit, goal, care and observation text and its
 * education topics. On load, it fills three context menus with repository templates, and each menu
 * item sends its template to the view model's TemplateSelectionCommand. On content render, it
 * finds each education check box by its uppercased topic and sets its check state from the
 * problem. It also records which education record each topic adds, then focuses the text box named
 * by SelectedColumn. Clicking a check box adds or removes that record from the problem's
 * educations, using the lookup filled on render, and rebuilds the summary list.
 */
using System.Collections.Generic;

using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MSC.VC.Common.Service.Message;
using NORVOTRO.Base;
using NORVOTRO.Util;
using NORVOTRO.ViewModel;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;


namespace NORVOTRO.View
{

    /// <summary>
    /// Interaction logic for CVGView.xaml
    /// </summary>
    public partial class CVGView : BaseDialogView
    {

        /// <summary>
        /// One check box per uppercased topic, found inside the education list box's item template;
        /// if a topic repeats, the first box found for it is kept.
        /// </summary>
        private readonly Dictionary<string, CheckBox> _eduCheckBoxes = new Dictionary<string, CheckBox>();
        /// <summary>
        /// For each uppercased topic, the record that checking its box adds to the problem: this
        /// problem's visit record when one exists, else a placeholder with IEN 0.
        /// </summary>
        private readonly Dictionary<string, EducationRecord> _educationValues = new Dictionary<string, EducationRecord>();

        private CVGViewModel _vm;
        public CVGView()
        {
            this.InitializeComponent();
          

        }

        private void BaseDialogView_Loaded(object sender, RoutedEventArgs e)
        {
            // The menu items built below take _vm as their DataContext, so it must be set before
            // LoadContextMenu runs; a DataContext of another type throws on the cast.
            _vm = (CVGViewModel)this.DataContext;

            List<string> visitTemplates = ProblemRepos.GetTemplates("VISIT");
            this.LoadContextMenu(VIContext, visitTemplates);

            List<string> goalTemplates = ProblemRepos.GetTemplates("GOAL");
            this.LoadContextMenu(GNContext, goalTemplates);

            List<string> careTemplates = ProblemRepos.GetTemplates("CARE");
            this.LoadContextMenu(CPContext, careTemplates);


           
        }
        

        /// <summary>
        /// Builds the menu as a "Templates" item, then one item per template, then "Cancel"; the
        /// first and last items have no command.
        /// </summary>
        private void LoadContextMenu(ContextMenu contextMenu, List<string> templates)
        {
            Brush background = this.Background;
            MenuItem root = new MenuItem { Header = "Templates", Background = background };
            contextMenu.Items.Add(root);

            foreach (string template in templates)
            {
                // A template that fails to build shows an error and is skipped, while the rest are
                // still added.
                try
                {
                    // The parameter is the full template, then "^", then the first two letters of
                    // the menu's name, so a template from VIContext ends in "^VI" and the command
                    // can tell which column it came from.
                    MenuItem item = new MenuItem
                    {
                        DataContext = _vm,
                        CommandParameter = template + "^" + contextMenu.Name.Substring(0, 2),
                        Header = template.Piece("^", 2),
                        Icon = new Image
                        {
                            Source = new BitmapImage(new System.Uri("../Images/List.ico", System.UriKind.Relative)),
                            Width = 15, Height = 25
                        }
                    };
                    // The binding resolves against _vm, which is set as the item's DataContext
                    // above.
                    item.SetBinding(MenuItem.CommandProperty, new Binding("TemplateSelectionCommand"));
                    contextMenu.Items.Add(item);
                }
                catch (System.Exception ex)
                {
                    MessageService.ErrorMessage(ex,"Load Context Menu error");
                }
            }
            MenuItem cancel = new MenuItem { Header = "Cancel" , Background = background };
            contextMenu.Items.Add(cancel);
        }


        /// <summary>
        /// Checks every list item's "EducationCheckBox" and keeps the last one whose content
        /// matches the topic, ignoring case. It returns a new, unattached CheckBox when none match.
        /// It needs the item containers to exist, which is why it is called once the content has
        /// rendered.
        /// </summary>
        private CheckBox GetParticularEducationCheckBox(EducationRecord er)
        {
            CheckBox educationCheckBox = new CheckBox();
            foreach (EducationRecord education in LbEducation.Items)
            {
                DependencyObject dependencyContainer = LbEducation.ItemContainerGenerator.ContainerFromItem(education);
                ContentPresenter contentPresenter = FindVisualChild<ContentPresenter>(dependencyContainer);
                DataTemplate myDataTemplate = contentPresenter.ContentTemplate;

                CheckBox chk = (CheckBox)myDataTemplate.FindName("EducationCheckBox", contentPresenter);
                if (chk.Content.ToString().ToUpper() == er.Topic.ToUpper()) educationCheckBox = chk;
            }    
            return educationCheckBox;
        }


        private void BaseDialogView_ContentRendered(object sender, System.EventArgs e)
        {
            _vm = (CVGViewModel)this.DataContext;
            foreach (EducationRecord education in LbEducation.Items)
            {
                if (!_eduCheckBoxes.ContainsKey(education.Topic.ToUpper()))
                    _eduCheckBoxes.Add(education.Topic.ToUpper(), GetParticularEducationCheckBox(education));
            }
            // Only the visit's education records that belong to this problem.
            IEnumerable<EducationRecord> educations = _vm.PVM.MVM.VisitEducations.Where(x => x.ProblemIEN == _vm.Problem.IEN);
            foreach (CheckBox ed in _eduCheckBoxes.Values)
            {
                
                string topic = ed.Content.ToString().ToUpper();
                EducationRecord er = educations.FirstOrDefault(ed2 => ed2.Topic.ToUpper() == topic);
                // A box is checked when the problem already holds the topic, whether or not a visit
                // record exists for it; a visit record alone does not check it.
                if (er != null) _educationValues.Add(topic, er);
                ed.IsChecked = _vm.Problem.Educations.Any(ed2 => ed2.Topic.ToUpper() == topic);
            }

            _vm.ProblemHasEducations = _vm.Problem.Educations.Count > 0;

            // Every topic without a visit record gets a placeholder, so CheckBox_Click's
            // dictionary lookup finds a key for any listed topic.
            foreach (EducationRecord education in LbEducation.Items)
            {
                string topic = education.Topic.ToUpper();
                if (!_educationValues.ContainsKey(topic))
                {
                    EducationRecord er = new EducationRecord { Topic = topic, IEN = 0 };
                    _educationValues.Add(topic, er);
                }
            }

            // Puts the caret at the end of the chosen column's text; any other value leaves focus
            // where it is.
            switch (_vm.SelectedColumn)
            {
              
                case "GN":
                    TxtGN.Focus();
                    TxtGN.CaretIndex = TxtGN.Text.Length;
                    break;
                case "CP":
                    TxtCP.Focus();
                    TxtCP.CaretIndex = TxtCP.Text.Length;
                    break;
                case "VI":
                    TxtVI.Focus();
                    TxtVI.CaretIndex = TxtVI.Text.Length;
                    break;
                case "OB":
                    TxtOB.Focus();
                    TxtOB.CaretIndex = TxtOB.Text.Length;
                    break;
            }


        }


        /// <summary>
        /// Depth-first search that returns the first descendant of the requested type, testing each
        /// child before that child's own descendants, or null when none is found.
        /// </summary>
        private TChildItem FindVisualChild<TChildItem>(DependencyObject obj)
            where TChildItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child is TChildItem)
                    return (TChildItem)child;

                TChildItem childOfChild = FindVisualChild<TChildItem>(child);
                if (childOfChild != null)
                    return childOfChild;
            }
            return null;
        }

        /// <summary>
        /// Checking a box adds the topic's record unless the problem already has that topic,
        /// ignoring case. Unchecking removes the first record with that topic. Both branches do
        /// nothing while _educationValues is empty. For example, checking "Diet" adds
        /// _educationValues["DIET"].
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // This visibility is set again below, from the problem's education count.
            CbGrid.Visibility = LbEducation.SelectedItems.Count == 0 ? Visibility.Hidden : Visibility.Visible;
            _vm.SelectedEdSubtopics = LbEducation.SelectedItems.Cast<EducationRecord>().ToList();
            CheckBox cb = (CheckBox)sender;

            if (cb == null) return;
            string newKey = cb.Content.ToString().ToUpper();
            if (cb.IsChecked.HasValue && cb.IsChecked.Value && _educationValues.Count > 0 )
            {
                if (!_vm.Problem.Educations.Select(ed => ed.Topic.ToUpper()).Contains(newKey))
                { _vm.Problem.Educations.Add(_educationValues[newKey]); }
            }
            else if (!cb.IsChecked.GetValueOrDefault() && _educationValues.Count > 0)
            {
                _vm.Problem.Educations.Remove(_vm.Problem.Educations.FirstOrDefault(ed => ed.Topic.ToUpper() == newKey));
            }
            CbGrid.Visibility = _vm.Problem.Educations.Count > 0 ? Visibility.Visible : Visibility.Hidden;
            // ItemsSource is cleared first because WPF does not allow Items to be changed while
            // ItemsSource is set.
            this.EducationListView.ItemsSource = null;
            this.EducationListView.Items.Clear();
            foreach (EducationRecord edu in _vm.Problem.Educations)
            {
                // One "Had ... Education." line for each education the problem holds.
                this.EducationListView.Items.Add($"Had {edu.NormalizedTopic} Education.");
            }
        }

      

        private void VIText_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void OBText_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void GNText_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void CPText_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Blocks typed text that contains any non-digit, so "5" is accepted but "5a" and "-" are
        /// rejected.
        /// </summary>
        private void EducationDuration_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+"); //regex that matches disallowed text
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Opens the visit template menu, placed relative to the dialog rather than the button.
        /// </summary>
        private void btnVI_Click(object sender, RoutedEventArgs e)
        {
            
            VIContext.PlacementTarget = this;
            VIContext.IsOpen = true;
            
        }

        /// <summary>
        /// Opens the goal template menu, placed relative to the dialog.
        /// </summary>
        private void btnGN_Click(object sender, RoutedEventArgs e)
        {
            GNContext.PlacementTarget = this;
            GNContext.IsOpen = true;
        }

        /// <summary>
        /// Opens the care template menu, placed relative to the dialog.
        /// </summary>
        private void btnCP_Click(object sender, RoutedEventArgs e)
        {
            CPContext.PlacementTarget = this;
            CPContext.IsOpen = true;
        }
    }

   
}
