/*
 * Backs the menu window. After construction it loads the invoices returned by SyncAPInvoices,
 * wrapped as InvoiceModel, into Invoices. It also signals MenuView to switch tabs whenever
 * payments-only mode changes; the view subscribes to TabIndexRequested and applies the index to
 * its tab control.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Ralvira.Data;
using VeltaLix.Views;
using VeltaLix.Models;
using Prism.Interactivity.InteractionRequest;
using Prism.Commands;
using System.Windows.Threading;
using Ralvira;
using VeltaLix.Notifications;

namespace VeltaLix.ViewModels
{
    public class MenuViewModel : ViewModelBase
    {
        public event EventHandler<int> TabIndexRequested;

        /// <summary>
        /// This hides the base property with new, so only sets made through a MenuViewModel
        /// reference raise TabIndexRequested. It fires only on an actual change, with index 1 for
        /// payments-only and 0 otherwise.
        /// </summary>
        public new bool paymentsOnly
        {
            get { return base.paymentsOnly; }
            set
            {
                var changed = base.paymentsOnly != value;
                base.paymentsOnly = value;

                if (changed)
                    TabIndexRequested?.Invoke(this, value ? 1 : 0);
            }
        }

        private List<InvoiceModel> _invoices;
        /// <summary>
        /// The invoices waiting in Ralvira, shown in the invoices tab.
        /// </summary>
        public List<InvoiceModel> Invoices
        {
            // An empty list is created on first read, so bindings never see null before the load
            // finishes.
            get { return _invoices ?? (_invoices = new List<InvoiceModel>()); }
            set { _invoices = value; RaisePropertyChanged("Invoices"); }
        }

        public MenuViewModel()
        {
            // Loaded on the dispatcher as the payments tab loads its checks; a failure leaves the
            // list empty.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    Invoices = RalviraConnect.RalviraController.SyncAPInvoices().Select(i => new InvoiceModel(i)).ToList();
                }
                catch
                {
                    return;
                }
            }));
        }

    }
}
