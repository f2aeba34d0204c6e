/*
 * Wraps the FedEx Ship web service in a COM-visible object that creates Ground or Express return
 * call tags and cancels them. A caller sets the trimmed input properties, then calls
 * RequestGroundCallTag, RequestExpressCallTag or CancelCallTag. Each of these calls Reset first
 * and, once its inputs pass their checks, calls InitializeRequest to pick the endpoint and build
 * the authentication and transaction details. It then assembles a request from the stored fields
 * and sends it through the one shared ShipService proxy. ParseResponse records the reply's
 * notifications and sets the result code, and on success the request methods copy reply values
 * into read-only output properties.
 */
using Brirero.Parcel.FedExLib.COM;
using Brirero.Parcel.FedExLib.Properties;
using System;
using System.Net;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Web.Services.Protocols;

namespace Brirero.Parcel.FedExLib
{
    // *************************************************************
    // COM Visible FedEx CallTag Service BrireRo Wrapper
    // *************************************************************
    [ClassInterfaceAttribute(ClassInterfaceType.None), ComVisibleAttribute(true), GuidAttribute("60977997-8671-4C8B-AE45-5E4A955C3F8A"), ProgId("FedExLib.FedExCallTagService")]
    public sealed class FedExCallTagService : ExtensionLibBase, IFedExCallTagService, IExtensionLib
    {
        #region "Class Constants"
        /// <summary>
        /// Read from the FedExTestUrl app setting once, when the class is first initialized, with
        /// the built-in base used when the key is absent. The "/ship" suffix is appended in both
        /// cases, so a configured value is taken as the base without that suffix. Because the field
        /// is static readonly, changing the setting later in the same process has no effect.
        /// </summary>
        private static readonly string TEST_URL = (System.Configuration.ConfigurationManager.AppSettings["FedExTestUrl"] ?? @"https://wsbeta.fedex.com:443/web-services") + "/ship";
        /// <summary>
        /// Follows the same rule as TEST_URL but reads FedExProductionUrl. InitializeRequest
        /// chooses between the two strings on every request according to _TestFlag, so the endpoint
        /// can differ between calls on one instance while the strings themselves stay fixed for the
        /// process.
        /// </summary>
        private static readonly string PRODUCTION_URL = (System.Configuration.ConfigurationManager.AppSettings["FedExProductionUrl"] ?? @"https://ws.fedex.com:443/web-services") + "/ship";
        #endregion

        #region "Class Level Declarations"
        /// <summary>
        /// The constructor creates one proxy, and every tag request and cancel reuses it;
        /// InitializeRequest rewrites its Url before each use. If construction fails it stays null,
        /// and the request methods read it directly, so they depend on the constructor having
        /// succeeded. Dispose releases it.
        /// </summary>
        private ShipWebReference.ShipService shipService = null;
        /// <summary>
        /// Holds the Ground or Express request built by the last call. Reset sets it to null at the
        /// start of every request method, so after a call it holds that call's request until the
        /// next call or Dispose.
        /// </summary>
        private ShipWebReference.ProcessTagRequest tagRequest = null;
        /// <summary>
        /// Holds the reply from processTag. ParseResponse inspects it first, and the request
        /// methods then read the confirmation, tracking and, for Express, dispatch details out of
        /// it. It is also set to null just before the service call, so a call that throws leaves no
        /// reply from an earlier request.
        /// </summary>
        private ShipWebReference.ProcessTagReply tagResponse = null;
        /// <summary>
        /// Only CancelCallTag builds this, and Reset clears it in the same way as the tag request.
        /// </summary>
        private ShipWebReference.DeleteTagRequest tagCancelRequest = null;
        /// <summary>
        /// deleteTag returns a ShipmentReply, which is why ParseResponse accepts that type in
        /// addition to ProcessTagReply.
        /// </summary>
        private ShipWebReference.ShipmentReply tagCancelResponse = null;
        #endregion

        #region "Interface Properties"
        /// <summary>
        /// ResultCode for IFedExCallTagService Interface.
        /// </summary>
        uint IFedExCallTagService.ResultCode
        {
            // Exposes the base class result as an unsigned integer. Because this is an explicit
            // interface implementation, the value can be read only through IFedExCallTagService
            // and not on the class itself.
            get { return (uint)_ResultCode; }
        }

        /// <summary>
        /// CustomerContext for IFedExCallTagService Interface.
        /// </summary>
        public string CustomerContext
        {
            get { return _CustomerContext; }
            // Every string setter in this class trims the value before storing it, so leading and
            // trailing spaces never reach a request. Assigning null throws a
            // NullReferenceException from Trim, which keeps the backing fields non-null and lets
            // later code test them with Length or String.IsNullOrEmpty. A non-empty context
            // becomes the value reported by LastTransactionID.
            set { _CustomerContext = value.Trim(); }
        }

        /// <summary>
        /// AccountUsername for IFedExCallTagService Interface.
        /// </summary>
        public string AccountUsername
        {
            get { return _AccountUsername; }
            set { _AccountUsername = value.Trim(); }
        }

        /// <summary>
        /// AccountPassword for IFedExCallTagService Interface.
        /// </summary>
        public string AccountPassword
        {
            get { return _AccountPassword; }
            set { _AccountPassword = value.Trim(); }
        }

        /// <summary>
        /// CustomerAccountNumber for IFedExCallTagService Interface.
        /// </summary>
        public string CustomerAccountNumber
        {
            get { return _CustomerAccountNumber; }
            set { _CustomerAccountNumber = value.Trim(); }
        }

        /// <summary>
        /// CustomerMeterNumber for IFedExCallTagService Interface.
        /// </summary>
        public string CustomerMeterNumber
        {
            get { return _CustomerMeterNumber; }
            set { _CustomerMeterNumber = value.Trim(); }
        }

        /// <summary>
        /// CertProductID for IFedExCallTagService Interface.
        /// </summary>
        public string CertProductID
        {
            get { return _CertProductID; }
            set { _CertProductID = value.Trim(); }
        }

        /// <summary>
        /// CertProductVersion for IFedExCallTagService Interface.
        /// </summary>
        public string CertProductVersion
        {
            get { return _CertProductVersion; }
            set { _CertProductVersion = value.Trim(); }
        }

        /// <summary>
        /// ShipDate for IFedExCallTagService Interface.
        /// </summary>
        public string ShipDate
        {
            get { return _ShipDate; }
            // When a tag is requested, ShipDate and ShipTime are joined with a space and parsed as
            // one value. A date with an empty time parses to midnight, and a time with an empty
            // date parses to today at that time. When both are empty, the call ends with an error.
            set { _ShipDate = value.Trim(); }
        }

        /// <summary>
        /// ShipTime for IFedExCallTagService Interface.
        /// </summary>
        public string ShipTime
        {
            get { return _ShipTime; }
            set { _ShipTime = value.Trim(); }
        }

        /// <summary>
        /// ReadyDate for IFedExCallTagService Interface.
        /// </summary>
        public string ReadyDate
        {
            get { return _ReadyDate; }
            // ReadyDate is used twice: with ReadyTime for the ready moment and with
            // LatestPickupTime for the latest pickup moment, so both always fall on the same day.
            set { _ReadyDate = value.Trim(); }
        }

        /// <summary>
        /// ReadyTime for IFedExCallTagService Interface.
        /// </summary>
        public string ReadyTime
        {
            get { return _ReadyTime; }
            set { _ReadyTime = value.Trim(); }
        }

        /// <summary>
        /// LatestPickupTime for IFedExCallTagService Interface.
        /// </summary>
        public string LatestPickupTime
        {
            get { return _LatestPickupTime; }
            // Carries only a time of day. It is prefixed with ReadyDate, not ShipDate, when the
            // pickup window is built.
            set { _LatestPickupTime = value.Trim(); }
        }

        /// <summary>
        /// CourierInstructions for IFedExCallTagService Interface.
        /// </summary>
        public string CourierInstructions
        {
            get { return _CourierInstructions; }
            set { _CourierInstructions = value.Trim(); }
        }

        /// <summary>
        /// CustomerReference for IFedExCallTagService Interface.
        /// </summary>
        public string CustomerReference
        {
            get { return _CustomerReference; }
            set { _CustomerReference = value.Trim(); }
        }

        /// <summary>
        /// RMANumber for IFedExCallTagService Interface.
        /// </summary>
        public string RMANumber
        {
            get { return _RMANumber; }
            // Sent in both request types as an RMA_ASSOCIATION customer reference on the single
            // line item, even when it is empty.
            set { _RMANumber = value.Trim(); }
        }

        /// <summary>
        /// RMAReason for IFedExCallTagService Interface.
        /// </summary>
        public string RMAReason
        {
            get { return _RMAReason; }
            // In Ground requests an empty reason is replaced by "N/A". Express requests do not
            // send an RMA reason.
            set { _RMAReason = value.Trim(); }
        }

        /// <summary>
        /// ItemDescription for IFedExCallTagService Interface.
        /// </summary>
        public string ItemDescription
        {
            get { return _ItemDescription; }
            set { _ItemDescription = value.Trim(); }
        }

        /// <summary>
        /// ServiceType for IFedExCallTagService Interface.
        /// </summary>
        public string ServiceType
        {
            get { return _ServiceType; }
            // Read only by RequestExpressCallTag, which expects integer text and casts it to the
            // service enum. Ground requests always send FEDEX_GROUND.
            set { _ServiceType = value.Trim(); }
        }

        /// <summary>
        /// PackagingType for IFedExCallTagService Interface.
        /// </summary>
        public string PackagingType
        {
            // Like ServiceType, this is integer text read only by Express requests. Ground
            // requests always send YOUR_PACKAGING.
            get { return _PackagingType; }
            set { _PackagingType = value.Trim(); }
        }

