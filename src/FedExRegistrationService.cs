using System;
using System.Net;
using System.ServiceModel;
using System.Web.Services.Protocols;

using Brirero.Parcel.FedExLib.COM;
using Brirero.Parcel.FedExLib.RegistrationWebReference;

namespace Brirero.Parcel.FedExLib
{
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	[System.Runtime.InteropServices.Guid("7C348748-3963-49B2-A119-3F45C0840F8A")]
	[System.Runtime.InteropServices.ComVisible(true)]
	[System.Runtime.InteropServices.ProgId("FedExLib.FedExRegistrationService")]
	public sealed class FedExRegistrationService : ExtensionLibBase, IFedExRegistrationService, IExtensionLib
	{
		#region Constants
		/// <summary>
		/// Both endpoints are read once, when the type is first used, from the FedExTestUrl and
		/// FedExProductionUrl appSettings, falling back to the literal URLs; editing the config
		/// afterwards has no effect on a running process.
		/// </summary>
		private static readonly string TEST_URL = System.Configuration.ConfigurationManager.AppSettings["FedExTestUrl"] ?? "https://wsbeta.fedex.com:443/web-services";
		private static readonly string PRODUCTION_URL = System.Configuration.ConfigurationManager.AppSettings["FedExProductionUrl"] ?? "https://ws.fedex.com:443/web-services";
		#endregion

		#region Private Variables
		// Client Fields
		private string _CustomerContext = string.Empty;

		/// <summary>
		/// The web user key and password; when both are non-empty InitializeRequest sends them as
		/// the UserCredential. RegisterUser overwrites them with the newly assigned credential so
		/// that a following Subscribe authenticates as that user.
		/// </summary>
		private string _AccountUsername = string.Empty;
		private string _AccountPassword = string.Empty;
		private string _CustomerAccountNumber = string.Empty;
		/// <summary>
		/// Cleared by Subscribe, filled from the subscription reply on success, and sent as
		/// ClientDetail.MeterNumber by VersionCapture, which ties the three calls into an order.
		/// </summary>
		private string _CustomerMeterNumber = string.Empty;
		private string _CertProductID = string.Empty;
		private string _CertProductVersion = string.Empty;

		// Billing Address
		private string _BillingAddress1 = string.Empty;

		private string _BillingCity = string.Empty;
		private string _BillingStateProv = string.Empty;
		/// <summary>
		/// The country fields start as "US", unlike the other address fields, so a caller that
		/// never sets them still sends a country code.
		/// </summary>
		private string _BillingCountry = "US";
		private string _BillingPostalCode = string.Empty;

		// Customer Information
		private string _CustomerName = string.Empty;

		private string _CustomerAttention = string.Empty;
		private string _CustomerContactFirstName = string.Empty;
		private string _CustomerContactLastName = string.Empty;
		private string _CustomerAddress1 = string.Empty;
		private string _CustomerAddress2 = string.Empty;
		private string _CustomerCity = string.Empty;
		private string _CustomerStateProv = string.Empty;
		private string _CustomerCountry = "US";
		private string _CustomerPostalCode = string.Empty;
		private string _CustomerPhone = string.Empty;
		private string _CustomerEmail = string.Empty;

		// Response body
		private string _ResponseCode = string.Empty;
		/// <summary>
		/// Output values from the latest reply; Reset clears them at the start of every operation,
		/// so they never carry over from an earlier call.
		/// </summary>
		private string _AssignedAccountUsername = string.Empty;
		private string _AssignedAccountPassword = string.Empty;
		private string _SubscribeMeterNumber = string.Empty;
		private string _LastTransactionID = string.Empty;
		#endregion

		#region Public Properties
		/// <summary>
		/// Explicit implementation, so ResultCode is only visible through
		/// IFedExRegistrationService; it casts the base class result code to uint for COM callers.
		/// </summary>
		uint IFedExRegistrationService.ResultCode
		{ get { return (uint)base._ResultCode; } }

		public string CustomerContext
		{
			get { return _CustomerContext; }
			// Each setter in this class trims the value, so a null assignment throws
			// NullReferenceException, and leading or trailing spaces never reach the request.
			set { _CustomerContext = value.Trim(); }
		}

		public string AccountUsername
		{
			get { return _AccountUsername; }
			set { _AccountUsername = value.Trim(); }
		}

