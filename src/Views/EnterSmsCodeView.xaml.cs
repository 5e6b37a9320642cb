/*
 * Modal dialog that asks for an SMS code. The button or the Enter key validates the code box, then
 * sets a true DialogResult and closes, and the caller reads SmsCode.
 */
using System.Windows;

using System.Windows.Input;

namespace CloudConnector.Views {
    public partial class EnterSmsCodeView : Window {
        private static readonly DependencyProperty SmsCodeProperty = DependencyProperty.Register(
            "SmsCode", typeof (string), typeof (EnterSmsCodeView), new PropertyMetadata(default(string)));
                
        public string SmsCode {
            get { return (string) GetValue(SmsCodeProperty); }
            set { SetValue(SmsCodeProperty, value); }
        }

        public EnterSmsCodeView()
        {
            InitializeComponent();
            Loaded += (d, e) => SmsCodeBox.Focus();
        }        

        /// <summary>
        /// Preview handling catches Enter before the code box handles it, so Enter submits the
        /// code.
        /// </summary>
        private void LoginView_OnPreviewKeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Enter)
                Login();
        }

        private void Login_OnClick(object sender, RoutedEventArgs e) {
            Login();
        }

        private void Login() {
            if (!SmsCodeBox.Validate())
                return;

            // DialogResult may be set only on a window opened with ShowDialog; setting it to true
            // makes ShowDialog return true.
            DialogResult = true;
            Close();
        }
    }
}
