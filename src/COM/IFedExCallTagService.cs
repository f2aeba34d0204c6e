/*
 * Declares the dual COM interface through which callers reach the call tag service: login and
 * account fields, shipment and party fields, cancel inputs, read-only confirmed results, the three
 * request methods and the IExtensionLib members. Each request method returns a bool, and
 * ResultCode with ResultMessage, ErrorMessage and WarningAlerts then describes that same call. The
 * IExtensionLib members are declared again instead of inherited, because COM interop does not
 * expose members that a .NET interface inherits from another interface.
 */
using System.Runtime.InteropServices;

namespace Brirero.Parcel.FedExLib.COM
{
	/// <summary>
	/// COM interface of FedExCallTagService: its result code, every public property and method,
	/// and the members of IExtensionLib.
	/// </summary>
	[Guid("9D1B6C52-7E3A-4F08-B4C1-2A6E5F3D8B71")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IFedExCallTagService
	{
		/// <summary>
		/// For a dual interface, member order sets the vtable slots and dispatch IDs, so inserting,
		/// removing or reordering members breaks early-bound COM clients compiled against the
		/// current layout.
		/// </summary>
		uint ResultCode { get; }

		string CustomerContext { get; set; }
		string AccountUsername { get; set; }
		string AccountPassword { get; set; }
		string CustomerAccountNumber { get; set; }
		string CustomerMeterNumber { get; set; }
		string CertProductID { get; set; }
		string CertProductVersion { get; set; }
		string ShipDate { get; set; }
		string ShipTime { get; set; }
		string ReadyDate { get; set; }
		string ReadyTime { get; set; }
		string LatestPickupTime { get; set; }
		string CourierInstructions { get; set; }
		string CustomerReference { get; set; }
		string RMANumber { get; set; }
		string RMAReason { get; set; }
		string ItemDescription { get; set; }
		string ServiceType { get; set; }
		string PackagingType { get; set; }
		int PackageCount { get; set; }
		string WeightValue { get; set; }
		bool MetricWeightUnits { get; set; }
		bool UseSaturdayDelivery { get; set; }
		string PaymentType { get; set; }
		string PaymentAccountNumber { get; set; }
		string InsuredAmount { get; set; }
		string InsuredCurrencyCode { get; set; }
		string ShipFromName { get; set; }
		string ShipFromAttention { get; set; }
		string ShipFromAddress1 { get; set; }
		string ShipFromAddress2 { get; set; }
		string ShipFromAddress3 { get; set; }
		string ShipFromCity { get; set; }
		string ShipFromStateProv { get; set; }
		string ShipFromCountry { get; set; }
		string ShipFromPostalCode { get; set; }
		string ShipFromPhone { get; set; }
		string ShipFromEmail { get; set; }
		string ShipToName { get; set; }
		string ShipToAttention { get; set; }
		string ShipToAddress1 { get; set; }
		string ShipToAddress2 { get; set; }
		string ShipToAddress3 { get; set; }
		string ShipToCity { get; set; }
		string ShipToStateProv { get; set; }
		string ShipToCountry { get; set; }
		string ShipToPostalCode { get; set; }
		string ShipToPhone { get; set; }
		string ShipToEmail { get; set; }
		/// <summary>
		/// The e-mail return and cancel properties appear here too, and the property list matches
		/// IFedExEmailReturnService member for member and in the same order.
		/// </summary>
		string EmailReturnURLExpirationDate { get; set; }
		string EmailReturnMerchantPhone { get; set; }
		string EmailReturnShipToEMailAddress { get; set; }
		string EmailReturnNotificationEMailAddress { get; set; }
		string EmailReturnURLNotificationMessage { get; set; }
		string CancelConfirmationNumber { get; set; }
		string CancelDispatchDate { get; set; }
		string CancelDispatchLocationId { get; set; }
		/// <summary>
		/// These read-only values are meant to be read after a request; the example program copies
		/// the confirmation number, dispatch date and location into the Cancel properties before
		/// CancelCallTag.
		/// </summary>
		string ConfirmationNumber { get; }
		string TrackingNumber { get; }
		string ConfirmedDispatchDate { get; }
		string ConfirmedLocation { get; }
		string ConfirmedAccessTime { get; }
		string ConfirmedCutoffTime { get; }
		string ConfirmedDeliveryCommit { get; }
		string ConfirmedLabelURL { get; }
		string ConfirmedLabelUserID { get; }
		string ConfirmedLabelPassword { get; }
		string LastTransactionID { get; }

		/// <summary>
		/// The bool gives success of the call, while ResultCode carries the flags of the last
		/// result for callers that need the cause.
		/// </summary>
		bool RequestGroundCallTag();
		bool RequestExpressCallTag();
		bool CancelCallTag();

		// IExtensionLib
		bool TestFlag { get; set; }
		string ResultMessage { get; }
		string ErrorMessage { get; }
		string WarningAlerts { get; }
		void Reset();
	}
}
