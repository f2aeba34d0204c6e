/*
 * Declares the dual COM interface for user registration, meter subscription and version capture,
 * plus the IExtensionLib members declared again so COM callers see them here. The example program
 * calls the three methods in that order and hands the resulting credentials and meter number to
 * the other services.
 */
using System.Runtime.InteropServices;

namespace Brirero.Parcel.FedExLib.COM
{
	/// <summary>
	/// COM interface of FedExRegistrationService: its result code, every public property and method,
	/// and the members of IExtensionLib.
	/// </summary>
	[Guid("E82F4D6A-1C57-4E93-8B2D-53A0C7F91E64")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IFedExRegistrationService
	{
		uint ResultCode { get; }

		string CustomerContext { get; set; }
		string AccountUsername { get; set; }
		string AccountPassword { get; set; }
		string CustomerAccountNumber { get; set; }
		string CustomerMeterNumber { get; set; }
		string CertProductID { get; set; }
		string CertProductVersion { get; set; }
		string BillingAddress1 { get; set; }
		string BillingCity { get; set; }
		string BillingStateProv { get; set; }
		string BillingCountry { get; set; }
		string BillingPostalCode { get; set; }
		string CustomerName { get; set; }
		string CustomerAttention { get; set; }
		string CustomerContactFirstName { get; set; }
		string CustomerContactLastName { get; set; }
		string CustomerAddress1 { get; set; }
		string CustomerAddress2 { get; set; }
		string CustomerCity { get; set; }
		string CustomerStateProv { get; set; }
		string CustomerCountry { get; set; }
		string CustomerPostalCode { get; set; }
		string CustomerPhone { get; set; }
		string CustomerEmail { get; set; }
		/// <summary>
		/// These assigned values have setters as well as getters; the example program reads
		/// AssignedAccountUsername after RegisterUser and SubscribeMeterNumber after Subscribe.
		/// </summary>
		string AssignedAccountUsername { get; set; }
		string AssignedAccountPassword { get; set; }
		string SubscribeMeterNumber { get; set; }
		string LastTransactionID { get; }

		bool RegisterUser();
		bool Subscribe();
		bool VersionCapture();

		// IExtensionLib
		bool TestFlag { get; set; }
		string ResultMessage { get; }
		string ErrorMessage { get; }
		string WarningAlerts { get; }
		void Reset();
	}
}
