using System;
using Brirero.Parcel.FedExLib;
using Brirero.Parcel.FedExLib.COM;
using Xunit;

namespace FedExLib.Tests
{
	[Collection("StandIn")]
	public class CallTagTests
	{
		[Fact]
		public void GroundCallTagGetsConfirmationAndTrackingNumbers()
		{
			IFedExCallTagService callTag = StandInFixture.CallTag();

			Assert.True(callTag.RequestGroundCallTag(), callTag.ErrorMessage);
			Assert.Equal((uint)ExtensionLibResultCode.Success, callTag.ResultCode);
			Assert.Matches("^[0-9]{10}$", callTag.ConfirmationNumber);
			Assert.Matches("^[0-9]{12}$", callTag.TrackingNumber);
		}

		[Fact]
		public void ExpressCallTagGetsTheDispatchDetail()
		{
			IFedExCallTagService callTag = StandInFixture.CallTag();
			callTag.ServiceType = "6";      // PRIORITY_OVERNIGHT
			callTag.PackagingType = "5";    // YOUR_PACKAGING

			Assert.True(callTag.RequestExpressCallTag(), callTag.ErrorMessage);
			Assert.Equal((uint)ExtensionLibResultCode.Success, callTag.ResultCode);
			Assert.Matches("^[0-9]{10}$", callTag.ConfirmationNumber);
			Assert.Matches("^[0-9]{12}$", callTag.TrackingNumber);
			Assert.Equal(StandInFixture.ReadyDate.ToShortDateString(), callTag.ConfirmedDispatchDate);
			Assert.Equal("FX380", callTag.ConfirmedLocation);
			Assert.Equal("PT8H", callTag.ConfirmedAccessTime);
			Assert.Contains(StandInFixture.ReadyDate.AddHours(17).ToLongTimeString(), callTag.ConfirmedCutoffTime);
			Assert.Equal(StandInFixture.ReadyDate.AddDays(1).ToString(), callTag.ConfirmedDeliveryCommit);
		}

		[Fact]
		public void CancelCallTagCancelsTheExpressTag()
		{
			IFedExCallTagService callTag = StandInFixture.CallTag();
			callTag.ServiceType = "6";
			callTag.PackagingType = "5";
			Assert.True(callTag.RequestExpressCallTag(), callTag.ErrorMessage);
			callTag.CancelConfirmationNumber = callTag.ConfirmationNumber;
			callTag.CancelDispatchDate = callTag.ConfirmedDispatchDate;
			callTag.CancelDispatchLocationId = callTag.ConfirmedLocation;

			Assert.True(callTag.CancelCallTag(), callTag.ErrorMessage);
			Assert.Equal((uint)ExtensionLibResultCode.Success, callTag.ResultCode);
			Assert.Equal("Call Tag canceled successfully.", callTag.ResultMessage);

			// A second cancel of the same tag is an ERROR reply.
			Assert.False(callTag.CancelCallTag());
			Assert.Equal((uint)(ExtensionLibResultCode.Error | ExtensionLibResultCode.WebService), callTag.ResultCode);
			Assert.Contains("is already cancelled", callTag.ErrorMessage);
		}

		[Fact]
		public void CancellingAnUnknownTagIsAnErrorReply()
		{
			IFedExCallTagService callTag = StandInFixture.CallTag();
			callTag.CancelConfirmationNumber = "1234509876";

			Assert.False(callTag.CancelCallTag());
			Assert.Equal((uint)(ExtensionLibResultCode.Error | ExtensionLibResultCode.WebService), callTag.ResultCode);
			Assert.Contains("FedEx ERROR 2000: No tag with confirmation number 1234509876", callTag.ErrorMessage);
		}

		[Fact]
		public void PackageCountOfZeroIsASoapFault()
		{
			IFedExCallTagService callTag = StandInFixture.CallTag();
			callTag.PackageCount = 0;

			Assert.False(callTag.RequestGroundCallTag());
			Assert.Equal((uint)(ExtensionLibResultCode.Error | ExtensionLibResultCode.WebService), callTag.ResultCode);
			Assert.Contains("PackageCount '0' is not a positive integer", callTag.ErrorMessage);
		}
	}
}
