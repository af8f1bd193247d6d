/*
 * Keeps a whole-number value in sync between the text a user types and the bindable Number
 * property, in both directions. Typing filters input in PreviewTextInputHandler and onKeyDown,
 * then OnTextChangedHandler parses the text into Number. A Number set from outside rewrites the
 * text through OnPropertyChanged, but only while the box is unfocused. Focus events swap a zero
 * for an empty box and back again. Validate lets several boxes share one error counter and colour
 * their labels.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace LorveTix.Components
{
    /// <summary>
    /// This is a subclass to the TextBox control that can accept and display Numeric integers ONLY. 
    /// </summary>
    public class NumberBox : TextBox
    {
        /// <summary>
        /// Captured in the constructor from the starting Foreground brush.
        /// </summary>
        private Brush originalColor;
        private SolidColorBrush LabelError = Brushes.Red;

        // Holds the number for WPF binding...
        public int Number
        {
            get { return (int)GetValue(NumberProperty); }
            set { SetValue(NumberProperty, value); }
        }

        // Set the DependenctProperty...
        public static readonly DependencyProperty NumberProperty = DependencyProperty.Register(
                "Number", typeof(int), typeof(NumberBox));


        /// <summary>
        /// Capture events on the textbox...
        /// </summary>
        public NumberBox()
        {
            // All handlers are wired before Text is first assigned, so that assignment already
            // goes through OnTextChangedHandler.
            TextChanged += new TextChangedEventHandler(OnTextChangedHandler);
            KeyDown += new KeyEventHandler(onKeyDown);

            PreviewTextInput += new TextCompositionEventHandler(PreviewTextInputHandler);

            LostFocus += new RoutedEventHandler(onLostFocus);
            GotFocus += new RoutedEventHandler(gotFocus);

            // Number is still the default 0 here, so the box starts out showing "0"; the N0 format
            // drops decimals and the comma removal turns 12345's "12,345" into "12345".
            Text = string.Format("{0:N0}", Number).Replace(",", "");
            HorizontalContentAlignment = HorizontalAlignment.Right;

            originalColor = Foreground;
        }

        private void onLostFocus(object sender, RoutedEventArgs e)
        {
            // An emptied box has already set Number to 0 in OnTextChangedHandler, so leaving it
            // puts "0" back.
            Text = string.Format("{0:N0}", Number).Replace(",", "");
        }

        private void gotFocus(object sender, RoutedEventArgs e)
        {
            // Clearing the zero lets the user type straight away, so typing 5 gives "5" rather
            // than "05"; a read-only box keeps its text.
            if (Number == 0 && IsReadOnly == false)
            {
                Text = "";
            }
        }

        private void onKeyDown(object sender, KeyEventArgs e)
        {
            // this will advance focus of the control to the next control on the window...
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                // The focus move starts from the element that raised the key, not from this box.
                UIElement uiElement = e.OriginalSource as UIElement;
                uiElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
            else if ((e.Key >= Key.D0 && e.Key <= Key.D9)
                || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
                    || e.Key == Key.Back || e.Key == Key.Delete)
            {
                // Digits, Backspace and Delete pass on to other handlers, while every other key is
                // marked handled.
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }

        // Eliminate and alpha or character input...
        private void PreviewTextInputHandler(object sender, TextCompositionEventArgs e)
        {
            string numbers = "0123456789";

            if (e.Text == "." || e.Text == "-")
            {
                if (numbers.Contains(e.Text) && Text.Contains(e.Text) == false)
                    e.Handled = false;
                else
                    e.Handled = true;
            }

            else if (e.Text == " ")
                e.Handled = true;

            else
                e.Handled = !(numbers.Contains(e.Text));

        }

        // Clean up the text values the user inputs...
        private void OnTextChangedHandler(object sender, TextChangedEventArgs e)
        {
            System.Text.RegularExpressions.Regex myRegExp = new System.Text.RegularExpressions.Regex(@"[^a-zA-Z]");
            string correctString = Text.Replace(" ", "");

            if (correctString != "")
            {
                // Any letter wipes the entry, which runs this handler again with empty text and
                // leaves Number at 0.
                if (correctString.Any(x => char.IsLetter(x)) == true)
                {
                    Text = "";
                    Number = 0;
                }
                else
                {
                    // Spaces are removed only for the checks above, and the unmodified Text is
                    // what gets parsed.
                    int value;
                    Number = int.TryParse(Text, out value) ? value : 0;
                    RaisePropertyChanged("Number");
                }
            }
            else
                Number = 0;
        }

        // Refresh Text when Number changes while the textbox is not focused...
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Skipped while focused, so a Number change caused by typing does not rewrite the text
            // under the cursor.
            if (e.Property == NumberProperty && !IsFocused)
                Text = string.Format("{0:N0}", Number).Replace(",", "");

            base.OnPropertyChanged(e);
        }

        /// <summary>
        /// Property change notification...
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string caller)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(caller));
            }
        }

        /// <summary>
        /// The counter is passed through, so callers can chain boxes: starting at 0, two boxes
        /// whose text fails to parse return 2. A valid box sets its label to label_brush and
        /// returns errorCount unchanged.
        /// </summary>
        public int Validate(SolidColorBrush label_brush, Label label, int errorCount)
        {
            try
            {
                Convert.ToInt32(Text);
                label.Foreground = label_brush;
            }
            catch
            {
                label.Foreground = LabelError;
                errorCount = errorCount + 1;
            }
            return errorCount;
        }
    }
}
