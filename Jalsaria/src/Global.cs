/*
 * Holds process-wide static state for the invoice client, such as file paths, the taxpayer
 * identity, configuration dictionaries and the barcode scanner helper, along with the routines
 * that use it. InitCommBarHelper creates the scanner helper and starts WatchComm on a background
 * thread. Once BarcodeGun is set, WatchComm opens the configured port through ApplyCommBar. Each
 * scan is read in SerialPort_DataReceived and handed to CodeReceive on the UI thread, which sends
 * it to the server, upserts the returned invoice into SQLite and raises LoadInvoiceInfoEvent.
 * CodeReceive ignores scans until GetSystemParam has set IsInitialize and TaxpayerSeq is filled,
 * and WatchComm relies on DictSystemInfo, which GetSystemInfo loads. EndJalsaria and its updater
 * variant write the exit flag, back up the database, release the port and end the process;
 * RollBackDatabase restores that backup when the database file is missing or empty.
 */
using Jalsaria.Helper;
using VelroDex;
using Jalsaria.XmlService;
using ObriRel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Windows.Media.Imaging;
using System.Xml;

namespace Jalsaria
{
    /// <summary>
    /// Every member is static, so these values are shared by the UI thread, the WatchComm
    /// background thread and the serial port's event thread.
    /// </summary>
    public class Global
    {
        /// <summary>
        /// 数据库地址
        /// </summary>
        public static string DatabasePath = string.Format("{0}DB\\Jalsaria.db", AppDomain.CurrentDomain.SetupInformation.ApplicationBase);
        /// <summary>
        /// 数据库备份地址
        /// </summary>
        public static string DatabaseBackPath = string.Format("{0}\\Jalsaria_back.db", AppDomain.CurrentDomain.SetupInformation.ApplicationBase);
        /// <summary>
        /// 时间差，位与服务器
        /// </summary>
        public static TimeSpan TimeSpanDiff;
        /// <summary>
        /// 纳税人Seq
        /// </summary>
        public static string TaxpayerSeq;
        /// <summary>
        /// 纳税人识别号
        /// </summary>
        public static string TaxpayerCode;
        /// <summary>
        /// 纳税人终端号
        /// </summary>
        public static string TaxDeviceNo;
        /// <summary>
        /// 纳税人名称
        /// </summary>
        public static string TaxpayerName;
        /// <summary>
        /// 客户端Id，每次启动时生成
        /// </summary>
        public static string ClientId = System.Guid.NewGuid().ToString("N");
        /// <summary>
        /// 是否断开服务器的连接
        /// </summary>
        public static bool MqttDisconnect = false;
        /// <summary>
        /// 是否从远程服务器获取到信息（可以进入）
        /// </summary>
        public static bool IsInitialize = false;
        /// <summary>
        /// 选中条数
        /// </summary>
        public static int CheckedCount = 0;
        /// <summary>
        /// 防伪驱动路径
        /// </summary>
        public static string DriverName = string.Format("{0}Support\\v2.13.exe", AppDomain.CurrentDomain.SetupInformation.ApplicationBase);
        /// <summary>
        /// 时间格式YYYY-MM-dd HH:mm:ss
        /// </summary>
        public static string DatetimeFormat = "yyyy-MM-dd HH:mm:ss";
        /// <summary>
        /// 编码
        /// </summary>
        public static System.Text.Encoding Encoding = System.Text.Encoding.UTF8;
        /// <summary>
        /// 空白图片地址
        /// </summary>
        public static string BlankImgPath = "";
        /// <summary>
        /// 发票名称显示的最大长度
        /// </summary>
        public static int InvoiceNameDisplayLength = 18;
        /// <summary>
        /// 纳税必读路径
        /// </summary>
        public static string DocPath = string.Format("{0}Support\\help.docx", AppDomain.CurrentDomain.SetupInformation.ApplicationBase);
        /// <summary>
        /// 网站路径
        /// </summary>
        public static string WebPath = "http://www.invoicevendor.example/";
        /// <summary>
        /// 建议反馈网址
        /// </summary>
        public static string FeedbackUrl = "";
        /// <summary>
        /// Code码生成的二维码图片
        /// </summary>
        public static Bitmap QrCodePic;
        /// <summary>
        /// Jalsaria更新备份文件夹
        /// </summary>
        public static string JalsariaUpdateBackPath = $"{AppDomain.CurrentDomain.SetupInformation.ApplicationBase}JalsariaUpdate";
        /// <summary>
        /// 二维码logo图片路径
        /// </summary>
        public static string QrCodeLogoPath = string.Format("{0}ICON.png", AppDomain.CurrentDomain.SetupInformation.ApplicationBase);
        /// <summary>
        /// t_system_info数据库数据
        /// </summary>
        public static Dictionary<string, string> DictSystemInfo;
        /// <summary>
        /// 远程服务器返回的系统参数
        /// </summary>
        public static Dictionary<string, string> DictSystemParam;
        /// <summary>
        /// 远程服务器返回的Topic
        /// </summary>
        public static string TopicId;
        /// <summary>
        /// 计算机串行端口
        /// </summary>
        public static Dictionary<string, string> ComSerialPorts;
        /// <summary>
        /// 条码枪
        /// </summary>
        public static CommBarHelper CommBar;
        /// <summary>
        /// 条码枪串口状态
        /// </summary>
        public static bool BarcodeGun = false;
        /// <summary>
        /// 反馈信息
        /// </summary>
        public static FeedbackInfo FeedbackInfo;
        /// <summary>
        /// 免纳税设置封面
        /// </summary>
        public static string GuideBackUnbound = "Picture\\Guide1.png";
        /// <summary>
        /// 免纳税设置封面 简要
        /// </summary>
        public static string GuideBackBound = "Picture\\Guide.png";
        /// <summary>
        /// 发票名称委托
        /// </summary>
        /// <returns></returns>
        internal delegate void LoadInvoiceInfoEventHandler();

