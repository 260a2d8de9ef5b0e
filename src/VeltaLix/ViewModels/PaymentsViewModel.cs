/*
 * Loads the checks and bill payments from the last month that QuickBooks still marks to be printed
 * into a selectable list. It then sends the selected ones through RalviraController on a
 * background worker and writes the assigned check numbers back to QuickBooks. GetRecentChecks
 * opens its own session, runs getBillPayments and then getChecks on one shared request set, fills
 * PrintableChecks with every item selected, and seeds NextCheckNumber. StartProcess starts the
 * worker, whose SendPayments numbers each selected payment from AccountsCheckNumbers, sends it,
 * and then modifies the matching QuickBooks transaction. The progress and completion handlers turn
 * the worker's state into the Output, ProgressPercentage and visibility strings the view binds to.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using Ralvira.Data;
using VeltaLix;
using VeltaLix.Models;
using net.Extensions;
using Prism.Commands;
using QBFC13Lib;

namespace VeltaLix.ViewModels
{
        /// <summary>
        /// View model for the payments tab
        /// </summary>
        class PaymentsViewModel : ViewModelBase
        {
            /// <summary>
            /// One worker serves every send run. The constructor wires SendPayments and the
            /// progress and completion handlers to it, and its IsBusy flag gates both StartProcess
            /// and RefreshCheckList.
            /// </summary>
            private BackgroundWorker _worker;             
            /// <summary>
            /// The QuickBooks session of a send run, opened by SendPayments and closed in its finally.
            /// </summary>
            private QBSessionManager sessionManager;
                private string _attachmentsDirectory;
            /// <summary>
            /// Cached attachment root. The first read looks for the shared public-documents Attach
            /// folder and stores it, or stores "" when the folder is absent, so later reads never
            /// look again. GetRecentChecks overwrites it with a folder derived from the open
            /// company file, and getBillPayments only searches it when it is non-empty.
            /// </summary>
            private String attachmentsDirectory
            {
                get
                {
                    if (_attachmentsDirectory == null)
                    {
                        //Check if the QB public documents directory exists
                        String sharedAttachDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + @"\Intuit\QuickBooks\Company Files\Attach";                        
                        _attachmentsDirectory = Directory.Exists(sharedAttachDirectory) ? sharedAttachDirectory : "";
                    }
                    return _attachmentsDirectory ?? "";
                }
                set
                {
                    _attachmentsDirectory = value;
                }
            }


            private bool _progressEnabled;
            public bool ProgressEnabled { get => _progressEnabled; set { _progressEnabled = value; RaisePropertyChanged("ProgressEnabled"); } }

            private bool _startEnabled = true;
            /// <summary>
            /// Besides raising its own change, setting this drives the two visibility strings in
            /// opposite directions: false gives Processing "Visible" and NotProcessing "Hidden",
            /// and true gives the reverse.
            /// </summary>
            public bool StartEnabled {
                get => _startEnabled;
                set { _startEnabled = value; Processing = _startEnabled ? "Hidden": "Visible"; NotProcessing = !_startEnabled ? "Hidden" : "Visible"; RaisePropertyChanged("StartEnabled"); }
            }

            private string _notProcessing = "Visible";
            public string NotProcessing
            {
                get => _notProcessing;
                // Any value other than "Visible" is stored as "Hidden", so the view only ever sees
                // one of those two strings; the same rule holds for Processing.
                set { if (_notProcessing != value) { _notProcessing = value == "Visible" ? "Visible" : "Hidden"; RaisePropertyChanged("NotProcessing"); } }
            }

            private string _processing = "Hidden";
            public string Processing
            {
                get => _processing;
                set { if (_processing != value) { _processing = value == "Visible" ? "Visible" : "Hidden"; RaisePropertyChanged("Processing"); } }
            }

            private string _output;
            public string Output { get => _output; set { _output = value; RaisePropertyChanged("Output"); } }

            private int _progressPercentage;
            public int ProgressPercentage { get => _progressPercentage; set { _progressPercentage = value; RaisePropertyChanged("ProgressPercentage"); } }

            private string _paymentsProgress;
            public string PaymentsProgress { get => _paymentsProgress; set { _paymentsProgress = value; RaisePropertyChanged("PaymentsProgress"); } }

            public DelegateCommand CancelCommand { get; set; }
            public DelegateCommand SendPaymentCommand { get; set; }
            public DelegateCommand RefreshCommand { get; set; }
            public DelegateCommand CloseCommand { get; set; }            

            private List<PaymentWithDetails> _printableChecks = null;
            /// <summary>
            /// Never null when read, because the getter creates an empty list on demand. Replacing
            /// the list also raises AllSelectedPayments, since the select-all state depends on the
            /// list's contents.
            /// </summary>
            public List<PaymentWithDetails> PrintableChecks
            {
                get
                {
                    if(_printableChecks == null)
                    {
                        _printableChecks = new List<PaymentWithDetails>();
                    }
                    return _printableChecks;
                }
                set
                {
                    if(_printableChecks != value)
                    {
                        _printableChecks = value;
                        RaisePropertyChanged("PrintableChecks");
                        RaisePropertyChanged("AllSelectedPayments");
                    }
                }
            }

            private string _nextCheckNumber = null;
            /// <summary>
            /// Reads as "0" until GetRecentChecks or the view sets it; SendPayments passes that
            /// same "0" to ConvertHelpers.NullIfEmpty alongside this value before changing the
            /// starting number.
            /// </summary>
            public string NextCheckNumber
            {
                get
                {
                    if(_nextCheckNumber == null)
                    {
                        _nextCheckNumber = "0";
                    }

                    return _nextCheckNumber;

                }
                set
                {
                    if(_nextCheckNumber != value)
                    {
                        _nextCheckNumber = value;
                        RaisePropertyChanged("NextCheckNumber");
                    }
                }
            }

            private string _syncProgress;
            public string SyncProgress { get => _syncProgress; set { _syncProgress = value; RaisePropertyChanged("SyncProgress"); } }
            /// <summary>
            /// True only when every check is selected, and also true for an empty list, because All
            /// returns true when there are no items. Setting it selects or clears every check, then
            /// raises the change once after the loop.
            /// </summary>
            public bool AllSelectedPayments
            {
                get
                {
                    return PrintableChecks.All(approvedPayment => approvedPayment.IsSelected);
                }
                set
                {                    
                    foreach (var payment in this.PrintableChecks)
                    {
                        payment.IsSelected = value;                        
                    }
                    RaisePropertyChanged("AllSelectedPayments");
                }
            }

            /// <summary>
            /// Per-account check numbering shared by loading and sending. getBillPayments and
            /// getChecks feed it the returned transactions, GetRecentChecks reads the next number
            /// into NextCheckNumber, and SendPayments takes and records numbers from it.
            /// </summary>
            public CheckNumbers AccountsCheckNumbers = new CheckNumbers();

        public PaymentsViewModel()
            { 
                if (debugMode)
                {
                    MessageBox.Show("Loading Payments Tab");
                }

                // The first load is queued on the dispatcher rather than run inline, so it happens
                // after the constructor returns. Any failure, such as QuickBooks not being open,
                // is dropped, and the list stays empty until a refresh.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        GetRecentChecks();
                    }
                    catch
                    {
                        return;
                    }
                }));
                SendPaymentCommand = new DelegateCommand(StartProcess);
                CancelCommand = new DelegateCommand(CancelProcess);
                RefreshCommand = new DelegateCommand(RefreshCheckList);
                CloseCommand = new DelegateCommand(CloseApplication);

                // WorkerReportsProgress and WorkerSupportsCancellation must stay on, because
                // SendPayments calls ReportProgress and checks CancellationPending.
                _worker = new BackgroundWorker();
                _worker.WorkerReportsProgress = true;
                _worker.WorkerSupportsCancellation = true;
                _worker.DoWork += SendPayments;
                _worker.ProgressChanged += worker_ProgressChanged;
                _worker.RunWorkerCompleted += worker_RunWorkerCompleted;  
            }

            public void CloseApplication()
            {
                Application.Current.Shutdown();
            }

            public void RefreshCheckList()
            {
                this.Output = "Refreshing..";
                // Skipped while a send run is busy, so a refresh never loads the list during the
                // worker's run; Output is cleared either way.
                if (!_worker.IsBusy)
                {
                    try
                    {
                        GetRecentChecks();
                    }
                    catch (COMException ex)
                    {
                        // A COMException from the QuickBooks session calls is reported as
                        // QuickBooks not being ready; any other failure gets the generic message
                        // below.
                        MessageBox.Show("QuickBooks must be running with a company file open to load checks." + "\r\n\r\nDetails: " + ex.Message, "QuickBooks Not Ready", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Failed to load checks: " + ex.Message);
                    }
                }
                this.Output = "";
            }
        public void StartProcess()
            {
                this.Output = "";
                // A click while the worker is busy does nothing. Either way the buttons are then
                // set from IsBusy, so Start is disabled and progress is shown while a run is
                // active.
                if (!_worker.IsBusy)
                {
                    _worker.RunWorkerAsync();
                }
                this.StartEnabled = !_worker.IsBusy;
                this.ProgressEnabled = _worker.IsBusy;
                return;
            }

            public void CancelProcess()
            {
                // CancelAsync only requests a stop; SendPayments sees it before the next payment,
                // so the payment in progress still completes. Start is enabled at once, but
                // StartProcess ignores clicks until IsBusy clears.
                _worker.CancelAsync();
                this.StartEnabled = true;
                this.ProgressEnabled = false;
            }

        /// <summary>
        /// Handles worker completion
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
            {
                // An exception rethrown from SendPayments arrives here as e.Error, and its message
                // replaces Output. A cancelled run resets the bar to 0, and a finished run shows
                // the summary set in SendPayments' finally block.
                if (e.Error != null)
                {
                    this.Output = e.Error.Message;
                }
                else if (e.Cancelled)
                {
                    this.Output = "Cancelled";
                    this.ProgressPercentage = 0;
                }
                else
                {
                    this.Output = this.PaymentsProgress;
                    this.ProgressEnabled = true;
                }
                // IsBusy is already false when this handler runs, so these lines re-enable Start
                // and hide progress after every outcome.
                this.StartEnabled = !_worker.IsBusy;
                this.ProgressEnabled = _worker.IsBusy;
                return;
            }

            /// <summary>
            /// Handles progress changed
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
            {
                // SendPayments reports whole-number percentages from 0 to 100.
                this.ProgressPercentage = e.ProgressPercentage;
                // UserState is the count of payments submitted so far in this run.
                this.Output = (string)e.UserState;
            }

            /// <summary>
            /// Runs on the worker thread with one QuickBooks session for the whole run. It
            /// optionally resets the starting check number, then handles each payment that was
            /// selected at the start in turn: it checks for cancellation, assigns a check number,
            /// loads attachment bytes, sends the payment, records the number, and updates the
            /// QuickBooks transaction with that number and the processing date.
            /// </summary>
            public void SendPayments(object sender, DoWorkEventArgs e)
            {
            if (debugMode)
            {
                MessageBox.Show("Sending payments");
            }

            // These flags record how far setup got, so the finally block ends the session and
            // closes the connection only when those steps succeeded.
            bool sessionBegun = false;
                bool connectionOpen = false;
                 int paymentSentCount = 0;
            // Holds the payee and amount of the payment being processed, so the error box can name
            // it.
            string currentPayee = "";
                try
                {                
                    sessionManager = new QBSessionManager();

                    IMsgSetRequest requestMsgSet = sessionManager.CreateMsgSetRequest("US", 8, 00);
                    // roeContinue tells QuickBooks to keep processing the rest of the request set
                    // after one request in it fails.
                    requestMsgSet.Attributes.OnError = ENRqOnError.roeContinue;
                    sessionManager.OpenConnection2("", "Fidesync", ENConnectionType.ctLocalQBD);
                    connectionOpen = true;

                    sessionManager.BeginSession(string.Empty, ENOpenMode.omDontCare);
                    sessionBegun = true;

                    // The starting number shown in NextCheckNumber is applied to
                    // AccountsCheckNumbers before any payment is numbered, unless the NullIfEmpty
                    // check with "0" leaves it blank or whitespace.
                    if(!ConvertHelpers.NullIfEmpty(NextCheckNumber, "0").IsNullOrWhiteSpace()) {
                        AccountsCheckNumbers.ChangeStartingNumber(NextCheckNumber);
                    }  

                    // The selection is copied into a list, so the loop and the progress divisor
                    // use the same set even if checkboxes change during the run.
                    var selectedChecks = PrintableChecks.Where(i => i.IsSelected).ToList();
                    foreach (var proposedPayment in selectedChecks)
                    {
                    // Cancellation is checked once per payment, before any work on it. Returning
                    // here still runs the finally block, which writes the summary and reloads the
                    // list.
                    if (_worker.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }

                    currentPayee = $"{proposedPayment.payment.PayeeName} for {proposedPayment.payment.Amount} ";
                    // The number is assigned before sending so it goes out with the payment, and
                    // it is recorded in AccountsCheckNumbers only after the send returns; if the
                    // send throws, UpdateCheckNumbers is not reached.
                    proposedPayment.payment.CheckNumber = AccountsCheckNumbers.GetNextCheckNumber(proposedPayment.account.AccountName);

                        if(proposedPayment.payment.Attachments != null && proposedPayment.payment.Attachments.Count  > 0 )
                        {
                            foreach (var attachment in proposedPayment.payment.Attachments)
                            {
                                // Each attachment's file is read from its URL and passed to
                                // makeByteString before sending. A missing or unreadable file
                                // throws here and ends the run through the catch block.
                                attachment.makeByteString(File.ReadAllBytes(attachment.URL));
                            }
                        }                        
                        // When Attachments is null, the ?. operator gives a null path list;
                        // otherwise empty paths are filtered out.
                        RalviraConnect.RalviraController.SendPayablesPaymentByVendorNumber(proposedPayment.payment, proposedPayment.vendor, proposedPayment.account, proposedPayment.payment.Attachments?.Select(a=>a.URL).Where(p => !string.IsNullOrEmpty(p)));
                        AccountsCheckNumbers.UpdateCheckNumbers(proposedPayment.account.AccountName, proposedPayment.payment.CheckNumber);
                    
                        // The remittance count tells the two sources apart. getChecks always
                        // leaves the list empty, while getBillPayments adds one entry per applied
                        // bill. For example, a bill payment applied to two bills has a count of 2
                        // and gets a BillPaymentCheckMod, while a plain check has a count of 0 and
                        // gets a CheckMod.
                        if(proposedPayment.payment.Remittance != null && proposedPayment.payment.Remittance.Count > 0)
                        {
                            var details = requestMsgSet.AppendBillPaymentCheckModRq();
                            // TxnID and EditSequence come from the load; QuickBooks uses
                            // EditSequence to match the modification against the transaction's
                            // current version.
                            details.TxnID.SetValue(proposedPayment.txnID);
                            details.EditSequence.SetValue(proposedPayment.editseq);

                            details.ORCheckPrint.RefNumber.SetValue(proposedPayment.payment.CheckNumber);
                            details.TxnDate.SetValue(proposedPayment.payment.ProcessingDate);
                        }else
                        {
                            var details = requestMsgSet.AppendCheckModRq();
                            details.TxnID.SetValue(proposedPayment.txnID);
                            details.EditSequence.SetValue(proposedPayment.editseq);

                            details.RefNumber.SetValue(proposedPayment.payment.CheckNumber);
                            // Clearing IsToBePrinted takes the check off the print list, so the
                            // reload, which keeps only to-be-printed items, no longer shows it.
                            details.IsToBePrinted.SetValue(false);
                            details.TxnDate.SetValue(proposedPayment.payment.ProcessingDate);
                        }
                        sessionManager.DoRequests(requestMsgSet);

                        // Integer percentage: with 3 payments selected, the second report gives 2
                        // * 100 / 3 = 66, and the last gives 100.
                        paymentSentCount++;
                        // The divisor is the count selected when the run started, so toggling
                        // selections during the run does not change it.
                        _worker.ReportProgress(paymentSentCount * 100 / selectedChecks.Count, paymentSentCount.ToString() + " payments have been submitted to Ralvira!");
                       
                    }
                }
                catch (Exception ex)
                {
                    // The error box names the payment that failed. The exception is then rethrown,
                    // so the worker completes with e.Error set and the message lands in Output.
                    MessageBox.Show(currentPayee + " - " + ex.Message);
                    if (debugMode)
                    {
                        MessageBox.Show(ex.StackTrace);
                    }
                    throw ex;
                }
                finally
                {
                    // Runs on success, cancellation and failure alike. The summary counts only the
                    // payments that got through, and the list is reloaded before this run's
                    // session is ended and closed.
                    PaymentsProgress = paymentSentCount.ToString() + " payments have been submitted to Ralvira!";
                    GetRecentChecks();
                    if (sessionBegun)
                    {
                        sessionManager.EndSession();
                        sessionBegun = false;
                    }
                    if (connectionOpen)
                    {
                        sessionManager.CloseConnection();
                        connectionOpen = false;
                    }
                }        
            }
             
            /// <summary>
            /// Loads the to-be-printed bill payments and checks into PrintableChecks through a
            /// local session. Callers handle failure differently: the constructor ignores it,
            /// RefreshCheckList shows a message, and inside SendPayments' finally block it
            /// propagates.
            /// </summary>
            public void GetRecentChecks()
            {
            if (debugMode)
            {
                MessageBox.Show("Getting Recent Checks");
            }

            bool sessionBegun = false;
                bool connectionOpen = false;
                // A local session manager, separate from the field that a send run uses.
                QBSessionManager sessionManager = null;
                try
                {
                    List<PaymentWithDetails> checks = new List<PaymentWithDetails>();
                    sessionManager = new QBSessionManager();

                    sessionManager.OpenConnection2("", "Fidesync", ENConnectionType.ctLocalQBD);
                    connectionOpen = true;

                    sessionManager.BeginSession(string.Empty, ENOpenMode.omDontCare);
                    sessionBegun = true;

                    //leave the company file name out of the request to try and work in the current company file

                    string currentCompanyFile = sessionManager.GetCurrentCompanyFileName();

                IMsgSetRequest requestMsgSet = sessionManager.CreateMsgSetRequest("US", 9, 0);
                requestMsgSet.Attributes.OnError = ENRqOnError.roeContinue;


                // Attachments are looked up next to the company file: for C:\Books\Shop.qbw this
                // gives C:\Books\Attach\Shop\Txn, replacing the cached public-documents folder.
                // The folder's existence is not checked here; a failed lookup is absorbed by the
                // catch block in getBillPayments.
                attachmentsDirectory = Path.GetDirectoryName(currentCompanyFile) + @"\Attach\" + Path.GetFileNameWithoutExtension(currentCompanyFile) + @"\Txn";

                // Order matters: getBillPayments appends its query to the shared request set first
                // and getChecks appends second, and getChecks reads response index 1, so swapping
                // these calls would read the wrong response.
                checks =getBillPayments(sessionManager, checks, requestMsgSet);

                    checks =getChecks(sessionManager, checks, requestMsgSet);                 
                
                    // Assigning a new list raises PrintableChecks and AllSelectedPayments. Every
                    // loaded item then starts selected, and each item's SelectedChanged re-raises
                    // AllSelectedPayments so the select-all state follows individual clicks.
                    PrintableChecks = checks;
                    foreach (PaymentWithDetails i in PrintableChecks)
                    {
                        i.IsSelected = true;
                        i.SelectedChanged += (o, e) => { RaisePropertyChanged("AllSelectedPayments"); };
                    }

                    RaisePropertyChanged("AllSelectedPayments");

                    // NextCheckNumber is seeded from the first item's account only; items from
                    // other bank accounts are numbered per account by AccountsCheckNumbers during
                    // the send.
                    if (checks != null && checks.Count > 0)
                    {
                        NextCheckNumber = AccountsCheckNumbers.GetNextCheckNumber(checks.First().account.AccountName);
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    if (sessionBegun)
                    {
                        sessionManager.EndSession();
                        sessionBegun = false;
                    }
                    if (connectionOpen)
                    {
                        sessionManager.CloseConnection();
                        connectionOpen = false;
                    }
                }

        }

        /// <summary>
        /// Queries bill-payment checks dated from one month back and keeps only those still marked
        /// to be printed. Each kept payment is added to the passed-in list with one remittance per
        /// applied bill and any attachments found under attachmentsDirectory. The list comes back
        /// unchanged when the response is missing, has no detail, or carries an error status.
        /// </summary>
        private List<PaymentWithDetails> getBillPayments(QBSessionManager sessionManager, List<PaymentWithDetails> checks, IMsgSetRequest requestMsgSet)
        {
            IBillPaymentCheckQuery paymentRequest = requestMsgSet.AppendBillPaymentCheckQueryRq();

            // Only the listed elements are returned, so any field read below must appear in this
            // list.
            paymentRequest.IncludeRetElementList.Add("AppliedToTxnRet");
            paymentRequest.IncludeRetElementList.Add("Amount");
            paymentRequest.IncludeRetElementList.Add("TxnNumber");
            paymentRequest.IncludeRetElementList.Add("Memo");
            paymentRequest.IncludeRetElementList.Add("IsToBePrinted");
            paymentRequest.IncludeRetElementList.Add("PayeeEntityRef");
            paymentRequest.IncludeRetElementList.Add("TxnDate");
            paymentRequest.IncludeRetElementList.Add("Address");
            paymentRequest.IncludeRetElementList.Add("BankAccountRef");            
            paymentRequest.IncludeRetElementList.Add("RefNumber");            
            paymentRequest.IncludeRetElementList.Add("TxnID");
            paymentRequest.IncludeRetElementList.Add("EditSequence");
            // AddMonths(-1) keeps the day of the month where possible and clamps it to the end of
            // a shorter previous month.
            paymentRequest.ORTxnQuery.TxnFilter.ORDateRangeFilter.TxnDateRangeFilter.ORTxnDateRangeFilter.TxnDateFilter.FromTxnDate.SetValue(DateTime.Today.AddMonths(-1));


            IMsgSetResponse paymentResponses = sessionManager.DoRequests(requestMsgSet);
            if (paymentResponses == null)
            {
                return checks;
            }
            if (paymentResponses.ResponseList == null)
            {
                return checks;
            }


            // The bill-payment query is the first request in the set, so its response is at index
            // 0.
            IResponse paymentResponse = paymentResponses.ResponseList.GetAt(0);
            IBillPaymentCheckRetList paymentsRetList = (IBillPaymentCheckRetList)paymentResponse.Detail;
            if (debugMode)
            {
                MessageBox.Show("Get Bill Payments response: \r\n" + paymentResponses.ToXMLString());
            }
            // A negative status code marks an error, and a missing detail means nothing came back;
            // in either case the list is returned unchanged.
            if (paymentResponse.StatusCode < 0 || paymentsRetList == null)
            {
                return checks;
            }

            //Calculate Next Check Numbers
            if (debugMode)
            {
                MessageBox.Show("CalculateLastCheckNumber");
            }

            // Receives the full returned list, not only the to-be-printed payments kept below.
            AccountsCheckNumbers.CalculateLastCheckNumber(paymentsRetList);

            if (debugMode)
            {
                MessageBox.Show("paymentsRetList.Count: " + paymentsRetList.Count.ToString());
            }
            for (int x = 0; x < paymentsRetList.Count; x++)
                {
                if (debugMode)
                {
                    MessageBox.Show("checknumber: " + x.ToString());
                }

                PaymentWithDetails checkDetails = new PaymentWithDetails();

                Payment convertedPayment = new Payment();
                    Vendor convertedVendor = new Vendor();

                IBillPaymentCheckRet paymentRet = paymentsRetList.GetAt(x);

                    // Only payments still marked to be printed become rows; the others are
                    // skipped.
                    if (paymentRet.IsToBePrinted.GetValue())
                    {
                        convertedPayment.Amount = (decimal)paymentRet.Amount.GetValue();
                        convertedPayment.PaymentNumber = paymentRet.TxnNumber.GetValue().ToString();
                        convertedPayment.Memo = paymentRet.Memo.CheckNullAndReturnString();
                        convertedPayment.PayeeName = paymentRet.PayeeEntityRef.FullName.CheckNullAndReturnString();
                        convertedPayment.ProcessingDate = paymentRet.TxnDate.GetValue();
                        // A date earlier than today is moved to today, so a payment dated last
                        // week is sent with today's date, while future dates are kept.
                        if (convertedPayment.ProcessingDate.Date < DateTime.Today.Date){
                            convertedPayment.ProcessingDate = DateTime.Today.Date;
                        }
                        
                        convertedPayment.DepositOption = DepositOption.CashReceipt;
                        BankAccount convertedAccount = new BankAccount()
                        {
                            AccountName = paymentRet.BankAccountRef.FullName.GetValue()
                        };
                        // Created even when no bills are applied; SendPayments picks the
                        // bill-payment modification only when this list has entries.
                        convertedPayment.Remittance = new List<Remittance>();

                        convertedVendor.CompanyName = paymentRet.PayeeEntityRef.FullName.CheckNullAndReturnString();
                        convertedVendor.VendorNumber = paymentRet.PayeeEntityRef.ListID.GetValue();
                        // Address1, City, State, Zip and Country fall back to "" when the helper
                        // returns null, while Address2 and Address3 keep whatever it returns.
                        convertedVendor.AddressInfo = new Address()
                        {
                            Address1 = paymentRet.Address.Addr1.CheckNullAndReturnString() == null ? "" : paymentRet.Address.Addr1.CheckNullAndReturnString(),
                            Address2 = paymentRet.Address.Addr2.CheckNullAndReturnString(),
                            Address3 = paymentRet.Address.Addr3.CheckNullAndReturnString(),
                            City = paymentRet.Address.City.CheckNullAndReturnString() == null ? "" : paymentRet.Address.City.CheckNullAndReturnString(),
                            State = paymentRet.Address.State.CheckNullAndReturnString() == null ? "" : paymentRet.Address.State.CheckNullAndReturnString(),
                            Zip = paymentRet.Address.PostalCode.CheckNullAndReturnString() == null ? "" : paymentRet.Address.PostalCode.CheckNullAndReturnString(),
                            Country = paymentRet.Address.Country.CheckNullAndReturnString() == null ? "" : paymentRet.Address.Country.CheckNullAndReturnString()
                        };

                        if (paymentRet.AppliedToTxnRetList != null)
                        {
                            
                            // Each applied bill becomes one Remittance that carries its date,
                            // reference number and amount when QuickBooks returned them.
                            for (int i = 0; i < paymentRet.AppliedToTxnRetList.Count; i++)
                            {
                                Remittance rem = new Remittance();
                                var txnRet = paymentRet.AppliedToTxnRetList.GetAt(i);
                                string txnID = txnRet.TxnID.GetValue();
                                var tranType = txnRet.TxnType.GetValue();
                                if (txnRet.TxnDate != null)
                                {
                                    rem.ReferenceDate = txnRet.TxnDate.GetValue();
                                }

                                if (txnRet.RefNumber != null)
                                {
                                    rem.InvoiceNumber = txnRet.RefNumber.GetValue();
                                }

                                

                                if (txnRet.Amount != null)
                                {
                                    rem.Amount = (decimal)txnRet.Amount.GetValue();
                                }

                                if (txnRet.LinkedTxnList != null)
                                {
                                    for (int k=0; k< txnRet.LinkedTxnList.Count; k++)
                                    {
                                        var linkedTxn = txnRet.LinkedTxnList.GetAt(k);
                                        var linkedTxnID = linkedTxn.TxnID.GetValue();
                                        var linkedTxnType = linkedTxn.TxnType.GetValue();
                                        var linkedTxnTranDate = linkedTxn.TxnDate.GetValue();
                                        var linkedAmount = linkedTxn.Amount.GetValue();
                                    }
                                }

                                // A failure anywhere in the attachment lookup, such as a missing
                                // folder, is caught, so the remittance below is still added.
                                try
                                {
                                    //Get the Attachment
                                    if (paymentsOnly && attachmentsDirectory.Length > 0)
                                    {
                                        // Searches the whole attachment tree for the first folder
                                        // whose name ends with the bill's TxnID; only that
                                        // folder's files are added.
                                        string txnDirectory = Directory.EnumerateDirectories(attachmentsDirectory, "*" + txnID, SearchOption.AllDirectories).FirstOrDefault();

                                        if (txnDirectory != null)
                                        {
                                            // One list for the whole payment, so each bill's attachments are added to it.
                                            if (convertedPayment.Attachments == null)
                                                convertedPayment.Attachments = new List<Attachment>();
                                            foreach (string file in Directory.GetFiles(txnDirectory))
                                            {
                                                convertedPayment.Attachments.Add(new Attachment()
                                                {
                                                    URL = file,
                                                    FileName = Path.GetFileName(file)
                                                });
                                            }
                                            // Rebuilt after each bill, so it ends up as the
                                            // comma-separated file names of every bill's
                                            // attachments, for example "a.pdf, b.pdf".
                                            checkDetails.attachment = String.Join(", ", convertedPayment.Attachments.Select(attachment => attachment.FileName));
                                        }
                                    }
                                }
                                catch { }
                                convertedPayment.Remittance.Add(rem);
                            }
                        }
                        checkDetails.payment = convertedPayment;
                        checkDetails.account = convertedAccount;
                        checkDetails.vendor = convertedVendor;

                        // TxnID and EditSequence are kept so SendPayments can later modify this
                        // exact transaction.
                        checkDetails.txnID = paymentRet.TxnID.GetValue();
                        checkDetails.editseq = paymentRet.EditSequence.GetValue();
                        checks.Add(checkDetails);
                    }
                }
            return checks;
        }


        /// <summary>
        /// Follows the same flow as getBillPayments for plain checks, but with no date clamp, no
        /// remittance entries and no attachment lookup, and the account comes from AccountRef. It
        /// must run after getBillPayments on the same request set.
        /// </summary>
        private List<PaymentWithDetails> getChecks(QBSessionManager sessionManager, List<PaymentWithDetails> checks,  IMsgSetRequest requestMsgSet)
        {

            ICheckQuery checkRequest = requestMsgSet.AppendCheckQueryRq();
            checkRequest.IncludeRetElementList.Add("Amount");
            checkRequest.IncludeRetElementList.Add("TxnNumber");
            checkRequest.IncludeRetElementList.Add("Memo");
            checkRequest.IncludeRetElementList.Add("IsToBePrinted");
            checkRequest.IncludeRetElementList.Add("PayeeEntityRef");
            checkRequest.IncludeRetElementList.Add("TxnDate");
            checkRequest.IncludeRetElementList.Add("Address");
            checkRequest.IncludeRetElementList.Add("AccountRef");
            checkRequest.IncludeRetElementList.Add("RefNumber");
            checkRequest.IncludeRetElementList.Add("TxnID");
            checkRequest.IncludeRetElementList.Add("EditSequence");
            checkRequest.ORTxnQuery.TxnFilter.ORDateRangeFilter.TxnDateRangeFilter.ORTxnDateRangeFilter.TxnDateFilter.FromTxnDate.SetValue(DateTime.Today.AddMonths(-1));
            // DoRequests sends the whole set, so the bill-payment query runs again alongside this
            // one.
            IMsgSetResponse response = sessionManager.DoRequests(requestMsgSet);
            
            if (response == null)
            {
                return checks;
            }
            if (response.ResponseList == null)
            {
                return checks;
            }


            // Index 1 is this check query, appended after the bill-payment query at index 0.
            IResponse checkResponse = response.ResponseList.GetAt(1);
            ICheckRetList checkRetList = (ICheckRetList)checkResponse.Detail;
            if (debugMode)
            {
                MessageBox.Show("Get Checks response: \r\n" + response.ToXMLString());
            }
            if (checkResponse.StatusCode < 0 || checkRetList == null)
            {
                return checks;
            }

            //Calculate Next Check Numbers
            if (debugMode)
            {
                MessageBox.Show("CalculateLastCheckNumber");
            }
            // Checks feed the same numbering as bill payments, so the next number per account
            // accounts for both.
            AccountsCheckNumbers.CalculateLastCheckNumber(checkRetList);

            if (debugMode)
            {
                MessageBox.Show("paymentsRetList.Count: " + checkRetList.Count.ToString());
            }

            for (int x = 0; x < checkRetList.Count; x++)
            {
                if (debugMode)
                {
                    MessageBox.Show("checknumber: " + x.ToString());
                }
                PaymentWithDetails checkDetails = new PaymentWithDetails();

                Payment convertedPayment = new Payment();
                    Vendor convertedVendor = new Vendor();

                ICheckRet checkRet = checkRetList.GetAt(x);                
                    // As with bill payments, only checks still marked to be printed are listed.
                    if (checkRet.IsToBePrinted.GetValue())
                    {
                        convertedPayment.Amount = (decimal)checkRet.Amount.GetValue();
                        convertedPayment.PaymentNumber = checkRet.TxnNumber.GetValue().ToString();
                        convertedPayment.Memo = checkRet.Memo.CheckNullAndReturnString();
                        convertedPayment.PayeeName = checkRet.PayeeEntityRef.FullName.CheckNullAndReturnString();
                        // The transaction date is used as is; unlike bill payments, an earlier
                        // date is not moved to today.
                        convertedPayment.ProcessingDate = checkRet.TxnDate.GetValue();
                        convertedPayment.DepositOption = DepositOption.CashReceipt;
                        BankAccount convertedAccount = new BankAccount()
                        {
                            AccountName = checkRet.AccountRef.FullName.GetValue()
                        };
                        // Left empty, which routes this item to the CheckMod branch in
                        // SendPayments.
                        convertedPayment.Remittance = new List<Remittance>();

                        convertedVendor.CompanyName = checkRet.PayeeEntityRef.FullName.CheckNullAndReturnString();
                        convertedVendor.VendorNumber = checkRet.PayeeEntityRef.ListID.GetValue();
                        convertedVendor.AddressInfo = new Address()
                        {
                            Address1 = checkRet.Address.Addr1.CheckNullAndReturnString() == null ? "" : checkRet.Address.Addr1.CheckNullAndReturnString(),
                            Address2 = checkRet.Address.Addr2.CheckNullAndReturnString(),
                            Address3 = checkRet.Address.Addr3.CheckNullAndReturnString(),
                            City = checkRet.Address.City.CheckNullAndReturnString() == null ? "" : checkRet.Address.City.CheckNullAndReturnString(),
                            State = checkRet.Address.State.CheckNullAndReturnString() == null ? "" : checkRet.Address.State.CheckNullAndReturnString(),
                            Zip = checkRet.Address.PostalCode.CheckNullAndReturnString() == null ? "" : checkRet.Address.PostalCode.CheckNullAndReturnString(),
                            Country = checkRet.Address.Country.CheckNullAndReturnString() == null ? "" : checkRet.Address.Country.CheckNullAndReturnString()
                        };

                        checkDetails.payment = convertedPayment;
                        checkDetails.account = convertedAccount;
                        checkDetails.vendor = convertedVendor;

                        checkDetails.txnID = checkRet.TxnID.GetValue();
                        checkDetails.editseq = checkRet.EditSequence.GetValue();                        
                        checks.Add(checkDetails);

                    }

            }
            return checks;
        }
    }
}
