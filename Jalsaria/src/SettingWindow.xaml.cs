/*
 * Shows the settings window, with a SettingWindowViewModel as data context and an embedded browser
 * that loads a feedback page for the current taxpayer and tax device. Clicking the document or
 * website text opens Global.DocPath or Global.WebPath through Process.Start. Each does nothing
 * when its path is null or empty.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Jalsaria
{
    /// <summary>
    /// SettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SettingWindow : Window
    {
        public SettingWindow()
        {
            InitializeComponent();
            this.DataContext = new ViewModel.SettingWindowViewModel();
            try
            {
                // The query string is joined from Global values as they are. If the result is not
                // a valid absolute URI, the Uri constructor throws, the error is logged below, and
                // the window still opens without the page.
                Uri uri = new Uri(Global.FeedbackUrl + "?TaxpayerSeq=" + Global.TaxpayerSeq + "&TaxpayerCode=" + Global.TaxpayerCode + "&TaxDeviceNo=" + Global.TaxDeviceNo);//传入taxpayerSeq
                FeedbackWeb.Navigate(uri);
            }
            catch (Exception ex)
            {
                ObriRel.LogHelper.ErrorLog("SettingWindow Error:", ex);
            }
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {

        }

        private void BtnMin_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void TbxDoc_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (string.IsNullOrEmpty(Global.DocPath))
            {
                return;
            }
            Process.Start(Global.DocPath);
        }

        private void TbxWeb_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if(string.IsNullOrEmpty(Global.WebPath))
            {
                return;
            }
            Process.Start(Global.WebPath);
        }

        private void FeedbackWeb_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // Runs whenever FeedbackWeb finishes a navigation, including the one started in the
            // constructor.
            Bi.IsBusy = false;
        }

        private bool SettingWindow_oncontextmenu()
        {
            return true;
        }
    }
}