        /// <summary>
        /// PackageCount for IFedExCallTagService Interface.
        /// </summary>
        public int PackageCount
        {
            get { return _PackageCount; }
            // Stored without range checks and sent as text through ToString in both request
            // methods, so whatever number is set reaches the service unchanged.
            set { _PackageCount = value; }
        }


        /// <summary>
        /// WeightValue for IFedExCallTagService Interface.
        /// </summary>
        public string WeightValue
        {
            get { return _WeightValue; }
            // Parsed with Convert.ToDecimal in the current culture when a tag is requested. An
            // empty value fails that parse and ends the call with an error, so a weight is needed
            // for both request types.
            set { _WeightValue = value.Trim(); }
        }

        /// <summary>
        /// MetricWeightUnits for IFedExCallTagService Interface.
        /// </summary>
        public bool MetricWeightUnits
        {
            get { return _MetricWeightUnits; }
            // True selects KG and false selects LB for every weight sent. The number in
            // WeightValue is never converted between the two units.
            set { _MetricWeightUnits = value; }
        }

        /// <summary>
        /// UseSaturdayDelivery for IFedExCallTagService Interface.
        /// </summary>
        public bool UseSaturdayDelivery
        {
            get { return _UseSaturdayDelivery; }
            set { _UseSaturdayDelivery = value; }
        }

        /// <summary>
        /// PaymentType for IFedExCallTagService Interface.
        /// </summary>
        public string PaymentType
        {
            get { return _PaymentType; }
            set { _PaymentType = value.Trim(); }
        }

        /// <summary>
        /// PaymentAccountNumber for IFedExCallTagService Interface.
        /// </summary>
        public string PaymentAccountNumber
        {
            get { return _PaymentAccountNumber; }
            set { _PaymentAccountNumber = value.Trim(); }
        }

        /// <summary>
        /// InsuredAmount for IFedExCallTagService Interface.
        /// </summary>
        public string InsuredAmount
        {
            get { return _InsuredAmount; }
            // An empty amount leaves out both insured-value sections. A non-empty amount is parsed
            // to a decimal and sent both as the shipment total and on the line item.
            set { _InsuredAmount = value.Trim(); }
        }

        /// <summary>
        /// InsuredCurrencyCode for IFedExCallTagService Interface.
        /// </summary>
        public string InsuredCurrencyCode
        {
            get { return _InsuredCurrencyCode; }
            // When this is empty, both insured-value sections use "USD".
            set { _InsuredCurrencyCode = value.Trim(); }
        }

        /// <summary>
        /// ShipFromName, ShipperName for IFedExCallTagService Interface.
        /// </summary>
        public string ShipFromName
        {
            get { return _ShipFromName; }
            set { _ShipFromName = value.Trim(); }
        }

        /// <summary>
        /// ShipFromAttention for IFedExCallTagService Interface.
        /// </summary>
        public string ShipFromAttention
        {
            get { return _ShipFromAttention; }
            set { _ShipFromAttention = value.Trim(); }
        }

        /// <summary>
        /// ShipFromAddress1, ShipperAddress1 for IFedExCallTagService Interface.
        /// </summary>
        public string ShipFromAddress1
        {
            get { return _ShipFromAddress1; }
            set { _ShipFromAddress1 = value.Trim(); }
        }

        /// <summary>
        /// ShipFromAddress2, ShipperAddress2 for IFedExCallTagService Interface.
        /// </summary>
        public string ShipFromAddress2
        {
            get { return _ShipFromAddress2; }
            set { _ShipFromAddress2 = value.Trim(); }
        }

        /// <summary>
        /// ShipFromAddress3, ShipperAddress3 for IFedExCallTagService Interface.
        /// </summary>
        public string ShipFromAddress3
        {
            get { return _ShipFromAddress3; }
            set { _ShipFromAddress3 = value.Trim(); }
        }

        /// <summary>
        /// ShipFromCity, ShipperCity for IFedExCallTagService Interface.
        /// </summary>
        public string ShipFromCity
        {
            get { return _ShipFromCity; }
            set { _ShipFromCity = value.Trim(); }
        }

        /// <summary>
        /// ShipFromStateProv, ShipperStateProv for IFedExCallTagService Interface.
        /// </summary>
        public string ShipFromStateProv
        {
            get { return _ShipFromStateProv; }
            set { _ShipFromStateProv = value.Trim(); }
        }

        /// <summary>
        /// ShipFromCountry, ShipperCountry for IFedExCallTagService Interface.
        /// </summary>
        public string ShipFromCountry
        {
            get { return _ShipFromCountry; }
            set { _ShipFromCountry = value.Trim(); }
        }

        /// <summary>
        /// ShipFromPostalCode, ShipperPostalCode for IFedExCallTagService Interface.
        /// </summary>
        public string ShipFromPostalCode
        {
            get { return _ShipFromPostalCode; }
            set { _ShipFromPostalCode = value.Trim(); }
        }

        /// <summary>
        /// ShipFromPhone for IFedExCallTagService Interface.
        /// </summary>
        public string ShipFromPhone
        {
            get { return _ShipFromPhone; }
            set { _ShipFromPhone = value.Trim(); }
        }

        /// <summary>
        /// ShipFromEmail for IFedExCallTagService Interface.
        /// </summary>
        public string ShipFromEmail
        {
            get { return _ShipFromEmail; }
            set { _ShipFromEmail = value.Trim(); }
        }

        /// <summary>
        /// ShipToName, RecipientName for IFedExCallTagService Interface.
        /// </summary>
        public string ShipToName
        {
            get { return _ShipToName; }
            set { _ShipToName = value.Trim(); }
        }

        /// <summary>
        /// ShipToAttention for IFedExCallTagService Interface.
        /// </summary>
        public string ShipToAttention
        {
            get { return _ShipToAttention; }
            set { _ShipToAttention = value.Trim(); }
        }

        /// <summary>
        /// ShipToAddress1, RecipientAddress1 for IFedExCallTagService Interface.
        /// </summary>
        public string ShipToAddress1
        {
            get { return _ShipToAddress1; }
            set { _ShipToAddress1 = value.Trim(); }
        }

        /// <summary>
        /// ShipToAddress2, RecipientAddress2 for IFedExCallTagService Interface.
        /// </summary>
        public string ShipToAddress2
        {
            get { return _ShipToAddress2; }
            set { _ShipToAddress2 = value.Trim(); }
        }

        /// <summary>
        /// ShipToAddress3, RecipientAddress3 for IFedExCallTagService Interface.
        /// </summary>
        public string ShipToAddress3
        {
            get { return _ShipToAddress3; }
            set { _ShipToAddress3 = value.Trim(); }
        }

        /// <summary>
        /// ShipToCity, RecipientCity for IFedExCallTagService Interface.
        /// </summary>
        public string ShipToCity
        {
            get { return _ShipToCity; }
            set { _ShipToCity = value.Trim(); }
        }

        /// <summary>
        /// ShipToStateProv, RecipientStateProv for IFedExCallTagService Interface.
        /// </summary>
        public string ShipToStateProv
        {
            get { return _ShipToStateProv; }
            set { _ShipToStateProv = value.Trim(); }
        }

        /// <summary>
        /// ShipToCountry, RecipientCountry for IFedExCallTagService Interface.
        /// </summary>
        public string ShipToCountry
        {
            get { return _ShipToCountry; }
            set { _ShipToCountry = value.Trim(); }
        }

        /// <summary>
        /// ShipToPostalCode, RecipientPostalCode for IFedExCallTagService Interface.
        /// </summary>
        public string ShipToPostalCode
        {
            get { return _ShipToPostalCode; }
            set { _ShipToPostalCode = value.Trim(); }
        }

        /// <summary>
        /// ShipToPhone, RecipientPhone for IFedExCallTagService Interface.
        /// </summary>
        public string ShipToPhone
        {
            get { return _ShipToPhone; }
            set { _ShipToPhone = value.Trim(); }
        }

        /// <summary>
        /// ShipToEmail for IFedExCallTagService Interface.
        /// </summary>
        public string ShipToEmail
        {
            get { return _ShipToEmail; }
            set { _ShipToEmail = value.Trim(); }
        }

        /// <summary>
        /// EmailReturnURLExpirationDate for IFedExCallTagService Interface.
        /// </summary>
        public string EmailReturnURLExpirationDate
        {
            get { return _EmailReturnURLExpirationDate; }
            set { _EmailReturnURLExpirationDate = value.Trim(); }
        }

        /// <summary>
        /// EmailReturnMerchantPhone for IFedExCallTagService Interface.
        /// </summary>
        public string EmailReturnMerchantPhone
        {
            get { return _EmailReturnMerchantPhone; }
            set { _EmailReturnMerchantPhone = value.Trim(); }
        }

        /// <summary>
        /// EmailReturnShipToEMailAddress for IFedExCallTagService Interface.
        /// </summary>
        public string EmailReturnShipToEMailAddress
        {
            get { return _EmailReturnShipToEMailAddress; }
            set { _EmailReturnShipToEMailAddress = value.Trim(); }
        }

        /// <summary>
        /// EmailReturnNotificationEMailAddress for IFedExCallTagService Interface.
        /// </summary>
        public string EmailReturnNotificationEMailAddress
        {
            get { return _EmailReturnNotificationEMailAddress; }
            set { _EmailReturnNotificationEMailAddress = value.Trim(); }
        }

        /// <summary>
        /// EmailReturnURLNotificationMessage for IFedExCallTagService Interface.
        /// </summary>
        public string EmailReturnURLNotificationMessage
        {
            get { return _EmailReturnURLNotificationMessage; }
            set { _EmailReturnURLNotificationMessage = value.Trim(); }
        }

