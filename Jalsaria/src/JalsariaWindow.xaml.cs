/*
 * Hosts the main window. On construction it logs the start time, binds a JalsariaWindowViewModel
 * and pins itself topmost at the top-right of the work area. Every close path first asks the user
 * to confirm. Only a confirmed close disconnects the MQTT subscriber and calls Global.EndJalsaria.
 * The settings button lowers this window while its modal dialog is open.
 */
using BrisaNo;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Jalsaria
{
    /// <summary>
    /// JalsariaWindow.xaml 的交互逻辑
    /// </summary>
    public partial class JalsariaWindow : Window
    {
        public JalsariaWindow()
        {
            InitializeComponent();
            ObriRel.LogHelper.WriteLog("Start Time:" + DateTime.Now.ToString(Global.DatetimeFormat));

            this.DataContext = new ViewModel.JalsariaWindowViewModel();

            Top = 0;
            // Right-aligns the window: with a work area 1920 wide and Width 300, Left becomes
            // 1620. Width is read after InitializeComponent, so a width set in XAML is already
            // applied.
            Left = System.Windows.SystemParameters.WorkArea.Width - this.Width;
            Topmost = true;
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
            MessageBoxWindow mWindow = new MessageBoxWindow("确定退出吗？", "提示", EmbButton.YesNo);
            mWindow.ShowDialog();
            // The user's choice is read from the shared EmbCommonValue.MessageBoxResult rather
            // than from the ShowDialog return value, so it reflects whatever MessageBoxWindow
            // stored there.
            if (EmbCommonValue.MessageBoxResult)
            {
                if (Global.IsInitialize)
                {
                    if (MqttService.MqttClientService.CreateInstance().SubscribeClient != null && MqttService.MqttClientService.CreateInstance().SubscribeClient.IsConnected)
                    {
                        // The flag is raised before Disconnect, so it is already true while the
                        // disconnect runs.
                        Global.MqttDisconnect = true;
                        MqttService.MqttClientService.CreateInstance().SubscribeClient.Disconnect();
                    }
                }
                Global.EndJalsaria();
            }
            else
            {
                e.Cancel = true;
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Close goes through Window_Closing, so this button gets the same confirmation and can
            // be cancelled.
            this.Close();
        }
        private void BtnMin_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void BtnSetting_Click(object sender, RoutedEventArgs e)
        {
            // Topmost is dropped while the modal settings window is open and restored once
            // ShowDialog returns.
            this.Topmost = false;
            SettingWindow setting = new SettingWindow();
            setting.ShowDialog();
            this.Topmost = true;
        }
    }
}
