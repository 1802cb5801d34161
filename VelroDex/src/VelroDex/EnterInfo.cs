using Microsoft.Practices.Prism.ViewModel;

namespace VelroDex
{
    /// <summary>
    /// Company billing details. Auto-properties raise no change notifications despite the
    /// NotificationObject base, so bound views will not refresh on assignment.
    /// </summary>
    public class EnterInfo : NotificationObject
    {

        /// <summary>
        /// 企业识别号
        /// </summary>
        public string TaxpayerCode { get; set; }

        /// <summary>
        /// 税控开票终端发票代码
        /// </summary>
        public string TaxDeviceNo { get; set; } 

        /// <summary>
        /// 企业名称
        /// </summary>
        public string TaxpayerName {get;set;}

        /// <summary>
        ///客户端代码
        /// </summary>
        public string TaxpayerSeq{get;set;}

        /// <summary>
        ///企业地址
        /// </summary>
        public string Address {get;set;}

        /// <summary>
        /// 电话
        /// </summary>
        public string Telephone {get;set;}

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
        /// Kept apart from the Chinese-documented fields; the shown code never sets or reads it.
        /// </summary>
        public string STATUS { get; set; }

        /// <summary>
        /// Held as text, not DateTime, so any format here is set by whoever fills it.
        /// </summary>
        public string UpdateDate { get; set; } 

    }
}
