/*
 * Modal login dialog: the user name and password are held in dependency properties for the XAML to
 * bind. The button or the Enter key validates both boxes, then sets a true DialogResult and
 * closes, so the caller can read UserName and Password.
 */
using System.Windows;

using System.Windows.Input;

namespace CloudConnector.Views {
    public partial class LoginView : Window {
        private static readonly DependencyProperty UserNameProperty = DependencyProperty.Register(
            "UserName", typeof (string), typeof (LoginView), new PropertyMetadata(default(string)));

        private static readonly DependencyProperty PasswordProperty = DependencyProperty.Register(
            "Password", typeof (string), typeof (LoginView), new PropertyMetadata(default(string)));

        public string Password {
            get { return (string) GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }

        public string UserName {
            get { return (string) GetValue(UserNameProperty); }
            set { SetValue(UserNameProperty, value); }
        }

        public LoginView()
        {
            InitializeComponent();
            // Focus is set once the window is loaded, so typing starts in the user name box.
            Loaded += (d, e) => UserNameBox.Focus();
        }

        private void Login_OnClick(object sender, RoutedEventArgs e) {
            Login();
        }

        private void LoginView_OnPreviewKeyDown(object sender, KeyEventArgs e) {
            // Preview handling catches Enter before the focused text box handles it, so Enter
            // submits from either box.
            if (e.Key == Key.Enter)
                Login();
        }

        private void Login() {
            // Because of ||, the password box is not validated when the user name box already
            // fails.
            if (!UserNameBox.Validate() || !PasswordBox.Validate())
                return;

            // DialogResult may be set only on a window opened with ShowDialog; setting it to true
            // makes ShowDialog return true.
            DialogResult = true;
            Close();
        }
    }
}
