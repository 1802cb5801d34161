using System.Windows;
using ObriRel;

namespace Jalsaria
{
    /// <summary>
    /// Starts JalsariaWindow once logging is configured from App.config and a missing or empty
    /// database is back from its backup.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            log4net.Config.XmlConfigurator.Configure();
            LogHelper.AppName = "Jalsaria";
            Global.RollBackDatabase();
            base.OnStartup(e);
        }
    }
}