		public string AccountPassword
		{
			get { return _AccountPassword; }
			set { _AccountPassword = value.Trim(); }
		}

		public string CustomerAccountNumber
		{
			get { return _CustomerAccountNumber; }
			set { _CustomerAccountNumber = value.Trim(); }
		}	

		public string CustomerMeterNumber
		{
			get { return _CustomerMeterNumber; }
			set { _CustomerMeterNumber = value.Trim(); }
		}

		public string CertProductID
		{
			get { return _CertProductID; }
			set { _CertProductID = value.Trim(); }
		}

		public string CertProductVersion
		{
			get { return _CertProductVersion; }
			set { _CertProductVersion = value.Trim(); }
		}
		// Billing Address
		public string BillingAddress1
		{
			get { return _BillingAddress1; }
			set { _BillingAddress1 = value.Trim(); }
		}

		public string BillingCity
		{
			get { return _BillingCity; }
			set { _BillingCity = value.Trim(); }
		}

		public string BillingStateProv
		{
			get { return _BillingStateProv; }
			set { _BillingStateProv = value.Trim(); }
		}

		public string BillingCountry
		{
			get { return _BillingCountry; }
			set { _BillingCountry = value.Trim(); }
		}

		public string BillingPostalCode
		{
			get { return _BillingPostalCode; }
			set { _BillingPostalCode = value.Trim(); }
		}

		// Customer Information
		public string CustomerName
		{
			get { return _CustomerName; }
			set { _CustomerName = value.Trim(); }
		}

		public string CustomerAttention
		{
			get { return _CustomerAttention; }
			set { _CustomerAttention = value.Trim(); }
		}

		public string CustomerContactFirstName
		{
			get { return _CustomerContactFirstName; }
			set { _CustomerContactFirstName = value.Trim(); }
		}

		public string CustomerContactLastName
		{
			get { return _CustomerContactLastName; }
			set { _CustomerContactLastName = value.Trim(); }
		}

		public string CustomerAddress1
		{
			get { return _CustomerAddress1; }
			set { _CustomerAddress1 = value.Trim(); }
		}

		public string CustomerAddress2
		{
			get { return _CustomerAddress2; }
			set { _CustomerAddress2 = value.Trim(); }
		}

		public string CustomerCity
		{
			get { return _CustomerCity; }
			set { _CustomerCity = value.Trim(); }
		}

		public string CustomerStateProv
		{
			get { return _CustomerStateProv; }
			set { _CustomerStateProv = value.Trim(); }
		}

		public string CustomerCountry
		{
			get { return _CustomerCountry; }
			set { _CustomerCountry = value.Trim(); }
		}

		public string CustomerPostalCode
		{
			get { return _CustomerPostalCode; }
			set { _CustomerPostalCode = value.Trim(); }
		}

		public string CustomerPhone
		{
			get { return _CustomerPhone; }
			set { _CustomerPhone = value.Trim(); }
		}

		public string CustomerEmail
		{
			get { return _CustomerEmail; }
			set { _CustomerEmail = value.Trim(); }
		}
		// Response body
		public string AssignedAccountUsername
		{
			// Settable by callers, but Reset empties it and RegisterUser overwrites it, so a set
			// value lasts only until the next operation.
			get { return _AssignedAccountUsername; }
			set { _AssignedAccountUsername = value.Trim(); }
		}

		public string AssignedAccountPassword
		{
			get { return _AssignedAccountPassword; }
			set { _AssignedAccountPassword = value.Trim(); }
		}

		public string SubscribeMeterNumber
		{
			get { return _SubscribeMeterNumber; }
			set { _SubscribeMeterNumber = value.Trim(); }
		}

		public string LastTransactionID
		{
			// Read-only; InitializeRequest sets it to the CustomerContext if one was given,
			// otherwise to the generated random ID.
			get { return _LastTransactionID; }
		}
		#endregion

		#region Private Variables
		// FedEx web service registration request and response data containers.
		private Brirero.Parcel.FedExLib.RegistrationWebReference.RegistrationService registerService = null;
		/// <summary>
		/// These hold only the request and reply of the most recent operation; Reset nulls them all
		/// before each new call.
		/// </summary>
		private RegisterWebUserRequest regUserRequest = null;
		private RegisterWebUserReply regUserResponse = null;
		private SubscriptionRequest subscribeRequest = null;
		private SubscriptionReply subscribeResponse = null;
		private VersionCaptureRequest versionRequest = null;
		private VersionCaptureReply versionResponse = null;
		#endregion