        /// <summary>
        /// CancelConfirmationNumber for IFedExCallTagService Interface.
        /// </summary>
        public string CancelConfirmationNumber
        {
            get { return _CancelConfirmationNumber; }
            // The only required input of CancelCallTag; if it is empty, the cancel is rejected
            // before any request is built. CancelCallTag sends it in the ConfirmationNumber field
            // of its delete request.
            set { _CancelConfirmationNumber = value.Trim(); }
        }

        /// <summary>
        /// CancelDispatchDate for IFedExCallTagService Interface.
        /// </summary>
        public string CancelDispatchDate
        {
            get { return _CancelDispatchDate; }
            // Optional for a cancel; it is parsed as a date only when non-empty, and text that
            // can't be read ends the cancel with an error.
            set { _CancelDispatchDate = value.Trim(); }
        }

        /// <summary>
        /// CancelDispatchLocationId for IFedExCallTagService Interface.
        /// </summary>
        public string CancelDispatchLocationId
        {
            get { return _CancelDispatchLocationId; }
            set { _CancelDispatchLocationId = value.Trim(); }
        }

        /// <summary>
        /// ConfirmationNumber for IFedExCallTagService Interface.
        /// </summary>
        public string ConfirmationNumber
        {
            // Filled from the reply's TagDetail after a successful Ground or Express request and
            // cleared by Reset. CancelCallTag does not read this property, so a caller who wants
            // to cancel must copy it into CancelConfirmationNumber.
            get { return _ConfirmationNumber; }
        }

        /// <summary>
        /// TrackingNumber for IFedExCallTagService Interface.
        /// </summary>
        public string TrackingNumber
        {
            get { return _TrackingNumber; }
        }

        /// <summary>
        /// DispatchDate for IFedExCallTagService Interface.
        /// </summary>
        public string ConfirmedDispatchDate
        {
            // Only RequestExpressCallTag sets this, using the reply's dispatch date in the current
            // culture's short date format. Ground requests leave it empty after Reset.
            get { return _ConfirmedDispatchDate; }
        }

        /// <summary>
        /// Location for IFedExCallTagService Interface.
        /// </summary>
        public string ConfirmedLocation
        {
            get { return _ConfirmedLocation; }
        }

        /// <summary>
        /// AccessTime for IFedExCallTagService Interface.
        /// </summary>
        public string ConfirmedAccessTime
        {
            // Set only for Express requests. When the reply's access time is empty, this stays
            // empty and a warning alert is raised, but the request still succeeds.
            get { return _ConfirmedAccessTime; }
        }

        /// <summary>
        /// CutoffTime for IFedExCallTagService Interface.
        /// </summary>
        public string ConfirmedCutoffTime
        {
            // Set only for Express requests, and only when the reply marks CutoffTimeSpecified;
            // otherwise it is empty.
            get { return _ConfirmedCutoffTime; }
        }

        /// <summary>
        /// DeliveryCommit for IFedExCallTagService Interface.
        /// </summary>
        public string ConfirmedDeliveryCommit
        {
            // Set only for Express requests, and only when the reply sets
            // DeliveryCommitmentSpecified; otherwise it is empty.
            get { return _ConfirmedDeliveryCommit; }
        }

        /// <summary>
        /// LabelURL for IFedExCallTagService Interface.
        /// </summary>
        public string ConfirmedLabelURL
        {
            // Reset does not clear the label fields, and no method of this class fills them, so
            // they keep their starting empty values.
            get { return _ConfirmedLabelURL; }
        }

        /// <summary>
        /// LabelUserID for IFedExCallTagService Interface.
        /// </summary>
        public string ConfirmedLabelUserID
        {
            get { return _ConfirmedLabelUserID; }
        }

        /// <summary>
        /// LabelPassword for IFedExCallTagService Interface.
        /// </summary>
        public string ConfirmedLabelPassword
        {
            get { return _ConfirmedLabelPassword; }
        }

        /// <summary>
        /// LastTransactionID for IFedExCallTagService Interface.
        /// </summary>
        public string LastTransactionID
        {
            // Holds either CustomerContext or the random ID that InitializeRequest generated, not
            // the full CustomerTransactionId string sent to the service. Reset clears it, so it is
            // empty after a CancelCallTag that was rejected for a missing confirmation number.
            get { return _LastTransactionID; }
        }
        #endregion

        #region "Internal Configuration Variables"
        private string _CustomerContext = string.Empty;
        private string _AccountUsername = string.Empty;
        private string _AccountPassword = string.Empty;
        private string _CustomerAccountNumber = string.Empty;
        private string _CustomerMeterNumber = string.Empty;
        /// <summary>
        /// The constructor replaces these two empty defaults with its own values, and callers may
        /// overwrite them. InitializeRequest writes both into the log line and into the transaction
        /// ID sent with each request.
        /// </summary>
        private string _CertProductID = string.Empty;
        private string _CertProductVersion = string.Empty;

        private string _ShipDate = string.Empty;
        private string _ShipTime = string.Empty;
        private string _ReadyDate = string.Empty;
        private string _ReadyTime = string.Empty;
        private string _LatestPickupTime = string.Empty;
        private string _CourierInstructions = string.Empty;
        private string _CustomerReference = string.Empty;
        private string _RMANumber = string.Empty;
        private string _RMAReason = string.Empty;

        private string _ItemDescription = string.Empty;
        private string _ServiceType = string.Empty;
        private string _PackagingType = string.Empty;
        /// <summary>
        /// Starts at 1, so a caller who never sets PackageCount still sends a count of one.
        /// </summary>
        private int _PackageCount = 1;
        private string _WeightValue = string.Empty;
        private bool _MetricWeightUnits = false;
        private bool _UseSaturdayDelivery = false;

        private string _PaymentType = string.Empty;
        private string _PaymentAccountNumber = string.Empty;
        private string _InsuredAmount = string.Empty;
        private string _InsuredCurrencyCode = string.Empty;

        private string _ShipFromName = string.Empty;
        private string _ShipFromAttention = string.Empty;
        private string _ShipFromAddress1 = string.Empty;
        private string _ShipFromAddress2 = string.Empty;
        private string _ShipFromAddress3 = string.Empty;
        private string _ShipFromCity = string.Empty;
        private string _ShipFromStateProv = string.Empty;
        /// <summary>
        /// Both country codes default to "US". The payor addresses in the Ground and cancel
        /// requests use "US" directly instead of either field.
        /// </summary>
        private string _ShipFromCountry = "US";
        private string _ShipFromPostalCode = string.Empty;
        private string _ShipFromPhone = string.Empty;
        private string _ShipFromEmail = string.Empty;

        private string _ShipToName = string.Empty;
        private string _ShipToAttention = string.Empty;
        private string _ShipToAddress1 = string.Empty;
        private string _ShipToAddress2 = string.Empty;
        private string _ShipToAddress3 = string.Empty;
        private string _ShipToCity = string.Empty;
        private string _ShipToStateProv = string.Empty;
        private string _ShipToCountry = "US";
        private string _ShipToPostalCode = string.Empty;
        private string _ShipToPhone = string.Empty;
        private string _ShipToEmail = string.Empty;

        private string _EmailReturnURLExpirationDate = string.Empty;
        private string _EmailReturnMerchantPhone = string.Empty;
        private string _EmailReturnShipToEMailAddress = string.Empty;
        private string _EmailReturnNotificationEMailAddress = string.Empty;
        private string _EmailReturnURLNotificationMessage = string.Empty;

        /// <summary>
        /// Inputs read only by CancelCallTag. The location and date are sent only when non-empty.
        /// Reset does not clear these fields, so they carry over to the next cancel on the same
        /// instance.
        /// </summary>
        private string _CancelConfirmationNumber = string.Empty;
        private string _CancelDispatchDate = string.Empty;
        private string _CancelDispatchLocationId = string.Empty;

        private string _ResponseCode = string.Empty;
        /// <summary>
        /// Outputs written by the request methods. Each request method calls Reset before building,
        /// and Reset clears every output except the label fields. A failed call therefore leaves
        /// these empty, or filled only up to the step that failed.
        /// </summary>
        private string _ConfirmationNumber = string.Empty;
        private string _TrackingNumber = string.Empty;
        private string _ConfirmedDispatchDate = string.Empty;
        private string _ConfirmedLocation = string.Empty;
        private string _ConfirmedAccessTime = string.Empty;
        private string _ConfirmedCutoffTime = string.Empty;
        private string _ConfirmedDeliveryCommit = string.Empty;
        private string _ConfirmedLabelURL = string.Empty;
        private string _ConfirmedLabelUserID = string.Empty;
        private string _ConfirmedLabelPassword = string.Empty;
        private string _LastTransactionID = string.Empty;
        #endregion

        #region "Class Constructor, Finalizer and IDisposable Members"
        /// <summary>
        /// Constructor.
        /// </summary>
        public FedExCallTagService()
        {
            // Initialize Test Mode Flag.
            _TestFlag = false;

            // Use Default Developer Certification ID and Version. 
            _CertProductID = "0000";
            // These defaults are set before Reset, which does not touch them, so they survive
            // every later Reset until a caller sets CertProductID or CertProductVersion.
            _CertProductVersion = "0000";

            // Runs this class's override, which ends by calling the base Reset, so the request
            // objects and result fields start empty. Reset does not use shipService, so it can run
            // before the proxy is created.
            Reset();

            // Create New Ship Service
            try
            {
                // Override Existing Security Policy - Use TLS v1.2 Hard Code
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                // The protocol assignment just above changes ServicePointManager, a process-wide
                // static setting. It therefore applies to every later HTTP connection in the
                // application domain, not only to this proxy.
                shipService = new ShipWebReference.ShipService();
                shipService.AllowAutoRedirect = true; // Allow HTTP 302, 303 and 307 HTTP standards.
            }
            catch (Exception ex)
            {
                // If the proxy can't be created, the constructor still returns an object, with its
                // result set to Failure. Callers need to check ResultCode after construction,
                // because the request methods use shipService.
                FedExWebServiceFunctions.HandleWSException("Failed to create FedExCallTagService: ShipService creation failed.", this, ex);
                this.SetResult(ExtensionLibResultCode.Failure, "Failed to create FedExCallTagService.");
                return;
            }
        }

