namespace NORVOTRO.Util
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Behaviors for a viruety of common Actions needed when interacting with the TextBox UI Element
    /// </summary>
    public class TextBoxBehavior
    {
        public static readonly DependencyProperty EscapeClearsTextProperty =
              DependencyProperty.RegisterAttached("EscapeClearsText", typeof(bool), typeof(TextBoxBehavior),
              new FrameworkPropertyMetadata(false, OnEscapeClearsTextChanged));

        /// <summary>
        /// Clear the Textbox Text when Escape is pressed
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnEscapeClearsTextChanged(DependencyObject d,
                                 DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                if (d is TextBox textBox)
                {
                    // Removing before adding keeps the handler attached only once if the property
                    // is set true repeatedly; setting it false does not detach it.
                    textBox.KeyUp -= TextBoxKeyUp;
                    textBox.KeyUp += TextBoxKeyUp;
                }
            }
        }

        private static void TextBoxKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                ((TextBox)sender).Text = string.Empty;
            }
        }

        public static void SetEscapeClearsText(DependencyObject dependencyObject, bool escapeClearsText)
        {
            dependencyObject?.SetValue(EscapeClearsTextProperty, escapeClearsText);
        }

        public static bool GetEscapeClearsText(DependencyObject dependencyObject)
        {
            if (dependencyObject != null)
            {
                return (bool)dependencyObject.GetValue(EscapeClearsTextProperty);
            }

            return false;
        }

        /// <summary>
        /// Dependency property for the Focus action- Select all text on focus 
        /// </summary>
        public static readonly DependencyProperty HighlightTextOnFocusProperty =
            DependencyProperty.RegisterAttached("HighlightTextOnFocus", typeof(bool), typeof(TextBoxBehavior),
                                                new PropertyMetadata(false, HighlightTextOnFocusPropertyChanged));

        /// <summary>
        /// Get the value of HighlightTextOnFocusProperty
        /// </summary>
        [AttachedPropertyBrowsableForChildren(IncludeDescendants = false)]
        [AttachedPropertyBrowsableForType(typeof(TextBox))]
        public static bool GetHighlightTextOnFocus(DependencyObject obj)
        {
            // Unlike the EscapeClearsText accessors, these throw on a null object.
            return (bool)obj.GetValue(HighlightTextOnFocusProperty);
        }
        /// <summary>
        /// Set the value of HighlightTextOnFocusProperty
        /// </summary>
        public static void SetHighlightTextOnFocus(DependencyObject obj, bool value)
        {
            obj.SetValue(HighlightTextOnFocusProperty, value);
        }

        private static void HighlightTextOnFocusPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Only UIElements get the handlers; the select-all step itself acts only when the
            // focused source is a TextBox.
            if (!(obj is UIElement element)) return;

            //register for the two events
            //GotFocus will trigger IsKeyboardFocus but not IsFocused, IsMouseCaptureWithin nor IsMouseDirectlyOver
            //GotKeyboardFocus : Occurs when an element receives keyboard focus.
            //PreviewMouseLeftButtonDown (preview event): Occurs when any mouse button is pressed.
            if ((bool)e.NewValue)
            {
                element.GotKeyboardFocus += OnKeyboardFocusSelectText;
                element.PreviewMouseLeftButtonDown += OnMouseLeftButtonDownSetFocus;
            }
            else
            {
                element.GotKeyboardFocus -= OnKeyboardFocusSelectText;
                element.PreviewMouseLeftButtonDown -= OnMouseLeftButtonDownSetFocus;
            }
        }

        /// <summary>
        /// This method select all the text in the given text box
        /// GotKeyboardFocus will happened when the mouse and keyboard will get the focus or tab moving. 
        /// We can also detect the origianl source and the sender. With the help of these two, we can differentiate,
        /// which gets the keyboard focus using mouse select or tab moving
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnKeyboardFocusSelectText(object sender, KeyboardFocusChangedEventArgs e)
        {
            // OriginalSource is used because the handler may sit on a container whose child
            // TextBox actually received focus.
            if (e.OriginalSource is TextBox textBox)
            {
                textBox.SelectAll();
            }
        }

        /// <summary>
        /// This method select all text when the given text box get the focus
        /// PreviewMouseLeftButtonDown will help us to get the focus and do the background task before Keyboard · Occurs when an element receives keyboard focus.
        /// This method could be called to give the item with the mouse focus
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnMouseLeftButtonDownSetFocus(object sender, MouseButtonEventArgs e)
        {
            //Once the Mouse goes on the data entry, child element of TextBox i.e Scrollview will get the focus so it will directly move to textbox
            //ScrollView is an ancestor of our DataEntryEntry TextBox So Using the Below Extension method we'll get the TextBox
            var parent = VisualTreeHelpers.FindAncestor<TextBox>((DependencyObject)e.OriginalSource);
            // Clicks outside any TextBox ancestor pass through untouched.
            if (parent == null) return;

            // Only the first click into an unfocused box is swallowed; without Handled the
            // mouse-down would place the caret and undo the select-all done on focus. Later clicks
            // behave normally.
            if (!parent.IsKeyboardFocusWithin)
            {
                parent.Focus();
                e.Handled = true;
            }
        }
    }
}
