/*
 * Wraps an Invoice for a selectable list and passes the invoice number through to the wrapped
 * object. Setting IsSelected raises SelectedChanged before the IsSelected property notification,
 * so listeners learn of the change without binding to the property.
 */
using Ralvira.Data;
using VeltaLix.ViewModels;
using System;
namespace VeltaLix.Models
{
    public class InvoiceModel : ViewModelBase
    {
        public event EventHandler SelectedChanged;
        
        private bool _isSelected;
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                // Raised on every assignment, even when the value does not change.
                if (SelectedChanged != null)
                {
                    SelectedChanged(this, new EventArgs());
                }
                RaisePropertyChanged("IsSelected");
            }
        }

        public Invoice Invoice
        {
            get;
            protected set;
        }

        public string InvoiceNumber 
        {
            get
            {
                return Invoice.InvoiceNumber;
            }
            set
            {
                Invoice.InvoiceNumber = value;
            }
        }

        public InvoiceModel(Invoice invoice)
        {
            Invoice = invoice;
        }
    }
}