        /// <summary>
        /// Resets the Class.
        /// </summary>
        public override void Reset()
        {
            // Clears only per-call state: the request and response objects, the transaction ID and
            // the confirmed outputs. Credentials, addresses, package details and cancel inputs
            // stay set, so one instance can issue several requests while the caller changes only
            // what differs. The base Reset runs last.
            tagRequest = null;
            tagResponse = null;

            tagCancelRequest = null;
            tagCancelResponse = null;

            _ResponseCode = string.Empty;
            _LastTransactionID = string.Empty;
            _ConfirmationNumber = string.Empty;
            _TrackingNumber = string.Empty;
            _ConfirmedLocation = string.Empty;
            _ConfirmedDispatchDate = string.Empty;
            _ConfirmedAccessTime = string.Empty;
            _ConfirmedCutoffTime = string.Empty;
            _ConfirmedDeliveryCommit = string.Empty;

            base.Reset();
        }

        // *************************************************************
        // IFedExCallTagService Interface Definitions
        // *************************************************************

        // *************************************************************
        // Part #1: Get Call Tag Function Definitions
        // *************************************************************

        /// <summary>
        /// Retrieve a FedEx Ground Call Tag.
        /// </summary>
        public bool RequestGroundCallTag()
        {
            bool retVal = false;
            _TransLog.Info("FedExLib.FedExTrackService.RequestGroundCallTag");

            // Reset, to initialize tag request, response and various results.
            Reset();

            // Initialize Request.
            ShipWebReference.WebAuthenticationDetail cspDetail;
            ShipWebReference.TransactionDetail txnDetail;
            string tempTxnID;
            // This must run before the request is built, because it sets the proxy URL that
            // processTag uses and sets _LastTransactionID, which ParseResponse puts into its
            // result message.
            InitializeRequest(out cspDetail, out txnDetail, out tempTxnID);

            // Assemble Request.
            // Build a request object for the Ground Call Tag.
            tagRequest = new ShipWebReference.ProcessTagRequest();
            // The transaction and authentication objects from InitializeRequest are attached
            // unchanged. VersionId is created here with none of its members set.
            tagRequest.TransactionDetail = txnDetail;
            tagRequest.WebAuthenticationDetail = cspDetail;
            tagRequest.Version = new ShipWebReference.VersionId();

            // Populate the client header.
            tagRequest.ClientDetail = new ShipWebReference.ClientDetail();
            // The same account number goes into ClientDetail and into the payor below, so the
            // sender pays for the call tag on the account that also identifies the client.
            tagRequest.ClientDetail.AccountNumber = _CustomerAccountNumber;
            tagRequest.ClientDetail.MeterNumber = _CustomerMeterNumber;

            // A date, time or weight that can't be read ends the call with an error.
            DateTime shipDateTimeKindAware, readyDateTimeKindAware, pickupDateTimeKindAware;
            decimal weightValue;
            // All four values are parsed before anything in RequestedShipment is built, using the
            // current culture. For example, a ReadyDate with ReadyTime "09:00" and
            // LatestPickupTime "17:00" gives a pickup window from 09:00 to 17:00 on that one day.
            // If both parts of a pair are empty, the joined text is " ", which throws
            // FormatException and lands in the catch below.
            try
            {
                // Determine Current Ship DateTime.
                shipDateTimeKindAware = DateTime.SpecifyKind(Convert.ToDateTime(_ShipDate + " " + _ShipTime), DateTimeKind.Local);

                // Determine Shipment Ready DateTime.
                readyDateTimeKindAware = DateTime.SpecifyKind(Convert.ToDateTime(_ReadyDate + " " + _ReadyTime), DateTimeKind.Local);

                // Determine Shipment Pickup DateTime.
                pickupDateTimeKindAware = DateTime.SpecifyKind(Convert.ToDateTime(_ReadyDate + " " + _LatestPickupTime), DateTimeKind.Local);

                // WeightValue "2.5" becomes 2.5m in a culture that uses a dot as the decimal
                // separator.
                weightValue = Convert.ToDecimal(_WeightValue);
            }
            catch (Exception Ex)
            {
                // Reset has already run, so the outputs stay empty. The parse message is recorded
                // as the error, the result is set to Error, and no request is sent.
                Logger.ErrorEx("Exception thrown during Call Tag request.", Ex);
                SetError(String.Concat("An internal error has occured in ", "FedExLib.FedExTrackService.RequestGroundCallTag: ", Ex.Message));
                SetResult(ExtensionLibResultCode.Error, "Failed to process FedEx Call Tag.");
                return false;
            }

            // Populate the Requested Shipment.
            tagRequest.RequestedShipment = new ShipWebReference.RequestedShipment();

            // Ground requests fix the dropoff, service and packaging here, so the ServiceType and
            // PackagingType properties have no effect on them.
            tagRequest.RequestedShipment.DropoffType = ShipWebReference.DropoffType.REGULAR_PICKUP;
            tagRequest.RequestedShipment.ServiceType = ShipWebReference.ServiceType.FEDEX_GROUND;
            tagRequest.RequestedShipment.PackagingType = ShipWebReference.PackagingType.YOUR_PACKAGING;

            // Specify the Label Specification.
            tagRequest.RequestedShipment.LabelSpecification = new ShipWebReference.LabelSpecification();

            // Set the Label Format Type.
            tagRequest.RequestedShipment.LabelSpecification.LabelFormatType = ShipWebReference.LabelFormatType.LABEL_DATA_ONLY;

            // Set the Package Count.
            tagRequest.RequestedShipment.PackageCount = _PackageCount.ToString();
            // The timestamp has kind Local through SpecifyKind, which relabels the parsed value
            // without shifting its clock time.
            tagRequest.RequestedShipment.ShipTimestamp = shipDateTimeKindAware;

            // When an amount is given, it is written twice: as the shipment total here and as the
            // line item's insured value further down. Both use the same currency rule.
            if (!String.IsNullOrEmpty(_InsuredAmount))
            {
                tagRequest.RequestedShipment.TotalInsuredValue = new ShipWebReference.Money();
                tagRequest.RequestedShipment.TotalInsuredValue.Amount = Convert.ToDecimal(_InsuredAmount);
                tagRequest.RequestedShipment.TotalInsuredValue.Currency = (String.IsNullOrEmpty(_InsuredCurrencyCode) ? "USD" : _InsuredCurrencyCode);
            }

            // Address line 2 is sent only when given. ShipFromAddress3 is ignored.
            tagRequest.RequestedShipment.Shipper = new ShipWebReference.Party
            {
                Contact = new ShipWebReference.Contact
                {
                    PersonName = (String.IsNullOrEmpty(_ShipFromAttention) ? null : _ShipFromAttention),
                    CompanyName = _ShipFromName,
                    PhoneNumber = _ShipFromPhone
                },
                Address = new ShipWebReference.Address
                {
                    StreetLines = (String.IsNullOrEmpty(_ShipFromAddress2) ? new string[] { _ShipFromAddress1 } : new string[] { _ShipFromAddress1, _ShipFromAddress2 }),
                    City = _ShipFromCity,
                    StateOrProvinceCode = _ShipFromStateProv,
                    PostalCode = _ShipFromPostalCode,
                    CountryCode = _ShipFromCountry
                }
            };

            // Specify the Recipient.
            tagRequest.RequestedShipment.Recipient = new ShipWebReference.Party
            {
                Contact = new ShipWebReference.Contact
                {
                    PersonName = (String.IsNullOrEmpty(_ShipToAttention) ? null : _ShipToAttention),
                    CompanyName = _ShipToName,
                    PhoneNumber = (String.IsNullOrEmpty(_ShipToPhone) ? null : _ShipToPhone)
                },
                Address = new ShipWebReference.Address
                {
                    StreetLines = (String.IsNullOrEmpty(_ShipToAddress2) ? new string[] { _ShipToAddress1 } : new string[] { _ShipToAddress1, _ShipToAddress2 }),
                    City = _ShipToCity,
                    StateOrProvinceCode = _ShipToStateProv,
                    PostalCode = _ShipToPostalCode,
                    CountryCode = _ShipToCountry
                }
            };

            // Create a Payment Object
            tagRequest.RequestedShipment.ShippingChargesPayment = new ShipWebReference.Payment();

            // Specify the Payment Type.
            tagRequest.RequestedShipment.ShippingChargesPayment.PaymentType = ShipWebReference.PaymentType.SENDER;

            // Sender is responsible for for Shipping on Call Tag.
            tagRequest.RequestedShipment.ShippingChargesPayment.Payor = new ShipWebReference.Payor
            {
                ResponsibleParty = new ShipWebReference.Party
                {
                    AccountNumber = _CustomerAccountNumber,
                    Contact = new ShipWebReference.Contact(),
                    Address = new ShipWebReference.Address
                    {
                        CountryCode = "US"
                    }
                }
            };

            // Assign Special Service Request for Open Call Tag.
            // Create an ShipmentSpecialServicesRequested, to specify return instructions for this call tag.
            tagRequest.RequestedShipment.SpecialServicesRequested = new ShipWebReference.ShipmentSpecialServicesRequested
            {
                // Create the allowed array.
                SpecialServiceTypes = new ShipWebReference.ShipmentSpecialServiceType[]
                {
                    // Assign the allowed Special Service: Return Call Tag
                    ShipWebReference.ShipmentSpecialServiceType.RETURN_SHIPMENT
                },

                // Add Return Shipment Detail
                ReturnShipmentDetail = new ShipWebReference.ReturnShipmentDetail
                {
                    Rma = new ShipWebReference.Rma
                    {
                        Reason = (String.IsNullOrEmpty(_RMAReason) ? "N/A" : _RMAReason)
                    },
                    ReturnType = ShipWebReference.ReturnType.FEDEX_TAG
                }
            };

            // Both Specified flags are set so the serializer includes the two DateTime values.
            // Courier instructions are passed along even when empty.
            tagRequest.RequestedShipment.PickupDetail = new ShipWebReference.PickupDetail
            {
                ReadyDateTime = readyDateTimeKindAware,
                ReadyDateTimeSpecified = true,
                LatestPickupDateTime = pickupDateTimeKindAware,
                LatestPickupDateTimeSpecified = true,
                CourierInstructions = _CourierInstructions
            };

            // There is always one line item, numbered "1", whatever PackageCount says.
            tagRequest.RequestedShipment.RequestedPackageLineItems = new ShipWebReference.RequestedPackageLineItem[1];
            // The whole parsed weight goes on this one item, in KG or LB according to
            // MetricWeightUnits. ItemDescription is sent as given, even when empty.
            tagRequest.RequestedShipment.RequestedPackageLineItems[0] = new ShipWebReference.RequestedPackageLineItem
            {
                SequenceNumber = "1", // Always use Sequence 1.
                Weight = new ShipWebReference.Weight
                {
                    Value = weightValue,
                    Units = (_MetricWeightUnits ? ShipWebReference.WeightUnits.KG : ShipWebReference.WeightUnits.LB)
                },
                ItemDescription = _ItemDescription,
                CustomerReferences = new ShipWebReference.CustomerReference[]
                {
                    new ShipWebReference.CustomerReference
                    {
                        // This is the only customer reference Ground sends. The CustomerReference
                        // property is not included in Ground requests.
                        CustomerReferenceType = ShipWebReference.CustomerReferenceType.RMA_ASSOCIATION,
                        Value = _RMANumber
                    }
                }
            };

            // Parses the same amount text again and repeats the shipment-level insured value on
            // the line item.
            if (!String.IsNullOrEmpty(_InsuredAmount))
            {
                tagRequest.RequestedShipment.RequestedPackageLineItems[0].InsuredValue = new ShipWebReference.Money();
                tagRequest.RequestedShipment.RequestedPackageLineItems[0].InsuredValue.Amount = Convert.ToDecimal(_InsuredAmount);
                tagRequest.RequestedShipment.RequestedPackageLineItems[0].InsuredValue.Currency = (String.IsNullOrEmpty(_InsuredCurrencyCode) ? "USD" : _InsuredCurrencyCode);
            }

            // Establish Response Reference.
            tagResponse = null;

            // Call the Web Service
            try
            {
                _TransLog.InfoFormat("Connecting to FedEx Web Services ({0})...", shipService.Url);
                // ParseResponse runs inside this try, so any exception it throws is handled by the
                // catch below in the same way as a failed call.
                tagResponse = shipService.processTag(tagRequest);
                retVal = ParseResponse("CallTagResponse", tagResponse);
            }
            catch (Exception Ex)
            {
                FedExWebServiceFunctions.HandleWSException("Exception thrown during FedEx Web Services Call Tag request.", this, Ex);

                // These are exact type comparisons. A SoapException adds the WebService flag, a
                // CommunicationException adds Network, and anything else, including subclasses of
                // either, gets plain Error. HandleWSException runs first in every case.
                if (Ex.GetType() == typeof(SoapException))
                    SetResult(ExtensionLibResultCode.Error | ExtensionLibResultCode.WebService, "Failed to process FedEx Call Tag.");
                else if (Ex.GetType() == typeof(CommunicationException))
                    SetResult(ExtensionLibResultCode.Error | ExtensionLibResultCode.Network, "Failed to process FedEx Call Tag.");
                else
                    SetResult(ExtensionLibResultCode.Error, "Failed to process FedEx Call Tag.");

                return false;
            }

            // When retVal is true, ParseResponse has already set Success, but the two reads below
            // can still turn the result into Error. A missing TagDetail or MasterTrackingId
            // surfaces as an exception, and each read returns false on its own, so the
            // confirmation number can already be stored when the tracking read fails.
            if (retVal)
            {
                // Get the Tracking Number and Confirmation Number.
                try
                {
                    _ConfirmationNumber = tagResponse.CompletedShipmentDetail.TagDetail.ConfirmationNumber;
                    _TransLog.InfoFormat("Confirmation Number : {0}", _ConfirmationNumber);
                }
                catch (Exception Ex)
                {
                    _TransLog.DebugEx("Exception thrown during Confirmation Number retrieval.", Ex);
                    SetError(String.Concat("An internal error has occured in ", "FedExLib.FedExTrackService.RequestGroundCallTag: ", Ex.Message));
                    SetResult(ExtensionLibResultCode.Error, "Missing Confirmation Number.");
                    return false;
                }

                try
                {
                    // The tracking number comes from MasterTrackingId, not from TagDetail.
                    _TrackingNumber = tagResponse.CompletedShipmentDetail.MasterTrackingId.TrackingNumber;
                    _TransLog.InfoFormat("Tracking Number : {0}", _TrackingNumber);
                }
                catch (Exception Ex)
                {
                    _TransLog.DebugEx("Exception thrown during Tracking Number retrieval.", Ex);
                    SetError(String.Concat("An internal error has occured in ", "FedExLib.FedExTrackService.RequestGroundCallTag: ", Ex.Message));
                    SetResult(ExtensionLibResultCode.Error, "Missing Tracking Number.");
                    return false;
                }

                return true;
            }

            // Reached only when ParseResponse returned false, in which case it has already set the
            // result code and message.
            return retVal;
        }

