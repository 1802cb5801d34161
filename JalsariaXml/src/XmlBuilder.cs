/*
 * Builds XML request envelopes as strings for a fixed set of named business operations. Each
 * public method either uses a fixed inner payload or builds one from its arguments, then hands it
 * to RequestXml. RequestXml wraps the payload in a root element with a head and a body, adding a
 * new session id and the current local time. All markup is concatenated by hand, and argument
 * values are appended as given, without escaping. Callers reach one shared object through
 * Instance, and its DatetimeFormat field is read by every envelope it builds.
 */
using VelroDex;
using System;

using System.Text;

namespace Jalsaria.Xml
{
    public class XmlBuilder
    {
        /// <summary>
        /// Stays null until Instance is first read; from then on it holds the one shared builder.
        /// </summary>
        private static XmlBuilder instance = null;

        /// <summary>
        /// Creates the builder on the first read and returns that same object on every later read.
        /// </summary>
        public static XmlBuilder Instance 
        {
            get 
            {
                if (instance == null) 
                {
                    instance = new XmlBuilder();
                }
                return instance;
            }
        }

        /// <summary>
        /// Public and mutable, so a new value changes the requestTime of every envelope built
        /// afterwards. The default pattern gives a 19-character, 24-hour stamp with date and time
        /// separated by a space.
        /// </summary>
        public string DatetimeFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// Private, so the only way to get a builder is through Instance.
        /// </summary>
        private XmlBuilder()
        { }

        /// <summary>
        /// The business name goes into head/business and desc into body/dataDesc/digesData. The
        /// content is placed inside a CDATA section, so the inner payload is carried as text rather
        /// than parsed as child elements of the envelope.
        /// </summary>
        private string RequestXml(string business, string content, string desc)
        {
            // The "N" format gives 32 hex digits with no hyphens, and a new value is made on each
            // call, so no two envelopes share a sessionId.
            string sessionId = System.Guid.NewGuid().ToString("N");

            StringBuilder sb = new StringBuilder();

            sb.Append(@"<?xml version = ""1.0"" encoding = ""UTF-8"" ?>");

            sb.Append(@"<root>");

            sb.Append(@"<head>");
            sb.Append(@"<sessionId>");
            sb.Append(sessionId);
            sb.Append(@"</sessionId>");
            sb.Append(@"<business>");
            sb.Append(business);
            sb.Append(@"</business>");
            sb.Append(@"<requestTime>");
            // Uses local time, not UTC, formatted with the current value of DatetimeFormat.
            sb.Append(DateTime.Now.ToString(DatetimeFormat));
            sb.Append(@"</requestTime>");
            sb.Append(@"<version>");
            sb.Append(@"1.0");
            sb.Append(@"</version>");
            sb.Append(@"</head>");

            sb.Append(@"<body>");
            sb.Append(@"<dataDesc>");
            // zipCode, encryptCode and signCode are fixed at 0, and signData and signKey are
            // written as empty elements on every request.
            sb.Append(@"<zipCode>");
            sb.Append(@"0");
            sb.Append(@"</zipCode>");
            sb.Append(@"<encryptCode>");
            sb.Append(@"0");
            sb.Append(@"</encryptCode>");
            sb.Append(@"<codeType>");
            sb.Append(@"UTF-8");
            sb.Append(@"</codeType>");
            sb.Append(@"<digesData>");
            sb.Append(desc);
            sb.Append(@"</digesData>");
            sb.Append(@"</dataDesc>");
            sb.Append(@"<signDesc>");
            sb.Append(@"<signCode>");
            sb.Append(@"0");
            sb.Append(@"</signCode>");
            sb.Append(@"<signData>");
            sb.Append(@"</signData>");
            sb.Append(@"<signKey>");
            sb.Append(@"</signKey>");
            sb.Append(@"</signDesc>");
            sb.Append(@"<content>");
            // The inner payload gets its own XML declaration ahead of the content. Content that
            // contains "]]>" would close the CDATA section early.
            sb.Append(@"<![CDATA[<?xml version=""1.0"" encoding=""UTF-8"" ?>");
            sb.Append(content);
            sb.Append(@"]]>");
            sb.Append(@"</content>");
            sb.Append(@"</body>");

            sb.Append(@"</root>");

            return sb.ToString();
        }

        public string SystemTestRequest()
        {
            StringBuilder sb = new StringBuilder();

            // The content is empty, so the CDATA section holds only the inner declaration. The
            // extra StringBuilder just copies RequestXml's result unchanged.
            sb.Append(RequestXml("SystemTest", "", "SystemTest"));

            return sb.ToString();
        }

        public string GetSysPublickeyRequest()
        {
            StringBuilder sb = new StringBuilder();

            // Sends an empty SystemInfoRequest element as the inner payload.
            sb.Append(RequestXml("GetSysPublickey", "<SystemInfoRequest></SystemInfoRequest>", "GetSysPublickey"));

            return sb.ToString();
        }

        public string GetSysTimeRequest()
        {
            StringBuilder sb = new StringBuilder();

            // Sends an empty SysTimeInfoRequest element as the inner payload.
            sb.Append(RequestXml("GetSysTime", "<SysTimeInfoRequest></SysTimeInfoRequest>", "GetSysTime"));

            return sb.ToString();
        }

        public string GetSysParameterRequest()
        {
            StringBuilder sb = new StringBuilder();

            // Sends a fixed payload with an empty UpdateDate element.
            sb.Append(RequestXml("GetSysParameter", "<SysSettingsInfoRequest><UpdateDate></UpdateDate></SysSettingsInfoRequest>", "GetSysParameter"));

            return sb.ToString();
        }

