/*
 * Shows the QR code bitmap held in Global.QrCodePic and lets the user save it to an image file or
 * print it. A static instance is created on first access to Instance and cleared when the window
 * closes. The next access then builds a fresh window, because a closed WPF window cannot be shown
 * again. SetImage must be called to copy the current bitmap into the image control. Saving reads
 * Global.QrCodePic directly, while printing renders the can element as laid out. Failures are
 * reported through MessageBoxWindow, and the outer handlers also log them.
 */
using BrisaNo;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Jalsaria
{
    /// <summary>
    /// QrCodeWindow.xaml 的交互逻辑
    /// </summary>
    public partial class QrCodeWindow : Window
    {
        /// <summary>
        /// 单实例
        /// </summary>
        private static QrCodeWindow instance =null;

        /// <summary>
        /// 单实例
        /// </summary>
        public static QrCodeWindow Instance
        {
            get
            {
                // Creates the window lazily on first use. The constructor stays public, so other
                // code can still create windows that this field does not track.
                if (instance == null)
                {
                    instance = new QrCodeWindow();
                }
                return instance;
            }
        }

        public QrCodeWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 设置图片
        /// </summary>
        public void SetImage()
        {
            // Converts the shared bitmap on every call, so calling it again after Global.QrCodePic
            // changes refreshes the display.
            imgQrCode.Source = Global.BitmapToBitmapSource(Global.QrCodePic);
        }

        /// <summary>
        /// 关闭时释放单实例
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Clearing the field lets Instance create a new window after this one has closed.
            instance = null;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no bitmap, the save button does nothing and shows no message, unlike
                // printing.
                if (Global.QrCodePic != null)
                {
                    Microsoft.Win32.SaveFileDialog win = new Microsoft.Win32.SaveFileDialog();
                    win.RestoreDirectory = true;
                    win.Title = "保存二维码";
                    win.Filter = "图片文件（.jpg）|*.jpg|图片文件（.png）|*.png|图片文件（.bmp）|*.bmp";
                    if (win.ShowDialog() == true)
                    {
                        try
                        {
                            // The data follows the chosen filter: 1 JPG, 2 PNG, 3 BMP.
                            Global.QrCodePic.Save(win.FileName, win.FilterIndex == 1 ? System.Drawing.Imaging.ImageFormat.Jpeg
                                : win.FilterIndex == 3 ? System.Drawing.Imaging.ImageFormat.Bmp : System.Drawing.Imaging.ImageFormat.Png);
                            MessageBoxWindow mWindow = new MessageBoxWindow("保存二维码成功!", "提示", EmbButton.OK);
                            mWindow.ShowDialog();
                        }
                        catch
                        {
                            // Errors from Save are shown as a failure message here without being
                            // logged. Only exceptions outside this inner block reach the logging
                            // handler below.
                            MessageBoxWindow mWindow = new MessageBoxWindow("保存二维码失败!", "提示", EmbButton.OK);
                            mWindow.ShowDialog();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ObriRel.LogHelper.ErrorLog("Save QrCode Error:", ex);
                MessageBoxWindow mWindow = new MessageBoxWindow("保存二维码出错!", "错误", EmbButton.OK);
                mWindow.ShowDialog();
            }
        }

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Global.QrCodePic != null)
                {
                    PrintDialog printDialog = new PrintDialog();
                    if (printDialog.ShowDialog() == true)
                    {
                        // Prints the visual of the can element rather than the bitmap itself, so
                        // the output follows that element's layout. The second argument is the
                        // print job description.
                        printDialog.PrintVisual(can, "二维码");
                    }
                }
                else
                {
                    // Unlike saving, a missing bitmap is reported to the user here.
                    MessageBoxWindow mWindow = new MessageBoxWindow("二维码丢失!", "提示", EmbButton.OK);
                    mWindow.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ObriRel.LogHelper.ErrorLog("Print QrCode Error:", ex);
                MessageBoxWindow mWindow = new MessageBoxWindow("打印二维码出错!", "错误", EmbButton.OK);
                mWindow.ShowDialog();
            }
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
    }
}
