/*
 * A WPF dialog asking for one text value, optionally placed at given screen coordinates. The text
 * is copied to Response only when OK is clicked. Enter in the text box moves focus to OK, or to
 * Cancel with Shift held.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
namespace SolriRen
{
    /// <summary>
    /// WcomInputBox.xaml の相互作用ロジック
    /// </summary>
    public partial class WcomInputBox : Window
    {
        /// <summary>
        /// -1 means no position was given, so Window_Loaded keeps the default placement.
        /// </summary>
        int _left = -1;
        int _top = -1;

        /// <summary>
        /// Stays empty unless OK is clicked, so Cancel yields an empty Response.
        /// </summary>
        string _response = string.Empty;

        public WcomInputBox( string title, string subject, string initial= "" ,int wleft = -1, int wtop = -1)
        {
            InitializeComponent();
            Title = title;
            lblRequest.Content = subject + " を入力してください。";
            txtResponse.Text = initial;
            _left = wleft;
            _top = wtop;

        }
        public string  Response { get { return _response; } }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult is left unset, so ShowDialog returns false.
            Close();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            _response = txtResponse.Text;
            this.DialogResult = true;
            Close();
        }

        private void txtResponse_KeyDown(object sender, KeyEventArgs e)
        {
            if ( e.Key == Key.Return)
            {
                // Modifiers must be exactly Shift, so Ctrl+Shift+Enter still focuses OK.
                if ( Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    btnCancel.Focus();
                }
                else
                {
                    btnOK.Focus();
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Both values must be non-negative, so (100, -1) keeps the default placement.
            if ( _left >= 0 && _top >= 0)
            {
                this.Left = _left;
                this.Top = _top;
            }
            txtResponse.Focus();
        }
    }
}