        /// <summary>
        /// Retrieve a FedEx Express Call Tag.
        /// </summary>
        public bool RequestExpressCallTag()
        {
            // Establish Default Return Value.
            bool retVal = false;

            // Builds a different request from Ground. Service and packaging come from the integer
            // strings in ServiceType and PackagingType, and TotalWeight is sent. The shipper
            // carries the account number and e-mail, and the attention and recipient phone fields
            // are passed through even when empty. The payor has an all-empty contact and no
            // address, the return detail has no RMA reason, and the line item adds a
            // CUSTOMER_REFERENCE. On success it also copies the dispatch date, location, access,
            // cutoff and delivery details from the reply.
            _TransLog.Info("FedExLib.FedExCallTagService.RequestExpressCallTag");

            // Reset, to initialize tag request, response and various results.
            Reset();

            // Initialize Request.
            ShipWebReference.WebAuthenticationDetail cspDetail;
            ShipWebReference.TransactionDetail txnDetail;
            string tempTxnID;
            // As in the Ground request, this must come before building so that the endpoint and
            // transaction ID are set.
            InitializeRequest(out cspDetail, out txnDetail, out tempTxnID);

            // Assemble Request.
            // Build a request object for the Express Call Tag.
            tagRequest = new ShipWebReference.ProcessTagRequest();
            tagRequest.TransactionDetail = txnDetail;
            tagRequest.WebAuthenticationDetail = cspDetail;
            tagRequest.Version = new ShipWebReference.VersionId();

            // Populate the client header.
            tagRequest.ClientDetail = new ShipWebReference.ClientDetail();
            tagRequest.ClientDetail.AccountNumber = _CustomerAccountNumber;
            tagRequest.ClientDetail.MeterNumber = _CustomerMeterNumber;

            // A date, time or weight that can't be read ends the call with an error.
            DateTime shipDateTimeKindAware, readyDateTimeKindAware, pickupDateTimeKindAware;
            decimal weightValue;
            try
            {
                // Determine Current Ship DateTime.
                shipDateTimeKindAware = DateTime.SpecifyKind(Convert.ToDateTime(_ShipDate + " " + _ShipTime), DateTimeKind.Local);

                // Determine Shipment Ready DateTime.
                readyDateTimeKindAware = DateTime.SpecifyKind(Convert.ToDateTime(_ReadyDate + " " + _ReadyTime), DateTimeKind.Local);

                // Determine Shipment Pickup DateTime.
                pickupDateTimeKindAware = DateTime.SpecifyKind(Convert.ToDateTime(_ReadyDate + " " + _LatestPickupTime), DateTimeKind.Local);

                // Uses the same parsing rules as the Ground request. A failure here stops the call
                // before the service and packaging types are read.
                weightValue = Convert.ToDecimal(_WeightValue);
            }
            catch (Exception Ex)
            {
                Logger.ErrorEx("Exception thrown during ExpressTag request.", Ex);
                SetError(String.Concat("An internal error has occured in ", "FedExLib.FedExCallTagService.RequestExpressCallTag: ", Ex.Message));
                SetResult(ExtensionLibResultCode.Error, "Failed to process Fedex ExpressTag.");
                return false;
            }

            // Convert Service and Packaging Type
            ShipWebReference.ServiceType serviceType;
            ShipWebReference.PackagingType packagingType;

            try
            {
                // Int32.Parse accepts only integer text, and the cast maps that number to the
                // service enum member with the same underlying value. An empty string or a member
                // name such as the enum's text form throws and ends the call with Error.
                serviceType = (ShipWebReference.ServiceType)Int32.Parse(_ServiceType);
            }
            catch (Exception Ex)
            {
                Logger.ErrorEx("Exception thrown during ExpressTag request.", Ex);
                // When the exception has an inner exception, its message is appended after a
                // single space; otherwise only the outer message is recorded.
                if ((Ex.InnerException) != null)
                    SetError(String.Concat("An internal error has occured in ", "FedExLib.FedExCallTagService.RequestExpressCallTag: ", Ex.Message, " ", Ex.InnerException.Message));
                else
                    SetError(String.Concat("An internal error has occured in ", "FedExLib.FedExCallTagService.RequestExpressCallTag: ", Ex.Message));
                SetResult(ExtensionLibResultCode.Error, "Failed to process Fedex ExpressTag.");
                return false;
            }

            try
            {
                // Applies the same integer-to-enum conversion to the packaging type. It runs only
                // after the service type has parsed.
                packagingType = (ShipWebReference.PackagingType)Int32.Parse(_PackagingType);
            }
            catch (Exception Ex)
            {
                Logger.ErrorEx("Exception thrown during ExpressTag request.", Ex);
                if ((Ex.InnerException) != null)
                    SetError(String.Concat("An internal error has occured in ", "FedExLib.FedExCallTagService.RequestExpressCallTag: ", Ex.Message, " ", Ex.InnerException.Message));
                else
                    SetError(String.Concat("An internal error has occured in ", "FedExLib.FedExCallTagService.RequestExpressCallTag: ", Ex.Message));
                SetResult(ExtensionLibResultCode.Error, "Failed to process Fedex ExpressTag.");
                return false;
            }
            // Populate the Requested Shipment.
            //-----------------------------------
            tagRequest.RequestedShipment = new ShipWebReference.RequestedShipment
            {
                DropoffType = ShipWebReference.DropoffType.REGULAR_PICKUP,
                ServiceType = serviceType,
                PackagingType = packagingType,

                // Specify the Label Specification.
                LabelSpecification = new ShipWebReference.LabelSpecification
                {
                    // Set the Label Format Type.
                    LabelFormatType = ShipWebReference.LabelFormatType.LABEL_DATA_ONLY
                },

                // Set the Package Count.
                PackageCount = _PackageCount.ToString(),
                ShipTimestamp = shipDateTimeKindAware,
                TotalWeight = new ShipWebReference.Weight
                {
                    Value = weightValue,
                    Units = (_MetricWeightUnits ? ShipWebReference.WeightUnits.KG : ShipWebReference.WeightUnits.LB)
                },
                RateRequestTypes = new ShipWebReference.RateRequestType[1]
            };

            // Add Fields when supplied.
            // Notes: TotalWeight is optional. (If not supplied it would draw Weight from the overall package(s).)
            //        RateRequestTypes, as an array, is Mandatory. This parameter tells Express which units we're requesting rates for.
            //
            if (!String.IsNullOrEmpty(_InsuredAmount))
            {
                // As in the Ground request, the amount is sent both on the shipment and on the
                // line item, and an empty currency code becomes "USD".
                tagRequest.RequestedShipment.TotalInsuredValue = new ShipWebReference.Money();
                tagRequest.RequestedShipment.TotalInsuredValue.Amount = Convert.ToDecimal(_InsuredAmount);
                tagRequest.RequestedShipment.TotalInsuredValue.Currency = (String.IsNullOrEmpty(_InsuredCurrencyCode) ? "USD" : _InsuredCurrencyCode);
            }

            // Specify the Shipper.
            tagRequest.RequestedShipment.Shipper = new ShipWebReference.Party
            {
                AccountNumber = _CustomerAccountNumber,
                Contact = new ShipWebReference.Contact
                {
                    PersonName = _ShipFromAttention,
                    CompanyName = _ShipFromName,
                    PhoneNumber = _ShipFromPhone,
                    EMailAddress = _ShipFromEmail
                },
                Address = new ShipWebReference.Address
                {
                    StreetLines = (String.IsNullOrEmpty(_ShipFromAddress2) ? new string[] { _ShipFromAddress1 } : new string[] { _ShipFromAddress1, _ShipFromAddress2 }),
                    City = _ShipFromCity,
                    StateOrProvinceCode = _ShipFromStateProv,
                    PostalCode = _ShipFromPostalCode,
                    CountryCode = _ShipFromCountry
                }
            };

            // Specify the Recipient.
            tagRequest.RequestedShipment.Recipient = new ShipWebReference.Party
            {
                Contact = new ShipWebReference.Contact
                {
                    PersonName = _ShipToAttention,
                    CompanyName = _ShipToName,
                    PhoneNumber = _ShipToPhone,
                    EMailAddress = _ShipToEmail
                },
                Address = new ShipWebReference.Address
                {
                    StreetLines = (String.IsNullOrEmpty(_ShipToAddress2) ? new string[] { _ShipToAddress1 } : new string[] { _ShipToAddress1, _ShipToAddress2 }),
                    City = _ShipToCity,
                    StateOrProvinceCode = _ShipToStateProv,
                    PostalCode = _ShipToPostalCode,
                    CountryCode = _ShipToCountry
                }
            };

            // Create a Payment Object
            tagRequest.RequestedShipment.ShippingChargesPayment = new ShipWebReference.Payment();

            // Specify the Payment Type.
            tagRequest.RequestedShipment.ShippingChargesPayment.PaymentType = ShipWebReference.PaymentType.SENDER;

            // Sender is responsible for for Shipping on Call Tag.
            tagRequest.RequestedShipment.ShippingChargesPayment.Payor = new ShipWebReference.Payor
            {
                ResponsibleParty = new ShipWebReference.Party
                {
                    AccountNumber = _CustomerAccountNumber,
                    Contact = new ShipWebReference.Contact
                    {
                        ContactId = "",
                        PersonName = "",
                        CompanyName = "",
                        PhoneNumber = "",
                        EMailAddress = ""
                    }
                }
            };

            // Assign Special Service Request for Open Call Tag.
            // Create an ShipmentSpecialServicesRequested, to specify return instructions for this call tag.
            tagRequest.RequestedShipment.SpecialServicesRequested = new ShipWebReference.ShipmentSpecialServicesRequested
            {
                // Create the allowed array.
                SpecialServiceTypes = new ShipWebReference.ShipmentSpecialServiceType[]
                {
                    // Assign the allowed Special Service: Return Call Tag
                    ShipWebReference.ShipmentSpecialServiceType.RETURN_SHIPMENT
                },

                ReturnShipmentDetail = new ShipWebReference.ReturnShipmentDetail
                {
                    ReturnType = ShipWebReference.ReturnType.FEDEX_TAG
                }
            };

            // The ready time and the latest pickup time both use ReadyDate, so they fall on the
            // same day. Both Specified flags are set so the serializer includes both times.
            tagRequest.RequestedShipment.PickupDetail = new ShipWebReference.PickupDetail
            {
                ReadyDateTime = readyDateTimeKindAware,
                ReadyDateTimeSpecified = true,
                LatestPickupDateTime = pickupDateTimeKindAware,
                LatestPickupDateTimeSpecified = true,
                CourierInstructions = _CourierInstructions
            };

            tagRequest.RequestedShipment.RequestedPackageLineItems = new ShipWebReference.RequestedPackageLineItem[1];
            // The weight parsed once above is sent both here and as TotalWeight, so the shipment
            // and its single item always carry the same number and unit.
            tagRequest.RequestedShipment.RequestedPackageLineItems[0] = new ShipWebReference.RequestedPackageLineItem
            {
                SequenceNumber = "1", // Always use Sequence 1.
                Weight = new ShipWebReference.Weight
                {
                    Value = weightValue,
                    Units = (_MetricWeightUnits ? ShipWebReference.WeightUnits.KG : ShipWebReference.WeightUnits.LB)
                },
                ItemDescription = _ItemDescription,
                CustomerReferences = new ShipWebReference.CustomerReference[]
                {
                    new ShipWebReference.CustomerReference
                    {
                        // Sends two references, RMA_ASSOCIATION with RMANumber and
                        // CUSTOMER_REFERENCE with CustomerReference, both even when empty.
                        CustomerReferenceType = ShipWebReference.CustomerReferenceType.RMA_ASSOCIATION,
                        Value = _RMANumber
                    },
                    new ShipWebReference.CustomerReference
                    {
                        CustomerReferenceType = ShipWebReference.CustomerReferenceType.CUSTOMER_REFERENCE,
                        Value = _CustomerReference
                    }
                }
            };

            if (!String.IsNullOrEmpty(_InsuredAmount))
            {
                tagRequest.RequestedShipment.RequestedPackageLineItems[0].InsuredValue = new ShipWebReference.Money();
                tagRequest.RequestedShipment.RequestedPackageLineItems[0].InsuredValue.Amount = Convert.ToDecimal(_InsuredAmount);
                tagRequest.RequestedShipment.RequestedPackageLineItems[0].InsuredValue.Currency = (String.IsNullOrEmpty(_InsuredCurrencyCode) ? "USD" : _InsuredCurrencyCode);
            }

            // Establish Response Reference.
            tagResponse = null;

            // Call the Web Service
            try
            {
                _TransLog.InfoFormat("Connecting to FedEx Web Services ({0})...", shipService.Url);
                // Handled the same way as in Ground: the response is nulled beforehand, it is
                // parsed inside this try, and exceptions are sorted below by exact type.
                tagResponse = shipService.processTag(tagRequest);
                retVal = ParseResponse("CallTagResponse", tagResponse);
            }
            catch (Exception Ex)
            {
                FedExWebServiceFunctions.HandleWSException("Exception thrown during FedEx Web Services ExpressTag request.", this, Ex);

                if (Ex.GetType() == typeof(SoapException))
                    SetResult(ExtensionLibResultCode.Error | ExtensionLibResultCode.WebService, "Failed to process Fedex ExpressTag.");
                else if (Ex.GetType() == typeof(CommunicationException))
                    SetResult(ExtensionLibResultCode.Error | ExtensionLibResultCode.Network, "Failed to process Fedex ExpressTag.");
                else
                    SetResult(ExtensionLibResultCode.Error, "Failed to process Fedex ExpressTag.");

                return false;
            }

            // Each reply field below is read in its own try. The first exception sets Error and
            // returns false, so fields read before the failure keep their values while later ones
            // stay empty from Reset.
            if (retVal)
            {
                // Get the Tracking Number and Confirmation Number.
                try
                {
                    _ConfirmationNumber = tagResponse.CompletedShipmentDetail.TagDetail.ConfirmationNumber;
                    _TransLog.InfoFormat("Confirmation Number : {0}", _ConfirmationNumber);
                }
                catch (Exception Ex)
                {
                    _TransLog.DebugEx("Exception thrown during Confirmation Number retrieval.", Ex);
                    SetError(String.Concat("An internal error has occured in ", "FedExLib.FedExCallTagService.RequestExpressCallTag: ", Ex.Message));
                    SetResult(ExtensionLibResultCode.Error, "Missing Confirmation Number.");
                    return false;
                }

                try
                {
                    _TrackingNumber = tagResponse.CompletedShipmentDetail.MasterTrackingId.TrackingNumber;
                    _TransLog.InfoFormat("Tracking Number : {0}", _TrackingNumber);
                }
                catch (Exception Ex)
                {
                    _TransLog.DebugEx("Exception thrown during Tracking Number retrieval.", Ex);
                    SetError(String.Concat("An internal error has occured in ", "FedExLib.FedExCallTagService.RequestExpressCallTag: ", Ex.Message));
                    SetResult(ExtensionLibResultCode.Error, "Missing Tracking Number.");
                    return false;
                }

                try
                {
                    // ToShortDateString formats the date with the current culture, so the stored
                    // text differs between machines with different regional settings.
                    _ConfirmedDispatchDate = tagResponse.CompletedShipmentDetail.TagDetail.DispatchDate.ToShortDateString();
                    _TransLog.InfoFormat("Dispatch Date: {0}", _ConfirmedDispatchDate);
                }
                catch (Exception Ex)
                {
                    _TransLog.DebugEx("Exception thrown during Dispatch Date retrieval.", Ex);
                    SetError(String.Concat("An internal error has occured in ", "FedExLib.FedExCallTagService.RequestExpressCallTag: ", Ex.Message));
                    SetResult(ExtensionLibResultCode.Error, "Missing Dispatch Date.");
                    return false;
                }

                try
                {
                    // The location is copied as returned, so a null Location in the reply makes
                    // ConfirmedLocation null.
                    _ConfirmedLocation = tagResponse.CompletedShipmentDetail.TagDetail.Location;
                    _TransLog.InfoFormat("Dispatch Location: {0}", _ConfirmedLocation);
                }
                catch (Exception Ex)
                {
                    _TransLog.DebugEx("Exception thrown during Dispatch Location retrieval.", Ex);
                    SetError(String.Concat("An internal error has occured in ", "FedExLib.FedExCallTagService.RequestExpressCallTag: ", Ex.Message));
                    SetResult(ExtensionLibResultCode.Error, "Missing Dispatch Location.");
                    return false;
                }

                try
                {
                    _ConfirmedAccessTime = String.Empty;
                    _ConfirmedCutoffTime = String.Empty;

                    // An empty or missing access time is not an error here: the output stays
                    // empty, a warning alert is recorded, and the method can still return true.
                    // Only an exception while reaching TagDetail fails this step.
                    if (String.IsNullOrEmpty(tagResponse.CompletedShipmentDetail.TagDetail.AccessTime))
                    {
                        _ConfirmedAccessTime = "";
                        _TransLog.InfoFormat("Access Time: (Not Specified)");
                        SetWarningAlert("Access Time is empty in response. This may be normal behavior for testing environments.", "FedExLib");
                    }
                    else
                    {
                        _ConfirmedAccessTime = tagResponse.CompletedShipmentDetail.TagDetail.AccessTime;
                        _TransLog.InfoFormat("Access Time: {0}", _ConfirmedAccessTime);
                    }
                }
                catch (Exception Ex)
                {
                    _TransLog.DebugEx("Exception thrown during Access Time retrieval.", Ex);
                    SetError(String.Concat("An internal error has occured in ", "FedExLib.FedExCallTagService.RequestExpressCallTag: ", Ex.Message));
                    SetResult(ExtensionLibResultCode.Error, "Missing Access Time.");
                    return false;
                }

                try
                {
                    // The Specified flag shows whether CutoffTime was present in the reply. When
                    // it is false, the value is not read and the output is set to an empty string.
                    if (tagResponse.CompletedShipmentDetail.TagDetail.CutoffTimeSpecified)
                    {
                        _ConfirmedCutoffTime = tagResponse.CompletedShipmentDetail.TagDetail.CutoffTime.ToString();
                        _TransLog.InfoFormat("Cutoff Time: {0}", _ConfirmedCutoffTime);
                    }
                    else
                    {
                        _ConfirmedCutoffTime = "";
                        _TransLog.InfoFormat("Cutoff Time: (Not Specified)");
                    }
                }
                catch (Exception Ex)
                {
                    _TransLog.DebugEx("Exception thrown during Cutoff Time retrieval.", Ex);
                    SetError(String.Concat("An internal error has occured in ", "FedExLib.FedExCallTagService.RequestExpressCallTag: ", Ex.Message));
                    SetResult(ExtensionLibResultCode.Error, "Missing Cutoff Time.");
                    return false;
                }

                try
                {
                    // Follows the same pattern for the delivery commitment: it is converted with
                    // ToString only when its Specified flag is set.
                    if (tagResponse.CompletedShipmentDetail.TagDetail.DeliveryCommitmentSpecified)
                    {
                        _ConfirmedDeliveryCommit = tagResponse.CompletedShipmentDetail.TagDetail.DeliveryCommitment.ToString();
                        _TransLog.InfoFormat("Delivery Commitment: {0}", _ConfirmedDeliveryCommit);
                    }
                    else
                    {
                        _ConfirmedDeliveryCommit = "";
                        _TransLog.InfoFormat("Delivery Commitment: (Not Specified)");
                    }
                }
                catch (Exception Ex)
                {
                    _TransLog.DebugEx("Exception thrown during Cutoff Time retrieval.", Ex);
                    SetError(String.Concat("An internal error has occured in ", "FedExLib.FedExCallTagService.RequestExpressCallTag: ", Ex.Message));
                    SetResult(ExtensionLibResultCode.Error, "Missing Cutoff Time.");
                    return false;
                }

                return true;
            }

            return retVal;
        }