        /// <summary>
        /// 条码数据处理委托
        /// </summary>
        /// <param name="commBar"></param>
        private delegate void CodeReceiveHandler(CommBarHelper commBar);

        /// <summary>
        /// 发票名称事件
        /// </summary>
        /// <returns></returns>
        internal static event LoadInvoiceInfoEventHandler LoadInvoiceInfoEvent=null;

        /// <summary>
        /// Code码生成的二维码图片
        /// </summary>
        /// <param name="bitmap"></param>
        /// <returns></returns>
        public static System.Windows.Media.Imaging.BitmapSource BitmapToBitmapSource(Bitmap bitmap)
        {
            // Any exception from loading, drawing or converting ends here with a null result, and
            // that includes a QrCodePic that was never set.
            try
            {
                // The logo overlay is optional. Without the file, the QR image is converted as it
                // is.
                if (File.Exists(QrCodeLogoPath))
                {
                    // The logo is scaled to one fifth of the QR image on each side, so a 250×250
                    // code gets a 50×50 logo.
                    using (Bitmap logoFile = new Bitmap(QrCodeLogoPath))
                    using (Bitmap Logo = new Bitmap(logoFile, QrCodePic.Width / 5, QrCodePic.Height / 5))
                    using (Graphics g = Graphics.FromImage(QrCodePic))
                    {
                        // Centres the logo. With 250 and 50, x = 125 - 25 = 100, so the logo
                        // covers 100 to 150 on each axis.
                        int x = QrCodePic.Width / 2 - Logo.Width / 2;
                        int y = QrCodePic.Height / 2 - Logo.Height / 2;
                        // The logo is drawn onto QrCodePic itself rather than onto a copy, so the
                        // stored field keeps the overlay after this method returns.
                        g.DrawImage(Logo, x, y);
                    }
                }
                // GetHbitmap creates a GDI handle that the managed Bitmap does not own. The
                // finally below frees it even when the conversion throws.
                IntPtr hBitmap = QrCodePic.GetHbitmap();
                try
                {
                    // Int32Rect.Empty selects the whole bitmap, and FromEmptyOptions keeps its
                    // size unchanged.
                    return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
                finally
                {
                    // The finally block runs after the return value has been built but before
                    // control leaves the method, so the handle is released on every path.
                    NativeMethods.DeleteObject(hBitmap);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 检测是否联网
        /// </summary>
        /// <returns></returns>
        internal static bool GetInternetStatus()
        {
            // Only the boolean result is used. The connection flags it writes are ignored.
            int flags = 0;
            // True when the Windows connected-state check reports a connection. It tells nothing
            // about whether the invoice server answers.
            return NativeMethods.InternetGetConnectedState(ref flags, 0);
        }

        /// <summary>
        /// 过滤发票信息中字符为null的数据
        /// </summary>
        /// <param name="invoiceInfo"></param>
        internal static void FilterNull(ref InvoiceInfo invoiceInfo)
        {
            // Replaces any field holding the literal text "null", in any letter case such as
            // "NULL" or "Null", with an empty string. The guards skip null and empty fields, so
            // those stay as they are.
            try
            {
                if (!string.IsNullOrEmpty(invoiceInfo.Address))
                {
                    invoiceInfo.Address = invoiceInfo.Address.ToLower() == "null" ? "" : invoiceInfo.Address;
                }
                if (!string.IsNullOrEmpty(invoiceInfo.Bank))
                {
                    invoiceInfo.Bank = invoiceInfo.Bank.ToLower() == "null" ? "" : invoiceInfo.Bank;
                }
                if (!string.IsNullOrEmpty(invoiceInfo.BankAccount))
                {
                    invoiceInfo.BankAccount = invoiceInfo.BankAccount.ToLower() == "null" ? "" : invoiceInfo.BankAccount;
                }
                if (!string.IsNullOrEmpty(invoiceInfo.MailAddress))
                {
                    invoiceInfo.MailAddress = invoiceInfo.MailAddress.ToLower() == "null" ? "" : invoiceInfo.MailAddress;
                }
                if (!string.IsNullOrEmpty(invoiceInfo.Phone))
                {
                    invoiceInfo.Phone = invoiceInfo.Phone.ToLower() == "null" ? "" : invoiceInfo.Phone;
                }
                if (!string.IsNullOrEmpty(invoiceInfo.Telephone))
                {
                    invoiceInfo.Telephone = invoiceInfo.Telephone.ToLower() == "null" ? "" : invoiceInfo.Telephone;
                }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed. Fields handled before the failure keep their
                // new values.
                LogHelper.ErrorLog("FilterNull Error!", e);
            }
        }

        /// <summary>
        /// 更新首发写入的数据已存储完毕信息
        /// </summary>
        /// <param name="isContinue">1表示可以退出 0表示不能退出</param>
        /// <returns></returns>
        internal static bool UpdateIsContinue(string isContinue)
        {
            // Reports success only when the update changed at least one row. Zero rows gives
            // false.
            return SqliteHelper.Instance.UpdateIsContinue(isContinue) > 0;
        }

        /// <summary>
        /// 备份数据库
        /// </summary>
        internal static void BackupDatabase()
        {
            try
            {
                // Only a non-empty database is copied. A zero-length file therefore never
                // overwrites the last good backup, which RollBackDatabase depends on because it
                // treats zero length as damage.
                if (File.Exists(DatabasePath) && new FileInfo(DatabasePath).Length > 0)
                {
                    // Overwrite is on, so only one backup generation exists and each call replaces
                    // the previous one.
                    File.Copy(DatabasePath, DatabaseBackPath, true);
                }
            }
            catch (Exception e)
            {
                // Failures are only logged, so the shutdown paths that call this continue to exit.
                LogHelper.ErrorLog("BackupDatabase Error!", e);
            }
        }

        /// <summary>
        /// 数据库错误时回滚数据库
        /// </summary>
        internal static void RollBackDatabase()
        {
            // Restores from the backup in exactly two cases: the database file is missing, or it
            // exists with zero length.
            try
            {
                if (File.Exists(DatabasePath))
                {
                    FileInfo databaseInfo = new FileInfo(DatabasePath);
                    // A database file that has content is left untouched. Only zero length
                    // triggers a restore.
                    if (databaseInfo.Length == 0)
                    {
                        LogHelper.WriteLog("database 0 kb,rollback:" + DatabasePath);
                        // Without a backup nothing is copied, and the empty database file remains.
                        if (File.Exists(DatabaseBackPath))
                        {
                            File.Copy(DatabaseBackPath, DatabasePath, true);
                        }
                    }
                }
                else
                {
                    // A missing database is replaced by the backup whenever one exists.
                    if (File.Exists(DatabaseBackPath))
                    {
                        File.Copy(DatabaseBackPath, DatabasePath, true);
                    }
                }
            }
            catch (Exception e)
            {
                // Errors, including a failed copy, are logged and not rethrown.
                LogHelper.ErrorLog("RollBackDatabase Error!", e);
            }
        }

        /// <summary>
        /// 结束
        /// </summary>
        internal static void EndJalsaria()
        {
            // The flag is written before the backup, so the copied database already holds "0".
            UpdateIsContinue("0");
            BackupDatabase();
            // The scanner port is released before the process ends.
            CloseCommBarHelper();
            // Ends the process at once, so nothing after this call runs.
            Environment.Exit(0);
        }

        /// <summary>
        /// 结束Jalsaria并运行JalsariaUpdate
        /// </summary>
        internal static void EndJalsariaAndRunJalsariaUpdate()
        {
            // Same order as EndJalsaria: flag, then backup, then scanner release. The updater
            // starts after the port is freed.
            UpdateIsContinue("0");
            BackupDatabase();
            CloseCommBarHelper();
            // The updater lies beside the program, as the database does. It starts before this
            // process exits.
            Process.Start($"{AppDomain.CurrentDomain.SetupInformation.ApplicationBase}JalsariaUpdate.exe");
            Environment.Exit(0);
        }

        /// <summary>
        /// 关闭条码枪
        /// </summary>
        internal static void CloseCommBarHelper()
        {
            // The null check lets this run even when InitCommBarHelper was never called or failed
            // early. Close runs before the port object is disposed.
            if (CommBar != null)
            {
                CommBar.Close();
                if (CommBar.serialPort != null)
                    CommBar.serialPort.Dispose();
            }
        }

        /// <summary>
        /// Base64编码
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        internal static string EncodeBase64(string msg)
        {
            // Uses the shared Encoding field (UTF-8), so the encoder and decoder must agree. For
            // example, "ab" becomes bytes 61 62, which encode to "YWI=".
            return Convert.ToBase64String(Encoding.GetBytes(msg));
        }

        /// <summary>
        /// Base64编码
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        internal static string EncodeBase64(byte[] bytes)
        {
            // The bytes are encoded as given, with no text conversion.
            return Convert.ToBase64String(bytes);
        }

        /// <summary>
        ///  Base64解码
        /// </summary>
        /// <returns></returns>
        internal static string DecodeBase64(string msg)
        {
            // Inverse of the string overload, so "YWI=" becomes "ab". Malformed Base64 makes
            // FromBase64String throw, and the exception reaches the caller.
            return Encoding.GetString(Convert.FromBase64String(msg));
        }

        /// <summary>
        ///  Base64解码
        /// </summary>
        /// <returns></returns>
        internal static string DecodeBase64(byte[] bytes)
        {
            // No Base64 step happens here. The bytes are only read as text with the shared
            // Encoding.
            return Encoding.GetString(bytes);
        }

        /// <summary>
        /// 首发写入
        /// <returns></returns>
        /// </summary>
        private static void CodeReceive(CommBarHelper commBar)
        {
            // Runs on the UI thread through Dispatcher.Invoke. Any exception, including one from
            // the server call, is logged and the scan is dropped.
            try
            {
                string code = commBar.Code;
                // Scans that arrive before GetSystemParam succeeds or before a taxpayer is known
                // are discarded, not queued.
                if (!IsInitialize || string.IsNullOrEmpty(TaxpayerSeq))
                {
                    return;
                }
                // When the text starts with the seven characters backslash-000026, the first seven
                // and the last one are cut. A 20-character read keeps characters 7 through 18,
                // which is 12 characters.
                code = code.StartsWith("\\000026") ? code.Substring(7, code.Length - 8) : code;
                // A single trailing carriage return is removed from what is left after the
                // previous step.
                code = code.EndsWith("\r") ? code.Substring(0, code.Length - 1) : code;
                InvoiceInfo invoiceInfo;
                // The code is sent Base64-encoded, together with the taxpayer sequence, code and
                // device number.
                code = EncodeBase64(code);
                // Both a true result and a non-null invoiceInfo are needed before anything is
                // stored.
                if (XmlService.XmlService.Instance.GetResponseForUploadQRCODERequest(Xml.XmlBuilder.Instance.UploadQRCODERequest(TaxpayerSeq, TaxpayerCode, TaxDeviceNo, code), out invoiceInfo))
                {
                    if (invoiceInfo != null)
                    {
                        // A response without InvoiceKey or TaxpayerName is logged as empty and
                        // nothing is saved.
                        if(string.IsNullOrEmpty(invoiceInfo.InvoiceKey) || string.IsNullOrEmpty(invoiceInfo.TaxpayerName))
                        {
                            LogHelper.WriteLog("CodeReceive 空消息!");
                            return;
                        }
                        // Address and Bank arrive Base64-encoded. They are decoded before
                        // FilterNull, so an encoded text "null" still ends up as "".
                        invoiceInfo.Address = DecodeBase64(invoiceInfo.Address);
                        invoiceInfo.Bank = DecodeBase64(invoiceInfo.Bank);
                        FilterNull(ref invoiceInfo);
                        int result = 0;
                        // Upsert. The existence check chooses insert or update, and result holds
                        // the affected row count.
                        if (!SqliteHelper.Instance.IsExistInvoiceInfo(invoiceInfo))
                        {
                            result = SqliteHelper.Instance.AddInvoiceInfo(invoiceInfo);
                        }
                        else
                        {
                            result = SqliteHelper.Instance.UpdateInvoiceInfo(invoiceInfo);
                        }
                        // Later steps run only when a row was actually written.
                        if (result > 0)
                        {
                            // code now holds SetSkpValue's return value. When that is null or
                            // empty, the status is set to "已导入" and saved with a second update.
                            code = KpHelper.SetSkpValue(invoiceInfo);
                            if (string.IsNullOrEmpty(code))
                            {
                                invoiceInfo.Status = "已导入";
                                SqliteHelper.Instance.UpdateInvoiceInfo(invoiceInfo);
                            }
                            // Subscribers are notified whenever the row was saved, whether or not
                            // the status update ran. The ?. skips the call when nobody is
                            // subscribed.
                            LoadInvoiceInfoEvent?.Invoke();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.ErrorLog(" CodeReceive Error!", e);
            }
        }

        /// <summary>
        /// 串口数据接收
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// </summary>
        private static void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Runs on the serial port's event thread. The 100 ms pause gives the rest of a scan
            // time to arrive, so one read gets the whole code.
            System.Threading.Thread.Sleep(100);
            // The buffer is sized to the bytes waiting after the pause. With none waiting, length
            // is 0 and nothing is dispatched.
            byte[] bt = new byte[CommBar.serialPort.BytesToRead];
            int length = CommBar.serialPort.Read(bt, 0, bt.Length);
            if (length > 0)
            {
                // The text is decoded as UTF-8 directly, not through the shared Encoding field.
                CommBar.Code = System.Text.Encoding.UTF8.GetString(bt, 0, bt.Length);
                // Invoke is synchronous, so this thread waits until CodeReceive, including its
                // server request, finishes on the UI thread.
                System.Windows.Application.Current.Dispatcher.Invoke(new CodeReceiveHandler(CodeReceive), CommBar);
                // Input that arrived during that wait is thrown away, so each event handles one
                // code.
                CommBar.serialPort.DiscardInBuffer();
            }
        }
        /// <summary>
        /// 初始化
        /// </summary>
        internal static void InitCommBarHelper()
        {
            try
            {
                // GetComName runs once here so the port list is fresh before the watcher begins.
                CommBar = new CommBarHelper();
                CommBar.GetComName();
                System.Threading.Thread thread = new System.Threading.Thread(WatchComm);
                // As a background thread, the endless loop does not keep the process alive after
                // the foreground threads end.
                thread.IsBackground = true;
                thread.Start();
            }
            catch (Exception e)
            {
                // If creating the helper throws, the error is logged and no watcher thread is
                // started.
                LogHelper.ErrorLog(" InitComBarHelper Error!", e);
            }
        }
        /// <summary>
        /// Polls once a second for the life of the process. It does nothing while BarcodeGun is
        /// false.
        /// </summary>
        private static void WatchComm()
        {
            while (true)
            {
                if (BarcodeGun)
                {
                    CommBar.GetComName();
                    if (ComSerialPorts.Count > 0)
                    {
                        // Without a non-empty COMMNUM setting, no port is opened.
                        if (DictSystemInfo.ContainsKey("COMMNUM") && !string.IsNullOrEmpty(DictSystemInfo["COMMNUM"]))
                        {
                            // A port that is closed but still listed is retried on every pass.
                            if (!CommBar.IsOpen && ComSerialPorts.ContainsKey(DictSystemInfo["COMMNUM"]))
                            {
                                ApplyCommBar(DictSystemInfo["COMMNUM"]);
                            }
                        }
                    }
                }
                // The one-second sleep sets how quickly a listed port is picked up.
                System.Threading.Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// 应用COMM
        /// </summary>
        /// <param name="CommNum"></param>
        internal static bool ApplyCommBar(string CommNum)
        {
            // Returns true only when the port was opened by this call. An already open helper, an
            // unlisted port name or any exception gives false, and exceptions are swallowed
            // without logging.
            bool success = false;
            try
            {
                CommBar.GetComName();
                if (ComSerialPorts.Count >= 1 && ComSerialPorts.ContainsKey(CommNum) && !CommBar.IsOpen)
                {
                    // The name is stored before opening. If Open fails, WatchComm keeps retrying
                    // this port on later passes.
                    DictSystemInfo["COMMNUM"] = CommNum;
                    CommBar.SerialPortValue(DictSystemInfo["COMMNUM"], 9600);
                    if (CommBar.Open())
                    {
                        // A delegate made from the same static method compares equal, so this
                        // removal drops any earlier subscription and the handler stays attached
                        // only once even when this runs again on the same port object.
                        CommBar.serialPort.DataReceived -= new SerialDataReceivedEventHandler(SerialPort_DataReceived);
                        CommBar.serialPort.DataReceived += new SerialDataReceivedEventHandler(SerialPort_DataReceived);
                        success = true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return success;
        }

        /// <summary>
        /// 从数据库获取系统信息
        /// </summary>
        /// <returns></returns>
        internal static void GetSystemInfo()
        {
            try
            {
                // Reads the key/value rows from the SQLite configuration.
                System.Data.DataTable table = SqliteHelper.Instance.GetSystemConfig();
                if (table != null && table.Rows.Count > 0)
                {
                    // The dictionary is created only when there are rows. A null or empty table
                    // leaves DictSystemInfo as it was, which may be null.
                    if (DictSystemInfo == null)
                    {
                        DictSystemInfo = new Dictionary<string, string>();
                    }
                    for (int i = 0; i < table.Rows.Count; i++)
                    {
                        // Keys are upper-cased, so a row "commNum" with "COM3" sets
                        // DictSystemInfo["COMMNUM"] to "COM3". Existing keys are overwritten, and
                        // keys missing from the table remain.
                        if (DictSystemInfo.ContainsKey(table.Rows[i]["key"].ToString().ToUpper()))
                        {
                            DictSystemInfo[table.Rows[i]["key"].ToString().ToUpper()] = table.Rows[i]["value"].ToString();
                        }
                        else
                        {
                            DictSystemInfo.Add(table.Rows[i]["key"].ToString().ToUpper(), table.Rows[i]["value"].ToString());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // On failure a modal message is shown on the UI thread before logging. The process
                // keeps running.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    BrisaNo.MessageBoxWindow messageBoxWindow = new BrisaNo.MessageBoxWindow("读取数据库配置信息失败!", "提示", BrisaNo.EmbButton.OK);
                    messageBoxWindow.ShowDialog();
                });
                LogHelper.ErrorLog("GetSystemInfo Error:", e);
            }
        }

        /// <summary>
        /// 请求系统参数
        /// </summary>
        /// <returns></returns>
        internal static bool GetSystemParam()
        {
            // On success, DictSystemParam must already hold a "server_url" entry, because the code
            // below indexes it directly.
            var Success = XmlService.XmlService.Instance.GetResponseForGetSysParameterRequest(Xml.XmlBuilder.Instance.GetSysParameterRequest());
            if (!Success)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    BrisaNo.MessageBoxWindow messageBoxWindow = new BrisaNo.MessageBoxWindow("无法连接服务器,请稍后重试!", "提示", BrisaNo.EmbButton.OK);
                    messageBoxWindow.ShowDialog();
                    // EndJalsaria ends the process after the user closes the message, so callers never
                    // see the false return.
                    EndJalsaria();
                });
            }
            else
            {
                // With a server_url of "S", this gives "S/admin/feed_back/add.jsp".
                FeedbackUrl = DictSystemParam["server_url"] + "/admin/feed_back/add.jsp";
                // This is the one place in this class where IsInitialize becomes true, which opens
                // the CodeReceive gate.
                IsInitialize = true;
            }
            return Success;
        }

        /// <summary>
        /// 请求系统时间
        /// </summary>
        /// <returns></returns>
        internal static void GetSystemTime()
        {
            // Only failure is handled here: a message, then EndJalsaria ends the process. Success
            // changes nothing in this method.
            var Success = XmlService.XmlService.Instance.GetResponseForGetSysTimeRequest(Xml.XmlBuilder.Instance.GetSysTimeRequest());
            if (!Success)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    BrisaNo.MessageBoxWindow messageBoxWindow = new BrisaNo.MessageBoxWindow("无法连接服务器,请稍后重试!", "提示", BrisaNo.EmbButton.OK);
                    messageBoxWindow.ShowDialog();
                    EndJalsaria();
                });
            }
        }
    }
}