		#region Constructor
		/// <summary>
		/// Starts in production mode; _TestFlag is read again by InitializeRequest on every
		/// request, so a later change to it selects the URL for the next call.
		/// </summary>
		public FedExRegistrationService()
		{
			// Default the id and version to 0000 for production.
			_TestFlag = false;
			_CertProductID = "0000";
			_CertProductVersion = "0000";

			// Reset runs before the service proxy exists; it never touches registerService, so the
			// order is harmless.
			Reset();

			// Create the sender
			try
			{
				// ServicePointManager.SecurityProtocol is process-wide, so assigning it here
				// forces TLS 1.2 on every later HttpWebRequest-based connection in the application
				// domain, not only on FedEx calls.
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
			
				registerService = new Brirero.Parcel.FedExLib.RegistrationWebReference.RegistrationService();
			}
			catch (Exception e)
			{
				// If the proxy cannot be built, registerService stays null and the result is set
				// to Failure; every later operation relies on registerService, starting with the
				// Url assignment in InitializeRequest.
				FedExWebServiceFunctions.HandleWSException("Failed to create FedExRegistrationService: RegistrationService creation failed.", this, e);
				SetResult(global::ExtensionLibResultCode.Failure, "Failed to create FedExRegistrationService.");
			}
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Clears only the per-call request, reply and output state; the input fields such as
		/// credentials, addresses and meter number keep their values between calls.
		/// </summary>
		override public void Reset()
		{
			regUserRequest = null;
			regUserResponse = null;

			subscribeRequest = null;
			subscribeResponse = null;

			versionRequest = null;
			versionResponse = null;

			_ResponseCode = string.Empty;
			_LastTransactionID = string.Empty;
			_SubscribeMeterNumber = string.Empty;
			_AssignedAccountUsername = string.Empty;
			_AssignedAccountPassword = string.Empty;
			base.Reset();
		}

		/// <summary>
		/// This method submits a web services user registration request to FedEx over the internet (HTTPS).
		/// </summary>
		/// <see cref="ExtensionLibBase._ResultCode">ExtensionLibBase._ResultCode</see>
		/// <returns>True if the request transaction was successful.  False if the request failed, the FedEx server was busy or did not respond.</returns>
		public bool RegisterUser()
		{
			bool results = false;

			_TransLog.Info("FedExLib.FedExRegistrationService.RegisterUser");

			// Perform common request initialization.
			Reset();
			// new registration, so remove last set of credentials
			_AccountUsername = null;
			// With both credentials null, InitializeRequest leaves out the UserCredential, so
			// registration is authenticated only by the parent credential. If the call fails, both
			// properties stay null rather than empty.
			_AccountPassword = null;

			// Initialize the web service request.
			WebAuthenticationDetail webAuthentication;
			TransactionDetail transactionDetail;
			string TransactionID;
			InitializeRequest(out webAuthentication, out transactionDetail, out TransactionID);

			// Populate generic attributes of the web services Server Request.
			regUserRequest = new RegisterWebUserRequest
			{
				TransactionDetail = transactionDetail,
				WebAuthenticationDetail = webAuthentication,
				Version = new VersionId()
			};

			// ClientDetail carries only the account number here; no meter number or product ID is
			// sent for registration.
			regUserRequest.ClientDetail = new ClientDetail
			{
				AccountNumber = _CustomerAccountNumber
			};
			_TransLog.InfoFormat("Account Number: {0}", _CustomerAccountNumber);

			// Only the SHIPPING category is requested.
			regUserRequest.Categories = new WebServiceCategoryType[]
			{ WebServiceCategoryType.SHIPPING };

			// The shipping address comes from the billing fields, and the contact address from the
			// customer fields; only Address1 goes into StreetLines, so CustomerAddress2 is never
			// sent.
			regUserRequest.ShippingAddress = new Address
			{
				StreetLines = new string[] { _BillingAddress1 },
				City = _BillingCity,
				StateOrProvinceCode = _BillingStateProv,
				PostalCode = _BillingPostalCode,
				CountryCode = _BillingCountry
			};
			regUserRequest.UserContactAndAddress = new ParsedContactAndAddress
			{
				Contact = new ParsedContact
				{
					PersonName = new ParsedPersonName
					{
						FirstName = _CustomerContactFirstName,
						LastName = _CustomerContactLastName
					},
					CompanyName = _CustomerName,
					PhoneNumber = _CustomerPhone,
					EMailAddress = _CustomerEmail
				},
				Address = new Address
				{
					StreetLines = new string[] { _CustomerAddress1 },
					City = _CustomerCity,
					StateOrProvinceCode = _CustomerStateProv,
					PostalCode = _CustomerPostalCode,
					CountryCode = _CustomerCountry
				}
			};

			// ParseResponse is called inside the try as well, so a null or unexpected reply that
			// makes it throw is handled by the same catch.
			try
			{
				_TransLog.InfoFormat("Connecting to FedEx Web Services ({0})...", registerService.Url);
				regUserResponse = registerService.registerWebUser(regUserRequest);

				results = ParseResponse("RegisterUserResponse", regUserResponse);
			}
			catch (Exception e)
			{
				FedExWebServiceFunctions.HandleWSException("Exception thrown during FedEx Web Services User Registration request.", this, e);

				// The checks compare exact runtime types, so a class derived from SoapException or
				// CommunicationException falls through to the plain Error branch without the
				// WebService or Network flag.
				if (e.GetType() == typeof(SoapException))
					SetResult(global::ExtensionLibResultCode.Error | global::ExtensionLibResultCode.WebService, "Failed to register new FedEx Web Services web user.");

				else if (e.GetType() == typeof(CommunicationException))
					SetResult(global::ExtensionLibResultCode.Error | global::ExtensionLibResultCode.Network, "Failed to register new FedEx Web Services web user.");

				else
					SetResult(global::ExtensionLibResultCode.Error, "Failed to register new FedEx Web Services web user.");

				return false;
			}

			// results is true only for SUCCESS, NOTE or WARNING, so credentials are read only from
			// replies that ParseResponse accepted.
			if (results)
			{
				try
				{
					// A reply without UserCredential makes this throw NullReferenceException,
					// which the catch below turns into an Error result and a false return.
					_AssignedAccountUsername = regUserResponse.UserCredential.Key;
					_AssignedAccountPassword = regUserResponse.UserCredential.Password;

					// Copying the assigned key into the account fields lets a following Subscribe
					// send it as the UserCredential without the caller setting it again.
					_AccountUsername = regUserResponse.UserCredential.Key;
					_AccountPassword = regUserResponse.UserCredential.Password;
					_TransLog.InfoFormat("Assigned User Key : {0}", _AccountUsername);
				}
				catch (Exception e)
				{
					_TransLog.DebugEx("Exception thrown during Web Meter Number retrieval.", e);
					SetError("An internal error has occured in FedExLib.FedExRegistrationService.RegisterUser: " + e.Message);
					SetResult(global::ExtensionLibResultCode.Error, "Missing Web Meter Number.");
					return false;
				}
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Expects the web user credential from RegisterUser, or set through the properties, in the
		/// account fields; on success the new meter number is written to both SubscribeMeterNumber
		/// and the CustomerMeterNumber field for VersionCapture.
		/// </summary>
		public bool Subscribe()
		{
			bool results = false;

			// Perform common request initialization.
			Reset();
			// Subscribe call does not include a meter number, so clear it to prevent it being send in the subscribe request from an existing defined meter value.
			_CustomerMeterNumber = string.Empty;

			_TransLog.Info("FedExLib.FedExRegistrationService.Subscribe");

			// Inittialize the Fedex request.
			WebAuthenticationDetail webAuthentication;
			TransactionDetail transactionDetail;
			string TransactionID;
			InitializeRequest(out webAuthentication, out transactionDetail, out TransactionID);

			// Populate generic attributes of the FedEx Server Request.
			subscribeRequest = new SubscriptionRequest
			{
				TransactionDetail = transactionDetail,
				WebAuthenticationDetail = webAuthentication,
				Version = new VersionId()
			};

			// The meter number was cleared above, so this ClientDetail carries the account number
			// alone.
			subscribeRequest.ClientDetail = new ClientDetail
			{
				AccountNumber = _CustomerAccountNumber
			};
			_TransLog.InfoFormat("Account Number: {0}", _CustomerAccountNumber);

			// The CSP solution ID and type are fixed values; CspTypeSpecified must be true or the
			// serializer leaves CspType out of the request.
			subscribeRequest.CspSolutionId = "014";
			subscribeRequest.CspType = CspType.CERTIFIED_SOLUTION_PROVIDER;
			subscribeRequest.CspTypeSpecified = true;

			// CustomerAttention is sent as the subscriber's PersonName; an empty CustomerName
			// becomes null, so it is not sent as an empty string.
			subscribeRequest.Subscriber = new Party
			{
				AccountNumber = _CustomerAccountNumber,
				Contact = new Contact
				{
					PersonName = _CustomerAttention,
					CompanyName = string.IsNullOrEmpty(_CustomerName) ? null : _CustomerName,
					PhoneNumber = _CustomerPhone
				},
				Address = new Address
				{
					StreetLines = new string[] { _CustomerAddress1 },
					City = _CustomerCity,
					StateOrProvinceCode = _CustomerStateProv,
					PostalCode = _CustomerPostalCode,
					CountryCode = _CustomerCountry
				}
			};

			// Unlike Subscriber, which uses the customer fields, the account shipping address uses
			// the billing fields.
			subscribeRequest.AccountShippingAddress = new Address
			{
				StreetLines = new string[] { _BillingAddress1 },
				City = _BillingCity,
				StateOrProvinceCode = _BillingStateProv,
				PostalCode = _BillingPostalCode,
				CountryCode = _BillingCountry
			};

			try
			{
				_TransLog.InfoFormat("Connecting to FedEx Web Services ({0})...", registerService.Url);
				subscribeResponse = registerService.subscription(subscribeRequest);

				results = ParseResponse("SubscribeResponse", subscribeResponse);
			}
			catch (Exception e)
			{
				FedExWebServiceFunctions.HandleWSException("Exception thrown during FedEx Web Services Subscription request.", this, e);

				if (e.GetType() == typeof(SoapException))
					SetResult(global::ExtensionLibResultCode.Error | global::ExtensionLibResultCode.WebService, "Failed to register new FedEx Web Services subscription.");

				else if (e.GetType() == typeof(CommunicationException))
					SetResult(global::ExtensionLibResultCode.Error | global::ExtensionLibResultCode.Network, "Failed to register new FedEx Web Services subscription.");

				else
					SetResult(global::ExtensionLibResultCode.Error, "Failed to register new FedEx Web Services subscription.");

				return false;
			}

			if (results)
			{
				try
				{
					// A reply without MeterDetail throws here and is reported as an Error result
					// by the catch.
					_SubscribeMeterNumber = subscribeResponse.MeterDetail.MeterNumber;
					_CustomerMeterNumber = subscribeResponse.MeterDetail.MeterNumber;
					_TransLog.InfoFormat("Assigned Web Meter Number : {0}", _SubscribeMeterNumber);
				}
				catch (Exception e)
				{
					_TransLog.DebugEx("Exception thrown during Web Meter Number retrieval.", e);
					SetError("An internal error has occured in FedExLib.FedExRegistrationService.Subscribe: " + e.Message);
					SetResult(global::ExtensionLibResultCode.Error, "Missing Web Meter Number.");
					return false;
				}
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Needs the account number, the meter number from Subscribe and the user credential; it
		/// sends the product ID and version, which default to "0000", and extracts no data from the
		/// reply.
		/// </summary>
		public bool VersionCapture()
		{
			bool results = false;

			// Perform common request initialization.
			Reset();

			_TransLog.Info("FedExLib.FedExRegistrationService.VersionCapture");

			// Inittialize the Fedex request.
			WebAuthenticationDetail webAuthentication;
			TransactionDetail transactionDetail;
			string TransactionID;
			InitializeRequest(out webAuthentication, out transactionDetail, out TransactionID);

			// Populate generic attributes of the FedEx Server Request.
			versionRequest = new VersionCaptureRequest
			{
				TransactionDetail = transactionDetail,
				WebAuthenticationDetail = webAuthentication,
				Version = new VersionId()
			};

			versionRequest.ClientDetail = new ClientDetail
			{
				AccountNumber = _CustomerAccountNumber,
				MeterNumber = _CustomerMeterNumber,
				ClientProductId = _CertProductID,
				ClientProductVersion = _CertProductVersion
			};
			// The product suite string is sent as the vendor platform, the same value
			// InitializeRequest puts into the transaction ID.
			versionRequest.VendorProductPlatform = ReqExtDefines.GetProductSuite(Properties.Resources.DefaultProductSuite);
			_TransLog.InfoFormat("Account Number: {0}", _CustomerAccountNumber);

			try
			{
				_TransLog.InfoFormat("Connecting to FedEx Web Services ({0})...", registerService.Url);
				versionResponse = registerService.versionCapture(versionRequest);

				results = ParseResponse("VersionCaptureResponse", versionResponse);
			}
			catch (Exception e)
			{
				FedExWebServiceFunctions.HandleWSException("Exception thrown during FedEx Web Services Version Capture request.", this, e);


				if (e.GetType() == typeof(SoapException))
					SetResult(global::ExtensionLibResultCode.Error | global::ExtensionLibResultCode.WebService, "Failed to upload FedEx Web Services version capture information.");

				else if (e.GetType() == typeof(CommunicationException))
					SetResult(global::ExtensionLibResultCode.Error | global::ExtensionLibResultCode.Network, "Failed to upload FedEx Web Services version capture information.");

				else
					SetResult(global::ExtensionLibResultCode.Error, "Failed to upload FedEx Web Services version capture information.");

				return false;
			}

			// The outcome is whatever ParseResponse decided; the reply stays in versionResponse
			// until the next Reset.
			if (results)
				return true;
			else
				return false;
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Must run before every request and before ParseResponse: it chooses the endpoint, builds
		/// the authentication detail, and sets _LastTransactionID, which ParseResponse then puts
		/// into its result messages.
		/// </summary>
		private void InitializeRequest(out WebAuthenticationDetail webAuthentication,
									   out TransactionDetail transactionDetail,
									   out string TransactionID)
		{
			string ProductStamp = ReqExtDefines.GetProductStamp();
			string ProductSuite = ReqExtDefines.GetProductSuite(Properties.Resources.DefaultProductSuite);
			TransactionID = Utils.GetRandomHexNumber(10);

			_TransLog.InfoFormat("{0} ({1}) [CID: {2} CV: {3}]",
									  ProductSuite,
									  ProductStamp,
									  _CertProductID,
									  _CertProductVersion);

			// The URL is set on each request, so switching _TestFlag between calls on the same
			// object moves the next call to the other server.
			if (_TestFlag)
			{    // Test FedEx Web Services
				registerService.Url = TEST_URL;
				_TransLog.Info("TEST MODE ENABLED. Using Fedex WebService BETA server.");
			}
			else
			{    // Production FedEx Web Services
				registerService.Url = PRODUCTION_URL;
				_TransLog.Info("PRODUCTION MODE ENABLED.");
			}

			// Only include user credentials when the username and password have been set.
			WebAuthenticationCredential userCredential = null;
			// Both values must be non-empty; with only one of them set, no user credential is sent
			// at all.
			if (!string.IsNullOrEmpty(_AccountUsername) && !string.IsNullOrEmpty(_AccountPassword))
			{
				userCredential = new WebAuthenticationCredential
				{
					Key = _AccountUsername,
					Password = _AccountPassword
				};
			}

			// The parent credential comes from the embedded resources and goes with every request,
			// while UserCredential may be null, as it is during RegisterUser.
			webAuthentication = new WebAuthenticationDetail
			{
				ParentCredential = new WebAuthenticationCredential
				{
					Key = Properties.Resources.wsCSPK,
					Password = Properties.Resources.wsCSPP
				},
				UserCredential = userCredential
			};

			// Record the complete transaction ID, including the Customer Context.
			transactionDetail = new TransactionDetail();
			// With suite "Ship", stamp "1.2", the default "0000" IDs and context "ORD1", the ID
			// becomes "Ship (1.2) [CID: 0000 CV: 0000] ORD1" and LastTransactionID becomes "ORD1";
			// with no context, the random hex ID takes its place.
			if (_CustomerContext.Length > 0)
			{
				transactionDetail.CustomerTransactionId = string.Format("{0} ({1}) [CID: {2} CV: {3}] {4}",
																				  ProductSuite,
																				  ProductStamp,
																				  _CertProductID,
																				  _CertProductVersion,
																				  _CustomerContext);
				_LastTransactionID = _CustomerContext;
			}
			else
			{
				transactionDetail.CustomerTransactionId = string.Format("{0} ({1}) [CID: {2} CV: {3}] {4}",
																				  ProductSuite,
																				  ProductStamp,
																				  _CertProductID,
																				  _CertProductVersion,
																				  TransactionID);
				_LastTransactionID = TransactionID;
			}
			_TransLog.InfoFormat("Transaction ID: {0}",_LastTransactionID);
		}

		/// <summary>
		/// Pulls HighestSeverity and Notifications from any of the three reply types, records the
		/// severity text in _ResponseCode, passes notifications on for error and alert handling,
		/// and returns true only for SUCCESS, NOTE or WARNING.
		/// </summary>
		private bool ParseResponse(string operation, Object response)
		{
			string TransactionID = _LastTransactionID;
			// Defaulting to FAILURE means a reply of any other type is treated as a fatal failure;
			// a null reply throws at GetType, and the caller's catch handles it.
			NotificationSeverityType highestSeverity = NotificationSeverityType.FAILURE;
			global::Brirero.Parcel.FedExLib.RegistrationWebReference.Notification[] notifications = null;

			if (response.GetType() == typeof(RegisterWebUserReply))
			{
				RegisterWebUserReply reply = (RegisterWebUserReply)response;
				highestSeverity = reply.HighestSeverity;
				notifications = reply.Notifications;
			}
			else if (response.GetType() == typeof(SubscriptionReply))
			{
				SubscriptionReply reply = (SubscriptionReply)response;
				highestSeverity = reply.HighestSeverity;
				notifications = reply.Notifications;
			}
			else if (response.GetType() == typeof(VersionCaptureReply))
			{
				VersionCaptureReply reply = (VersionCaptureReply)response;
				highestSeverity = reply.HighestSeverity;
				notifications = reply.Notifications;
			}

			// First check on the master status and set up the return result accordingly
			_TransLog.InfoFormat("FedEx Web Services " + operation + ": Master Status Code = {0}", highestSeverity.ToString());

			// The response code is the severity enum's name, such as "WARNING" or "ERROR".
			_ResponseCode = highestSeverity.ToString();

			// Process the Status Detail part of the reply. There can be 0 or more
			// StatusDetail objects, so it's an array.  We'll display error
			// messages if present.
			if (notifications != null)
			{
				// Good place for a breakpoint to watch notification warnings related to successful response.
				FedExWebServiceFunctions.SetFedExErrorsAndAlerts<RegistrationWebReference.Notification>(this, notifications, TransactionID);
			}

			// NOTE and WARNING count as success, so a reply with warnings still returns true while
			// its notifications have already been passed on above.
			if (highestSeverity == NotificationSeverityType.SUCCESS ||
				highestSeverity == NotificationSeverityType.NOTE ||
				highestSeverity == NotificationSeverityType.WARNING)
			{
				SetResult(global::ExtensionLibResultCode.Success, "FedEx Web Services response for " + operation + " transaction " + TransactionID + " was successful.");
				// Good place for a breakpoint to watch the detail of the response.
				return true;
			}
			else if (highestSeverity == NotificationSeverityType.ERROR)
			{
				SetResult(global::ExtensionLibResultCode.Error | global::ExtensionLibResultCode.WebService, "FedEx Web Services response for " + operation + " transaction " + TransactionID + " indicates one or more errors.");
			}
			else if (highestSeverity == NotificationSeverityType.FAILURE)
			{
				SetResult(global::ExtensionLibResultCode.Failure | global::ExtensionLibResultCode.WebService, "FedEx Web Services response for " + operation + " transaction " + TransactionID + " indicates one or more fatal errors.");
			}
			// A severity outside the listed five returns false without setting a result in this
			// method.
			return false;
		}
		#endregion

		/// <summary>
		/// This method performs the actual cleanup of unmanaged resources for this class only.
		/// </summary>
		/// <param name="disposing">This parameter determines whether the instance is actually being disposed.</param>
		override protected void Dispose(bool disposing)
		{
			// disposedValue makes repeated Dispose calls do nothing after the first.
			if (!this.disposedValue)
			{
				if (disposing)
				{
					// The proxy is disposed only on the explicit-dispose path, not when called
					// from a finalizer.
					if (registerService != null)
						registerService.Dispose();
				}

				// Important to always clear this for ease of reuse.
				Reset();

				// Call the base class implementation.
				base.Dispose(disposing);

				// Set after base.Dispose, so the base class still sees the flag as false while it
				// runs.
				this.disposedValue = true;
			}
		}
	}
}
