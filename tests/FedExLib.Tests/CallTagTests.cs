/*
 * Drives the call tag service against the server StandInFixture starts, which every class in the
 * "StandIn" collection shares. Each test takes a new registered user and a pickup for tomorrow
 * from StandInFixture.CallTag, requests a Ground or Express tag, and may cancel it using the
 * confirmed values. An error reply or SOAP fault from the server shows up as Error|WebService,
 * with the server's text in ErrorMessage. A success leaves ResultCode at Success.
 */
using System;
using System.Reflection;
using Brirero.Parcel.FedExLib;
using Brirero.Parcel.FedExLib.COM;
using Brirero.Parcel.FedExLib.ShipWebReference;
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

			// ErrorMessage is the assertion's message, so a failed request reports the service's
			// own text.
			Assert.True(callTag.RequestGroundCallTag(), callTag.ErrorMessage);
			Assert.Equal((uint)ExtensionLibResultCode.Success, callTag.ResultCode);
			// A confirmation number is ten digits and a tracking number twelve; the same patterns
			// are checked after the Express request.
			Assert.Matches("^[0-9]{10}$", callTag.ConfirmationNumber);
			Assert.Matches("^[0-9]{12}$", callTag.TrackingNumber);
		}

		[Fact]
		public void ExpressCallTagGetsTheDispatchDetail()
		{
			IFedExCallTagService callTag = StandInFixture.CallTag();
			callTag.ServiceType = "6";      // PRIORITY_OVERNIGHT
			callTag.PackagingType = "5";    // YOUR_PACKAGING
			callTag.ItemDescription = "Blue widget";
			callTag.ShipFromEmail = "ann.lee@example.com";
			callTag.ShipToEmail = "returns@example.com";

			// RequestExpressCallTag leaves its built request in the private field tagRequest,
			// which the next statement reads by reflection; renaming that field makes GetField
			// return null and the test throw.
			Assert.True(callTag.RequestExpressCallTag(), callTag.ErrorMessage);
			// The request sent holds the caller's description and e-mail addresses.
			RequestedShipment sent = ((ProcessTagRequest)typeof(FedExCallTagService)
				.GetField("tagRequest", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(callTag)).RequestedShipment;
			Assert.Equal("Blue widget", sent.RequestedPackageLineItems[0].ItemDescription);
			Assert.Equal("ann.lee@example.com", sent.Shipper.Contact.EMailAddress);
			Assert.Equal("returns@example.com", sent.Recipient.Contact.EMailAddress);
			Assert.Equal((uint)ExtensionLibResultCode.Success, callTag.ResultCode);
			Assert.Matches("^[0-9]{10}$", callTag.ConfirmationNumber);
			Assert.Matches("^[0-9]{12}$", callTag.TrackingNumber);
			// The dispatch date comes back in the current culture's short date form, so it is
			// compared in that form.
			Assert.Equal(StandInFixture.ReadyDate.ToShortDateString(), callTag.ConfirmedDispatchDate);
			Assert.Equal("FX380", callTag.ConfirmedLocation);
			// PT8H is an ISO 8601 duration of eight hours, the pickup window from 9:00 to 17:00
			// that CallTag sets.
			Assert.Equal("PT8H", callTag.ConfirmedAccessTime);
			// The cutoff is ReadyDate plus 17 hours, the 17:00 LatestPickupTime; Contains is used
			// because the text holds more than the time.
			Assert.Contains(StandInFixture.ReadyDate.AddHours(17).ToLongTimeString(), callTag.ConfirmedCutoffTime);
			// The delivery commit is the day after the ready date, in DateTime's default ToString
			// form.
			Assert.Equal(StandInFixture.ReadyDate.AddDays(1).ToString(), callTag.ConfirmedDeliveryCommit);
		}

		[Fact]
		public void CancelCallTagCancelsTheExpressTag()
		{
			IFedExCallTagService callTag = StandInFixture.CallTag();
			callTag.ServiceType = "6";
			callTag.PackagingType = "5";
			Assert.True(callTag.RequestExpressCallTag(), callTag.ErrorMessage);
			// The cancel keys on the values the Express request confirmed, with the date left in
			// its short date form.
			callTag.CancelConfirmationNumber = callTag.ConfirmationNumber;
			callTag.CancelDispatchDate = callTag.ConfirmedDispatchDate;
			callTag.CancelDispatchLocationId = callTag.ConfirmedLocation;

			Assert.True(callTag.CancelCallTag(), callTag.ErrorMessage);
			Assert.Equal((uint)ExtensionLibResultCode.Success, callTag.ResultCode);
			Assert.Equal("Call Tag canceled successfully.", callTag.ResultMessage);

			// A second cancel of the same tag is an ERROR reply.
			Assert.False(callTag.CancelCallTag());
			// A second cancel is answered with an ERROR reply, not a fault, and it keeps the same
			// flags as the other server-side errors.
			Assert.Equal((uint)(ExtensionLibResultCode.Error | ExtensionLibResultCode.WebService), callTag.ResultCode);
			Assert.Contains("is already cancelled", callTag.ErrorMessage);
		}

		[Fact]
		public void CancelCallTagSendsTheDispatchDateOnlyWhenGiven()
		{
			IFedExCallTagService callTag = StandInFixture.CallTag();
			callTag.ServiceType = "6";
			callTag.PackagingType = "5";
			Assert.True(callTag.RequestExpressCallTag(), callTag.ErrorMessage);
			// The date is kept to send later, because the first cancel goes out without it.
			string dispatchDate = callTag.ConfirmedDispatchDate;
			callTag.CancelConfirmationNumber = callTag.ConfirmationNumber;

			// The location without its date goes out, and the service refuses it.
			callTag.CancelDispatchLocationId = callTag.ConfirmedLocation;
			// With no dispatch date set, the date sent shows as 0001-01-01, so the server refuses
			// the tag.
			Assert.False(callTag.CancelCallTag());
			Assert.Equal((uint)(ExtensionLibResultCode.Error | ExtensionLibResultCode.WebService), callTag.ResultCode);
			Assert.Contains("is not dispatched on 0001-01-01", callTag.ErrorMessage);

			// The date without the location is sent as given.
			callTag.CancelDispatchLocationId = "";
			callTag.CancelDispatchDate = dispatchDate;
			Assert.True(callTag.CancelCallTag(), callTag.ErrorMessage);

			// Neither: no date is sent.
			Assert.True(callTag.RequestExpressCallTag(), callTag.ErrorMessage);
			callTag.CancelConfirmationNumber = callTag.ConfirmationNumber;
			callTag.CancelDispatchDate = "";
			Assert.True(callTag.CancelCallTag(), callTag.ErrorMessage);
		}

		[Fact]
		public void CancellingAnUnknownTagIsAnErrorReply()
		{
			IFedExCallTagService callTag = StandInFixture.CallTag();
			// The server answers ERROR 2000 for a number it has not issued.
			callTag.CancelConfirmationNumber = "1234509876";

			Assert.False(callTag.CancelCallTag());
			Assert.Equal((uint)(ExtensionLibResultCode.Error | ExtensionLibResultCode.WebService), callTag.ResultCode);
			Assert.Contains("FedEx ERROR 2000: No tag with confirmation number 1234509876", callTag.ErrorMessage);
		}

		[Fact]
		public void PackageCountOfZeroIsASoapFault()
		{
			IFedExCallTagService callTag = StandInFixture.CallTag();
			// A zero count reaches the server, which answers with a SOAP fault. The library
			// reports it with the same flags as an error reply, and the fault text goes into
			// ErrorMessage.
			callTag.PackageCount = 0;

			Assert.False(callTag.RequestGroundCallTag());
			Assert.Equal((uint)(ExtensionLibResultCode.Error | ExtensionLibResultCode.WebService), callTag.ResultCode);
			Assert.Contains("PackageCount '0' is not a positive integer", callTag.ErrorMessage);
		}
	}
}
