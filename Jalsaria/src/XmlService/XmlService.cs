using System;
using System.Collections.Generic;
using System.Xml;
using Jalsaria.LanlerioWebService;
using ObriRel;
using VelroDex;

namespace Jalsaria.XmlService
{
    /// <summary>
    /// Sends XmlBuilder's requests to the invoice platform's web service and reads its replies:
    /// root/head/returnCode ("0000" success) and returnMessage, and the payload inside
    /// body/content's CDATA. Each method returns whether the server answered with success.
    /// </summary>
    public class XmlService
    {
        private static readonly XmlService instance = new XmlService();

        public static XmlService Instance
        {
            get { return instance; }
        }

        private XmlService()
        { }

        /// <summary>
        /// The payload of a success reply, or null. message is the server's returnMessage, or
        /// empty when the server could not be reached.
        /// </summary>
        private XmlElement Send(string request, string business, out string message)
        {
            message = "";
            try
            {
                string reply;
                using (LanlerioService service = new LanlerioService())
                {
                    reply = service.service(request);
                }
                XmlDocument document = new XmlDocument();
                document.LoadXml(reply);
                message = document.SelectSingleNode("/root/head/returnMessage")?.InnerText ?? "";
                if (document.SelectSingleNode("/root/head/returnCode")?.InnerText != "0000")
                {
                    LogHelper.ErrorLog(business + " Failed:" + message, null);
                    return null;
                }
                XmlDocument content = new XmlDocument();
                content.LoadXml(document.SelectSingleNode("/root/body/content").InnerText);
                return content.DocumentElement;
            }
            catch (Exception e)
            {
                LogHelper.ErrorLog(business + " Error:", e);
                return null;
            }
        }

        private static string Text(XmlElement element, string name)
        {
            return element[name]?.InnerText ?? "";
        }

        /// <summary>Global.TimeSpanDiff becomes local time less the server's.</summary>
        public bool GetResponseForGetSysTimeRequest(string request)
        {
            XmlElement response = Send(request, "GetSysTime", out string message);
            if (response == null)
            {
                return false;
            }
            Global.TimeSpanDiff = DateTime.Now - Convert.ToDateTime(Text(response, "SysTime"));
            return true;
        }

        /// <summary>Fills Global.DictSystemParam with the server's parameters.</summary>
        public bool GetResponseForGetSysParameterRequest(string request)
        {
            XmlElement response = Send(request, "GetSysParameter", out string message);
            if (response == null)
            {
                return false;
            }
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            foreach (XmlElement setting in response.GetElementsByTagName("SysSetting"))
            {
                parameters[Text(setting, "Key")] = Text(setting, "Value");
            }
            Global.DictSystemParam = parameters;
            return true;
        }

        /// <summary>
        /// seq is the company's TaxpayerSeq; when the server refuses, its message; when it can't
        /// be reached, empty.
        /// </summary>
        public bool GetResponseSeqForTaxpayerInfoSaveRequest(string request, out string seq, out string updateTime)
        {
            XmlElement response = Send(request, "TaxpayerInfoSave", out seq);
            updateTime = "";
            if (response == null)
            {
                return false;
            }
            seq = Text(response, "TaxpayerSeq");
            updateTime = Text(response, "UpdateDate");
            return true;
        }

        /// <summary>The scanned buyer, with Address and Bank still in Base64.</summary>
        public bool GetResponseForUploadQRCODERequest(string request, out InvoiceInfo invoiceInfo)
        {
            invoiceInfo = null;
            XmlElement response = Send(request, "UploadQRCODE", out string message);
            if (response == null)
            {
                return false;
            }
            invoiceInfo = new InvoiceInfo
            {
                InvoiceKey = Text(response, "InvoiceKey"),
                TaxpayerName = Text(response, "TaxpayerName"),
                TaxpayerCode = Text(response, "TaxpayerCode"),
                Address = Text(response, "Address"),
                Telephone = Text(response, "Telephone"),
                Bank = Text(response, "Bank"),
                BankAccount = Text(response, "BankAccount"),
                Phone = Text(response, "Phone"),
                MailAddress = Text(response, "MailAddress"),
                Status = "未导入",
                UpdateDate = Text(response, "UpdateDate")
            };
            return true;
        }

        public bool GetResponseForUploadVersionRequest(string request)
        {
            return Send(request, "UploadVersion", out string message) != null;
        }
    }
}
