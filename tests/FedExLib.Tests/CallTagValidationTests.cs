/*
 * Checks call tag failures that the library raises itself, without any request being sent. A
 * missing cancellation number is reported as InvalidData. A service type that is not a number is
 * reported as a plain Error.
 */
using Brirero.Parcel.FedExLib;
using Brirero.Parcel.FedExLib.COM;
using Xunit;

namespace FedExLib.Tests
{
	// These calls fail before any request is sent, so they need no server.
	public class CallTagValidationTests
	{
		[Fact]
		public void CancelCallTagWithoutConfirmationNumberIsInvalidData()
		{
			// The service is disposed at the end of the block because each test builds it
			// directly, not through StandInFixture.
			using (FedExCallTagService service = new FedExCallTagService())
			{
				IFedExCallTagService callTag = service;

				Assert.False(callTag.CancelCallTag());
				Assert.Equal((uint)(ExtensionLibResultCode.Error | ExtensionLibResultCode.InvalidData), callTag.ResultCode);
				Assert.Contains("Cancellation Confirmation Number is required", callTag.ErrorMessage);
			}
		}

		[Fact]
		public void ExpressCallTagWithServiceTypeThatIsNotANumberFails()
		{
			using (FedExCallTagService service = new FedExCallTagService())
			{
				IFedExCallTagService callTag = service;
				callTag.ShipDate = "2026-12-15";
				callTag.ShipTime = "09:00:00";
				callTag.ReadyDate = "2026-12-15";
				callTag.ReadyTime = "09:00:00";
				callTag.LatestPickupTime = "17:00:00";
				callTag.WeightValue = "4";
				// ServiceType takes a number as text, as with "6" in the other tests, so the name
				// of the service fails.
				callTag.ServiceType = "PRIORITY_OVERNIGHT";
				callTag.PackagingType = "5";

				Assert.False(callTag.RequestExpressCallTag());
				// Error without WebService marks a failure inside the library; ErrorMessage names
				// the method and ResultMessage stays generic.
				Assert.Equal((uint)ExtensionLibResultCode.Error, callTag.ResultCode);
				Assert.Contains("FedExLib.FedExCallTagService.RequestExpressCallTag", callTag.ErrorMessage);
				Assert.Equal("Failed to process Fedex ExpressTag.", callTag.ResultMessage);
			}
		}
	}
}
