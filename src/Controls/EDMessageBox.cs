/*
 * Shows a modal, topmost dialog centred over the application's main window with a message and one
 * to three buttons, and returns which button closed it. Show fills the window's properties,
 * works out which of the second and third buttons are absent, then paints the last offered button
 * in SelectionBlue100PercentColor before blocking on ShowDialog. Each click handler stores its
 * index in MessageBoxResult and closes the window. The -1 set by the constructor remains when the
 * window is closed any other way. The window is its own DataContext, so its XAML binds directly to
 * these properties.
 */
using System.Windows;
using System.Windows.Media;
using CloudConnector.Utilities;

namespace CloudConnector.Controls
{
    /// <summary>
    /// Interaction logic for EDMessageBox.xaml
    /// </summary>
    public partial class EDMessageBox : Window
    {
        /// <summary>
        /// A black color with 10% opacity
        /// </summary>
        public static readonly Color Black10PercentColor = ColorUtility.FromString("#e5e5e5");

        /// <summary>
        /// A selection blue color with 100% opacity
        /// </summary>
        public static readonly Color SelectionBlue100PercentColor = new Color { A = 255, R = 115, G = 190, B = 231 };

        /// <summary>
        /// The button colours are dependency properties, so values assigned in Show after
        /// construction still reach the bindings. Every button starts with Black10PercentColor, and
        /// Show switches exactly one of them to SelectionBlue100PercentColor.
        /// </summary>
        private static readonly DependencyProperty FirstButtonBackgroundColorProperty =
            DependencyProperty.Register("FirstButtonBackgroundColor",
                typeof (Color?),
                typeof (EDMessageBox),
                new PropertyMetadata(Black10PercentColor));

        private static readonly DependencyProperty SecondButtonBackgroundColorProperty =
            DependencyProperty.Register("SecondButtonBackgroundColor",
                typeof(Color?),
                typeof(EDMessageBox),
                new PropertyMetadata(Black10PercentColor));

        private static readonly DependencyProperty ThirdButtonBackgroundColorProperty =
            DependencyProperty.Register("ThirdButtonBackgroundColor",
                typeof(Color?),
                typeof(EDMessageBox),
                new PropertyMetadata(Black10PercentColor));

        /// <summary>
        /// Show sets this to true only when the first button is the only one offered.
        /// </summary>
        private static readonly DependencyProperty IsFirstButtonDefaultProperty =
            DependencyProperty.Register("IsFirstButtonDefault",
                typeof (bool),
                typeof (EDMessageBox),
                new PropertyMetadata(false));

        /// <summary>
        /// The texts and the empty flags are dependency properties too, because Show sets them
        /// after the constructor has assigned the DataContext.
        /// </summary>
        private static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("Message", typeof(string), typeof(EDMessageBox));

        private static readonly DependencyProperty FirstButtonContentProperty =
            DependencyProperty.Register("FirstButtonContent", typeof(string), typeof(EDMessageBox));

        private static readonly DependencyProperty SecondButtonContentProperty =
            DependencyProperty.Register("SecondButtonContent", typeof(string), typeof(EDMessageBox));

        private static readonly DependencyProperty ThirdButtonContentProperty =
            DependencyProperty.Register("ThirdButtonContent", typeof(string), typeof(EDMessageBox));

        private static readonly DependencyProperty IsSecondButtonContentEmptyProperty =
            DependencyProperty.Register("IsSecondButtonContentEmpty", typeof(bool), typeof(EDMessageBox));

        private static readonly DependencyProperty IsThirdButtonContentEmptyProperty =
            DependencyProperty.Register("IsThirdButtonContentEmpty", typeof(bool), typeof(EDMessageBox));

        /// <summary>
        /// These four codes are the only values the shown code ever writes to MessageBoxResult.
        /// </summary>
        private const int FirstButtonClicked = 0;

        private const int SecondButtonClicked = 1;

        private const int ThirdButtonClicked = 2;

        private const int WindowClosed = -1;

        /// <summary>
        /// The message of the messagebox
        /// </summary>
        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        /// <summary>
        /// The content of the First Button
        /// </summary>
        public string FirstButtonContent
        {
            get { return (string)GetValue(FirstButtonContentProperty); }
            set { SetValue(FirstButtonContentProperty, value); }
        }

        /// <summary>
        /// The content of the second Button
        /// </summary>
        public string SecondButtonContent
        {
            get { return (string)GetValue(SecondButtonContentProperty); }
            set { SetValue(SecondButtonContentProperty, value); }
        }

        /// <summary>
        /// The content of the third Button
        /// </summary>
        public string ThirdButtonContent
        {
            get { return (string)GetValue(ThirdButtonContentProperty); }
            set { SetValue(ThirdButtonContentProperty, value); }
        }

        /// <summary>
        /// The background color of the first button
        /// </summary>
        public Color? FirstButtonBackgroundColor { 
            get { return (Color?) GetValue(FirstButtonBackgroundColorProperty); }
            set { SetValue(FirstButtonBackgroundColorProperty, value); }
        }