        // *************************************************************
        // Part #2: Get Cancel Function Definition
        // *************************************************************

        /// <summary>
        /// Cancel previously requested Call Tag.
        /// </summary>
        public bool CancelCallTag()
        {
            // Establish Default Return Value.
            bool retVal = false;
            // Reset runs before the check below, so even a rejected cancel clears outputs from an
            // earlier request, including ConfirmationNumber and TrackingNumber.
            _TransLog.Info("FedExLib.FedExCallTagService.CancelCallTag");

            // Reset, to initialize label request, response and various results.
            Reset();

            // Mandatory CallTag Cancellation Confirmation Number is Required.
            if (String.IsNullOrEmpty(_CancelConfirmationNumber))
            {
                // Rejected before any network work, with InvalidData added to Error.
                // InitializeRequest has not run yet, so LastTransactionID stays empty.
                SetError(String.Concat("An internal error has occured in ", "FedExLib.FedExCallTagService.CancelCallTag: Cancellation Confirmation Number is required."));
                SetResult(ExtensionLibResultCode.Error | ExtensionLibResultCode.InvalidData, "Failed to process Fedex Call Tag cancellation.");
                return false;
            }

            ShipWebReference.WebAuthenticationDetail cspDetail;
            ShipWebReference.TransactionDetail txnDetail;
            string tempTxnID;

            // Initialize request.
            InitializeRequest(out cspDetail, out txnDetail, out tempTxnID);

            // Assemble Request.
            // Build a request object for the cancel Call Tag.
            tagCancelRequest = new ShipWebReference.DeleteTagRequest();
            tagCancelRequest.TransactionDetail = txnDetail;
            tagCancelRequest.WebAuthenticationDetail = cspDetail;
            tagCancelRequest.Version = new ShipWebReference.VersionId();

            // Populate the client header.
            tagCancelRequest.ClientDetail = new ShipWebReference.ClientDetail();
            tagCancelRequest.ClientDetail.AccountNumber = _CustomerAccountNumber;
            tagCancelRequest.ClientDetail.MeterNumber = _CustomerMeterNumber;


            // The confirmation number is sent exactly as stored after the trim in its setter.
            tagCancelRequest.ConfirmationNumber = _CancelConfirmationNumber;

            // The optional location is sent only when non-empty; otherwise it is left unset on the
            // request.
            if (!String.IsNullOrEmpty(_CancelDispatchLocationId))
            {
                tagCancelRequest.DispatchLocationId = _CancelDispatchLocationId;
            }

            // DispatchDate is sent only when given, read in the current culture. A date that
            // can't be read ends the call with an error.
            if (!String.IsNullOrEmpty(_CancelDispatchDate) )
            {
                DateTime dt;
                try
                {
                    // Parsed with the current culture. Unlike in the tag requests, no time is
                    // joined to it, so a date-only text parses to midnight of that day.
                    dt = Convert.ToDateTime(_CancelDispatchDate);
                }
                catch (Exception Ex)
                {
                    Logger.ErrorEx("Exception thrown during Call Tag cancellation request.", Ex);
                    SetError(String.Concat("An internal error has occured in ", "FedExLib.FedExCallTagService.CancelCallTag: ", Ex.Message));
                    SetResult(ExtensionLibResultCode.Error, "Failed to process Fedex Call Tag cancellation.");
                    return false;
                }
                // The Specified flag is set alongside the value so the serializer includes the
                // date.
                tagCancelRequest.DispatchDate = dt;
                tagCancelRequest.DispatchDateSpecified = true;
            }
            else
            {
                // Setting the flag to false explicitly leaves the date out of the request.
                tagCancelRequest.DispatchDateSpecified = false;
            }


            // Assign Payment Type on Call Tag Cancel Request - Optional
            tagCancelRequest.Payment = new ShipWebReference.Payment
            {
                PaymentType = ShipWebReference.PaymentType.SENDER,
                Payor = new ShipWebReference.Payor
                {
                    ResponsibleParty = new ShipWebReference.Party
                    {
                        AccountNumber = _CustomerAccountNumber,
                        Contact = new ShipWebReference.Contact(),
                        Address = new ShipWebReference.Address
                        {
                            CountryCode = "US"
                        }
                    }
                }
            };

            // Establish Response Reference.
            tagCancelResponse = null;

            // Call the Web Service
            try
            {
                _TransLog.InfoFormat("Connecting to FedEx Web Services ({0})...", shipService.Url);
                // deleteTag returns a ShipmentReply, which is stored and then passed to
                // ParseResponse. The operation name is used only in ParseResponse's messages.
                tagCancelResponse = shipService.deleteTag(tagCancelRequest);

                retVal = ParseResponse("CancelCallTagResponse", tagCancelResponse);
            }
            catch (Exception Ex)
            {
                FedExWebServiceFunctions.HandleWSException("Exception thrown during FedEx Web Services Call Tag cancellation request.", this, Ex);

                // Uses the same exact-type classification as the tag requests.
                if (Ex.GetType() == typeof(SoapException))
                    SetResult(ExtensionLibResultCode.Error | ExtensionLibResultCode.WebService, "Failed to process Fedex Call Tag cancellation.");
                else if (Ex.GetType() == typeof(CommunicationException))
                    SetResult(ExtensionLibResultCode.Error | ExtensionLibResultCode.Network, "Failed to process Fedex Call Tag cancellation.");
                else
                    SetResult(ExtensionLibResultCode.Error, "Failed to process Fedex Call Tag cancellation.");

                return false;
            }

            if (retVal)
            {
                // Replaces the success message set by ParseResponse with one specific to
                // cancelling; the code stays Success. A cancel fills none of the output
                // properties.
                SetResult(ExtensionLibResultCode.Success, "Call Tag canceled successfully.");
                return true;
            }
            else
            {
                // ParseResponse has already recorded the reply's notifications and any error
                // result.
                return false;
            }
        }

