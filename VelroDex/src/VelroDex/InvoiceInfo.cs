using System;
using Microsoft.Practices.Prism.ViewModel;

namespace VelroDex
{
    /// <summary>
    /// Serializable so it can be stored or sent as a whole. Like EnterInfo, its auto-properties
    /// raise no change notifications.
    /// </summary>
    [Serializable]
    public class InvoiceInfo : NotificationObject
    {
        /// <summary>
        /// 编制识别号
        /// </summary>
        public string InvoiceKey { get; set; }

        /// <summary>
        /// 企业名称
        /// </summary>
        public string TaxpayerName {get;set;}

        /// <summary>
        /// 企业识别号
        /// </summary>
        public string TaxpayerCode { get; set; }

        /// <summary>
        ///企业地址
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// 电话
        /// </summary>
        public string Telephone { get; set; }

        /// <summary>
        /// 企业开户银行
        /// </summary>
        public string Bank {get;set;}

        /// <summary>
        /// 企业开户银行账号
        /// </summary>
        public string BankAccount {get;set;}

        /// <summary>
        /// 联系人电话
        /// </summary>
        public string Phone {get;set;}

        /// <summary>
        /// 联系人电子邮箱
        /// </summary>
        public string MailAddress {get;set;}

        /// <summary>
        /// 状态
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// 更新日期
        /// </summary>
        public string UpdateDate { get; set; }

    }
}
