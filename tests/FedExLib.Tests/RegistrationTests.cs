/*
 * Drives registration, subscription and version capture against the shared server. RegisterUser
 * copies the assigned key and password into AccountUsername and AccountPassword, so later calls
 * authenticate with them. Subscribe copies the new meter number into CustomerMeterNumber. Error
 * replies carry the Error flag and failure replies the Failure flag, each combined with
 * WebService.
 */
using Brirero.Parcel.FedExLib;
using Brirero.Parcel.FedExLib.COM;
using Xunit;

namespace FedExLib.Tests
{
	[Collection("StandIn")]
	public class RegistrationTests
	{
		[Fact]
		public void RegisterUserGetsTheNewKeyAndPassword()
		{
			IFedExRegistrationService registration = StandInFixture.NewUser();

			Assert.True(registration.RegisterUser(), registration.ErrorMessage);
			Assert.Equal((uint)ExtensionLibResultCode.Success, registration.ResultCode);
			// The assigned key has 16 characters and the password 25.
			Assert.Equal(16, registration.AssignedAccountUsername.Length);
			Assert.Equal(25, registration.AssignedAccountPassword.Length);
			// The assigned values replace the credentials used by later calls on the same service.
			Assert.Equal(registration.AssignedAccountUsername, registration.AccountUsername);
			Assert.Equal(registration.AssignedAccountPassword, registration.AccountPassword);
		}

		[Fact]
		public void SubscribeGetsAMeterNumberForTheAccount()
		{
			IFedExRegistrationService registration = StandInFixture.Registered();

			Assert.Equal((uint)ExtensionLibResultCode.Success, registration.ResultCode);
			Assert.Matches("^[0-9]{9}$", registration.SubscribeMeterNumber);
			// The meter from Subscribe becomes the meter that later requests send.
			Assert.Equal(registration.SubscribeMeterNumber, registration.CustomerMeterNumber);
		}

		[Fact]
		public void VersionCaptureNeedsTheMeterOfTheAccount()
		{
			IFedExRegistrationService registration = StandInFixture.Registered();
			registration.CertProductID = "BRPL";
			registration.CertProductVersion = "0102";

			Assert.True(registration.VersionCapture(), registration.ErrorMessage);
			Assert.Equal((uint)ExtensionLibResultCode.Success, registration.ResultCode);

			// A meter that does not belong to the account makes the server refuse the request, and
			// its reply names that meter.
			registration.CustomerMeterNumber = "000000000";
			Assert.False(registration.VersionCapture());
			Assert.Equal((uint)(ExtensionLibResultCode.Error | ExtensionLibResultCode.WebService), registration.ResultCode);
			Assert.Contains("MeterNumber '000000000'", registration.ErrorMessage);
		}

		[Fact]
		public void WrongCredentialIsAFailureReply()
		{
			IFedExRegistrationService registration = StandInFixture.Registered();
			registration.AccountPassword = "wrong";

			Assert.False(registration.Subscribe());
			// A FAILURE reply sets Failure rather than Error, still together with WebService.
			Assert.Equal((uint)(ExtensionLibResultCode.Failure | ExtensionLibResultCode.WebService), registration.ResultCode);
			Assert.Contains("FedEx FAILURE 1000: Authentication Failed", registration.ErrorMessage);
			// ErrorMessage includes LastTransactionID, which ties a failed call to its
			// transaction.
			Assert.Contains(registration.LastTransactionID, registration.ErrorMessage);
		}
	}
}
