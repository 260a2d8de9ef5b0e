using System;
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
        /// Hides the base property so a real change raises TabIndexRequested, with 1 for payments
        /// only and 0 otherwise. Setting the same value raises nothing. Writes through base skip
        /// the event.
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

    }
}
