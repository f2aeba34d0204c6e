/*
 * Drives the email return label service against the shared server. The EmailReturn helper
 * registers and subscribes a new user, then copies that user's credentials and meter into a label
 * request that ships today. A production request returns a tracking number plus the URL, user ID
 * and password for the label. With TestFlag set, the request goes to the beta service, which
 * returns the tracking number but leaves the label access out and gives one warning for each
 * missing item.
 */
using System;
using Brirero.Parcel.FedExLib;
using Brirero.Parcel.FedExLib.COM;
using Xunit;

namespace FedExLib.Tests
{
	[Collection("StandIn")]
	public class EmailReturnTests
	{
		/// <summary>
		/// Each call registers a fresh user, so no test relies on credentials made by another.
		/// </summary>
		private static IFedExEmailReturnService EmailReturn()
		{
			IFedExRegistrationService registration = StandInFixture.Registered();
			IFedExEmailReturnService emailReturn = new FedExEmailReturnService();
			emailReturn.AccountUsername = registration.AccountUsername;
			emailReturn.AccountPassword = registration.AccountPassword;
			emailReturn.CustomerAccountNumber = StandInFixture.Account;
			emailReturn.CustomerMeterNumber = registration.SubscribeMeterNumber;
			emailReturn.PaymentAccountNumber = StandInFixture.Account;
			emailReturn.ServiceType = "92";
			emailReturn.PackagingType = "01";
			emailReturn.WeightValue = "2.5";
			// Dates are sent as yyyy-MM-dd; the URL expires ten days after the ship date.
			emailReturn.ShipDate = DateTime.Today.ToString("yyyy-MM-dd");
			emailReturn.ShipTime = "10:00:00";
			emailReturn.EmailReturnURLExpirationDate = DateTime.Today.AddDays(10).ToString("yyyy-MM-dd");
			emailReturn.EmailReturnNotificationEMailAddress = "returns@example.com";
			emailReturn.ShipToPostalCode = "38118";
			return emailReturn;
		}

		[Fact]
		public void EmailReturnLabelGetsTrackingNumberAndLabelAccess()
		{
			IFedExEmailReturnService emailReturn = EmailReturn();

			Assert.True(emailReturn.RequestEmailReturnLabel(), emailReturn.ErrorMessage);
			Assert.Equal((uint)ExtensionLibResultCode.Success, emailReturn.ResultCode);
			Assert.Matches("^[0-9]{12}$", emailReturn.TrackingNumber);
			// The label URL ends with the production path followed by the tracking number.
			Assert.EndsWith("/web-services/label/" + emailReturn.TrackingNumber, emailReturn.ConfirmedLabelURL);
			// The label user ID has 8 characters and the password 10.
			Assert.Equal(8, emailReturn.ConfirmedLabelUserID.Length);
			Assert.Equal(10, emailReturn.ConfirmedLabelPassword.Length);
			// With no warnings, WarningAlerts is an empty string, not null.
			Assert.Equal("", emailReturn.WarningAlerts);

			// A weight that is no number fails the next request, which keeps no label access of
			// the one before.
			emailReturn.WeightValue = "";
			Assert.False(emailReturn.RequestEmailReturnLabel());
			// A plain Error whose message names the method marks a failure in the library, before
			// any reply.
			Assert.Equal((uint)ExtensionLibResultCode.Error, emailReturn.ResultCode);
			Assert.Contains("FedExLib.FedExEmailReturnService.RequestEmailReturnLabel", emailReturn.ErrorMessage);
			Assert.Equal("", emailReturn.ConfirmedLabelURL);
			Assert.Equal("", emailReturn.ConfirmedLabelUserID);
			Assert.Equal("", emailReturn.ConfirmedLabelPassword);
		}

		[Fact]
		public void TestFlagUsesTheBetaWhichLeavesTheLabelAccessOut()
		{
			IFedExEmailReturnService emailReturn = EmailReturn();
			// TestFlag sends the request to the beta path /beta/web-services instead of
			// /web-services.
			emailReturn.TestFlag = true;

			Assert.True(emailReturn.RequestEmailReturnLabel(), emailReturn.ErrorMessage);
			Assert.Matches("^[0-9]{12}$", emailReturn.TrackingNumber);
			Assert.Equal("", emailReturn.ConfirmedLabelURL);
			// The alerts are joined by Environment.NewLine, one each for the URL, the user ID and
			// the password, in that order.
			string[] alerts = emailReturn.WarningAlerts.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
			Assert.Equal(3, alerts.Length);
			Assert.Contains("Label URL retrieval", alerts[0]);
			Assert.Contains("Label User ID retrieval", alerts[1]);
			Assert.Contains("Label Password retrieval", alerts[2]);
		}
	}
}
