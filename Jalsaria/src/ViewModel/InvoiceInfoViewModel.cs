using System.Windows;
using Microsoft.Practices.Prism.ViewModel;
using VelroDex;

namespace Jalsaria.ViewModel
{
    /// <summary>
    /// One row of the buyer-record list.
    /// </summary>
    class InvoiceInfoViewModel : NotificationObject
    {
        private bool isChecked;

        public InvoiceInfo InvoiceInfo { get; set; }

        public string DisplayName { get; set; }

        public string DisplayDetail { get; set; }

        /// <summary>Set by "check all" after the row is shown, so the view must follow it.</summary>
        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                isChecked = value;
                RaisePropertyChanged("IsChecked");
            }
        }

        public string BtnContent { get; set; }

        public Visibility ImportVisibility { get; set; }

        public Visibility ReimportVisibility { get; set; }
    }
}
