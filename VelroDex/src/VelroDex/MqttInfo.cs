/*
 * Defines serializable message payloads. MqttInfo wraps an entity identifier, a ParaInfo block of
 * communication parameters and a body string. ParaInfo carries taxpayer contact details, an
 * invoice key and a creation time. ToInvoiceInfo copies these into a new InvoiceInfo marked as not
 * yet imported.
 */
using System;

namespace VelroDex
{
    [Serializable]
    public class MqttInfo
    {
        /// <summary>
        /// 实体标识
        /// </summary>
        public string BeanID { get; set; }

        /// <summary>
        /// 通讯参数
        /// </summary>
        public ParaInfo Para { get; set; }

        /// <summary>
        /// 请求响应报文正文
        /// </summary>
        public string Data { get; set; }
    }


    [Serializable]
    public class ParaInfo
    {
        /// <summary>
        /// 源用户
        /// </summary>
        public string SourceUserID { get; set; }

        /// <summary>
        /// Must parse as a date and time, because ToInvoiceInfo passes it to Convert.ToDateTime,
        /// which throws FormatException on unparseable text; a null value yields DateTime.MinValue.
        /// </summary>
        public string CreateDateTime { get; set; }

        public string InvoiceKey { get; set; }

        /// <summary>
        /// 企业名称
        /// </summary>
        public string TaxpayerName { get; set; }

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
        public string Bank { get; set; }

        /// <summary>
        /// 企业开户银行账号
        /// </summary>
        public string BankAccount { get; set; }

        /// <summary>
        /// 联系人电话
        /// </summary>
        public string Phone { get; set; }

        /// <summary>
        /// 联系人电子邮箱
        /// </summary>
        public string MailAddress { get; set; }
        
        /// <summary>
        /// 转换成InvoiceInfo
        /// </summary>
        /// <returns></returns>
        public InvoiceInfo ToInvoiceInfo()
        {
            // Copies the contact fields one to one, and UpdateDate is CreateDateTime parsed with
            // the current culture and rewritten in the fixed 24-hour yyyy-MM-dd HH:mm:ss pattern.
            var invoice = new InvoiceInfo()
            {
                InvoiceKey = InvoiceKey,
                TaxpayerName = TaxpayerName,
                TaxpayerCode = TaxpayerCode,
                Address = Address,
                Telephone = Telephone,
                Bank = Bank,
                BankAccount = BankAccount,
                Phone = Phone,
                MailAddress = MailAddress,
                UpdateDate = Convert.ToDateTime(CreateDateTime).ToString("yyyy-MM-dd HH:mm:ss")
            };

            // Each converted invoice starts in the 未导入 (not imported) status, and SourceUserID is
            // not carried over.
            invoice.Status = "未导入";

            return invoice;
        }
    }
}
