// Plays a calling program of FedExLib: runs each of its seven jobs once, through the COM
// interfaces, against the servers that App.config names, and prints what each call returned.
using System;
using Brirero.Parcel.FedExLib;
using Brirero.Parcel.FedExLib.COM;

namespace FedExLibExample
{
	internal static class Program
	{
		/// <summary>
		/// The one account number given to all three services in this run, and also as the e-mail
		/// return's payment account.
		/// </summary>
		private const string Account = "510087020";

		private static void Main()
		{
			// Tomorrow as year-month-day text, used as both ship date and ready date of the call
			// tags.
			string pickupDate = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");

			// 1. Register a web user, subscribe for a meter number and capture the version.
			IFedExRegistrationService registration = new FedExRegistrationService();
			registration.CustomerAccountNumber = Account;
			registration.CustomerContactFirstName = "Ann";
			registration.CustomerContactLastName = "Lee";
			registration.CustomerEmail = "ann.lee@example.com";
			registration.CustomerPostalCode = "38017";
			// Arguments are evaluated left to right, so RegisterUser runs before ResultCode is
			// read and the printed code belongs to this call.
			Report("RegisterUser", registration.RegisterUser(), registration.ResultCode, registration);
			Console.WriteLine("  User key: {0}", registration.AssignedAccountUsername);
			Report("Subscribe", registration.Subscribe(), registration.ResultCode, registration);
			Console.WriteLine("  Meter number: {0}", registration.SubscribeMeterNumber);
			Report("VersionCapture", registration.VersionCapture(), registration.ResultCode, registration);

			// 2. With those credentials, a ground and an express call tag for a pickup tomorrow.
			IFedExCallTagService callTag = new FedExCallTagService();
			// The credentials and meter number are read from the registration object only after
			// all three of its calls have run.
			callTag.AccountUsername = registration.AccountUsername;
			callTag.AccountPassword = registration.AccountPassword;
			callTag.CustomerAccountNumber = Account;
			callTag.CustomerMeterNumber = registration.CustomerMeterNumber;
			// A chained assignment gives both properties the same value, here pickupDate.
			callTag.ShipDate = callTag.ReadyDate = pickupDate;
			callTag.ShipTime = callTag.ReadyTime = "09:00:00";
			// The pickup window runs from 09:00 to 16:30, seven and a half hours after the ready
			// time.
			callTag.LatestPickupTime = "16:30:00";
			callTag.WeightValue = "4";
			callTag.ShipFromName = "Ann Lee";
			callTag.ShipFromAddress1 = "10 Main St";
			callTag.ShipFromCity = "Collierville";
			callTag.ShipFromStateProv = "TN";
			callTag.ShipFromPostalCode = "38017";
			callTag.ShipToName = "Returns Dept";
			callTag.ShipToAddress1 = "1 Depot Rd";
			callTag.ShipToCity = "Memphis";
			callTag.ShipToStateProv = "TN";
			callTag.ShipToPostalCode = "38118";
			Report("RequestGroundCallTag", callTag.RequestGroundCallTag(), callTag.ResultCode, callTag);
			Console.WriteLine("  Confirmation: {0}  Tracking: {1}", callTag.ConfirmationNumber, callTag.TrackingNumber);

			// Service and packaging type are set only now, so the ground request above was sent
			// without them; they stay on this object for the express request.
			callTag.ServiceType = "6";      // PRIORITY_OVERNIGHT
			callTag.PackagingType = "5";    // YOUR_PACKAGING
			Report("RequestExpressCallTag", callTag.RequestExpressCallTag(), callTag.ResultCode, callTag);
			Console.WriteLine("  Confirmation: {0}  Tracking: {1}", callTag.ConfirmationNumber, callTag.TrackingNumber);
			Console.WriteLine("  Dispatch date: {0}  Location: {1}  Access time: {2}  Cutoff time: {3}  Delivery commitment: {4}",
				callTag.ConfirmedDispatchDate, callTag.ConfirmedLocation, callTag.ConfirmedAccessTime,
				callTag.ConfirmedCutoffTime, callTag.ConfirmedDeliveryCommit);

			// 3. Cancel the express tag.
			callTag.CancelConfirmationNumber = callTag.ConfirmationNumber;
			// Only the express tag is cancelled, since its confirmation values are the ones the
			// object holds now; the ground tag stays booked.
			callTag.CancelDispatchDate = callTag.ConfirmedDispatchDate;
			callTag.CancelDispatchLocationId = callTag.ConfirmedLocation;
			Report("CancelCallTag", callTag.CancelCallTag(), callTag.ResultCode, callTag);

			// 4. An e-mail return label.
			IFedExEmailReturnService emailReturn = new FedExEmailReturnService();
			emailReturn.AccountUsername = registration.AccountUsername;
			emailReturn.AccountPassword = registration.AccountPassword;
			// Both account properties receive Account through the chained assignment.
			emailReturn.CustomerAccountNumber = emailReturn.PaymentAccountNumber = Account;
			emailReturn.CustomerMeterNumber = registration.CustomerMeterNumber;
			emailReturn.ServiceType = "92";     // FEDEX_GROUND
			emailReturn.PackagingType = "01";   // YOUR_PACKAGING
			emailReturn.WeightValue = "2.5";
			emailReturn.EmailReturnURLExpirationDate = DateTime.Today.AddDays(14).ToString("yyyy-MM-dd");
			emailReturn.EmailReturnNotificationEMailAddress = "returns@example.com";
			Report("RequestEmailReturnLabel", emailReturn.RequestEmailReturnLabel(), emailReturn.ResultCode, emailReturn);
			Console.WriteLine("  Tracking: {0}  Label URL: {1}", emailReturn.TrackingNumber, emailReturn.ConfirmedLabelURL);
		}

		// Every service also implements IExtensionLib, where a COM caller finds the same members.
		private static void Report(string job, bool result, uint resultCode, object service)
		{
			// ResultCode is passed in separately because IExtensionLib has no such member; the
			// cast throws if a service does not implement that interface.
			IExtensionLib lib = (IExtensionLib)service;
			Console.WriteLine("{0}: {1}  ResultCode: {2}  {3}", job, result, resultCode, lib.ResultMessage);
			// ErrorMessage and WarningAlerts are joined lines, empty when nothing was recorded, so
			// these lines print only when there is something to show.
			if (lib.ErrorMessage.Length > 0)
				Console.WriteLine("  Errors: {0}", lib.ErrorMessage);
			if (lib.WarningAlerts.Length > 0)
				Console.WriteLine("  Warnings: {0}", lib.WarningAlerts);
		}
	}
}
