/*
 * Shows a custom dialog whose message and buttons are set by the constructors and applied when the
 * window loads. The constructors write the static Msg and Buttonnum fields. Window_Loaded then
 * reads them to choose the visible buttons and fill tbTitle and tbMsg. Yes and No answers go back
 * through the shared EmbCommonValue.MessageBoxResult instead of DialogResult.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrisaNo
{
    public partial class MessageBoxWindow : Window
    {
        public MessageBoxWindow()
        {
            InitializeComponent();
        }

        public MessageBoxWindow(string msg, string title,int buttonnum)
        {
            InitializeComponent();
            // A non-empty title gets " !" appended, while an empty one keeps the title set in the
            // XAML.
            Title = string.IsNullOrEmpty(title) ? Title : title+ " !";
            // Msg is static, so an empty msg keeps the text left by the previous dialog, not
            // necessarily the initial default.
            Msg = string.IsNullOrEmpty(msg) ? Msg : msg;
            Buttonnum = buttonnum;
        }

        /// <summary>
        /// Every instance shares these fields, and each constructor overwrites them. If two dialogs
        /// are built before either loads, both show the later one's values.
        /// </summary>
        public static string Msg = "具体提示信息";
        public static int Buttonnum = EmbButton.OK;
        /// <summary>
        /// Init dialog
        /// </summary>
        public MessageBoxWindow(string msg, string title, string yes, string no)
        {
            InitializeComponent();
            Title = string.IsNullOrEmpty(title) ? Title : title + " !";
            Msg = string.IsNullOrEmpty(msg) ? Msg : msg;
            Buttonnum = EmbButton.YesNo;
            // Only a yes label equal to the reconnect text reaches the else branch, and every
            // other label gives the Yes/No layout.
            if (yes == "是" || yes != "重连")
            {
                this.btnOK.Visibility = Visibility.Hidden;
                this.btnYes.Visibility = Visibility.Visible;
                this.btnNo.Visibility = Visibility.Visible;
                this.btnReconnect.Visibility = Visibility.Hidden;
                this.btnExit.Visibility = Visibility.Hidden;
                this.btnUpdate.Visibility = Visibility.Hidden;
                this.btnNoUpdate.Visibility = Visibility.Hidden;
            }else
            {
                // Window_Loaded only changes visibility when Buttonnum matches OK or YesNo.
                // Otherwise the layout set here stays as it is.
                Buttonnum = 3;
                this.btnOK.Visibility = Visibility.Hidden;
                this.btnYes.Visibility = Visibility.Hidden;
                this.btnNo.Visibility = Visibility.Hidden;
                this.btnReconnect.Visibility = Visibility.Visible;
                this.btnExit.Visibility = Visibility.Visible;
                this.btnUpdate.Visibility = Visibility.Hidden;
                this.btnNoUpdate.Visibility = Visibility.Hidden;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (Buttonnum == EmbButton.OK)
            {
                this.btnOK.Visibility = Visibility.Visible;
                this.btnYes.Visibility =Visibility.Hidden;
                this.btnNo.Visibility = Visibility.Hidden;

                this.btnReconnect.Visibility = Visibility.Hidden;
                this.btnExit.Visibility = Visibility.Hidden;

                this.btnUpdate.Visibility = Visibility.Hidden;
                this.btnNoUpdate.Visibility = Visibility.Hidden;
            }
            if (Buttonnum == EmbButton.YesNo)
            {
                this.btnOK.Visibility = Visibility.Hidden;
                this.btnYes.Visibility = Visibility.Visible;
                this.btnNo.Visibility = Visibility.Visible;
                this.btnReconnect.Visibility = Visibility.Hidden;
                this.btnExit.Visibility = Visibility.Hidden;

                this.btnUpdate.Visibility = Visibility.Hidden;
                this.btnNoUpdate.Visibility = Visibility.Hidden;
            }
            // The text is copied once at load, so changing Msg afterwards does not update the
            // shown message.
            this.tbTitle.Text = this.Title;
            this.tbMsg.Text = Msg;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// OK and close leave EmbCommonValue.MessageBoxResult unchanged, so a caller reading it
        /// sees the value from an earlier Yes/No answer.
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BtnYes_Click(object sender, RoutedEventArgs e)
        {
            // Callers read this shared flag after the dialog closes to learn the answer.
            EmbCommonValue.MessageBoxResult = true;
            Close();
        }

        private void BtnNo_Click(object sender, RoutedEventArgs e)
        {
            EmbCommonValue.MessageBoxResult = false;
            Close();
        }
    }
}
