#pragma warning disable 1591

namespace Jalsaria.LanlerioWebService {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2046.0")]
    public delegate void serviceCompletedEventHandler(object sender, serviceCompletedEventArgs e);
}

#pragma warning restore 1591
