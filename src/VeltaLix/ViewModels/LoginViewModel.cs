/*
 * Drives the login screen. On construction it probes for a local or remote QuickBooks Desktop
 * session and records the open company file. On login it authenticates against Ralvira off the UI
 * thread and loads the user's company accounts. With one account it switches to that account and
 * replaces the main window with MenuView; with several it reveals a company picker, whose
 * CheckedLoggedin command performs the same switch. Visibility is exposed as the strings "Visible"
 * and "Hidden", and each setter raises PropertyChanged only when the value differs.
 */
using Ralvira;
using Ralvira.Data;
using VeltaLix.Models;
using VeltaLix.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace VeltaLix.ViewModels
{
    public class LoginViewModel : ViewModelBase
    {
		private bool _isLoggingIn = false;
		private string _loginStatusText = "";
		private string _hasQBConnectionError = "Hidden";
		private string _loginStatusLabel = "*Invalid email or password";
		private string _failedloggedin = "Hidden";
		private string _hasMultipleAccounts = "Hidden";
		/// <summary>
		/// An empty string means not yet computed; TestMode and DebugMode fill these fields on
		/// their first read.
		/// </summary>
		private string _testMode = "";
		private string _debugMode = "";
		private string _errorInfo = "";

		public string version;
		public ICommand LoginCommand { get; private set; }
		public ICommand CompanySelectCommand { get; set; }
		public ICommand TryConnection { get; set; }
        public ICommand CloseApplictation { get; set; }
		public ICommand CancelCommand { get; set; }
        /// <summary>
        /// Set by TestConnection whenever a session begins; it stays empty if no company file could
        /// be opened.
        /// </summary>
        public static string QBCompanyFile { get; private set; } = string.Empty;

        public static string AssemblyVersion

        {

            get

            {

                Assembly thisAssembly = Assembly.GetExecutingAssembly();

                System.Version version = thisAssembly.GetName().Version;

                return $"v.{version.ToString(4)}";
            }
        }
        public LoginViewModel()
		{
			// TestConnection handles its own failures; this catch covers anything that still
			// escapes it, such as a throw from its finally block.
			try
			{
				TestConnection();
			}
			catch
			{

				HasQBConnectionError = "Visible";
				ErrorInfo = "QuickBooks Desktop not found on this machine.";
			}


			// Login receives the view as its parameter so the password can be read from it; the
			// other commands take no parameter.
			LoginCommand = new RelayCommand(EnsureConnectedToRalvira);

			CompanySelectCommand = new Prism.Commands.DelegateCommand(CheckedLoggedin);

			TryConnection = new Prism.Commands.DelegateCommand(TestConnection);

			CancelCommand = new Prism.Commands.DelegateCommand(CloseApplication);

			// Company selection stays disabled until a login returns more than one account.
			EnableAccountSelection = false;
		}
		public bool IsLoggingIn
		{
			get => _isLoggingIn;
			set
			{
				if (_isLoggingIn != value)
				{
					_isLoggingIn = value;
					RaisePropertyChanged(nameof(IsLoggingIn));
				}
			}
		}

		public string LoginStatusText
		{
			get => _loginStatusText;
			set
			{
				if (_loginStatusText != value)
				{
					_loginStatusText = value;
					RaisePropertyChanged(nameof(LoginStatusText));
				}
			}
		}
		private string _emailAddress;
		public string EmailAddress
		{
			get => _emailAddress;
			set
			{
				if (_emailAddress != value)
				{
					_emailAddress = value;
					RaisePropertyChanged(nameof(EmailAddress));
				}
			}
		}

		private string _passwordString;
		public string PasswordString
		{
			get => _passwordString;
			set
			{
				if (_passwordString != value)
				{
					_passwordString = value;
					RaisePropertyChanged(nameof(PasswordString));
				}
			}
		}

		private List<RalviraLogin> _getCompanyAccounts;
		public List<RalviraLogin> GetCompanyAccounts
		{
			get => _getCompanyAccounts;
			set
			{
				if (_getCompanyAccounts != value)
				{
					_getCompanyAccounts = value;
					RaisePropertyChanged(nameof(GetCompanyAccounts));
				}
			}
		}

		private int? _selectedCompany;
		public int? SelectedCompany
		{
			get => _selectedCompany;
			set
			{
				if (_selectedCompany != value)
				{
					_selectedCompany = value;
					RaisePropertyChanged(nameof(SelectedCompany));
				}
			}
		}

		private bool _enableAccountSelection;
		public bool EnableAccountSelection
		{
			get => _enableAccountSelection;
			set
			{
				if (_enableAccountSelection != value)
				{
					_enableAccountSelection = value;
					RaisePropertyChanged(nameof(EnableAccountSelection));
				}
			}
		}
		public string HasQBConnectionError
		{
			get => _hasQBConnectionError;
			set
			{
				if (_hasQBConnectionError != value)
				{
					// Any value other than "Visible" is stored as "Hidden", so the flag never
					// holds a third state.
					_hasQBConnectionError = (value == "Visible" ? "Visible" : "Hidden");
					RaisePropertyChanged(nameof(HasQBConnectionError));
				}
			}
		}

		public string LoginStatusLabel
		{
			get => _loginStatusLabel;
			set
			{
				if (_loginStatusLabel != value)
				{
					_loginStatusLabel = value;
					RaisePropertyChanged(nameof(LoginStatusLabel));
				}
			}
		}

		public string FailedLoggedin
		{
			get => _failedloggedin;
			set
			{
				if (_failedloggedin != value)
				{
					_failedloggedin = value;
					RaisePropertyChanged(nameof(FailedLoggedin));
				}
			}
		}
		private string _hideLoginThings;
		public string HideLoginThings
		{
			get => _hideLoginThings;
			set
			{
				if (_hideLoginThings != value)
				{
					_hideLoginThings = value;
					RaisePropertyChanged(nameof(HideLoginThings));
				}
			}
		}
		public string HasMultipleAccounts
		{
			get => _hasMultipleAccounts;
			set
			{
				if (_hasMultipleAccounts != value)
				{
					_hasMultipleAccounts = value;
					// HideLoginThings is kept as the inverse of this flag, so exactly one of the
					// two reads "Visible" after each change.
					HideLoginThings = (_hasMultipleAccounts == "Visible" ? "Hidden" : "Visible");
					RaisePropertyChanged(nameof(HasMultipleAccounts));
				}
			}
		}

		public string TestMode
		{
			get
			{
				if (_testMode == "")
				{
					// Computed once from the Ralvira API environment: Staging gives "Visible", any
					// other environment gives "Hidden".
					_testMode = (RalviraConnect.RalviraController.ApiSettings.Environment == RalviraEnvironment.Staging ? "Visible" : "Hidden");
					RaisePropertyChanged(nameof(TestMode));
				}
				return _testMode;
			}
		}
		
		public string DebugMode
		{
			get
			{
				if (_debugMode == "")
				{
					_debugMode = (debugMode ? "Visible" : "Hidden");
					RaisePropertyChanged(nameof(DebugMode));
				}
				return _debugMode;
			}
		}
		public string ErrorInfo
		{
			get => _errorInfo;
			set
			{
				if (_errorInfo != value)
				{
					_errorInfo = value;
					RaisePropertyChanged(nameof(ErrorInfo));
				}
			}
		}


		/// <summary>
		/// Copies the secure password into unmanaged memory and reads it back as a managed string.
		/// The finally block zeroes and frees the unmanaged copy even if the read throws. A null
		/// input returns an empty string.
		/// </summary>
		private string ConvertToUnsecureString(SecureString securePassword)
		{
			if (securePassword == null)
				return string.Empty;

			IntPtr unmanagedString = IntPtr.Zero;
			try
			{
				unmanagedString = System.Runtime.InteropServices.Marshal.SecureStringToGlobalAllocUnicode(securePassword);
				return System.Runtime.InteropServices.Marshal.PtrToStringUni(unmanagedString);
			}
			finally
			{
				System.Runtime.InteropServices.Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
			}
		}

		/// <summary>
		/// Creates the session manager from its COM class id and tries a local connection. On a
		/// "connection type could not be found" error it retries as a remote connection. Success
		/// clears the error flag and records the company file; once a session manager exists, every
		/// path closes the connection in finally.
		/// </summary>
		private void TestConnection()
		{
			// Cleared first so that a retry through TryConnection does not show a stale message.
			ErrorInfo = "";
			QBFC13Lib.QBSessionManager session;
			try
			{
				// A failure here leaves no session to close, so this path returns before the
				// try/finally that ends and closes one.
				Type qbSessionManagerType = Type.GetTypeFromCLSID(new Guid("{22E885D7-FB0B-49E3-B905-CCA6BD526B52}"));
				session = (QBFC13Lib.QBSessionManager)Activator.CreateInstance(qbSessionManagerType);
			}
			catch
			{
				HasQBConnectionError = "Visible";
				ErrorInfo = "QuickBooks Desktop SDK not registered on this machine.";
				return;
			}

			bool sessionBegun = false;
			try
			{
				QBFC13Lib.IMsgSetRequest requestMsgSet = session.CreateMsgSetRequest("US", 8, 0);
				requestMsgSet.Attributes.OnError = QBFC13Lib.ENRqOnError.roeContinue;
				session.OpenConnection2("", "Belmelia", QBFC13Lib.ENConnectionType.ctLocalQBD);
				session.BeginSession(string.Empty, QBFC13Lib.ENOpenMode.omDontCare);
				sessionBegun = true;
				HasQBConnectionError = "Hidden";
				QBCompanyFile = session.GetCurrentCompanyFileName();
				return;
			}
			catch (Exception ex)
			{
				HasQBConnectionError = "Visible";
				ErrorInfo = ex.Message;


				// Only this message triggers the remote fallback; any other error leaves the flag
				// visible with its message shown.
				if (ex.Message.ToLower().Contains("connection type could not be found"))
				{
					// A session is ended only if one was begun; ending one that never began throws.
					if (sessionBegun)
					{
						session.EndSession();
						sessionBegun = false;
					}
					// The same session manager is reused for the remote attempt, so the local
					// connection is closed before reopening.
					session.CloseConnection();

					try
					{
						session.OpenConnection2("", "Belmelia", QBFC13Lib.ENConnectionType.ctRemoteQBD);
						session.BeginSession(string.Empty, QBFC13Lib.ENOpenMode.omDontCare);
						sessionBegun = true;
						HasQBConnectionError = "Hidden";
						QBCompanyFile = session.GetCurrentCompanyFileName();
						
					}
					catch (Exception ex2)
					{
						// Appended, so the local and the remote failure messages both appear, one
						// per line, while the flag stays "Visible".
						ErrorInfo += $"\r\n{ex2.Message}";
					}
				}
				return;
			}
			finally
			{
				// Runs after both return paths, so a begun session is ended and the connection closed.
				if (sessionBegun)
					session.EndSession();
				session.CloseConnection();
			}

		}
		/// <summary>
		/// Reads the credentials on the UI thread, then runs authentication and account listing on
		/// a worker thread, posting status text through the dispatcher. It then branches on the
		/// account count: zero marks the login failed, one switches straight into MenuView, and
		/// more than one reveals company selection. Being async void, it catches every exception
		/// itself, and finally always clears the busy flag and the status text.
		/// </summary>
		private async void EnsureConnectedToRalvira(object parameter)
		{
			// Get the parameter in the correct context.
			if (parameter is IHavePassword withPassword)
			{
				SecureString securePassword = withPassword.Password;
				PasswordString = ConvertToUnsecureString(securePassword);
			}

			// Captured into locals so the worker thread uses fixed values rather than reading the
			// bindable properties.
			string email = EmailAddress;
			string password = PasswordString;
		
			IsLoggingIn = true;
			LoginStatusText = "Connecting to QuickBooks...";

			try
			{
				await Task.Run(() =>
				{
					// Keep UI updates inside dispatcher calls
					Application.Current.Dispatcher.Invoke(() => LoginStatusText = "Authenticating...");
					RalviraConnect.EnsureConnectedToRalvira(email, password);

					Application.Current.Dispatcher.Invoke(() => LoginStatusText = "Loading accounts...");
					var accounts = RalviraConnect.RalviraController.ListAccounts();

					// Dispatcher.Invoke blocks until the assignment runs, so GetCompanyAccounts is
					// already set when the awaited task completes and the checks below run.
					Application.Current.Dispatcher.Invoke(() => GetCompanyAccounts = accounts);
				});

				// ---- BACK ON UI THREAD ----
				if (GetCompanyAccounts == null || GetCompanyAccounts.Count == 0)
				{
					FailedLoggedin = "Visible";
					LoginStatusLabel = "No accounts found for this user.";
					return;
				}

				// For example, a single login is switched to by its UserID and the menu opens;
				// with three logins the picker is shown instead.
				if (GetCompanyAccounts.Count == 1)
				{
					LoginStatusText = "Opening application...";

					// ---- SWITCH ACCOUNT OFF THE UI THREAD ----
					await Task.Run(() =>
					{
						RalviraConnect.RalviraController.SwitchAccount(GetCompanyAccounts[0].UserID);
					});
					// First handle UI state
					FailedLoggedin = "Hidden";
					EnableAccountSelection = false;

					// Finally switch the window (must run on UI thread)
					var menuWindow = new MenuView();
					// The menu is shown before the login window closes, because under WPF's
					// default OnLastWindowClose mode, closing the only open window would end the
					// application.
					menuWindow.Show();

					Application.Current.MainWindow.Close();
					Application.Current.MainWindow = menuWindow;
				}
				else
				{
					EnableAccountSelection = true;
					HasMultipleAccounts = "Visible";
					LoginStatusLabel = "Select a Company";
					FailedLoggedin = "Hidden";
				}

			}
			catch (RalviraException ex)
			{
				// RalviraException messages are shown as they are; any other error gets a generic
				// label, and its message appears only in the dialog.
				FailedLoggedin = "Visible";
				LoginStatusLabel = ex.Message;
				MessageBox.Show(ex.Message, "Login Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
			}
			catch (Exception ex)
			{
				FailedLoggedin = "Visible";
				LoginStatusLabel = "Unexpected error. Please try again.";
				MessageBox.Show($"Unexpected error:\r\n{ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
			finally
			{
				IsLoggingIn = false;
				LoginStatusText = "";
			}
		}
	

		public void CheckedLoggedin()
		{
			// Zero is treated like no selection, so a company id of 0 can never be chosen.
			if (SelectedCompany == null || SelectedCompany == 0)
			{
				MessageBox.Show(
					"Please select a company to continue.",
					"Select Company",
					MessageBoxButton.OK,
					MessageBoxImage.Information);
				return;
			}

			// This switch runs on the UI thread, unlike the single-account login path, which
			// switches on a worker thread.
			RalviraConnect.RalviraController.SwitchAccount((int)SelectedCompany);
			if (debugMode)
			    MessageBox.Show("Initialized menuWindow");

			// Uses the same show-then-close window swap as the single-account login path.
			MenuView menuWindow = new MenuView();
			menuWindow.Show();

			Application.Current.MainWindow.Close();
			Application.Current.MainWindow = menuWindow;
		}

		public void CloseApplication()
        {
			// Shutdown ends the application even while other windows are still open.
			Application.Current.Shutdown();
        }
		
	}
}