        // *************************************************************
        // Private Methods.
        // *************************************************************

        /// <summary>
        /// Initialize Web Authentication and Transaction Detail for new request.
        /// </summary>
        /// <param name="webAuthentication"></param>
        /// <param name="transactionDetail"></param>
        private void InitializeRequest(out ShipWebReference.WebAuthenticationDetail webAuthentication, out ShipWebReference.TransactionDetail transactionDetail, out string TransactionID)
        {
            // Collect product and transaction information from the project reference.
            string ProductStamp = ReqExtDefines.GetProductStamp();
            // The product stamp and suite, with the suite falling back to a resource default, are
            // used only in logging and in the CustomerTransactionId text.
            string ProductSuite = ReqExtDefines.GetProductSuite(Resources.DefaultProductSuite);

            // Generate a Transaction ID.
            TransactionID = Utils.GetRandomHexNumber(10);

            // Log Product, Certification and Context information for trouble-shooting.
            _TransLog.InfoFormat("{0} ({1}) [CID: {2} CV: {3}]", ProductSuite, ProductStamp, _CertProductID, _CertProductVersion);

            // Determine if TEST flag is set.
            if (_TestFlag)
            {
                // The endpoint is chosen on every request from _TestFlag, which the constructor
                // sets to false. Production is therefore used unless the flag is changed before a
                // request method runs.
                shipService.Url = TEST_URL;
                _TransLog.Info("TEST MODE ENABLED. Using Fedex WebService BETA server.");
            }
            else
            {
                shipService.Url = PRODUCTION_URL;
                _TransLog.Info("PRODUCTION MODE ENABLED.");
            }

            // A user credential is attached only when both the username and password are
            // non-empty. If either is missing, UserCredential stays null and only the parent
            // credential from the resources is sent.
            ShipWebReference.WebAuthenticationCredential userCredential = null;

            if (!String.IsNullOrEmpty(_AccountUsername) && !String.IsNullOrEmpty(_AccountPassword))
            {
                userCredential = new ShipWebReference.WebAuthenticationCredential
                {
                    Key = _AccountUsername,
                    Password = _AccountPassword
                };
            }

            // Inject User Credentials and Web Authentication key and password.
            webAuthentication = new ShipWebReference.WebAuthenticationDetail
            {
                ParentCredential = new ShipWebReference.WebAuthenticationCredential
                {
                    Key = Resources.wsCSPK,
                    Password = Resources.wsCSPP
                },

                UserCredential = userCredential
            };

            // Create new transaction detail record.
            transactionDetail = new ShipWebReference.TransactionDetail();

            // Length can be read directly because the setter and the initializer keep this field
            // non-null. For example, suite "S", stamp "P", product ID "A", version "B" and context
            // "R1" give the CustomerTransactionId "S (P) [CID: A CV: B] R1", and LastTransactionID
            // becomes "R1".
            if (_CustomerContext.Length > 0)
            {
                transactionDetail.CustomerTransactionId =
                    String.Format("{0} ({1}) [CID: {2} CV: {3}] {4}", ProductSuite, ProductStamp, _CertProductID, _CertProductVersion, _CustomerContext);

                _LastTransactionID = _CustomerContext;
            }
            else
            {
                // There is no customer context, so assign a temporary (random) transaction ID.
                transactionDetail.CustomerTransactionId =
                    String.Format("{0} ({1}) [CID: {2} CV: {3}] {4}", ProductSuite, ProductStamp, _CertProductID, _CertProductVersion, TransactionID);

                // Without a context, the random ID takes the last slot and becomes
                // LastTransactionID. A new ID is generated on every call, so each request without
                // a context is logged under a different ID.
                _LastTransactionID = TransactionID;
            }

            // Log generated or set Transaction ID for trouble-shooting.
            _TransLog.InfoFormat("Transaction ID: {0}", _LastTransactionID);
        }

