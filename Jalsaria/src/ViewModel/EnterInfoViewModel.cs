using Microsoft.Practices.Prism.ViewModel;
using VelroDex;

namespace Jalsaria.ViewModel
{
    /// <summary>
    /// One saved company.
    /// </summary>
    class EnterInfoViewModel : NotificationObject
    {
        public EnterInfo EnterInfo { get; set; }
    }
}
