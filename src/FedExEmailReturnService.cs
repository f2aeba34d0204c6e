using System;
using System.Net;
using System.Runtime.InteropServices;
using Brirero.DiagLib;
using Res = Brirero.Parcel.FedExLib.Properties.Resources;
using Brirero.Parcel.FedExLib.COM;
using Brirero.Parcel.FedExLib.OpenShipWebReference;
using ServiceType = Brirero.Parcel.FedExLib.OpenShipWebReference.ServiceType;
using ResCode = global::ExtensionLibResultCode;

namespace Brirero.Parcel.FedExLib
{
	//--------------------------------------------------------------------------
	/// <summary>
	/// Provides access to a Fedex OpenShipService
	/// </summary>
	/// <remarks>
	/// ProgId specified here to override namespace-based progid
	/// </remarks>
	[Guid("32F34390-69AD-45CF-B8F4-2938B41BD502")]
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None),
	ProgId("FedExLib.FedExEmailReturnService")]
	public sealed class FedExEmailReturnService : ExtensionLibBase, IFedExEmailReturnService
	{
		#region Constants

		/// <summary> Test url</summary>
		private static readonly string TEST_URL = (System.Configuration.ConfigurationManager.AppSettings["FedExTestUrl"] ?? "https://wsbeta.fedex.com:443/web-services") + "/ship";

		/// <summary> Production url</summary>
		private static readonly string PRODUCTION_URL = (System.Configuration.ConfigurationManager.AppSettings["FedExProductionUrl"] ?? "https://ws.fedex.com:443/web-services") + "/ship";
			
		#endregion // Constants

		#region Member Variables
		// Request Properties
		private string _CustomerContext           = string.Empty;
		private string _AccountUsername           = string.Empty;
		private string _AccountPassword           = string.Empty;
		private string _CustomerAccountNumber     = string.Empty;
		private string _CustomerMeterNumber       = string.Empty;
		private string _CertProductID             = string.Empty;
		private string _CertProductVersion        = string.Empty;
		private string _ShipDate                  = string.Empty;
		private string _ShipTime                  = string.Empty;
		private string _ReadyDate                 = string.Empty;
		private string _ReadyTime                 = string.Empty;
		private string _LatestPickupTime          = string.Empty;
		private string _CourierInstructions       = string.Empty;
		private string _CustomerReference         = string.Empty;
		private string _RMANumber                 = string.Empty;
		private string _RMAReason                 = string.Empty;
		private string _ItemDescription           = string.Empty;
		private string _ServiceType               = string.Empty;
		private string _PackagingType             = string.Empty;
		private int    _PackageCount              = 1;
		private string _WeightValue               = string.Empty;
		private bool   _MetricWeightUnits         = false;
		private bool   _UseSaturdayDelivery       = false;
		private string _PaymentType               = string.Empty;
		private string _PaymentAccountNumber      = string.Empty;
		private string _InsuredAmount             = string.Empty;
		private string _InsuredCurrencyCode       = string.Empty;
		private string _ShipFromName              = string.Empty;
		private string _ShipFromAttention         = string.Empty;
		private string _ShipFromAddress1          = string.Empty;
		private string _ShipFromAddress2          = string.Empty;
		private string _ShipFromAddress3          = string.Empty;
		private string _ShipFromCity              = string.Empty;
		private string _ShipFromStateProv         = string.Empty;
		private string _ShipFromCountry           = "US";
		private string _ShipFromPostalCode        = string.Empty;
		private string _ShipFromPhone             = string.Empty;
		private string _ShipFromEmail             = string.Empty;
		private string _ShipToName                = string.Empty;
		private string _ShipToAttention           = string.Empty;
		private string _ShipToAddress1            = string.Empty;
		private string _ShipToAddress2            = string.Empty;
		private string _ShipToAddress3            = string.Empty;
		private string _ShipToCity                = string.Empty;
		private string _ShipToStateProv           = string.Empty;
		private string _ShipToCountry             = "US";
		private string _ShipToPostalCode          = string.Empty;
		private string _ShipToPhone               = string.Empty;
		private string _ShipToEmail               = string.Empty;
		private string _EmailReturnURLExpirationDate         = string.Empty;
		private string _EmailReturnMerchantPhone             = string.Empty;
		private string _EmailReturnShipToEMailAddress        = string.Empty;
		private string _EmailReturnNotificationEMailAddress  = string.Empty;
		private string _EmailReturnURLNotificationMessage    = string.Empty;
		private string _CancelConfirmationNumber  = string.Empty;
		private string _CancelDispatchDate        = string.Empty;
		private string _CancelDispatchLocationId  = string.Empty;
		// Response Properties
		private string _ResponseCode              = string.Empty;
		private string _ConfirmationNumber        = string.Empty;
		private string _TrackingNumber            = string.Empty;
		private string _ConfirmedDispatchDate     = string.Empty;
		private string _ConfirmedLocation         = string.Empty;
		private string _ConfirmedAccessTime       = string.Empty;
		private string _ConfirmedCutoffTime       = string.Empty;
		private string _ConfirmedDeliveryCommit   = string.Empty;
		private string _ConfirmedLabelURL         = string.Empty;
		private string _ConfirmedLabelUserID      = string.Empty;
		private string _ConfirmedLabelPassword    = string.Empty;
		private string _LastTransactionID         = string.Empty;
		// Communication Objects
		private OpenShipService                    shipService    = null;
		private CreateOpenShipmentRequest          emailRequest  = null;
		private CreateOpenShipmentReply            emailResponse = null;
		#endregion

		#region Properties

		#region Interface Properties -> @Result
		/// <summary>
		/// The result code is exposed through the COM interface as an unsigned value cast from the
		/// internal code, so flag combinations such as Error with WebService reach COM callers as a
		/// single bit pattern.
		/// </summary>
		uint IFedExEmailReturnService.ResultCode { get { return (uint)_ResultCode; } }
		#endregion

		#region Interface Properties -> @Request
		/// <summary>
		/// This value is assigned to the TransactionId field of the response.
		/// </summary>
		/// <remarks>This value does not get used on subsequent transactions, TransactionID is used instead.</remarks>
		public string CustomerContext
		{
			get{ return _CustomerContext; }
			set{
				// Every string setter trims its value; passing null throws a
				// NullReferenceException from Trim rather than storing null.
				_CustomerContext = value.Trim();
			}
		}

		/// <summary>
		/// Authentication Key
		/// </summary>
		public string AccountUsername
		{
			get{ return _AccountUsername; }
			set{
				_AccountUsername = value.Trim();
			}
		}

		/// <summary>
		/// Authentication Key
		/// </summary>
		public string AccountPassword
		{
			get{ return _AccountPassword; }
			set{
				_AccountPassword = value.Trim();
			}
		}

		/// <summary>
		/// Fedex client account number.
		/// </summary>
		public string CustomerAccountNumber
		{
			get{ return _CustomerAccountNumber; }
			set{
				_CustomerAccountNumber = value.Trim();
			}
		}

		/// <summary>
		/// Fedex client meter number.
		/// </summary>
		public string CustomerMeterNumber
		{
			get{ return _CustomerMeterNumber; }
			set{
				_CustomerMeterNumber = value.Trim();
			}
		}

		/// <summary>
		/// 4 character string identifying the product that is using this extension.
		/// </summary>
		/// <remarks>
		/// Required for Fedex Certification
		/// </remarks>
		public string CertProductID
		{
			get{ return _CertProductID; }
			set{
				_CertProductID = value.Trim();
			}
		}

		/// <summary>
		/// 4 character string identifying the version of the product that is using this extension.
		/// </summary>
		/// <remarks>
		/// Required for Fedex Certification
		/// </remarks>
		public string CertProductVersion
		{
			get{ return _CertProductVersion; }
			set{
				_CertProductVersion = value.Trim();
			}
		}

		/// <summary>
		/// Shipment date, Format YYYY-MM-DD
		/// </summary>
		/// <remarks>If not set, current time will be used</remarks>
		public string ShipDate
		{
			get{ return _ShipDate; }
			set{
				_ShipDate = value.Trim();
			}
		}

		/// <summary>
		/// Shipment time -- HH:MM:SS
		/// </summary>
		/// <remarks>If not set, current time will be used</remarks>
		public string ShipTime
		{
			get{ return _ShipTime; }
			set{
				_ShipTime = value.Trim();
			}
		}

		/// <summary>
		/// Pickup date.
		/// </summary>
		public string ReadyDate
		{
			get{ return _ReadyDate; }
			set{
				_ReadyDate = value.Trim();
			}
		}

		/// <summary>
		/// Pickup time.
		/// </summary>
		public string ReadyTime
		{
			get{ return _ReadyTime; }
			set{
				_ReadyTime = value.Trim();
			}
		}

		/// <summary>
		/// Latest pickup time.
		/// </summary>
		public string LatestPickupTime
		{
			get{ return _LatestPickupTime; }
			set{
				_LatestPickupTime = value.Trim();
			}
		}

		/// <summary>
		/// Courier Instructions
		/// </summary>
		public string CourierInstructions
		{
			get{ return _CourierInstructions; }
			set{
				_CourierInstructions = value.Trim();
			}
		}

		/// <summary>
		/// User assigned reference string for this return pickup request.
		/// </summary>
		public string CustomerReference
		{
			get{ return _CustomerReference; }
			set{
				_CustomerReference = value.Trim();
			}
		}

		/// <summary>
		/// RMA Number
		/// </summary>
		public string RMANumber
		{
			get{ return _RMANumber; }
			set{
				_RMANumber = value.Trim();
			}
		}

		/// <summary>
		/// RMA Reason
		/// </summary>
		public string RMAReason
		{
			get{ return _RMAReason; }
			set{
				_RMAReason = value.Trim();
			}
		}

		/// <summary>
		/// Return Item Description
		/// </summary>
		public string ItemDescription
		{
			get{ return _ItemDescription; }
			set{
				_ItemDescription = value.Trim();
			}
		}

		/// <summary>
		/// Fedex service to use for this return pickup request.
		/// </summary>
		/// <remarks>
		/// Must be a 2-digit service code string.
		/// </remarks>
		public string ServiceType
		{
			get{ return _ServiceType; }
			set{
				_ServiceType = value.Trim();
			}
		}

		/// <summary>
		/// Fedex packaging to use for this return pickup request.
		/// </summary>
		/// <remarks>
		///  Must be a 2-digit package type code string.
		///  </remarks>
		public string PackagingType
		{
			get{ return _PackagingType; }
			set{
				_PackagingType = value.Trim();
			}
		}

		/// <summary>
		/// Indicates the total number of packages in this shipment.
		/// </summary>
		public int PackageCount
		{
			get{ return _PackageCount; }
			set{
				_PackageCount = value;
			}
		}

		/// <summary>
		/// Weight of the package.
		/// </summary>
		public string WeightValue
		{
			get{ return _WeightValue; }
			set{
				_WeightValue = value.Trim();
			}
		}

		/// <summary>
		/// Select between metric and US unit weights
		/// </summary>
		public bool MetricWeightUnits
		{
			get{ return _MetricWeightUnits; }
			set{
				_MetricWeightUnits = value;
			}
		}

		/// <summary>
		/// Indicates if this package should be shipped using Fedex Saturday Delivery.
		/// </summary>
		public bool UseSaturdayDelivery
		{
			get{ return _UseSaturdayDelivery; }
			set {_UseSaturdayDelivery = value;}
		}

		/// <summary>
		/// Shipping chages payment option:
		/// SENDER, RECIPIENT, THIRD_PARTY, or COLLECT
		/// </summary>
		public string PaymentType
		{
			get{ return _PaymentType; }
			set{
				_PaymentType = value.Trim();
			}
		}

		/// <summary>
		/// Required when paying for shipment with a Fedex account
		/// </summary>
		public string PaymentAccountNumber
		{
			get{ return _PaymentAccountNumber; }
			set{
				_PaymentAccountNumber = value.Trim();
			}

		}

		/// <summary>
		/// Extra cost for insurance coverage on this shipment.
		/// </summary>
		public string InsuredAmount
		{
			get{ return _InsuredAmount; }
			set{
				_InsuredAmount = value.Trim();
			}
		}

		/// <summary>
		/// Currency code for Insured Value amount in this shipment.
		/// </summary>
		public string InsuredCurrencyCode
		{
			get{ return _InsuredCurrencyCode; }
			set{
				_InsuredCurrencyCode = value.Trim();
			}
		}

		/// <summary>
		/// Return Pickup Requestor: Company Name
		/// </summary>
		public string ShipFromName
		{
			get{ return _ShipFromName; }
			set{
				_ShipFromName = value.Trim();
			}
		}

		/// <summary>
		/// Return Pickup Requestor: Attention
		/// </summary>
		public string ShipFromAttention
		{
			get{ return _ShipFromAttention; }
			set{
				_ShipFromAttention = value.Trim();
			}
		}

		/// <summary>
		/// Return Pickup Requestor: Address Line 1
		/// </summary>
		public string ShipFromAddress1
		{
			get{ return _ShipFromAddress1; }
			set{
				_ShipFromAddress1 = value.Trim();
			}
		}

		/// <summary>
		/// Return Pickup Requestor: Address Line 2
		/// </summary>
		public string ShipFromAddress2
		{
			get{ return _ShipFromAddress2; }
			set{
				_ShipFromAddress2 = value.Trim();
			}
		}

		/// <summary>
		/// Return Pickup Requestor: Address Line 3
		/// </summary>
		public string ShipFromAddress3
		{
			get{ return _ShipFromAddress3; }
			set{
				_ShipFromAddress3 = value.Trim();
			}
		}

		/// <summary>
		/// Return Pickup Requestor: City
		/// </summary>
		public string ShipFromCity
		{
			get{ return _ShipFromCity; }
			set{
				_ShipFromCity = value.Trim();
			}
		}

		/// <summary>
		/// Return Pickup Requestor: State/Province
		/// </summary>
		public string ShipFromStateProv
		{
			get{ return _ShipFromStateProv; }
			set{
				_ShipFromStateProv = value.Trim();
			}
		}

		/// <summary>
		/// Return Pickup Requestor: Country Code
		/// </summary>
		public string ShipFromCountry
		{
			get {return _ShipFromCountry;}
			set {_ShipFromCountry = value.Trim();}
		}

		/// <summary>
		/// Return Pickup Requestor: Postal Code
		/// </summary>
		public string ShipFromPostalCode
		{
			get{ return _ShipFromPostalCode; }
			set{
				_ShipFromPostalCode = value.Trim();
			}
		}

		/// <summary>
		/// Return Pickup Requestor: Phone number
		/// </summary>
		public string ShipFromPhone
		{
			get{ return _ShipFromPhone; }
			set{
				_ShipFromPhone = value.Trim();
			}
		}
		
		/// <summary>
		/// Return Pickup Requestor: E-Mail Address
		/// </summary>
		public string ShipFromEmail
		{
			get{ return _ShipFromEmail; }
			set{
				_ShipFromEmail = value.Trim();
			}
		}

		// ShipTo Address Properties
		/// <summary>
		/// Return Pickup Location: Company Name
		/// </summary>
		public string ShipToName
		{
			get{ return _ShipToName; }
			set{
				_ShipToName = value.Trim();
			}
		}

		/// <summary>
		/// Return Pickup Location: Attention care of
		/// </summary>
		public string ShipToAttention
		{
			get{ return _ShipToAttention; }
			set{
				_ShipToAttention = value.Trim();
			}
		}

		/// <summary>
		/// Return Pickup Location: Address Line 1
		/// </summary>
		public string ShipToAddress1
		{
			get{ return _ShipToAddress1; }
			set{
				_ShipToAddress1 = value.Trim();
			}
		}

		/// <summary>
		/// Return Pickup Location: Address Line 2
		/// </summary>
		public string ShipToAddress2
		{
			get{ return _ShipToAddress2; }
			set{
				_ShipToAddress2 = value.Trim();
			}
		}

		/// <summary>
		/// Return Pickup Location: Address Line 3
		/// </summary>
		public string ShipToAddress3
		{
			get{ return _ShipToAddress3; }
			set{
				_ShipToAddress3 = value.Trim();
			}
		}

		/// <summary>
		/// Return Pickup Location: City
		/// </summary>
		public string ShipToCity
		{
			get{ return _ShipToCity; }
			set{
				_ShipToCity = value.Trim();
			}
		}

		/// <summary>
		/// Return Pickup Location: State or Province
		/// </summary>
		public string ShipToStateProv
		{
			get{ return _ShipToStateProv; }
			set{
				_ShipToStateProv = value.Trim();
			}
		}

		/// <summary>
		/// Return Pickup Location: Country Code
		/// </summary>
		public string ShipToCountry
		{
			get {return _ShipToCountry;}
			set {_ShipToCountry = value.Trim();}
		}
		
		/// <summary>
		/// Return Pickup Location: Postal Code
		/// </summary>
		public string ShipToPostalCode
		{
			get{ return _ShipToPostalCode; }
			set{
				_ShipToPostalCode = value.Trim();
			}
		}

		/// <summary>
		/// Return Pickup Location: Phone number
		/// </summary>
		public string ShipToPhone
		{
			get{ return _ShipToPhone; }
			set{
				_ShipToPhone = value.Trim();
			}

		}
		
		/// <summary>
		/// Return Pickup Location: E-Mail Address
		/// </summary>
		public string ShipToEmail
		{
			get{ return _ShipToEmail; }
			set{
				_ShipToEmail = value.Trim();
			}
		}
		
		/// <summary>
		/// Return Pickup URL: Expiration Date
		/// &lt;= 30 calendar days from ship date.  
		/// </summary>
		public string EmailReturnURLExpirationDate
		{
			get{ return _EmailReturnURLExpirationDate; }
			set {_EmailReturnURLExpirationDate = value.Trim();}
		}
		
		/// <summary>
		/// Return Pickup URL: Merchant phone number
		/// </summary>
		public string EmailReturnMerchantPhone
		{
			get{ return _EmailReturnMerchantPhone; }
			set {_EmailReturnMerchantPhone = value.Trim();}
		}
		
		/// <summary>
		/// Return Pickup URL: Ship to Email address
		/// </summary>
		public string EmailReturnShipToEMailAddress
		{
			get{ return _EmailReturnShipToEMailAddress; }
			set {_EmailReturnShipToEMailAddress = value.Trim();}
		}
		
		/// <summary>
		/// Return Pickup URL: Notification Email address
		/// </summary>
		public string EmailReturnNotificationEMailAddress
		{
			get{ return _EmailReturnNotificationEMailAddress; }
			set {_EmailReturnNotificationEMailAddress = value.Trim();}
		}
		
		/// <summary>
		/// Notification Message
		/// </summary>
		public string EmailReturnURLNotificationMessage
		{
			get{ return _EmailReturnURLNotificationMessage; }
			set {_EmailReturnURLNotificationMessage = value.Trim();}
		}
		

		/// <summary>
		/// Cancel Packing Slip Confirmation Number
		/// </summary>
		public string CancelConfirmationNumber
		{
			get{ return _CancelConfirmationNumber; }
			set{
				_CancelConfirmationNumber = value.Trim();
			}
		}

		/// <summary>
		/// Dispatch Date:  YYYY-MM-DD
		/// </summary>
		public string CancelDispatchDate
		{
			get{ return _CancelDispatchDate; }
			set {_CancelDispatchDate = value.Trim();}
		}

		/// <summary>
		/// Specifies the Location ID for the dispatch
		/// </summary>
		public string CancelDispatchLocationId
		{
			get{ return _CancelDispatchLocationId; }
			set {_CancelDispatchLocationId = value.Trim();}
		}
		#endregion

		#region Interface Properties -> @Response
		/// <summary>
		/// Return associated confirmation number for cancelations
		/// </summary>
		public string ConfirmationNumber
		{
			get {return _ConfirmationNumber;}
		}

		/// <summary>
		/// Return tracking number for this return pickup request.
		/// </summary>
		public string TrackingNumber
		{
			get {return _TrackingNumber;}
		}

		/// <summary>
		/// Return the confirmed dispatch pickup date for this return pickup request.
		/// </summary>
		public string ConfirmedDispatchDate
		{
			get {return _ConfirmedDispatchDate;}
		}

		/// <summary>
		/// Return the confirmed dispatch pickup location for this return pickup request.
		/// </summary>
		public string ConfirmedLocation
		{
			get {return _ConfirmedLocation;}
		}

		/// <summary>
		/// Return the confirmed dispatch pickup access time for this return pickup request.
		/// </summary>
		public string ConfirmedAccessTime
		{
			get {return _ConfirmedAccessTime;}
		}

		/// <summary>
		/// Return the confirmed dispatch pickup cutoff time for this return pickup request.
		/// </summary>
		public string ConfirmedCutoffTime
		{
			get {return _ConfirmedCutoffTime;}
		}

		/// <summary>
		/// Return the confirmed dispatch pickup delivery commit for this return pickup request.
		/// </summary>
		public string ConfirmedDeliveryCommit
		{
			get {return _ConfirmedDeliveryCommit;}
		}
		
		/// <summary>
		/// Return URL access for the Return Label for this pending shipment.
		/// </summary>
		public string ConfirmedLabelURL
		{
			get {return _ConfirmedLabelURL;}
		}
		
		/// <summary>
		/// Return URL access Customer ID for the Return Label for this pending shipment.
		/// </summary>
		public string ConfirmedLabelUserID
		{
			get {return _ConfirmedLabelUserID;}
		}
		
		/// <summary>
		/// Return URL access Password/Code for the Return Label for this pending shipment.
		/// </summary>
		public string ConfirmedLabelPassword
		{
			get {return _ConfirmedLabelPassword;}
		}

		/// <summary>
		/// Return the unique Fedex Transaction ID associated with this request
		/// </summary>
		public string LastTransactionID
		{
			get {return _LastTransactionID;}
		}
		#endregion

		#endregion // Properties

		#region Constructors
		/// <summary>
		/// Constructor for the Fedex Email Return communication object.
		/// </summary>
		/// <remarks>
		/// Sometimes 'No connection could be made because the target machine actively refused it'
		/// is thrown when using an ASP page to ocassionally communicate with a Fedex server.
		/// In this case the ASP page must set ServicePointManager.DefaultConnectionLimit = 1.
		/// </remarks>
		public FedExEmailReturnService()
			{
			// Force production mode initially, can be changed later.
			_TestFlag = false;

			// Set CSP Certification Values to their defaults
			_CertProductID      = "0000";
			_CertProductVersion = "0000";

			// Reset runs after the certification defaults are set and does not touch them or any
			// request property. "0000" stays in place until the caller overrides it.
			Reset();

			// If creating the service throws, shipService stays null and the result is set to
			// Failure. The object is still constructed, so callers must check ResultCode.
			try
			{
				// Force latest security protocol
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

				shipService = new OpenShipService();
				shipService.AllowAutoRedirect = true;
			}
			catch(Exception ex)
			{
				FedExWebServiceFunctions.HandleWSException("Failed to create FedExEmailReturnService: OpenShipService creation failed.",
					this, ex);
				// A constructor failure is reported only through the result code, since a
				// COM-created object cannot return a value from its constructor.
				SetResult(ResCode.Failure, "Failed to create FedExEmailReturnService.");
			}
		}
		#endregion // Constructor

		#region ExtensionLibBase Overrides
		/// <summary>
		/// Reset public properties to default values
		/// </summary>
		public override void Reset()
		{
			// Drop saved request/response objects
			emailRequest  = null;
			emailResponse = null;

			// Clear Transaction Results
			_ResponseCode              = string.Empty;
			_LastTransactionID         = string.Empty;

			// Clear Tracking Fields
			_ConfirmationNumber        = string.Empty;
			_TrackingNumber            = string.Empty;

			// Clear Confirmed Path Fields
			_ConfirmedLocation         = string.Empty;
			_ConfirmedDispatchDate     = string.Empty;
			_ConfirmedAccessTime       = string.Empty;
			_ConfirmedCutoffTime       = string.Empty;
			_ConfirmedDeliveryCommit   = string.Empty;

			// Clear Label Access Fields
			_ConfirmedLabelURL         = string.Empty;
			_ConfirmedLabelUserID      = string.Empty;
			_ConfirmedLabelPassword    = string.Empty;
			// Allow base class method to call all its derivatives
			base.Reset();
		}

		#endregion // Overrides

		#region FedEx API Methods
		/// <summary>
		/// Create a notification for emailing a return shipping label to the customer
		/// </summary>
		/// <remarks>
		/// This method requests a pending return shipment whose PDF label is made available by email.
		/// </remarks>
		public bool RequestEmailReturnLabel()
		{
			bool Success = false;

			// Reset just below clears the previous transaction's results before any new request
			// fields are built, so a failed call never reports the previous tracking number.
			_TransLog.Info("FedExLib.FedExEmailReturnService.RequestEmailReturnLabel");

			// Clear out old results and start new transaction
			Reset();

			// Initialize the request infrastructure
			string TransactionID;
			WebAuthenticationDetail webAuthentication             = null;
			TransactionDetail       transactionDetail             = null;
			InitializeRequest(out webAuthentication,
							  out transactionDetail,
							  out TransactionID);

			// Build the CreateOpenShipmentRequest
			emailRequest = new CreateOpenShipmentRequest();			

			// Add TransactionDetail to the request
			emailRequest.TransactionDetail = transactionDetail;

			// Add WebAuthenticationDetail to the request
			emailRequest.WebAuthenticationDetail = webAuthentication;

			// Add version to the request
			emailRequest.Version = new VersionId();

			// TRANSFER is the only action requested on the open shipment.
			emailRequest.Actions = new CreateOpenShipmentActionType[] { CreateOpenShipmentActionType.TRANSFER };

			DateTime ShipTimestamp;
			try
			{
				// Date and time are joined with a space and parsed in the current culture. If both
				// are empty the text is a single space, which does not parse, so the catch falls
				// back to the current local time. A date with no time parses as midnight of that
				// day.
				ShipTimestamp = DateTime.SpecifyKind( Convert.ToDateTime( _ShipDate + " " + _ShipTime), DateTimeKind.Local);
			}
			catch
			{
				ShipTimestamp = System.DateTime.Now;
				_TransLog.Warn("Error attempting to use specified shipping timestamp, defaulting to 'now'.");
			}

			// Map extension ServiceType to FedEx ServiceType code key
			ServiceType service;
			try
			{
				service = Convert020toService(_ServiceType);
			}
			catch(Exception ex)
			{
				// An inner exception message, when present, is appended so the caller's error text
				// shows the underlying cause.
				Logger.ErrorEx("Exception thrown during Fedex Email Return Label.", ex);
				if(ex.InnerException != null)
				{
					SetError("An internal error has occured in FedExLib.FedExEmailReturnService.RequestEmailReturnLabel: " + ex.Message + " " + ex.InnerException.Message);
				}
				else
				{
					SetError("An internal error has occured in FedExLib.FedExEmailReturnService.RequestEmailReturnLabel: " + ex.Message);
				}
				SetResult( ResCode.Error, "Failed to process Fedex Email Return Label");
				return false;
			}

			// Map extension PackType to FedEx PackType code key
			PackagingType pkgType;
			try
			{
				pkgType = Convert020toPackType(_PackagingType);
			}
			catch(Exception ex)
			{
				Logger.ErrorEx("Exception thrown during Fedex Email Return Label.", ex);
				if(ex.InnerException != null)
				{
					SetError("An internal error has occured in FedExLib.FedExEmailReturnService.RequestEmailReturnLabel: " + ex.Message + " " + ex.InnerException.Message);
				}
				else
				{
					SetError("An internal error has occured in FedExLib.FedExEmailReturnService.RequestEmailReturnLabel: " + ex.Message);
				}
				SetResult( ResCode.Error, "Failed to process Fedex Email Return Label");
				return false;
			}

			// Populate the Client Details
			emailRequest.ClientDetail = new ClientDetail();
			emailRequest.ClientDetail.AccountNumber = _CustomerAccountNumber;
			emailRequest.ClientDetail.MeterNumber   = _CustomerMeterNumber;

			#region Initialize Request
			// Initialize the RequestedShipment object
			emailRequest.RequestedShipment                            = new RequestedShipment();
			emailRequest.RequestedShipment.ShipTimestamp              = ShipTimestamp;
			// With the generated XML serializer, a value-type field is only written to the SOAP
			// message when its matching Specified flag is true. Each flag set here must stay next
			// to its value.
			emailRequest.RequestedShipment.ShipTimestampSpecified     = true;

			// The dropoff type is fixed and has no matching property.
			emailRequest.RequestedShipment.DropoffType                = DropoffType.REGULAR_PICKUP;

			emailRequest.RequestedShipment.ServiceType                = service;
			emailRequest.RequestedShipment.ServiceTypeSpecified       = true;

			emailRequest.RequestedShipment.PackagingType              = pkgType;
			emailRequest.RequestedShipment.PackagingTypeSpecified     = true;

			// Populate the TotalWeight
			emailRequest.RequestedShipment.TotalWeight				  = new Weight();
			// The total weight and the single line-item weight come from the same value and unit,
			// so the shipment total always equals its one package. A weight that is not a number
			// ends the call with an error here, before the line item reads it again.
			try
			{
				emailRequest.RequestedShipment.TotalWeight.Value		  = Convert.ToDecimal(_WeightValue);
			}
			catch(Exception ex)
			{
				Logger.ErrorEx("Exception thrown during Fedex Email Return Label.", ex);
				SetError("An internal error has occured in FedExLib.FedExEmailReturnService.RequestEmailReturnLabel: " + ex.Message);
				SetResult( ResCode.Error, "Failed to process Fedex Email Return Label");
				return false;
			}
			emailRequest.RequestedShipment.TotalWeight.ValueSpecified = true;
			// A true MetricWeightUnits sends KG, otherwise LB. The number itself is never
			// converted.
			emailRequest.RequestedShipment.TotalWeight.Units		  = (_MetricWeightUnits)?WeightUnits.KG:WeightUnits.LB;
			emailRequest.RequestedShipment.TotalWeight.UnitsSpecified = true;

			// Populate the LabelSpecification
			emailRequest.RequestedShipment.LabelSpecification                     = new LabelSpecification();
			// LabelFormatType has no Specified flag set here, unlike ImageType and LabelStockType.
			emailRequest.RequestedShipment.LabelSpecification.LabelFormatType     = LabelFormatType.COMMON2D;	// This value is always set to COMMON2D to specify domestic shipping label

			// Add image type (shipping label file type) 
			emailRequest.RequestedShipment.LabelSpecification.ImageType           = ShippingDocumentImageType.PDF;
			emailRequest.RequestedShipment.LabelSpecification.ImageTypeSpecified  = true;

			//Add label size (size of physical label printed from image)
			emailRequest.RequestedShipment.LabelSpecification.LabelStockType      = LabelStockType.PAPER_4X6;
			emailRequest.RequestedShipment.LabelSpecification.LabelStockTypeSpecified = true;

			// PackageCount is sent as text and is not checked against the single line item built
			// below.
			emailRequest.RequestedShipment.PackageCount      = _PackageCount.ToString();

			#endregion // Initialize request

			#region Declared Value
			// An empty amount omits insured value entirely. A non-empty but non-numeric amount
			// makes Convert.ToDecimal throw, and that exception is not caught in this method.
			if( !string.IsNullOrEmpty(_InsuredAmount ))
			{
				emailRequest.RequestedShipment.TotalInsuredValue                               = new Money();
				emailRequest.RequestedShipment.TotalInsuredValue.Amount        = Convert.ToDecimal(_InsuredAmount);
				emailRequest.RequestedShipment.TotalInsuredValue.AmountSpecified = true;
				// If no currency code is given, the amount is sent as USD.
				emailRequest.RequestedShipment.TotalInsuredValue.Currency    = (!string.IsNullOrEmpty(_InsuredCurrencyCode)) ? _InsuredCurrencyCode : "USD";
			}
			#endregion

			#region Initialize SHIP FROM
			// Shipper :: Contact info
			emailRequest.RequestedShipment.Shipper				  = new Party();
			emailRequest.RequestedShipment.Shipper.Contact		  = new Contact();
			emailRequest.RequestedShipment.Shipper.Contact.PersonName		= _ShipFromAttention;
			emailRequest.RequestedShipment.Shipper.Contact.CompanyName		= _ShipFromName;
			emailRequest.RequestedShipment.Shipper.Contact.PhoneNumber		= _ShipFromPhone;
			// Shipper :: Origin address
			emailRequest.RequestedShipment.Shipper.Address						= new Address();
			emailRequest.RequestedShipment.Shipper.Address.StreetLines			= string.IsNullOrEmpty(_ShipFromAddress2) ?
						new string[] { _ShipFromAddress1 }  :
						new string[] { _ShipFromAddress1 , _ShipFromAddress2 } ;
			// StateOrProvinceCode and PostalCode are sent even when empty; only the email
			// addresses are left out when blank.
			emailRequest.RequestedShipment.Shipper.Address.City					= _ShipFromCity;
			emailRequest.RequestedShipment.Shipper.Address.StateOrProvinceCode	= _ShipFromStateProv;
			emailRequest.RequestedShipment.Shipper.Address.PostalCode			= _ShipFromPostalCode;
			emailRequest.RequestedShipment.Shipper.Address.CountryCode			= _ShipFromCountry;

			// Add optional Email ADDRESS if specified.
			if( !string.IsNullOrEmpty(_ShipFromEmail) )
			{
				emailRequest.RequestedShipment.Shipper.Contact.EMailAddress = _ShipFromEmail;
			}
			#endregion

			#region Initialize SHIP TO
			// Recipient :: Contact info
			emailRequest.RequestedShipment.Recipient                  = new Party();
			emailRequest.RequestedShipment.Recipient.Contact          = new Contact();
			emailRequest.RequestedShipment.Recipient.Contact.PersonName                  = _ShipToAttention;
			emailRequest.RequestedShipment.Recipient.Contact.CompanyName                 = _ShipToName;
			emailRequest.RequestedShipment.Recipient.Contact.PhoneNumber                 = _ShipToPhone;
			// Recipient :: Destination address
			emailRequest.RequestedShipment.Recipient.Address                                      = new Address();
			// Address line 2 is sent only when non-empty, giving one or two street lines, as on the
			// shipper side. Address line 3 is never sent.
			emailRequest.RequestedShipment.Recipient.Address.StreetLines                          = string.IsNullOrEmpty(_ShipToAddress2) ?
						new string[] { _ShipToAddress1 }  :
						new string[] { _ShipToAddress1 , _ShipToAddress2 } ;
			emailRequest.RequestedShipment.Recipient.Address.City                                 = _ShipToCity;
			emailRequest.RequestedShipment.Recipient.Address.StateOrProvinceCode                  = _ShipToStateProv;
			emailRequest.RequestedShipment.Recipient.Address.PostalCode                           = _ShipToPostalCode;
			emailRequest.RequestedShipment.Recipient.Address.CountryCode                          = _ShipToCountry;

			// Add optional Email ADDRESS if specified.
			if( !string.IsNullOrEmpty(_ShipToEmail) )
			{
				emailRequest.RequestedShipment.Recipient.Contact.EMailAddress = _ShipToEmail;
			}
			#endregion

			#region Initialize Billing Info
			// Pay for package by the shipper
			emailRequest.RequestedShipment.ShippingChargesPayment                               = new Payment();
			// Charges are always billed as SENDER to PaymentAccountNumber, with the payor country
			// fixed to "US". PaymentType has no effect on this request.
			emailRequest.RequestedShipment.ShippingChargesPayment.PaymentType                   = OpenShipWebReference.PaymentType.SENDER; //enum PaymentType
			emailRequest.RequestedShipment.ShippingChargesPayment.PaymentTypeSpecified          = true;
			// Payor infornation from Shipper account which will receive charges
			emailRequest.RequestedShipment.ShippingChargesPayment.Payor                         = new Payor();
			emailRequest.RequestedShipment.ShippingChargesPayment.Payor.ResponsibleParty        = new Party();
			emailRequest.RequestedShipment.ShippingChargesPayment.Payor.ResponsibleParty.AccountNumber  = _PaymentAccountNumber;
			emailRequest.RequestedShipment.ShippingChargesPayment.Payor.ResponsibleParty.Contact        = new Contact();
			emailRequest.RequestedShipment.ShippingChargesPayment.Payor.ResponsibleParty.Address        = new Address();
			emailRequest.RequestedShipment.ShippingChargesPayment.Payor.ResponsibleParty.Address.CountryCode      = "US";
			#endregion

			#region Initialize Package
			// Email Return Shipment Expiration Date/Time: local time  YYYY-MM-DD  HH:MM:SS
			// Populate the Package with a line item
			DateTime expirationDateTime;
			try
			{
				// The expiry reuses _ShipTime as its time of day, so the link expires at the ship
				// time-of-day on the expiration date. An empty or unparsable date drops to the
				// fallback below.
				expirationDateTime = DateTime.SpecifyKind( Convert.ToDateTime( _EmailReturnURLExpirationDate + " " + _ShipTime), DateTimeKind.Local);
			}
			catch
			{
				// The fallback expiry is the current local time plus 29 days. For example, a call
				// made at 10:15 gets an expiry 29 days later at 10:15.
				expirationDateTime = System.DateTime.Now.AddDays( 29.0 );
				_TransLog.Warn("Error attempting to use specified email expiration timestamp, defaulting to 30 days from today.");
			}

			// Exactly one line item is always sent, numbered "1", whatever PackageCount holds.
			emailRequest.RequestedShipment.RequestedPackageLineItems                        = new RequestedPackageLineItem[1];
			emailRequest.RequestedShipment.RequestedPackageLineItems[0]                     = new RequestedPackageLineItem();
			emailRequest.RequestedShipment.RequestedPackageLineItems[0].SequenceNumber      = "1";
			emailRequest.RequestedShipment.RequestedPackageLineItems[0].Weight              = new Weight();
			emailRequest.RequestedShipment.RequestedPackageLineItems[0].Weight.Value              = Convert.ToDecimal(_WeightValue);
			emailRequest.RequestedShipment.RequestedPackageLineItems[0].Weight.ValueSpecified      = true;
			emailRequest.RequestedShipment.RequestedPackageLineItems[0].Weight.Units              = (_MetricWeightUnits)?WeightUnits.KG:WeightUnits.LB;
			emailRequest.RequestedShipment.RequestedPackageLineItems[0].Weight.UnitsSpecified     = true;
			emailRequest.RequestedShipment.RequestedPackageLineItems[0].ItemDescription     = _ItemDescription;
			emailRequest.RequestedShipment.RequestedPackageLineItems[0].CustomerReferences           = new CustomerReference[1];
			emailRequest.RequestedShipment.RequestedPackageLineItems[0].CustomerReferences[0]        = new CustomerReference();
			// The RMA number goes in as the package's RMA_ASSOCIATION reference, while the RMA
			// reason goes into ReturnShipmentDetail below.
			emailRequest.RequestedShipment.RequestedPackageLineItems[0].CustomerReferences[0].CustomerReferenceType = CustomerReferenceType.RMA_ASSOCIATION;	//enum CustomerReferenceType
			emailRequest.RequestedShipment.RequestedPackageLineItems[0].CustomerReferences[0].CustomerReferenceTypeSpecified = true;
			emailRequest.RequestedShipment.RequestedPackageLineItems[0].CustomerReferences[0].Value                  = _RMANumber;

			// Add package insured value if specified.
			if(!string.IsNullOrEmpty(_InsuredAmount))
			{
				emailRequest.RequestedShipment.RequestedPackageLineItems[0].InsuredValue                               = new Money();
				emailRequest.RequestedShipment.RequestedPackageLineItems[0].InsuredValue.Amount        = Convert.ToDecimal(_InsuredAmount);
				// The same USD default is applied at package level, so the shipment and package
				// currencies stay in step.
				emailRequest.RequestedShipment.RequestedPackageLineItems[0].InsuredValue.Currency      = (!string.IsNullOrEmpty(_InsuredCurrencyCode)) ? _InsuredCurrencyCode : "USD";
				emailRequest.RequestedShipment.RequestedPackageLineItems[0].InsuredValue.AmountSpecified = true;
			}
			#endregion // Initialize package

			#region Special Services and Email Options
			// Initialize Special Service Detail
			emailRequest.RequestedShipment.SpecialServicesRequested                       = new ShipmentSpecialServicesRequested();
			emailRequest.RequestedShipment.SpecialServicesRequested.ReturnShipmentDetail       = new ReturnShipmentDetail();
			emailRequest.RequestedShipment.SpecialServicesRequested.ReturnShipmentDetail.Rma   = new Rma();
			emailRequest.RequestedShipment.SpecialServicesRequested.ReturnShipmentDetail.Rma.Reason = _RMAReason;
			
			// PENDING together with PendingShipmentDetail.Type EMAIL is what makes this a label
			// emailed for later use rather than one returned now.
			emailRequest.RequestedShipment.SpecialServicesRequested.ReturnShipmentDetail.ReturnType	= ReturnType.PENDING; //enum ReturnType
			emailRequest.RequestedShipment.SpecialServicesRequested.ReturnShipmentDetail.ReturnTypeSpecified = true;
			emailRequest.RequestedShipment.SpecialServicesRequested.ReturnShipmentDetail.ReturnEMailDetail = new ReturnEMailDetail();
			emailRequest.RequestedShipment.SpecialServicesRequested.ReturnShipmentDetail.ReturnEMailDetail.MerchantPhoneNumber = _EmailReturnMerchantPhone;

			// The array length must match the three entries below; an extra unset slot would be
			// serialized as the enum's default value.
			emailRequest.RequestedShipment.SpecialServicesRequested.SpecialServiceTypes  = new ShipmentSpecialServiceType[3];
			emailRequest.RequestedShipment.SpecialServicesRequested.SpecialServiceTypes[0] = ShipmentSpecialServiceType.RETURN_SHIPMENT;
			emailRequest.RequestedShipment.SpecialServicesRequested.SpecialServiceTypes[1] = ShipmentSpecialServiceType.PENDING_SHIPMENT;
			emailRequest.RequestedShipment.SpecialServicesRequested.SpecialServiceTypes[2] = ShipmentSpecialServiceType.EVENT_NOTIFICATION;

			// Set up parameters for email notification
			emailRequest.RequestedShipment.SpecialServicesRequested.PendingShipmentDetail               = new PendingShipmentDetail();
			emailRequest.RequestedShipment.SpecialServicesRequested.PendingShipmentDetail.Type          = PendingShipmentType.EMAIL;		//enum PendingShipmentType
			emailRequest.RequestedShipment.SpecialServicesRequested.PendingShipmentDetail.TypeSpecified = true;
			
			emailRequest.RequestedShipment.SpecialServicesRequested.PendingShipmentDetail.EmailLabelDetail                 = new EMailLabelDetail();
			emailRequest.RequestedShipment.SpecialServicesRequested.PendingShipmentDetail.EmailLabelDetail.Recipients      = new EMailRecipient[1];
			emailRequest.RequestedShipment.SpecialServicesRequested.PendingShipmentDetail.EmailLabelDetail.Recipients[0]   = new EMailRecipient();
			// The same notification address receives both the label email, as SHIPMENT_COMPLETOR,
			// and the event notification further down.
			emailRequest.RequestedShipment.SpecialServicesRequested.PendingShipmentDetail.EmailLabelDetail.Recipients[0].EmailAddress = _EmailReturnNotificationEMailAddress;
			emailRequest.RequestedShipment.SpecialServicesRequested.PendingShipmentDetail.EmailLabelDetail.Recipients[0].Role          = AccessorRoleType.SHIPMENT_COMPLETOR;	//enum AccessorRoleType
			emailRequest.RequestedShipment.SpecialServicesRequested.PendingShipmentDetail.EmailLabelDetail.Recipients[0].RoleSpecified = true;
			
			emailRequest.RequestedShipment.SpecialServicesRequested.PendingShipmentDetail.EmailLabelDetail.Message                         = _EmailReturnURLNotificationMessage;
			
			// expirationDateTime is always set by this point, either parsed or from the fallback,
			// so the flag can be true unconditionally.
			emailRequest.RequestedShipment.SpecialServicesRequested.PendingShipmentDetail.ExpirationDateSpecified                          = true;
			emailRequest.RequestedShipment.SpecialServicesRequested.PendingShipmentDetail.ExpirationDate                                           = expirationDateTime;
			// Set up this shipments notification list
			emailRequest.RequestedShipment.SpecialServicesRequested.EventNotificationDetail                  = new ShipmentEventNotificationDetail();
			emailRequest.RequestedShipment.SpecialServicesRequested.EventNotificationDetail.EventNotifications  = new ShipmentEventNotificationSpecification[1];
			// The one message text is used both for the label email and as the personal message of
			// the event notification.
			emailRequest.RequestedShipment.SpecialServicesRequested.EventNotificationDetail.PersonalMessage      = _EmailReturnURLNotificationMessage ;

			emailRequest.RequestedShipment.SpecialServicesRequested.EventNotificationDetail.EventNotifications[0]                   = new ShipmentEventNotificationSpecification();
			emailRequest.RequestedShipment.SpecialServicesRequested.EventNotificationDetail.EventNotifications[0].FormatSpecification         = new ShipmentNotificationFormatSpecification();
			emailRequest.RequestedShipment.SpecialServicesRequested.EventNotificationDetail.EventNotifications[0].FormatSpecification.Type    = NotificationFormatType.HTML ; //enum NotificationFormatType
			emailRequest.RequestedShipment.SpecialServicesRequested.EventNotificationDetail.EventNotifications[0].FormatSpecification.TypeSpecified    = true;
			emailRequest.RequestedShipment.SpecialServicesRequested.EventNotificationDetail.EventNotifications[0].Role                   = ShipmentNotificationRoleType.RECIPIENT;   //enum ShipmentNotificationRoleType
			emailRequest.RequestedShipment.SpecialServicesRequested.EventNotificationDetail.EventNotifications[0].RoleSpecified            = true;
			emailRequest.RequestedShipment.SpecialServicesRequested.EventNotificationDetail.EventNotifications[0].NotificationDetail                    = new NotificationDetail();
			emailRequest.RequestedShipment.SpecialServicesRequested.EventNotificationDetail.EventNotifications[0].NotificationDetail.Localization       = new Localization();
			// Notifications are always requested in English HTML, with no option to change this.
			emailRequest.RequestedShipment.SpecialServicesRequested.EventNotificationDetail.EventNotifications[0].NotificationDetail.Localization.LanguageCode        = "EN" ;
			emailRequest.RequestedShipment.SpecialServicesRequested.EventNotificationDetail.EventNotifications[0].NotificationDetail.EmailDetail                            = new EMailDetail();
			emailRequest.RequestedShipment.SpecialServicesRequested.EventNotificationDetail.EventNotifications[0].NotificationDetail.EmailDetail.EmailAddress               = _EmailReturnNotificationEMailAddress;
			emailRequest.RequestedShipment.SpecialServicesRequested.EventNotificationDetail.EventNotifications[0].NotificationDetail.NotificationType             = NotificationType.EMAIL; //enum NotificationType
			emailRequest.RequestedShipment.SpecialServicesRequested.EventNotificationDetail.EventNotifications[0].NotificationDetail.NotificationTypeSpecified      = true;
			#endregion // Special Services and Email Options

			// Send the create open shipment request and get a response
			try
			{
				// shipService.Url was set by InitializeRequest above, so this logs the endpoint
				// actually used. If the constructor failed to create the service, shipService is
				// null here and the catch below handles the resulting exception.
				_TransLog.InfoFormat("Connecting to FedEx Web Services ({0})...", shipService.Url);

				// Submit the request
				emailResponse = shipService.createPendingShipment(emailRequest);
				// ParseResponse sets the result code itself. Success only means the reply severity
				// was SUCCESS, NOTE or WARNING.
				Success               = ParseResponse("EmailReturnLabelResponse", emailResponse);
			}
			catch(Exception ex)
			{
				FedExWebServiceFunctions.HandleWSException("Exception thrown during FedEx Web Services Email Return Label request.",
					this, ex);

				// Check for communication failure exceptions
				if(ex.GetType() == typeof(System.Web.Services.Protocols.SoapException))
				{
					SetResult(ResCode.Error | ResCode.WebService, "Failed to process FedEx Email Return Label.");
				}
				else if(ex.GetType() == typeof(System.ServiceModel.CommunicationException))
				{
					SetResult(ResCode.Error | ResCode.Network, "Failed to process FedEx Email Return Label.");
				}
				else
				{
					SetResult(ResCode.Error, "Failed to process FedEx Email Return Label.");
				}

				return false;
			}

			if(Success)
			{
				try
				{
					// Any null object or empty array along this chain throws, so a missing part of
					// the reply becomes the "Missing Tracking Number" error instead of an
					// unhandled exception. The tracking number is the only access field that fails
					// the call in test mode too.
					_TrackingNumber = emailResponse.CompletedShipmentDetail.CompletedPackageDetails[0].TrackingIds[0].TrackingNumber;
					_TransLog.InfoFormat("Tracking Number : {0}", _TrackingNumber);
				}
				catch(Exception ex)
				{
					_TransLog.DebugEx("Exception thrown during Tracking Number retrieval.", ex);

					SetError("An internal error has occured in FedExLib.FedExEmailReturnService.RequestEmailReturnLabel: " + ex.Message);
					SetResult( ResCode.Error, "Missing Tracking Number.");
					return false;
				}

				try
				{
					_ConfirmedLabelURL = emailResponse.CompletedShipmentDetail.AccessDetail[0].EmailLabelUrl;
					_TransLog.InfoFormat("Label URL : {0}", _ConfirmedLabelURL);
				}
				catch(Exception ex)
				{
					// In test mode a missing label URL only raises a warning alert, and the method
					// still returns true with _ConfirmedLabelURL left empty by Reset. In production
					// mode it ends the call with an error.
					if( !_TestFlag)
					{
						_TransLog.DebugEx("Exception thrown during Label URL retrieval.", ex);

						SetError("An internal error has occured in FedExLib.FedExEmailReturnService.RequestEmailReturnLabel: " + ex.Message);
						SetResult( ResCode.Error, "Missing Label URL.");
						return false;
					}

					SetWarningAlert("Exception thrown during Label URL retrieval. Test Mode for this service may block certain return data elements.",
						this, "RequestEmailReturnLabel");
				}

				try
				{
					_ConfirmedLabelUserID = emailResponse.CompletedShipmentDetail.AccessDetail[0].UserId;
					_TransLog.InfoFormat("Label Access User ID : {0}", _ConfirmedLabelUserID);
				}
				catch(Exception ex)
				{
					// Same rule as the label URL: test mode warns and carries on, production
					// fails.
					if( !_TestFlag)
					{
						_TransLog.DebugEx("Exception thrown during Label User ID retrieval.", ex);

						SetError("An internal error has occured in FedExLib.FedExEmailReturnService.RequestEmailReturnLabel: " + ex.Message);
						SetResult(ResCode.Error, "Missing Label User ID.");
						return false;
					}

					SetWarningAlert("Exception thrown during Label User ID retrieval. Test Mode for this service may block certain return data elements.",
						this, "RequestEmailReturnLabel");
				}

				try
				{
					_ConfirmedLabelPassword = emailResponse.CompletedShipmentDetail.AccessDetail[0].Password;
					// The password value itself is not logged, unlike the URL and user ID above.
					_TransLog.Info("Label Access Password received.");
				}
				catch(Exception ex)
				{
					// Same rule again; the password is not written to the log, only the fact that
					// it arrived.
					if( !_TestFlag)
					{
						_TransLog.DebugEx("Exception thrown during Label Password retrieval.", ex);

						SetError("An internal error has occured in FedExLib.FedExEmailReturnService.RequestEmailReturnLabel: " + ex.Message);
						SetResult(ResCode.Error, "Missing Label Password");
						return false;
					}

					SetWarningAlert("Exception thrown during Label Password retrieval. Test Mode for this service may block certain return data elements.",
						this, "RequestEmailReturnLabel");
				}

				// Reaching here means the tracking number was read. In production the URL, user ID
				// and password were read as well.
				return true;
			}

			// ParseResponse has already set an Error or Failure result and recorded the
			// notifications, so nothing more is set here.
			return false;
		}
		#endregion // FedEx API Methods

		#region FedEx API Methods : Utility Subroutines
		/// <summary>Initializes all objects needed to build a FedEx web service request</summary>
		/// <param name="webAuthentication">[out]</param>
		/// <param name="transactionDetail">[out]</param>
		/// <param name="TransactionID">[out]</param>
		private void InitializeRequest(out WebAuthenticationDetail webAuthentication, out TransactionDetail transactionDetail, out string TransactionID)
		{
			// Set up some static strings so we don't have to repeatedly generate.
			string ProductStamp = ReqExtDefines.GetProductStamp();
			string ProductSuite = ReqExtDefines.GetProductSuite(Res.DefaultProductSuite);


			#region Assemble Fedex WebService Headers
			// Generate a unique ID for each transaction
			TransactionID = Utils.GetRandomHexNumber(10);

			// Only product identifiers are logged here; the credentials are never written to the
			// log.
			_TransLog.InfoFormat("{0} ({1}) [CID: {2} CV: {3}]",
				ProductSuite, ProductStamp, _CertProductID, _CertProductVersion );

			// Check if production mode otherwise test mode
			if( _TestFlag )
			{
				// Use the test gateway URL for test mode
				shipService.Url = TEST_URL;
				_TransLog.Info("TEST MODE ENABLED. Using Fedex WebService BETA server.");
			}
			else
			{
				// Use the production gateway
				shipService.Url = PRODUCTION_URL;
				_TransLog.Info("PRODUCTION MODE ENABLED.");
			}

			// We construct this first so we can operate directly on objects.
			WebAuthenticationCredential wsWebAuthenticationUserCredential = null;

			// Only assign UserCredential if both the Username and Password are specified
			if(!string.IsNullOrEmpty(_AccountUsername) && !string.IsNullOrEmpty(_AccountPassword))
			{
				wsWebAuthenticationUserCredential = new WebAuthenticationCredential()
				{
					Key = _AccountUsername, 
					Password = _AccountPassword
				};
			}

			//**********************************************************************
			// Build the authentication detail that we require for each FedEx web service call
			//**********************************************************************
			webAuthentication = new WebAuthenticationDetail()
			{
				ParentCredential = new WebAuthenticationCredential()
				{
					Key = Res.wsCSPK, 
					Password = Res.wsCSPP
				},
				UserCredential = wsWebAuthenticationUserCredential
			};

			// This is a plain transaction detail header required for each call
			transactionDetail = new TransactionDetail();
			// A non-empty CustomerContext replaces the random ID, both in the header text and in
			// LastTransactionID. With an empty context the 10-digit hex ID from GetRandomHexNumber
			// is used.
			if(_CustomerContext.Length > 0)
			{
				// used customer context as customer transaction id if provided
				transactionDetail.CustomerTransactionId = string.Format("{0} ({1}) [CID: {2} CV: {3}] {4}",
					ProductSuite, ProductStamp, _CertProductID, _CertProductVersion, _CustomerContext );

				_LastTransactionID = _CustomerContext;
			}
			else
			{
				transactionDetail.CustomerTransactionId = string.Format("{0} ({1}) [CID: {2} CV: {3}] {4}",
					ProductSuite, ProductStamp, _CertProductID, _CertProductVersion, TransactionID );
				_LastTransactionID = TransactionID;
			}
			_TransLog.InfoFormat("Transaction ID: {0}", _LastTransactionID);
			#endregion
		}
		
		/// <summary>Convert the extension ServiceType to the FedEx ServiceType code</summary>
		/// <param name="ServerCode">Extension code for ServiceType</param>
		/// <returns></returns>
		private static OpenShipWebReference.ServiceType Convert020toService(string ServerCode)
		{
			// The input must be the exact two-character code after trimming. Any other value,
			// including an empty string, throws, and the try/catch at the call site reports it.
			switch(ServerCode)
			{
				case "01":  // ServiceType.FDXOVERNIGHT:		
					return OpenShipWebReference.ServiceType.PRIORITY_OVERNIGHT;

				case "03":  // ServiceType.FDXTWODAY:			
					return OpenShipWebReference.ServiceType.FEDEX_2_DAY;

				case "05":  // ServiceType.STDOVERNIGHT:		
					return OpenShipWebReference.ServiceType.STANDARD_OVERNIGHT;

				case "06":  // ServiceType.FIRSTOVERNIGHT:    
					return OpenShipWebReference.ServiceType.FIRST_OVERNIGHT;

				case "20":  // ServiceType.FDXEXPRESSSAVER:   
					return OpenShipWebReference.ServiceType.FEDEX_EXPRESS_SAVER;

				case "49":  // ServiceType.FDXTWODAYAM:		
					return OpenShipWebReference.ServiceType.FEDEX_2_DAY_AM;

				case "92":  // ServiceType.FDXGROUND:			
					return OpenShipWebReference.ServiceType.FEDEX_GROUND;

				case "15":  // ServiceType.INTERNATIONAL:    
					return OpenShipWebReference.ServiceType.EUROPE_FIRST_INTERNATIONAL_PRIORITY;

				default:
					throw new ArgumentException("Unknown ServiceType code '" + ServerCode + "'.");
			}
		}
		
		/// <summary>Convert the extension PackType to the FedEx PackType code</summary>
		/// <param name="ServerPkgType">Extension code for PackType</param>
		/// <returns></returns>
		private static PackagingType Convert020toPackType(string ServerPkgType)
		{
			// Unknown or empty packaging codes map to the 10 kg box without error; "05" is not
			// listed and also lands here.
			switch(ServerPkgType)
			{
				case "01":	// YOUR_PACKAGING
					return OpenShipWebReference.PackagingType.YOUR_PACKAGING;
				
				case "02":	// FEDEX_PAK
					return OpenShipWebReference.PackagingType.FEDEX_PAK;
				
				case "03":	// FEDEX_BOX
					return OpenShipWebReference.PackagingType.FEDEX_BOX;
					
				case "04":	//FEDEX_TUBE  
					return OpenShipWebReference.PackagingType.FEDEX_TUBE;
					
				case "06":	//FEDEX_ENVELOPE  
					return OpenShipWebReference.PackagingType.FEDEX_ENVELOPE;
					
				default:	//FEDEX_10KG_BOX  
					return OpenShipWebReference.PackagingType.FEDEX_10KG_BOX;
			}
		}

		/// <summary>Analyzes a Fedex service Reply object for errors and notifications</summary>
		/// <param name="operation"></param>
		/// <param name="response"></param>
		/// <returns>True on Success, False if errors/exceptions encountered</returns>
		private bool ParseResponse(string operation, object response)
		{ 
			string TransactionID = _LastTransactionID;

			// Starts at FAILURE so that a reply of any other type, or one that sets nothing, is
			// treated as a fatal failure rather than a success.
			NotificationSeverityType highestSeverity = NotificationSeverityType.FAILURE;
			Notification[] notifications = null;

			// This is an exact type match, so a subclass of CreateOpenShipmentReply would not be
			// read and would count as FAILURE.
			if(response.GetType() == typeof(CreateOpenShipmentReply))
			{
				CreateOpenShipmentReply reply = (CreateOpenShipmentReply)response;
				
				highestSeverity = reply.HighestSeverity;
				notifications = reply.Notifications;
			}

			// process notifications that came back
			if (notifications != null)
			{
				FedExWebServiceFunctions.SetFedExErrorsAndAlerts(this, notifications, TransactionID);
			}

			// Examine HighestSeverity to determine whether the overall transaction passed or failed.
			if(	highestSeverity == NotificationSeverityType.SUCCESS ||
				highestSeverity == NotificationSeverityType.NOTE    ||
				highestSeverity == NotificationSeverityType.WARNING)
			{
				SetResult(ResCode.Success, "FedEx Web Services response for " + operation + " transaction " + TransactionID + " was successful.");
				return true;
			}

			// Transaction Failed, return false
			if(	highestSeverity == NotificationSeverityType.ERROR)
			{
				// Any severity other than the five handled here sets no result and just returns
				// false.
				SetResult(ResCode.Error | ResCode.WebService, "FedEx Web Services response for " + operation + " transaction " + TransactionID + " indicates one or more errors.");
			}
			else if(highestSeverity == NotificationSeverityType.FAILURE)
			{
				SetResult(ResCode.Failure | ResCode.WebService, "FedEx Web Services response for " + operation + " transaction " + TransactionID + " indicates one or more fatal errors.");
			}

			return false;
		}
		#endregion // FedEx API Methods : Utility Subroutines

		#region Disposal
		/// <summary>
		/// Dispose of member resources.
		/// </summary>
		/// <param name="disposing">noop</param>
		protected override void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				// The web service proxy is released only on an explicit Dispose, not from a
				// finalizer. Reset then drops the saved request and reply.
				if (disposing && shipService != null)
				{
					shipService.Dispose();
				}
				Reset();
				base.Dispose(disposing);
				// This flag makes repeated Dispose calls do nothing.
				disposedValue = true;
			}
		}
		#endregion
	}
}