        /// <summary>
        /// The background color of the second button
        /// </summary>
        public Color? SecondButtonBackgroundColor
        {
            get { return (Color?)GetValue(SecondButtonBackgroundColorProperty); }
            set { SetValue(SecondButtonBackgroundColorProperty, value); }
        }
        /// <summary>
        /// The background color of the third button
        /// </summary>
        public Color? ThirdButtonBackgroundColor
        {
            get { return (Color?)GetValue(ThirdButtonBackgroundColorProperty); }
            set { SetValue(ThirdButtonBackgroundColorProperty, value); }
        }

        /// <summary>
        /// Indicates if the first button properties IsDefault is set
        /// </summary>
        public bool IsFirstButtonDefault
        {
            get { return (bool) GetValue(IsFirstButtonDefaultProperty); }
            set { SetValue(IsFirstButtonDefaultProperty, value); }
        }

        /// <summary>
        /// The messagebox result
        /// </summary>
        public int MessageBoxResult { get; set; }

        /// <summary>
        /// Indicate if the content of the second button is empty
        /// </summary>
        public bool IsSecondButtonContentEmpty
        {
            get { return (bool)GetValue(IsSecondButtonContentEmptyProperty); }
            private set { SetValue(IsSecondButtonContentEmptyProperty, value); }
        }

        /// <summary>
        /// Indicate if the content of the third button is empty
        /// </summary>
        public bool IsThirdButtonContentEmpty
        {
            get { return (bool)GetValue(IsThirdButtonContentEmptyProperty); }
            private set { SetValue(IsThirdButtonContentEmptyProperty, value); }
        }

        public EDMessageBox()
        {
            InitializeComponent();

            // Starting at -1 means that closing the window through the title bar or Alt+F4, where
            // no click handler runs, makes Show return WindowClosed.
            MessageBoxResult = WindowClosed;

            // Using the window itself as DataContext lets the XAML bind to Message, the button
            // contents and the colour properties with no separate view model.
            DataContext = this;
        }

        private void FirstButton_OnClick(object sender, RoutedEventArgs e)
        {
            MessageBoxResult = FirstButtonClicked;
            // The result must be set before Close, because Close ends ShowDialog in Show and Show
            // reads MessageBoxResult right after it.
            Close();
        }

        private void SecondButton_OnClick(object sender, RoutedEventArgs e)
        {
            MessageBoxResult = SecondButtonClicked;
            Close();
        }

        private void ThirdButton_OnClick(object sender, RoutedEventArgs e)
        {
            MessageBoxResult = ThirdButtonClicked;
            Close();
        }

        /// <summary>
        /// Shows a modal message box with up to three buttons.
        /// </summary>
        /// <returns>
        ///     <para>0 = First button clicked</para>
        ///     <para>1 = Second button clicked</para>
        ///     <para>2 = Third button clicked</para>
        ///     <para>-1 = Window closed</para>
        /// </returns>
        public static int Show(string message, string caption, string firstButtonContent, string secondButtonContent = null, string thirdButtonContent = null)
        {
            // Owner together with CenterOwner places the dialog over the application's main
            // window, and Topmost keeps it above other windows while it waits.
            var box = new EDMessageBox
            {
                Title = caption, 
                Message = message, 
                FirstButtonContent = firstButtonContent, 
                SecondButtonContent = secondButtonContent,
                ThirdButtonContent = thirdButtonContent,
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Topmost = true
            };

            // A null string and an empty string both count as an absent button, so passing ""
            // behaves the same as omitting the argument.
            if(string.IsNullOrEmpty(secondButtonContent))
            {
                box.IsSecondButtonContentEmpty = true;
            }
            else
            {
                box.IsSecondButtonContentEmpty = false;
            }

            if (string.IsNullOrEmpty(thirdButtonContent))
            {
                box.IsThirdButtonContentEmpty = true;
            }
            else
            {
                box.IsThirdButtonContentEmpty = false;
            }

            // The highlight always goes to the last offered button. With only a first button, that
            // button gets the blue colour and the default flag. With a second button but no third,
            // the second is blue. Whenever a third button exists it is blue, even if the second is
            // absent. Example: Show(m, c, "Yes", "No") highlights "No".
            if (box.IsThirdButtonContentEmpty && box.IsSecondButtonContentEmpty)
            {
                box.FirstButtonBackgroundColor = SelectionBlue100PercentColor;
                box.IsFirstButtonDefault = true;
            }
            else if (box.IsThirdButtonContentEmpty)
            {
                box.SecondButtonBackgroundColor = SelectionBlue100PercentColor;
            }
            else
            {
                box.ThirdButtonBackgroundColor = SelectionBlue100PercentColor;
            }

            // ShowDialog blocks until a click handler or the user closes the window.
            box.ShowDialog();

            return box.MessageBoxResult;
        }
    }
}