        /// <summary>
        /// Writes eleven EnterInfo fields in a fixed order as child elements of
        /// TaxpayerInfoRequest. A null property leaves its element empty, while a null info throws
        /// NullReferenceException.
        /// </summary>
        public string TaxpayerInfoSaveRequest(EnterInfo info)
        {

            StringBuilder contentSb = new StringBuilder(); 

            contentSb.Append(@"<TaxpayerInfoRequest>");

            contentSb.Append(@"<TaxpayerSeq>");
            contentSb.Append(info.TaxpayerSeq);
            contentSb.Append(@"</TaxpayerSeq>");

            contentSb.Append(@"<TaxpayerCode>");
            contentSb.Append(info.TaxpayerCode);
            contentSb.Append(@"</TaxpayerCode>");

            contentSb.Append(@"<TaxDeviceNo>");
            contentSb.Append(info.TaxDeviceNo);
            contentSb.Append(@"</TaxDeviceNo>");

            contentSb.Append(@"<TaxpayerName>");
            contentSb.Append(info.TaxpayerName);
            contentSb.Append(@"</TaxpayerName>");

            contentSb.Append(@"<Address>");
            contentSb.Append(info.Address);
            contentSb.Append(@"</Address>");

            contentSb.Append(@"<Telephone>");
            contentSb.Append(info.Telephone);
            contentSb.Append(@"</Telephone>");

            contentSb.Append(@"<Bank>");
            contentSb.Append(info.Bank);
            contentSb.Append(@"</Bank>");

            contentSb.Append(@"<BankAccount>");
            contentSb.Append(info.BankAccount);
            contentSb.Append(@"</BankAccount>");

            contentSb.Append(@"<Phone>");
            contentSb.Append(info.Phone);
            contentSb.Append(@"</Phone>");

            contentSb.Append(@"<MailAddress>");
            contentSb.Append(info.MailAddress);
            contentSb.Append(@"</MailAddress>");

            contentSb.Append(@"<UpdateDate>");
            contentSb.Append(info.UpdateDate);
            contentSb.Append(@"</UpdateDate>");
            contentSb.Append(@"</TaxpayerInfoRequest>");

            return RequestXml("TaxpayerInfoSave", contentSb.ToString(), "TaxpayerInfoSave");
        }

        /// <summary>
        /// Wraps the four string arguments, in parameter order, as the elements of
        /// UploadQRCODERequest.
        /// </summary>
        public string UploadQRCODERequest(string taxpayerSeq,string taxpayerCode,string taxDeviceNo,string qrcode)
        {
            StringBuilder contentSb = new StringBuilder();

            contentSb.Append(@"<UploadQRCODERequest>");

            contentSb.Append(@"<TaxpayerSeq>");
            contentSb.Append(taxpayerSeq);
            contentSb.Append(@"</TaxpayerSeq>");

            contentSb.Append(@"<TaxpayerCode>");
            contentSb.Append(taxpayerCode);
            contentSb.Append(@"</TaxpayerCode>");

            contentSb.Append(@"<TaxDeviceNo>");
            contentSb.Append(taxDeviceNo);
            contentSb.Append(@"</TaxDeviceNo>");

            contentSb.Append(@"<QRCODE>");
            contentSb.Append(qrcode);
            contentSb.Append(@"</QRCODE>");

            contentSb.Append(@"</UploadQRCODERequest>");

            return RequestXml("UploadQRCODE", contentSb.ToString(), "UploadQRCODE");
        }

        /// <summary>
        /// Builds the payload from only TaxpayerSeq, QType and Detail of the FeedbackInfo argument.
        /// </summary>
        public string UploadFeedBackRequest(FeedbackInfo info)
        {
            StringBuilder contentSb = new StringBuilder();

            contentSb.Append(@"<UploadFeedBackRequest>");

            contentSb.Append(@"<TaxpayerSeq>");
            contentSb.Append(info.TaxpayerSeq);
            contentSb.Append(@"</TaxpayerSeq>");

            contentSb.Append(@"<QType>");
            contentSb.Append(info.QType);
            contentSb.Append(@"</QType>");

            contentSb.Append(@"<Detail>");
            contentSb.Append(info.Detail);
            contentSb.Append(@"</Detail>");

            contentSb.Append(@"</UploadFeedBackRequest>");

            return RequestXml("UploadFeedBack", contentSb.ToString(), "UploadFeedBack");
        }

        /// <summary>
        /// The version argument goes into VersionNo inside the payload. It is separate from the
        /// fixed 1.0 that RequestXml always writes into the head.
        /// </summary>
        public string UploadVersionRequest(string taxpayerSeq, string taxpayerCode, string taxDeviceNo,string version)
        {
            StringBuilder contentSb = new StringBuilder();

            contentSb.Append(@"<UploadVersionRequest>");

            contentSb.Append(@"<TaxpayerSeq>");
            contentSb.Append(taxpayerSeq);
            contentSb.Append(@"</TaxpayerSeq>");

            contentSb.Append(@"<TaxpayerCode>");
            contentSb.Append(taxpayerCode);
            contentSb.Append(@"</TaxpayerCode>");

            contentSb.Append(@"<TaxDeviceNo>");
            contentSb.Append(taxDeviceNo);
            contentSb.Append(@"</TaxDeviceNo>");

            contentSb.Append(@"<VersionNo>");
            contentSb.Append(version);
            contentSb.Append(@"</VersionNo>");

            contentSb.Append(@"</UploadVersionRequest>");

            return RequestXml("UploadVersion", contentSb.ToString(), "UploadVersion");
        }
    }
}
