// Stand-in for the invoice platform's web service (the SOAP call "service") and its feedback page,
// a server that can't be had here. It answers the program's five requests in the reply format of
// the README's "Server contract", from the request and what it keeps in memory, and looks scanned
// codes up in buyers.xml beside it. Start it with `mono LanlerioServer.exe [prefix]` (on Windows
// `LanlerioServer.exe [prefix]`); the prefix defaults to App.config's, where the program's
// setting points.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml.Linq;

namespace LanlerioServer
{
    public class InvoiceServer : IDisposable
    {
        private const string ServiceNamespace = "http://lanlerio.webservice/";
        private const string FeedbackPath = "/admin/feed_back/add.jsp";
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private readonly HttpListener listener = new HttpListener();
        private readonly object keep = new object();
        private readonly HashSet<string> companies = new HashSet<string>();
        private readonly Dictionary<string, XElement> buyers;

        public static void Main(string[] args)
        {
            using (InvoiceServer server = new InvoiceServer(args.Length > 0 ? args[0] : Setting("Prefix", "http://127.0.0.1:18088/")))
            {
                server.Start();
                Console.WriteLine("Listening on " + server.Url);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        /// <param name="prefix">Where it listens, such as http://127.0.0.1:18088/</param>
        public InvoiceServer(string prefix)
        {
            Url = prefix.TrimEnd('/');
            listener.Prefixes.Add(Url + "/");
            string file = Path.Combine(Path.GetDirectoryName(typeof(InvoiceServer).Assembly.Location), "buyers.xml");
            buyers = XDocument.Load(file).Root.Elements("Buyer").ToDictionary(b => (string)b.Attribute("Code"));
        }

        /// <summary>Its own address, answered as server_url.</summary>
        public string Url { get; private set; }

        /// <summary>Each feedback posted on the feedback page: its form fields.</summary>
        public List<NameValueCollection> Feedback { get; } = new List<NameValueCollection>();

        /// <summary>The version each company uploaded, by TaxpayerSeq.</summary>
        public Dictionary<string, string> Versions { get; } = new Dictionary<string, string>();

        public void Start()
        {
            listener.Start();
            listener.BeginGetContext(Accept, null);
        }

        /// <summary>Takes one request and waits for the next, with no thread of its own left blocked.</summary>
        private void Accept(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
            }
            catch (Exception)
            {
                return;
            }
            try
            {
                listener.BeginGetContext(Accept, null);
            }
            catch (Exception)
            {
                // Closed meanwhile: this request is the last.
            }
            Handle(context);
        }

        public void Dispose()
        {
            listener.Close();
        }

        private static string Setting(string key, string fallback)
        {
            return ConfigurationManager.AppSettings[key] ?? fallback;
        }

        private void Handle(HttpListenerContext context)
        {
            string body;
            using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            string reply;
            string type = "text/html; charset=utf-8";
            try
            {
                if (context.Request.Url.AbsolutePath == FeedbackPath)
                {
                    reply = FeedbackPage(context.Request.QueryString, context.Request.HttpMethod == "POST" ? HttpUtility.ParseQueryString(body) : null);
                }
                else
                {
                    string request = XDocument.Parse(body).Descendants("arg0").First().Value;
                    reply = new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap),
                        new XElement(Soap + "Body", new XElement(XName.Get("serviceResponse", ServiceNamespace),
                            new XElement("return", Answer(request)))))).ToString();
                    type = "text/xml; charset=utf-8";
                }
            }
            catch (Exception e)
            {
                context.Response.StatusCode = 500;
                reply = e.Message;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(reply);
            context.Response.ContentType = type;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>Answers one request of XmlBuilder's envelope.</summary>
        public string Answer(string request)
        {
            XElement root = XElement.Parse(request);
            string business = (string)root.Element("head").Element("business");
            XElement content = XElement.Parse((string)root.Element("body").Element("content"));
            Func<string, string> field = name => (string)content.Element(name) ?? "";
            string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            lock (keep)
            {
                switch (business)
                {
                    case "GetSysTime":
                        return Reply(business, null, new XElement("SysTimeInfoResponse", new XElement("SysTime", now)));
                    case "GetSysParameter":
                        XElement settings = new XElement("SysSettingsInfoResponse");
                        foreach (string key in new[] { "100101", "100201", "100202", "100203" })
                        {
                            settings.Add(SysSetting(key, Setting(key, key == "100101" ? Url + "/buyer/qr" : key == "100201" ? "127.0.0.1" : key == "100202" ? "1883" : "30")));
                        }
                        settings.Add(SysSetting("server_url", Url));
                        return Reply(business, null, settings);
                    case "TaxpayerInfoSave":
                        if (field("TaxpayerCode") == "" || field("TaxDeviceNo") == "" || field("TaxpayerName") == "")
                        {
                            return Reply(business, "纳税人识别号、税盘编号和企业名称不能为空", null);
                        }
                        string seq = field("TaxpayerSeq") != "" ? field("TaxpayerSeq") : Guid.NewGuid().ToString("N");
                        companies.Add(seq);
                        return Reply(business, null, new XElement("TaxpayerInfoResponse", new XElement("TaxpayerSeq", seq), new XElement("UpdateDate", now)));
                    case "UploadQRCODE":
                        string code = Encoding.UTF8.GetString(Convert.FromBase64String(field("QRCODE")));
                        XElement buyer;
                        if (!buyers.TryGetValue(code, out buyer))
                        {
                            return Reply(business, "未找到该二维码的开票信息", null);
                        }
                        XElement invoice = new XElement("UploadQRCODEResponse", new XElement("UpdateDate", now));
                        foreach (XAttribute attribute in buyer.Attributes().Where(a => a.Name != "Code"))
                        {
                            bool encoded = attribute.Name == "Address" || attribute.Name == "Bank";
                            invoice.Add(new XElement(attribute.Name, encoded ? Convert.ToBase64String(Encoding.UTF8.GetBytes(attribute.Value)) : attribute.Value));
                        }
                        return Reply(business, null, invoice);
                    case "UploadVersion":
                        if (!companies.Contains(field("TaxpayerSeq")))
                        {
                            return Reply(business, "未知的企业", null);
                        }
                        Versions[field("TaxpayerSeq")] = field("VersionNo");
                        return Reply(business, null, new XElement("UploadVersionResponse"));
                    default:
                        return Reply(business, "未知的业务", null);
                }
            }
        }

        private static XElement SysSetting(string key, string value)
        {
            return new XElement("SysSetting", new XElement("Key", key), new XElement("Value", value));
        }

        /// <summary>The reply envelope: a refusal carries its message, a success its payload.</summary>
        private static string Reply(string business, string refusal, XElement payload)
        {
            string content = payload == null ? "" : "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>" + payload.ToString(SaveOptions.DisableFormatting);
            return "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>" + new XElement("root",
                new XElement("head", new XElement("business", business),
                    new XElement("returnCode", refusal == null ? "0000" : "9999"),
                    new XElement("returnMessage", refusal ?? "成功")),
                new XElement("body", new XElement("content", new XCData(content)))).ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>A plain form for the company's feedback; a post is kept in Feedback.</summary>
        private string FeedbackPage(NameValueCollection query, NameValueCollection posted)
        {
            if (posted != null)
            {
                lock (keep)
                {
                    Feedback.Add(posted);
                }
                return "<html><body><p>感谢您的反馈!</p></body></html>";
            }
            Func<string, string> hidden = name => "<input type=\"hidden\" name=\"" + name + "\" value=\"" + HttpUtility.HtmlAttributeEncode(query[name] ?? "") + "\"/>";
            return "<html><head><meta charset=\"utf-8\"/></head><body><form method=\"post\">"
                + hidden("TaxpayerSeq") + hidden("TaxpayerCode") + hidden("TaxDeviceNo")
                + "<p>企业识别号: " + HttpUtility.HtmlEncode(query["TaxpayerCode"] ?? "") + "</p>"
                + "<p><select name=\"QType\"><option>建议</option><option>问题</option></select></p>"
                + "<p><textarea name=\"Detail\" rows=\"6\" cols=\"40\"></textarea></p>"
                + "<p><input type=\"submit\" value=\"提交\"/></p></form></body></html>";
        }
    }
}
