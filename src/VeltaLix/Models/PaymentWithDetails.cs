/*
 * Groups a payment with its vendor and bank account, plus txnID, editseq and attachment strings,
 * as one selectable list row. CityStateZip formats the vendor address as 'City, State Zip' and
 * returns an empty string when the vendor or its address is null.
 */
using Ralvira.Data;
using VeltaLix.ViewModels;
using System;

namespace VeltaLix.Models
{
    public class PaymentWithDetails : ViewModelBase
    {
        public event EventHandler SelectedChanged;
        public Payment payment { get; set; }
        public BankAccount account {get;set;}
        public Vendor vendor { set; get; }

        public string txnID { set; get; }
        public string editseq { set; get; }

        public string CityStateZip
        {
            get
            {
                if (vendor != null && vendor.AddressInfo != null)
                    return vendor.AddressInfo.City + ", " + vendor.AddressInfo.State + " " + vendor.AddressInfo.Zip;



                return "";
            }
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // Both SelectedChanged and the property notification fire on every assignment,
                // even when the value does not change.
                _isSelected = value;
                if(SelectedChanged != null)
                {
                    SelectedChanged(this, new EventArgs());
                }
                RaisePropertyChanged("IsSelected");
            }
        }
        public string attachment { get; set; }
    }
}
