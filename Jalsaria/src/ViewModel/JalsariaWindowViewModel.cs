/*
 * WPF view model for a window that reads company details from a tax device, saves them to a server
 * and a local SQLite store, and lists invoice records that can be sent to the invoicing software.
 * Startup queries the server on a background task. Only when the parameters load does it read
 * saved companies, read the device, load the invoice list and set up the serial port. Saving a
 * company posts it to the server and inserts or updates the local row. It then subscribes over
 * MQTT to a topic named by the company's TaxpayerSeq, and each received message may become an
 * invoice row after freshness and duplicate checks. Global carries the state shared with other
 * code: the bound company, the checked-row count, the current MQTT topic and the system
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Jalsaria.Helper;
using VelroDex;
using Jalsaria.MqttService;
using Jalsaria.Xml;
using Jalsaria.XmlService;
using ObriRel;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;

namespace Jalsaria.ViewModel
{
    /// <summary>
    /// Derives from Prism's NotificationObject, whose RaisePropertyChanged tells WPF bindings that
    /// a property changed. Continuations run off the UI thread, so they send dialogs and collection
    /// adds through Application.Current.Dispatcher.
    /// </summary>
    class JalsariaWindowViewModel : NotificationObject
    {
        #region 字段属性

        /// <summary>
        /// Snapshot of the New* form properties, built by SetNewEnterInfo. It stays null until the
        /// first call, which is why CreateQRCodeExecute checks for null. Later edits to the form do
        /// not reach it until SetNewEnterInfo runs again.
        /// </summary>
        EnterInfo NewEnterInfo;//当前录入企业信息
        /// <summary>
        /// Bound tab index; Init sets it to 1 only when at least one saved company exists.
        /// </summary>
        private int selectedTabItem;//当前标签页
        private bool isBusy;//遮罩层
        public string busyContent;//遮罩层正文
        bool isAllChecked;//是否全选
        string searchInfo;//查询条件
        /// <summary>
        /// Check state keyed by InvoiceKey. It is kept across LoadInvoiceInfo calls, so reloading
        /// for a search or after a delete does not lose which rows were ticked. It is created only
        /// in Init's continuation, before the first LoadInvoiceInfo reads it.
        /// </summary>
        Dictionary<string, bool> dictObcInvoiceinfoCheckStatus;//发票Invoice选中状态
        ObservableCollection<InvoiceInfoViewModel> obcInvoiceinfo;//待开票数据
        ObservableCollection<EnterInfoViewModel> obcEnterinfo;//企业已录入信息
        string guideImg;//指引栏背景图片
        BitmapSource guideQrcode;//指引栏二维码
        string newInfoTaxpayerSeq;//导入企业信息 唯一码
        string newInfoTaxpayerCode;//导入企业信息 纳税人识别号
        string newInfoTaxDeviceNo;//导入企业信息 税盘识别号
        string newInfoTaxpayerName;//导入企业信息 企业名称
        string newInfoAddress;//导入企业信息 地址
        string newInfoTelephone;//导入企业信息 电话
        string newInfoBank;//导入企业信息 银行
        string newInfoBankAccount;//导入企业信息 银行账户
        string newInfoPhone;//导入企业信息 手机号码
        string newInfoMailAddress;//导入企业信息 邮箱
        string newInfoUpdateDate;//导入企业信息 发票更新时间

        #region 属性

        /// <summary>
        /// Every setter in this region raises PropertyChanged on each assignment without comparing
        /// the old and new values, so the same value still notifies.
        /// </summary>
        public int SelectedTabItem
        {
            get { return selectedTabItem; }
            set
            {
                selectedTabItem = value;
                RaisePropertyChanged("SelectedTabItem");
            }
        }
        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }
        public string BusyContent
        {
            get { return busyContent; }
            set
            {
                busyContent = value;
                RaisePropertyChanged("BusyContent");
            }
        }
        public bool IsAllChecked
        {
            get { return isAllChecked; }
            set
            {
                isAllChecked = value;
                RaisePropertyChanged("IsAllChecked");
            }
        }
        /// <summary>
        /// Each assignment re-queries the store at once. LoadInvoiceInfo uses the text as a filter
        /// when it is non-empty and loads every row when it is null or empty.
        /// </summary>
        public string SearchInfo
        {
            get { return searchInfo; }
            set
            {
                searchInfo = value;
                RaisePropertyChanged("SearchInfo");
                LoadInvoiceInfo();
            }
        }
        public ObservableCollection<InvoiceInfoViewModel> ObcInvoiceinfo
        {
            get { return obcInvoiceinfo; }
            set
            {
                obcInvoiceinfo = value;
                RaisePropertyChanged("ObcInvoiceinfo");
            }
        }
        public ObservableCollection<EnterInfoViewModel> ObcEnterinfo
        {
            get { return obcEnterinfo; }
            set
            {
                obcEnterinfo = value;
                RaisePropertyChanged("ObcEnterinfo");
            }
        }
        public string GuideImg
        {
            get { return guideImg; }
            set
            {
                guideImg = value;
                RaisePropertyChanged("GuideImg");
            }
        }
        public BitmapSource GuideQrcode
        {
            get { return guideQrcode; }
            set
            {
                guideQrcode = value;
                RaisePropertyChanged("GuideQrcode");
            }
        }

        #endregion
        #endregion



        public JalsariaWindowViewModel()
        {
            Init();
        }
        #region 初始化
        /// <summary>
        /// Sets the unbound background and creates the per-row check command, then starts a task
        /// that loads server info, time and parameters. The rest of startup runs only when
        /// GetSystemParam returns true. On false the busy mask closes and no local data is loaded.
        /// </summary>
        private void Init()
        {

            //图片初始化
            Application.Current.Dispatcher.Invoke(() =>
            {
                GuideImg = Global.GuideBackUnbound;
            });

            //上传发票选中状态
            CheckInvoiceInfoCommand = new DelegateCommand<InvoiceInfo>(CheckInvoiceInfoExecute);
            //查询服务器配置
            Task<bool> getServiceInfo = new Task<bool>(() =>
            {
                // IsBusy and BusyContent are set from the task's thread, not the UI thread.
                IsBusy = true;
                BusyContent = "服务器连接中,请稍候!";
                Global.GetSystemInfo();
                Global.GetSystemTime();
                return Global.GetSystemParam();
            });
            getServiceInfo.Start();

            // The continuation runs on a thread-pool thread, which is why the methods it calls
            // marshal dialogs and collection adds through the dispatcher.
            getServiceInfo.ContinueWith(t =>
            {
                IsBusy = false;
                if (t.Result)
                {
                    // Must exist before LoadInvoiceInfo, which reads and fills it.
                    dictObcInvoiceinfoCheckStatus = new Dictionary<string, bool>();
                    //读取本地数据
                    LoadEnterInfo();
                    // Empties the form and the device values in Global, so the form starts blank
                    // while the device read below runs. The device read reaches GetEnterInfo,
                    // which compares against the ObcEnterinfo list loaded just above.
                    ClearTextBox();
                    // With at least one saved company the tab index switches to 1; with none, the
                    // tab chosen at startup stays.
                    if (ObcEnterinfo.Count > 0)
                    {
                        //标签页光标跳转到录入界面
                        SelectedTabItem = 1;
                    }
                    //读取税盘上的企业信息
                    BindEnterInfoExecute();
                    // Runs right after the device read is started, without waiting for it, because
                    // the invoice list does not depend on the bound company.
                    LoadInvoiceInfo();
                    InitCommBar();
                }
            });
        }

        /// <summary>
        /// A non-empty COMMNUM entry in DictSystemInfo turns Global.BarcodeGun on; this method only
        /// ever sets it to true. Global.InitCommBarHelper runs in either case. Exceptions are
        /// logged and not rethrown.
        /// </summary>
        private void InitCommBar()
        {
            try
            {
                if (Global.DictSystemInfo.ContainsKey("COMMNUM") && !string.IsNullOrEmpty(Global.DictSystemInfo["COMMNUM"]))
                {
                    Global.BarcodeGun = true;
                }
                Global.InitCommBarHelper();

                // Removing the handler before adding it leaves exactly one subscription even if
                // InitCommBar runs more than once, so each event reloads the list once.
                Global.LoadInvoiceInfoEvent -= Global_LoadInvoiceInfoEvent;
                Global.LoadInvoiceInfoEvent += Global_LoadInvoiceInfoEvent;

                if (Global.BarcodeGun)
                {
                    // With the option on but no serial ports found, the method returns without any
                    // message.
                    if (Global.ComSerialPorts.Count < 1)
                    {
                        return;
                    }
                    // Only the configured port name is applied. When that name is not in
                    // Global.ComSerialPorts, the user is asked to set it again and no port is
                    // applied.
                    if (Global.ComSerialPorts.ContainsKey(Global.DictSystemInfo["COMMNUM"]))
                    {
                        Global.ApplyCommBar(Global.DictSystemInfo["COMMNUM"]);
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            BrisaNo.MessageBoxWindow mes = new BrisaNo.MessageBoxWindow("未找到所设置的串口,如需更改请重新设置!", "提示", BrisaNo.EmbButton.OK);
                            mes.ShowDialog();
                        });
                    }
                }
                else
                {
                    // With no port configured, Global.CommBar.GetComName is called instead.
                    Global.CommBar.GetComName();
                }
            }
            catch (Exception er)
            {
                LogHelper.ErrorLog("InitCommBar Error:", er);
            }
        }

        /// <summary>
        /// Lets code outside this class ask for the invoice list to be reloaded by raising
        /// Global.LoadInvoiceInfoEvent.
        /// </summary>
        private void Global_LoadInvoiceInfoEvent()
        {
            LoadInvoiceInfo();
        }


        #endregion
        #region 税盘信息
        /// <summary>
        /// 公司唯一码
        /// </summary>
        public string NewInfoTaxpayerSeq
        {
            get { return newInfoTaxpayerSeq; }
            set { newInfoTaxpayerSeq = value; RaisePropertyChanged("NewInfoTaxpayerSeq"); }
        }
        /// <summary>
        /// 公司纳税人识别号
        /// </summary>
        public string NewInfoTaxpayerCode
        {
            get { return newInfoTaxpayerCode; }
            set { newInfoTaxpayerCode = value; RaisePropertyChanged("NewInfoTaxpayerCode"); }
        }
        /// <summary>
        /// 税盘编号
        /// </summary>
        public string NewInfoTaxDeviceNo
        {
            get { return newInfoTaxDeviceNo; }
            set { newInfoTaxDeviceNo = value; RaisePropertyChanged("NewInfoTaxDeviceNo"); }
        }
        /// <summary>
        /// 公司名称
        /// </summary>
        public string NewInfoTaxpayerName
        {
            get { return newInfoTaxpayerName; }
            set { newInfoTaxpayerName = value; RaisePropertyChanged("NewInfoTaxpayerName"); }
        }
        /// <summary>
        /// 公司地址
        /// </summary>
        public string NewInfoAddress
        {
            get { return newInfoAddress; }
            set { newInfoAddress = value; RaisePropertyChanged("NewInfoAddress"); }
        }
        /// <summary>
        /// 联系电话
        /// </summary>
        public string NewInfoTelephone
        {
            get { return newInfoTelephone; }
            set { newInfoTelephone = value; RaisePropertyChanged("NewInfoTelephone"); }
        }
        /// <summary>
        /// 开户银行
        /// </summary>
        public string NewInfoBank
        {
            get { return newInfoBank; }
            set { newInfoBank = value; RaisePropertyChanged("NewInfoBank"); }
        }
        /// <summary>
        /// 银行账户
        /// </summary>
        public string NewInfoBankAccount
        {
            get { return newInfoBankAccount; }
            set { newInfoBankAccount = value; RaisePropertyChanged("NewInfoBankAccount"); }
        }
        /// <summary>
        /// 手机号码
        /// </summary>
        public string NewInfoPhone
        {
            get { return newInfoPhone; }
            set { newInfoPhone = value; RaisePropertyChanged("NewInfoPhone"); }
        }
        /// <summary>
        /// 邮箱地址
        /// </summary>
        public string NewInfoMailAddress
        {
            get { return newInfoMailAddress; }
            set { newInfoMailAddress = value; RaisePropertyChanged("NewInfoMailAddress"); }
        }
        /// <summary>
        /// 最新发票更新日期
        /// </summary>
        public string NewInfoUpdateDate
        {
            get { return newInfoUpdateDate; }
            set { newInfoUpdateDate = value; RaisePropertyChanged("NewInfoUpdateDate"); }
        }

        /// <summary>
        /// 清空导入企业信息
        /// </summary>
        void ClearTextBox()
        {
            // Clears the three device values in Global along with every form field.
            // Global.TaxpayerSeq is not touched here; callers reset it themselves where needed.
            Global.TaxDeviceNo = "";
            Global.TaxpayerCode = "";
            Global.TaxpayerName = "";
            NewInfoTaxpayerCode = "";
            NewInfoTaxpayerSeq = "";
            NewInfoTaxDeviceNo = "";
            NewInfoTaxpayerName = "";
            NewInfoTelephone = "";
            NewInfoPhone = "";
            NewInfoBank = "";
            NewInfoBankAccount = "";
            NewInfoMailAddress = "";
            NewInfoUpdateDate = "";
            NewInfoAddress = "";
        }

        /// <summary>
        /// 设置默认导入企业信息
        /// </summary>
        void SetNewEnterInfo()
        {
            // Copies the form's current values, with the status starting as "未导入" (not imported).
            // AddEnterInfoExecute calls this after validation, so the server and the database
            // receive exactly what passed the checks.
            NewEnterInfo = new EnterInfo
            {
                TaxpayerSeq = NewInfoTaxpayerSeq,
                TaxpayerCode = NewInfoTaxpayerCode,
                TaxDeviceNo = NewInfoTaxDeviceNo,
                TaxpayerName = NewInfoTaxpayerName,
                Address = NewInfoAddress,
                Bank = NewInfoBank,
                BankAccount = NewInfoBankAccount,
                Phone = NewInfoPhone,
                MailAddress = NewInfoMailAddress,
                Telephone = NewInfoTelephone,
                UpdateDate = NewInfoUpdateDate,
                STATUS = "未导入",
            };
        }
        /// <summary>
        /// 改变申领信息背景图片  和 二维码图片
        /// </summary>
        void ChangeGuideImg()
        {
            try
            {
                // The whole body runs on the UI thread. Dispatcher.Invoke rethrows any exception
                // from it, so the catch below also covers failures in building the QR code,
                // converting the image or uploading the version.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // A non-empty Global.TaxpayerSeq means a saved company is bound. The bound
                    // background is then shown, a QR code is built from NewEnterInfo and read back
                    // from Global.QrCodePic, and DictSystemInfo["VERSION"] is sent to the server
                    // with the company's three identifiers.
                    if (!string.IsNullOrEmpty(Global.TaxpayerSeq))
                    {
                        GuideImg = Global.GuideBackBound;
                        QRCodeHelper.CreateQRCode(NewEnterInfo);
                        GuideQrcode = Global.BitmapToBitmapSource(Global.QrCodePic);
                        //// 上传版本
                        XmlService.XmlService.Instance.GetResponseForUploadVersionRequest(
                            XmlBuilder.Instance.UploadVersionRequest(Global.TaxpayerSeq, Global.TaxpayerCode,
                               Global.TaxDeviceNo , Global.DictSystemInfo["VERSION"]));
                    }
                    else
                    {
                        // With no bound company, the unbound background shows and the QR image is
                        // removed.
                        GuideImg = Global.GuideBackUnbound;
                        GuideQrcode = null;
                    }
                });
            }
            catch (Exception e)
            {
                LogHelper.ErrorLog("ChangeGuideImg Error:", e);
            }
        }
        #endregion

        #region 指令


        public DelegateCommand<InvoiceInfo> CheckInvoiceInfoCommand { get; set; }


        /// <summary>
        /// This and each command property below return a new DelegateCommand wrapping the matching
        /// Execute method; the generic ones receive the row's InvoiceInfo as parameter.
        /// </summary>
        public ICommand AddEnterInfoCommand //保存
        {
            get { return new DelegateCommand(() => { AddEnterInfoExecute(); }); }
        }
        public ICommand DelAllInvoiceInfoCommand //清空
        {
            get { return new DelegateCommand(() => { DelAllInvoiceInfoExecute(); }); }
        }
        public ICommand DelInvoiceInfoCommand //删除符合Invoice
        {
            get { return new DelegateCommand<InvoiceInfo>(((info) => { DelInvoiceInfoExecute(info); })); }
        }
        public ICommand DelCheckedInvoiceInfoCommand //删除
        {
            get { return new DelegateCommand(() => { DelCheckedInvoiceInfoExecute(); }); }
        }
        public ICommand DelImportedInvoiceInfoCommand //删除已导入
        {
            get { return new DelegateCommand(() => { DelImportedInvoiceInfoExecute(); }); }
        }
        public ICommand BindEnterInfoCommand //绑定税盘公司信息
        {
            get { return new DelegateCommand(() => { BindEnterInfoExecute(); }); }
        }
        /// <summary>
        /// 生成二维码
        /// </summary>
        public ICommand CreateQRCodeCommand //生成二维码
        {
            get { return new DelegateCommand(() => { CreateQRCodeExecute(); }); }
        }
        public ICommand ImportInvoiceInfoCommand //导入符合InvoiceInfo
        {
            get { return new DelegateCommand<InvoiceInfo>(info => { ImportInvoiceInfoExecute(info); }); }
        }
        public ICommand ReImportInvoiceInfoCommand //重新导入符合InvoiceInfo
        {
            get { return new DelegateCommand<InvoiceInfo>(info => { ReImportInvoiceInfoExecute(info); }); }
        }
        public ICommand CheckAllInvoiceInfoCommand
        {
            get { return new DelegateCommand(() => { CheckAllInvoiceInfoExecute(); }); }
        }
        #endregion

        #region 方法

        /// <summary>
        /// 新增企业信息
        /// </summary>
        private void AddEnterInfoExecute()
        {
            try
            {
                // Saving needs the server, so it is refused while Global.IsInitialize is false.
                if (!Global.IsInitialize)
                {
                    BrisaNo.MessageBoxWindow mess = new BrisaNo.MessageBoxWindow("离线中,请稍后重试!", "提示", BrisaNo.EmbButton.OK);
                    mess.ShowDialog();
                    return;
                }
                // CheckTextBox returns the first validation message, or an empty string when all
                // fields pass.
                string checkMessage = CheckTextBox();
                if (!string.IsNullOrEmpty(checkMessage))
                {
                    BrisaNo.MessageBoxWindow mes = new BrisaNo.MessageBoxWindow(checkMessage, "提示", BrisaNo.EmbButton.OK);
                    mes.ShowDialog();
                    return;
                }
                SetNewEnterInfo();
                // seq and updatetime are captured by the task's lambda and filled through the
                // service's out parameters; the continuation reads them only after the task has
                // ended. The DateTime.Now value is replaced by whatever the service writes to
                // updatetime.
                string seq = "";
                string updatetime = DateTime.Now.ToString(Global.DatetimeFormat);
                Task<bool> task = new Task<bool>(() => XmlService.XmlService.Instance.GetResponseSeqForTaxpayerInfoSaveRequest(
                         XmlBuilder.Instance.TaxpayerInfoSaveRequest(NewEnterInfo), out seq, out updatetime));
                task.Start();
                // The mask is shown after Start, while the request runs; the continuation clears
                // it first whatever the result.
                IsBusy = true;
                BusyContent = "正在上传服务器,请稍后!";
                task.ContinueWith(t =>
                {
                    IsBusy = false;
                    // On failure the service's seq output carries the error text, shown in the
                    // second message box below, not a sequence number, so it is not kept.
                    if (task.Result)
                    {
                        NewEnterInfo.TaxpayerSeq = string.IsNullOrEmpty(seq) ? "" : seq;
                    }
                    if (!task.Result)
                    {
                        #region 保存数据到服务器失败
                        // An empty seq gets the connection-failure message; otherwise that text is
                        // put into the failure message.
                        if (string.IsNullOrEmpty(seq))
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                BrisaNo.MessageBoxWindow mess = new BrisaNo.MessageBoxWindow("无法连接服务器,企业信息保存失败,请稍后重试!", "提示", BrisaNo.EmbButton.OK);
                                mess.ShowDialog();
                            });

                        }
                        else
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                BrisaNo.MessageBoxWindow mess = new BrisaNo.MessageBoxWindow("企业信息保存失败:" + seq + ",请稍后重试!", "提示", BrisaNo.EmbButton.OK);
                                mess.ShowDialog();
                            });

                        }
                        // A failed server save returns before the local database or the guide
                        // image are touched.
                        return;
                        #endregion
                    }

                    int count = 0;
                    // The time written by the service replaces the update date before the local
                    // write.
                    NewEnterInfo.UpdateDate = updatetime;
                    // Chooses insert or update by comparing the form's sequence with the one
                    // returned. With NewInfoTaxpayerSeq "" the first save inserts and stores the
                    // returned value, say "S1". A later save that again gets "S1" updates that
                    // row, while a different returned value inserts a new row.
                    if (string.IsNullOrEmpty(NewInfoTaxpayerSeq) || NewInfoTaxpayerSeq != NewEnterInfo.TaxpayerSeq)
                    {
                        count = SqliteHelper.Instance.AddEnterInfo(NewEnterInfo);
                        NewInfoTaxpayerSeq = NewEnterInfo.TaxpayerSeq;
                    }
                    else
                    {
                        count = SqliteHelper.Instance.UpdateEnterInfo(NewEnterInfo);
                    }
                    // A positive count means the local write succeeded. The company list is then
                    // reloaded, the company becomes the bound one in Global, and MQTT is started
                    // with its dialogs enabled.
                    if (count > 0)
                    {

                        LoadEnterInfo();
                        //对象赋值 用于导入税盘
                        Global.TaxpayerSeq = NewEnterInfo.TaxpayerSeq;
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            BrisaNo.MessageBoxWindow mess = new BrisaNo.MessageBoxWindow("保存成功!", "提示", BrisaNo.EmbButton.OK);
                            mess.ShowDialog();
                        });
                        StartMqttService(false);
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            BrisaNo.MessageBoxWindow mess = new BrisaNo.MessageBoxWindow("保存到本地失败!", "提示", BrisaNo.EmbButton.OK);
                            mess.ShowDialog();
                        });
                    }

                    // Runs after either local result, so the guide image and QR code follow
                    // Global.TaxpayerSeq; after a local failure that value is unchanged.
                    ChangeGuideImg();
                });
            }
            catch (Exception er)
            {
                LogHelper.ErrorLog("AddEnterInfoExecute Error:", er);
                BrisaNo.MessageBoxWindow mess = new BrisaNo.MessageBoxWindow("保存失败!", "错误", BrisaNo.EmbButton.OK);
                mess.ShowDialog();
            }
        }
        /// <summary>
        /// 删除单条发票信息
        /// </summary>
        /// <param name="info"></param>
        private void DelInvoiceInfoExecute(InvoiceInfo info)
        {
            try
            {
                BrisaNo.MessageBoxWindow messBox = new BrisaNo.MessageBoxWindow("确定要删除该信息吗？", "提示",
                    BrisaNo.EmbButton.YesNo);
                messBox.ShowDialog();
                // Confirmation dialogs in this class report the answer through the static
                // BrisaNo.EmbCommonValue.MessageBoxResult after ShowDialog returns; false means
                // the user declined.
                if (!BrisaNo.EmbCommonValue.MessageBoxResult)
                {
                    return;
                }
                // Deletes the one row, then reloads so the list matches the store.
                SqliteHelper.Instance.DeleteInvoiceInfo(info);
                LoadInvoiceInfo();
            }
            catch (Exception er)
            {
                LogHelper.ErrorLog("DelInvoiceInfoExecute Error:", er);
                BrisaNo.MessageBoxWindow mess = new BrisaNo.MessageBoxWindow("删除出错!", "错误", BrisaNo.EmbButton.OK);
                mess.ShowDialog();
            }
        }
        /// <summary>
        /// 删除勾选的发票信息
        /// </summary>
        private void DelCheckedInvoiceInfoExecute()
        {
            try
            {
                // Global.CheckedCount is the checked-row counter kept by the check commands.
                if (Global.CheckedCount < 1)
                {
                    BrisaNo.MessageBoxWindow mess = new BrisaNo.MessageBoxWindow("请选择信息!", "提示", BrisaNo.EmbButton.OK);
                    mess.ShowDialog();
                    return;
                }
                BrisaNo.MessageBoxWindow messBox = new BrisaNo.MessageBoxWindow("确定要删除已选中信息吗？", "提示",
                    BrisaNo.EmbButton.YesNo);
                messBox.ShowDialog();
                if (!BrisaNo.EmbCommonValue.MessageBoxResult)
                {
                    return;
                }
                // Only rows in the current, possibly search-filtered list are collected by
                // InvoiceKey, and they are deleted in one store call.
                List<string> checkedKeys = new List<string>();
                foreach (var item in ObcInvoiceinfo)
                {
                    if (item.IsChecked)
                    {
                        checkedKeys.Add(item.InvoiceInfo.InvoiceKey);
                    }
                }
                if (checkedKeys.Count > 0)
                {
                    SqliteHelper.Instance.DeleteCheckedInvoiceInfo(checkedKeys);
                    // The counter drops by the number of rows deleted, for example from 5 to 2
                    // when three ticked rows are removed.
                    Global.CheckedCount -= checkedKeys.Count;
                }
                LoadInvoiceInfo();

            }
            catch (Exception er)
            {
                LogHelper.ErrorLog("DelCheckedInvoiceInfoExecute Error:", er);
                BrisaNo.MessageBoxWindow mess = new BrisaNo.MessageBoxWindow("删除出错!", "错误", BrisaNo.EmbButton.OK);
                mess.ShowDialog();
            }
        }
        /// <summary>
        /// 删除全部InvoiceInfo
        /// </summary>
        private void DelAllInvoiceInfoExecute()
        {
            try
            {
                BrisaNo.MessageBoxWindow messBox = new BrisaNo.MessageBoxWindow("确定要删除全部信息吗？", "提示",
                    BrisaNo.EmbButton.YesNo);
                messBox.ShowDialog();
                if (!BrisaNo.EmbCommonValue.MessageBoxResult)
                {
                    return;
                }
                // SearchInfo is not passed, so the search filter plays no part in this delete.
                SqliteHelper.Instance.DeleteAllInvoiceInfo();
                LoadInvoiceInfo();
            }
            catch (Exception er)
            {
                LogHelper.ErrorLog("DelAllInvoiceInfoExecute Error:", er);
                BrisaNo.MessageBoxWindow mess = new BrisaNo.MessageBoxWindow("删除出错!", "错误", BrisaNo.EmbButton.OK);
                mess.ShowDialog();
            }
        }
        /// <summary>
        /// 删除已导入
        /// </summary>
        private void DelImportedInvoiceInfoExecute()
        {
            try
            {

                BrisaNo.MessageBoxWindow messBox = new BrisaNo.MessageBoxWindow("确定要删除已导入信息吗？", "提示",
                    BrisaNo.EmbButton.YesNo);
                messBox.ShowDialog();
                if (!BrisaNo.EmbCommonValue.MessageBoxResult)
                {
                    return;
                }
                // Which rows count as imported is decided by the store method; the list is
                // reloaded afterwards.
                SqliteHelper.Instance.DeleteImportedInvoiceInfo();
                LoadInvoiceInfo();
            }
            catch (Exception er)
            {
                LogHelper.ErrorLog("DelImportedInvoiceInfoExecute Error:", er);
                BrisaNo.MessageBoxWindow mess = new BrisaNo.MessageBoxWindow("删除出错!", "错误", BrisaNo.EmbButton.OK);
                mess.ShowDialog();
            }
        }
        /// <summary>
        /// 单条信息选中状态改变
        /// </summary>
        /// <param name="info"></param>
        private void CheckInvoiceInfoExecute(InvoiceInfo info)
        {
            // The key must already be in the dictionary (LoadInvoiceInfo adds every row it lists);
            // the indexer throws otherwise. Global.CheckedCount follows the number of checked rows, and
            // unchecking any row clears IsAllChecked.
            dictObcInvoiceinfoCheckStatus[info.InvoiceKey] = !dictObcInvoiceinfoCheckStatus[info.InvoiceKey];
            // Example: a row that starts unchecked with CheckedCount 2 becomes checked and the
            // count goes to 3. A second click unchecks it, returns the count to 2 and clears
            // IsAllChecked.
            if (dictObcInvoiceinfoCheckStatus[info.InvoiceKey])
            {
                Global.CheckedCount++;
            }
            else
            {
                IsAllChecked = false;
                Global.CheckedCount--;
            }
        }
        /// <summary>
        /// 绑定公司信息
        /// </summary>
        private void BindEnterInfoExecute()
        {
            // GetTaxInfo runs on a background task; the continuation treats a non-empty MsgData in
            // its Msg result as an error message.
            Task<Msg> bindEnterInfoTask = new Task<Msg>(() => DriveCheckHelper.GetTaxInfo());
            bindEnterInfoTask.Start();
            IsBusy = true;
            BusyContent = "正在读取中,请稍后!";
            bindEnterInfoTask.ContinueWith(t =>
            {
                IsBusy = false;
                // On an error the binding in Global is cleared and the message is shown. Code -100
                // offers a Yes/No choice, and Yes starts the file at Global.DriverName if it
                // exists.
                if (!string.IsNullOrEmpty(t.Result.MsgData))
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Global.TaxpayerSeq = "";
                        if (t.Result.Code == -100)
                        {
                            BrisaNo.MessageBoxWindow mes = new BrisaNo.MessageBoxWindow(t.Result.MsgData, "提示",
                             BrisaNo.EmbButton.YesNo);
                            mes.ShowDialog();
                            if (BrisaNo.EmbCommonValue.MessageBoxResult)
                            {
                                if (File.Exists(Global.DriverName))
                                {
                                    Process.Start(new ProcessStartInfo(Global.DriverName));
                                }
                            }
                        }
                        else
                        {
                            BrisaNo.MessageBoxWindow mes = new BrisaNo.MessageBoxWindow(t.Result.MsgData, "提示",
                            BrisaNo.EmbButton.OK);
                            mes.ShowDialog();
                            // Other errors also clear the form and the device globals, so the copy
                            // below then sets empty values.
                            ClearTextBox();
                        }
                    });
                }
                //清空已绑定的公司信息

                NewInfoTaxpayerSeq = "";
                // After any error handling, the form is refilled from the device values in Global
                // so GetEnterInfo can match them against saved companies. The snapshot and guide
                // image are then rebuilt.
                Global.TaxpayerSeq = "";
                //添加已绑定的公司信息
                NewInfoTaxDeviceNo = Global.TaxDeviceNo;
                NewInfoTaxpayerCode = Global.TaxpayerCode;
                NewInfoTaxpayerName = Global.TaxpayerName;

                // When a saved company matches, GetEnterInfo sets Global.TaxpayerSeq again, and
                // ChangeGuideImg reads it next.
                GetEnterInfo();
                SetNewEnterInfo();
                ChangeGuideImg();

            });
        }
        /// <summary>
        /// 生成二维码
        /// </summary>
        private void CreateQRCodeExecute()
        {
            // Four checks run in order, each with its own message: online, device bound, company
            // saved with a sequence, and DictSystemParam holding key 100101. Only after all four
            // pass is the QR code built.
            if (!Global.IsInitialize)
            {
                BrisaNo.MessageBoxWindow mess = new BrisaNo.MessageBoxWindow("离线中,请稍后重试!", "提示", BrisaNo.EmbButton.OK);
                mess.ShowDialog();
                return;
            }
            if (NewEnterInfo == null || string.IsNullOrEmpty(NewEnterInfo.TaxDeviceNo) || string.IsNullOrEmpty(NewEnterInfo.TaxpayerCode) || string.IsNullOrEmpty(NewEnterInfo.TaxpayerName))
            {
                BrisaNo.MessageBoxWindow mess = new BrisaNo.MessageBoxWindow("请先绑定税盘!", "提示", BrisaNo.EmbButton.OK);
                mess.ShowDialog();
                return;
            }
            if (string.IsNullOrEmpty(NewEnterInfo.TaxpayerSeq))
            {
                BrisaNo.MessageBoxWindow mess = new BrisaNo.MessageBoxWindow("请先保存企业信息!", "提示", BrisaNo.EmbButton.OK);
                mess.ShowDialog();
                return;
            }
            if (!Global.DictSystemParam.ContainsKey("100101"))
            {
                BrisaNo.MessageBoxWindow mess = new BrisaNo.MessageBoxWindow("未获取二维码格式!", "提示", BrisaNo.EmbButton.OK);
                mess.ShowDialog();
                return;
            }
            // The task is started and waited on at once, so the calling thread blocks until
            // CreateQRCode returns; an empty string counts as failure.
            Task<string> qrCodeChecked = new Task<string>(() => QRCodeHelper.CreateQRCode(NewEnterInfo));
            qrCodeChecked.Start();
            qrCodeChecked.Wait();
            if (string.IsNullOrEmpty(qrCodeChecked.Result))
            {
                LogHelper.WriteLog("CreateQRCodeExecute Failed");
                BrisaNo.MessageBoxWindow mess = new BrisaNo.MessageBoxWindow("生成二维码失败!", "提示", BrisaNo.EmbButton.OK);
                mess.ShowDialog();
                return;
            }
            //二维码窗口展示
            QrCodeWindow.Instance.SetImage();
            // QrCodeWindow is one shared instance. SetImage runs before Show so the window opens
            // with the new picture, and Activate brings it forward if it was already open.
            QrCodeWindow.Instance.Show();
            QrCodeWindow.Instance.Activate();
        }


        /// <summary>
        /// 导入符合条件的InvoiceInfo
        /// </summary>
        private void ImportInvoiceInfoExecute(InvoiceInfo info)
        {
            // SetSkpValue returns an empty string on success and error text otherwise. On error
            // the text is logged, the user is asked to open the invoicing screen and retry, and
            // the row is left unchanged.
            string result = KpHelper.SetSkpValue(info);
            if (!string.IsNullOrEmpty(result))
            {
                LogHelper.WriteLog(result);
                BrisaNo.MessageBoxWindow mess = new BrisaNo.MessageBoxWindow("请打开【增值税发票税控开票软件】开票界面后重试!", "提示", BrisaNo.EmbButton.OK);
                mess.ShowDialog();
                return;
            }
            // Only after a successful send is the row marked "已导入" (imported) and saved; the
            // reload then shows the re-import button for it.
            info.Status = "已导入";
            SqliteHelper.Instance.UpdateInvoiceInfo(info);
            LoadInvoiceInfo();
        }
        private void ReImportInvoiceInfoExecute(InvoiceInfo info)
        {
            // Sends the row again without changing its stored status or reloading the list.
            string result = KpHelper.SetSkpValue(info);
            if (!string.IsNullOrEmpty(result))
            {
                LogHelper.WriteLog(result);
                BrisaNo.MessageBoxWindow mess = new BrisaNo.MessageBoxWindow("请打开【增值税发票税控开票软件】开票界面后重试!", "提示", BrisaNo.EmbButton.OK);
                mess.ShowDialog();
            }
        }

        /// <summary>
        /// 发票信息 全选改变
        /// </summary>
        private void CheckAllInvoiceInfoExecute()
        {

            // Copies IsAllChecked to every listed row and to its dictionary entry. With an empty
            // list, Global.CheckedCount is left unchanged.
            foreach (var item in ObcInvoiceinfo)
            {
                // Each row takes the select-all value, and so does its dictionary entry.
                item.IsChecked = IsAllChecked;
                dictObcInvoiceinfoCheckStatus[item.InvoiceInfo.InvoiceKey] = IsAllChecked;
                if (IsAllChecked)
                {
                    // Example: with 4 listed rows and IsAllChecked true the counter ends at 4;
                    // with false it ends at 0. Rows hidden by a search filter keep their
                    // dictionary state.
                    Global.CheckedCount = ObcInvoiceinfo.Count;
                }
                else
                {
                    Global.CheckedCount = 0;
                }
            }
        }
        /// <summary>
        /// 启动订阅服务
        /// </summary>
        /// <returns></returns>
        bool StartMqttService(bool isAutoReconnect)
        {
            // Returns true only when the subscribe client is connected and the subscription was
            // sent; every other path returns false. Passing true for isAutoReconnect suppresses
            // all dialogs, which is how the reconnect loop calls it.
            bool isConnected = false;
            if (!Global.IsInitialize)
            {
                return isConnected;
            }

            // Without a bound company there is no topic to subscribe to.
            if (string.IsNullOrEmpty(Global.TaxpayerSeq))
            {
                if (!isAutoReconnect)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        BrisaNo.MessageBoxWindow mess = new BrisaNo.MessageBoxWindow("未绑定税控盘", "提示", BrisaNo.EmbButton.OK);
                        mess.ShowDialog();
                    });
                }
                return isConnected;
            }
            // DictSystemParam must hold non-empty entries 100201 and 100202 before a connection is
            // tried.
            if (Global.DictSystemParam == null || !Global.DictSystemParam.ContainsKey("100201") || string.IsNullOrEmpty(Global.DictSystemParam["100201"]) || !Global.DictSystemParam.ContainsKey("100202") || string.IsNullOrEmpty(Global.DictSystemParam["100202"]))
            {
                if (!isAutoReconnect)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        BrisaNo.MessageBoxWindow mess = new BrisaNo.MessageBoxWindow("未获取消息服务器地址,请稍后重试!", "提示", BrisaNo.EmbButton.OK);
                        mess.ShowDialog();
                    });
                }
                return isConnected;
            }
            if (!MqttClientService.CreateInstance().Connect())
            {
                if (!isAutoReconnect)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        BrisaNo.MessageBoxWindow mess = new BrisaNo.MessageBoxWindow("无法连接服务器,是否重新连接服务器?", "提示",
                            "重连", "退出");
                        mess.ShowDialog();
                        // "Reconnect" starts a new attempt from inside the dialog; this call still
                        // returns false. "Exit" ends the application through Global.EndJalsaria.
                        if (BrisaNo.EmbCommonValue.MessageBoxResult)
                        {
                            // Clearing the shared instance makes CreateInstance build a fresh
                            // client for the new attempt.
                            MqttClientService.CreateInstance().SetInstanceNull();
                            StartMqttService(false);
                        }
                        else
                        {
                            Global.EndJalsaria();
                        }
                    });
                }

            }
            else
            {
                // Connect can succeed while SubscribeClient is null or not connected; that case
                // returns false with no message.
                if (MqttClientService.CreateInstance().SubscribeClient != null && MqttClientService.CreateInstance().SubscribeClient.IsConnected)
                {
                    // Each handler is removed before it is added, so repeated calls after
                    // reconnects or re-saves leave one handler per event on the same client.
                    MqttClientService.CreateInstance().SubscribeClient.MqttMsgPublished -= SubscribeClient_MqttMsgPublished;
                    MqttClientService.CreateInstance().SubscribeClient.MqttMsgPublished += SubscribeClient_MqttMsgPublished;

                    MqttClientService.CreateInstance().SubscribeClient.MqttMsgPublishReceived -= SubscribeClient_MqttMsgPublishReceived;
                    MqttClientService.CreateInstance().SubscribeClient.MqttMsgPublishReceived += SubscribeClient_MqttMsgPublishReceived;

                    MqttClientService.CreateInstance().SubscribeClient.MqttMsgSubscribed -= SubscribeClient_MqttMsgSubscribed;
                    MqttClientService.CreateInstance().SubscribeClient.MqttMsgSubscribed += SubscribeClient_MqttMsgSubscribed;

                    MqttClientService.CreateInstance().SubscribeClient.MqttMsgUnsubscribed -= SubscribeClient_MqttMsgUnsubscribed;
                    MqttClientService.CreateInstance().SubscribeClient.MqttMsgUnsubscribed += SubscribeClient_MqttMsgUnsubscribed;

                    MqttClientService.CreateInstance().SubscribeClient.ConnectionClosed -= SubscribeClient_ConnectionClosed;
                    MqttClientService.CreateInstance().SubscribeClient.ConnectionClosed += SubscribeClient_ConnectionClosed;

                    if (!string.IsNullOrEmpty(Global.TaxpayerSeq))
                    {
                        // Global.TopicId holds the topic currently subscribed. Example: TopicId
                        // "A" with TaxpayerSeq "B" unsubscribes "A", subscribes "B" at QoS 1 (at
                        // least once) and stores "B". When TopicId is empty, as after a closed
                        // connection, nothing is unsubscribed.
                        if (Global.TopicId != Global.TaxpayerSeq && !string.IsNullOrEmpty(Global.TopicId))
                        {
                            MqttClientService.CreateInstance().SubscribeClient.Unsubscribe(new string[] { Global.TopicId });
                        }
                        //消息订阅
                        MqttClientService.CreateInstance().SubscribeClient.Subscribe(new string[] { Global.TaxpayerSeq }, new byte[] { uPLibrary.Networking.M2Mqtt.Protocol.MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE });
                        Global.TopicId = Global.TaxpayerSeq;
                    }
                    isConnected = true;
                }
            }
            return isConnected;

        }

        /// <summary>
        /// Runs on a background thread and keeps retrying until a connection succeeds, with no
        /// retry limit.
        /// </summary>
        void ReconnectMqtt()
        {
            try
            {
                ObriRel.LogHelper.WriteLog(" MQTT Reconnect!");
                while (true)
                {
                    // Timing: while Global.GetInternetStatus is false the loop checks every 3 s.
                    // Once online, a failed attempt waits 3 s plus 3 s, so attempts are about 6 s
                    // apart.
                    if (Global.GetInternetStatus())
                    {
                        // Each attempt uses a fresh client, and StartMqttService(true) shows no
                        // dialogs.
                        MqttClientService.CreateInstance().SetInstanceNull();
                        if (StartMqttService(true))
                        {
                            ObriRel.LogHelper.WriteLog(" MQTT Reconnect Success!");
                            break;
                        }
                        Thread.Sleep(3000);
                    }
                    Thread.Sleep(3000);
                }
            }
            catch (Exception er)
            {
                // An exception ends the loop; it is logged and no further attempt is made from
                // here.
                LogHelper.ErrorLog(" MQTT Reconnect Error!", er);
            }
        }
        void SubscribeClient_ConnectionClosed(object sender, EventArgs e)
        {
            // The subscription ended with the connection, so the topic is cleared and the next
            // StartMqttService does not try to unsubscribe it on the new client.
            Global.TopicId = "";
            Application.Current.Dispatcher.Invoke(() =>
            {
                //被动断开 重新连接
                if (!Global.MqttDisconnect)
                {
                    // Global.MqttDisconnect false means the close was not requested, so
                    // ReconnectMqtt is started on a background thread, which does not keep the
                    // process alive.
                    new Thread(ReconnectMqtt) { IsBackground = true, Name = "thd" }.Start();
                }

            });
        }
        /// <summary>
        /// The unsubscribed, subscribed and published handlers only write a log line.
        /// </summary>
        void SubscribeClient_MqttMsgUnsubscribed(object sender, uPLibrary.Networking.M2Mqtt.Messages.MqttMsgUnsubscribedEventArgs e)
        {
            ObriRel.LogHelper.WriteLog(" MQTT Unsubscribed!");
        }

        void SubscribeClient_MqttMsgSubscribed(object sender, uPLibrary.Networking.M2Mqtt.Messages.MqttMsgSubscribedEventArgs e)
        {
            ObriRel.LogHelper.WriteLog(" MQTT Subscribed!");
        }

        void SubscribeClient_MqttMsgPublishReceived(object sender, uPLibrary.Networking.M2Mqtt.Messages.MqttMsgPublishEventArgs e)
        {
            ObriRel.LogHelper.WriteLog(" MQTT PublishReceived!");
            try
            {
                // lock(this) lets one delivery be handled at a time. The work runs on the UI
                // thread through Dispatcher.Invoke, and an exception inside it, such as bad JSON
                // or an unparsable date, comes back through Invoke to the catch below.
                lock (this)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // The payload is decoded as UTF-8 and logged in full before parsing.
                        string result = Encoding.UTF8.GetString(e.Message);
                        LogHelper.WriteLog(" MQTT PublishReceived Msg:" + result);
                        MqttInfo mq = JsonConvert.DeserializeObject<MqttInfo>(result);
                        if (mq != null && mq.Para != null)
                        {
                            // A message with no creation time is dropped without a log line.
                            if (string.IsNullOrEmpty(mq.Para.CreateDateTime))
                            {
                                return;
                            }
                            int span;
                            // The age check runs only when DictSystemParam["100203"] parses as a
                            // positive integer, read as minutes. The age is local now, shifted
                            // back by Global.TimeSpanDiff, minus CreateDateTime. Example: a limit
                            // of 5 and an adjusted now of 10:07:00 against 10:00:00 gives 420 s,
                            // which is above 300 s, so the message is dropped.
                            if (Global.DictSystemParam.ContainsKey("100203") && !string.IsNullOrEmpty(Global.DictSystemParam["100203"]) && int.TryParse(Global.DictSystemParam["100203"], out span) && span > 0)
                            {
                                TimeSpan ts = (DateTime.Now.AddSeconds(-Global.TimeSpanDiff.TotalSeconds)) - Convert.ToDateTime(mq.Para.CreateDateTime);
                                if (ts.TotalSeconds > span * 60)
                                {
                                    ObriRel.LogHelper.WriteLog(" MQTT OverTime Msg:" + result);
                                    return;
                                }
                            }
                            // A row needs both InvoiceKey and TaxpayerName. Global.FilterNull is
                            // then applied to it by reference, and the row is added and the list
                            // reloaded only when IsExistInvoiceInfo returns false, so repeated
                            // deliveries do not add a second row.
                            InvoiceInfo info = mq.Para.ToInvoiceInfo();
                            if (string.IsNullOrEmpty(info.InvoiceKey) || string.IsNullOrEmpty(info.TaxpayerName))
                            {
                                return;
                            }
                            Global.FilterNull(ref info);
                            if (!SqliteHelper.Instance.IsExistInvoiceInfo(info))
                            {
                                SqliteHelper.Instance.AddInvoiceInfo(info);
                                LoadInvoiceInfo();
                            }
                        }
                        else
                        {
                            LogHelper.WriteLog(" MQTT Unknown Msg：" + result);
                        }
                    });
                }
            }
            catch (Exception er)
            {
                LogHelper.ErrorLog(" MQTT PublishReceived Error!", er);
            }

        }

        void SubscribeClient_MqttMsgPublished(object sender, uPLibrary.Networking.M2Mqtt.Messages.MqttMsgPublishedEventArgs e)
        {
            ObriRel.LogHelper.WriteLog("SubscribeClient_MqttMsgPublished");
        }
        #region 辅助方法

        /// <summary>
        /// 文本框检测
        /// </summary>
        /// <returns></returns>
        private string CheckTextBox()
        {
            // Checks run in order and the first failure returns its message. The three device
            // fields must be non-empty; telephone, bank account, mobile and email are checked only
            // when filled in. An empty result means valid.
            string message = string.IsNullOrEmpty(NewInfoTaxpayerCode) ||
                           string.IsNullOrEmpty(NewInfoTaxDeviceNo) ||
                           string.IsNullOrEmpty(NewInfoTaxpayerName) ? "请先绑定税盘!" : "";

            if (!string.IsNullOrEmpty(message))
            {
                return message;
            }
            if (!string.IsNullOrEmpty(NewInfoTelephone) && !IsTelPhone(NewInfoTelephone))
            {
                return "联系电话输入错误";
            }
            if (!string.IsNullOrEmpty(NewInfoBankAccount) && !IsNumber(NewInfoBankAccount))
            {
                return "银行账号输入错误";
            }
            if (!string.IsNullOrEmpty(NewInfoPhone) && !IsPhone(NewInfoPhone))
            {
                return "手机号码输入错误";
            }
            if (!string.IsNullOrEmpty(NewInfoMailAddress) && !IsEmail(NewInfoMailAddress))
            {
                return "邮箱地址输入错误";
            }
            return message;
        }

        /// <summary>
        /// 正则 检测是否为邮箱
        /// </summary>
        /// <param name="email"></param>
        /// <returns></returns>
        private bool IsEmail(string email)
        {
            return Regex.IsMatch(email, @"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$");
        }
        /// <summary>
        /// 正则 检测是否为手机号
        /// </summary>
        /// <param name="phone"></param>
        /// <returns></returns>
        private bool IsPhone(string phone)
        {
            // Eleven digits starting with 13 to 19. Example: 17012345678 passes and
            // 12012345678 fails.
            return Regex.IsMatch(phone, @"^1[3-9][0-9]{9}$");
        }
        private bool IsTelPhone(string phone)
        {
            // An optional 3 or 4 digit prefix with an optional hyphen, then 7 or 8 digits.
            // Examples: 010-12345678 and 0101234567 pass; 123456 fails.
            return Regex.IsMatch(phone, @"^(\d{3,4}-?)?\d{7,8}$");
        }
        /// <summary>
        /// 检测是否为数字
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        public bool IsNumber(string number)
        {
            // Digits only. The pattern also matches an empty string, but CheckTextBox calls it
            // only for non-empty input; "6222 0000" fails because of the space.
            return Regex.IsMatch(number, @"^[0-9]*$");
        }
        /// <summary>
        /// 获取当前导入公司信息
        /// </summary>
        private void GetEnterInfo()
        {
            try
            {
                // Reset before the search, so when no saved company matches, the sequence and
                // Global.TaxpayerSeq end up empty.
                NewInfoTaxpayerSeq = "";
                foreach (var item in ObcEnterinfo)
                {
                    // Only the first saved company matching all three device fields is used. Its
                    // contact fields are copied into the form and a snapshot is built.
                    if (item.EnterInfo.TaxpayerCode == NewInfoTaxpayerCode && item.EnterInfo.TaxpayerName == NewInfoTaxpayerName && item.EnterInfo.TaxDeviceNo == NewInfoTaxDeviceNo)
                    {
                        NewInfoTaxpayerSeq = item.EnterInfo.TaxpayerSeq;
                        NewInfoAddress = item.EnterInfo.Address;
                        NewInfoTelephone = item.EnterInfo.Telephone;
                        NewInfoMailAddress = item.EnterInfo.MailAddress;
                        NewInfoPhone = item.EnterInfo.Phone;
                        NewInfoBank = item.EnterInfo.Bank;
                        NewInfoBankAccount = item.EnterInfo.BankAccount;
                        SetNewEnterInfo();
                        break;
                    }
                }
                //对Global.TaxpayerSeq赋值 用于导入 
                Global.TaxpayerSeq = NewInfoTaxpayerSeq;

                // Online and matched starts MQTT. Online and unmatched, with all three device
                // fields read and at least one saved company, asks whether to save. With no saved
                // companies the prompt is skipped, and offline nothing further happens.
                if (Global.IsInitialize)
                {
                    if (!string.IsNullOrEmpty(Global.TaxpayerSeq))
                    {
                        StartMqttService(false);
                    }
                    else
                    {
                        //出现未保存税盘
                        if (!string.IsNullOrEmpty(NewInfoTaxpayerCode) && !string.IsNullOrEmpty(NewInfoTaxpayerName) && !string.IsNullOrEmpty(NewInfoTaxDeviceNo) && ObcEnterinfo.Count > 0)
                        {
                            // Answering yes saves the new device's company through AddEnterInfoExecute.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                BrisaNo.MessageBoxWindow mess = new BrisaNo.MessageBoxWindow("检测到新税盘,是否保存!", "提示", BrisaNo.EmbButton.YesNo);
                                mess.ShowDialog();
                                if (BrisaNo.EmbCommonValue.MessageBoxResult)
                                {
                                    AddEnterInfoExecute();
                                }
                            });

                        }
                    }
                }

            }
            catch (Exception er)
            {
                LogHelper.ErrorLog("GetEnterInfo Error:", er);
            }
        }

        /// <summary>
        /// 读取本地企业数据
        /// </summary>
        private void LoadEnterInfo()
        {
            try
            {
                // Each call replaces the collection, raising PropertyChanged so bindings pick up
                // the new one; rows are added one at a time on the UI thread. A null table leaves
                // the list empty. A missing column throws and is logged, keeping the rows added so
                // far.
                ObcEnterinfo = new ObservableCollection<EnterInfoViewModel>();
                var data = SqliteHelper.Instance.GetEnterInfo();
                if (data != null)
                {
                    for (int i = 0; i < data.Rows.Count; i++)
                    {
                        var info = new EnterInfoViewModel
                        {
                            EnterInfo = new EnterInfo
                            {
                                Address = data.Rows[i]["Address"].ToString(),
                                TaxpayerCode = data.Rows[i]["TaxpayerCode"].ToString(),
                                TaxDeviceNo = data.Rows[i]["TaxDeviceNo"].ToString(),
                                TaxpayerName = data.Rows[i]["TaxpayerName"].ToString(),
                                Telephone = data.Rows[i]["Telephone"].ToString(),
                                MailAddress = data.Rows[i]["MailAddress"].ToString(),
                                Phone = data.Rows[i]["Phone"].ToString(),
                                Bank = data.Rows[i]["Bank"].ToString(),
                                BankAccount = data.Rows[i]["BankAccount"].ToString(),
                                TaxpayerSeq = data.Rows[i]["TaxpayerSeq"].ToString(),
                                STATUS = data.Rows[i]["STATUS"].ToString(),
                                UpdateDate = data.Rows[i]["UpdateDate"].ToString()

                            }
                        };
                        Application.Current.Dispatcher.Invoke(delegate
                        {
                            ObcEnterinfo.Add(info);
                        });
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.ErrorLog("LoadEnterInfo Error:", e);
            }
        }
        /// <summary>
        /// 读取本地发票数据
        /// </summary>
        public void LoadInvoiceInfo()
        {
            try
            {
                // Same pattern as LoadEnterInfo: a new collection each call, filled on the UI
                // thread from the rows matching SearchInfo.
                ObcInvoiceinfo = new ObservableCollection<InvoiceInfoViewModel>();
                DataTable data;
                if (!string.IsNullOrEmpty(SearchInfo))
                {
                    data = SqliteHelper.Instance.GetInvoiceInfo(SearchInfo);
                }
                else
                {
                    data = SqliteHelper.Instance.GetInvoiceInfo();
                }
                if (data != null)
                {
                    for (int i = 0; i < data.Rows.Count; i++)
                    {
                        var info = new InvoiceInfoViewModel
                        {
                            InvoiceInfo = new InvoiceInfo
                            {
                                InvoiceKey = data.Rows[i]["InvoiceKey"].ToString(),
                                TaxpayerName = data.Rows[i]["TaxpayerName"].ToString(),
                                TaxpayerCode = data.Rows[i]["TaxpayerCode"].ToString(),
                                Telephone = data.Rows[i]["Telephone"].ToString(),
                                Address = data.Rows[i]["Address"].ToString(),
                                Bank = data.Rows[i]["Bank"].ToString(),
                                BankAccount = data.Rows[i]["BankAccount"].ToString(),
                                Phone = data.Rows[i]["Phone"].ToString(),
                                MailAddress = data.Rows[i]["MailAddress"].ToString(),
                                Status = data.Rows[i]["STATUS"].ToString(),
                                UpdateDate = data.Rows[i]["UpdateDate"].ToString()
                            }
                        };
                        // Example: with InvoiceNameDisplayLength 10 and a 12-character name, the
                        // first 9 characters plus "..." are shown; names of 10 characters or fewer
                        // stay whole.
                        info.DisplayName = info.InvoiceInfo.TaxpayerName.Length > Global.InvoiceNameDisplayLength ? info.InvoiceInfo.TaxpayerName.Substring(0, Global.InvoiceNameDisplayLength - 1) + "..." : info.InvoiceInfo.TaxpayerName;
                        // Only non-empty fields appear, one labelled line each, separated by CRLF.
                        info.DisplayDetail = (string.IsNullOrEmpty(info.InvoiceInfo.TaxpayerName) ? "" : "企业名称:" + info.InvoiceInfo.TaxpayerName)
                            + (string.IsNullOrEmpty(info.InvoiceInfo.TaxpayerCode) ? "" : "\r\n企业税号:" + info.InvoiceInfo.TaxpayerCode)
                            + (string.IsNullOrEmpty(info.InvoiceInfo.Telephone) ? "" : "\r\n联系电话:" + info.InvoiceInfo.Telephone)
                            + (string.IsNullOrEmpty(info.InvoiceInfo.Address) ? "" : "\r\n经营地址:" + info.InvoiceInfo.Address)
                            + (string.IsNullOrEmpty(info.InvoiceInfo.Bank) ? "" : "\r\n开户银行:" + info.InvoiceInfo.Bank)
                            + (string.IsNullOrEmpty(info.InvoiceInfo.BankAccount) ? "" : "\r\n银行账号:" + info.InvoiceInfo.BankAccount)
                            + (string.IsNullOrEmpty(info.InvoiceInfo.Phone) ? "" : "\r\n手机号码:" + info.InvoiceInfo.Phone)
                            + (string.IsNullOrEmpty(info.InvoiceInfo.MailAddress) ? "" : "\r\n邮箱地址:" + info.InvoiceInfo.MailAddress);
                        // Known keys keep their earlier check state. A new key starts unchecked
                        // and clears IsAllChecked, since the list now holds an unticked row.
                        info.IsChecked = dictObcInvoiceinfoCheckStatus.ContainsKey(data.Rows[i]["InvoiceKey"].ToString()) ? dictObcInvoiceinfoCheckStatus[data.Rows[i]["InvoiceKey"].ToString()] : false;
                        if (!dictObcInvoiceinfoCheckStatus.ContainsKey(data.Rows[i]["InvoiceKey"].ToString()))
                        {
                            dictObcInvoiceinfoCheckStatus.Add(data.Rows[i]["InvoiceKey"].ToString(), false);
                            IsAllChecked = false;
                        }
                        // Status "已导入" shows "重新导入" (re-import) and the re-import button; any
                        // other status shows the import button. Exactly one of the two buttons is
                        // visible.
                        info.BtnContent = info.InvoiceInfo.Status == "已导入" ? "重新导入" : "导入";
                        info.ReimportVisibility = info.InvoiceInfo.Status == "已导入" ? Visibility.Visible : Visibility.Hidden;
                        info.ImportVisibility = info.ReimportVisibility == Visibility.Hidden ? Visibility.Visible : Visibility.Hidden;
                        Application.Current.Dispatcher.Invoke(delegate
                        {
                            ObcInvoiceinfo.Add(info);
                        });
                    }
                }
                // An empty list cannot be all checked, so select-all is cleared.
                if (ObcInvoiceinfo.Count == 0)
                {
                    IsAllChecked = false;
                }
            }
            catch (Exception e)
            {
                LogHelper.ErrorLog("LoadInvoiceInfo Error:", e);
            }
        }
        #endregion
        #endregion

    }
}