        /// <summary>
        /// Reduces any of three reply types to a highest severity and a notification list, hands
        /// the notifications to SetFedExErrorsAndAlerts, then maps the severity to a result code.
        /// It returns true only for severities treated as success. Type matching is exact, so any
        /// other reply type keeps the FAILURE default and has no notifications. A null response
        /// throws from GetType, which the calling try blocks catch.
        /// </summary>
        private bool ParseResponse(string operation, object response)
        {
            // Captured for the messages below; it is the ID that InitializeRequest chose for this
            // call.
            string transID = _LastTransactionID;
            // Starting at FAILURE means an unrecognized reply type is treated as a fatal failure,
            // never as a success.
            ShipWebReference.NotificationSeverityType severity = ShipWebReference.NotificationSeverityType.FAILURE;
            ShipWebReference.Notification[] Notifications = null;

            if (response.GetType() == typeof(ShipWebReference.ProcessTagReply))
            {
                ShipWebReference.ProcessTagReply reply = (ShipWebReference.ProcessTagReply)response;
                severity = reply.HighestSeverity;
                Notifications = reply.Notifications;
            }
            else if (response.GetType() == typeof(ShipWebReference.ProcessShipmentReply))
            {
                ShipWebReference.ProcessShipmentReply reply = (ShipWebReference.ProcessShipmentReply)response;
                severity = reply.HighestSeverity;
                Notifications = reply.Notifications;
            }
            else if (response.GetType() == typeof(ShipWebReference.ShipmentReply))
            {
                ShipWebReference.ShipmentReply reply = (ShipWebReference.ShipmentReply)response;
                severity = reply.HighestSeverity;
                Notifications = reply.Notifications;
            }

            // Notifications are recorded before the result code is set, whatever the severity, so
            // the notes and warnings on a successful reply are still passed on.
            if (Notifications != null)
            {
                FedExWebServiceFunctions.SetFedExErrorsAndAlerts(this, Notifications, transID);
            }

            // SUCCESS, NOTE and WARNING all count as success. A reply carrying only warnings
            // therefore returns true, and the caller goes on to read its fields.
            if (severity == ShipWebReference.NotificationSeverityType.SUCCESS || severity == ShipWebReference.NotificationSeverityType.NOTE || severity == ShipWebReference.NotificationSeverityType.WARNING)
            {
                SetResult(ExtensionLibResultCode.Success, String.Concat("FedEx Web Services response for ", operation, " transaction ", transID, " was successful."));
                return true;
            }
            else if (severity == ShipWebReference.NotificationSeverityType.ERROR)
            {
                // ERROR gives Error with WebService, and FAILURE below gives Failure with
                // WebService. Any other severity sets no new result here and still returns false.
                SetResult(ExtensionLibResultCode.Error | ExtensionLibResultCode.WebService, String.Concat("FedEx Web Services response for ", operation, " transaction ", transID, " indicates one or more errors."));
            }
            else if (severity == ShipWebReference.NotificationSeverityType.FAILURE)
            {
                SetResult(ExtensionLibResultCode.Failure | ExtensionLibResultCode.WebService, String.Concat("FedEx Web Services response for ", operation, " transaction ", transID, " indicates one or more fatal errors."));
            }

            return false;
        }
        #endregion

        #region "IDisposable Support"
        /// <summary>
        /// Releases the unmanaged resources used by this class and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">
        /// Flags the dispose as an explictit call.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // The disposedValue guard turns a second call into a no-op.
            if (!disposedValue)
            {
                // The proxy is disposed only when Dispose is called explicitly, not on the
                // finalizer path. Reset and the base Dispose run on both paths.
                if (disposing)
                {
                    // Dispose of web transaction object.
                    if (shipService != null) shipService.Dispose();
                }

                // Call the base class implementation.
                Reset();
                base.Dispose(disposing);

                disposedValue = true;
            }
        }
        #endregion
    }
}
