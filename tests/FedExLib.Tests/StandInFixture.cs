using System;
using System.Configuration;
using Brirero.Parcel.FedExLib;
using Brirero.Parcel.FedExLib.COM;
using FedExWebServices;
using Xunit;

namespace FedExLib.Tests
{
	/// <summary>
	/// Starts the FedEx Web Services stand-in on the port of the App.config's settings, which
	/// point the library at it.
	/// </summary>
	public sealed class StandInFixture : IDisposable
	{
		public const string Account = "510087020";

		private readonly FedExStandIn _StandIn;

		public StandInFixture()
		{
			// Under Mono's test host, appSettings read after the first SOAP call come back empty,
			// so each service reads its endpoint settings from this App.config before any call.
			foreach (Type service in new[] { typeof(FedExRegistrationService), typeof(FedExCallTagService), typeof(FedExEmailReturnService) })
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(service.TypeHandle);

			_StandIn = new FedExStandIn(new Uri(ConfigurationManager.AppSettings["FedExProductionUrl"]).Port);
			_StandIn.Start();
		}

		public void Dispose()
		{
			_StandIn.Dispose();
		}

		/// <summary>A registration service with the account and contact of a new user.</summary>
		public static IFedExRegistrationService NewUser()
		{
			IFedExRegistrationService registration = new FedExRegistrationService();
			registration.CustomerAccountNumber = Account;
			registration.CustomerContactFirstName = "Ann";
			registration.CustomerContactLastName = "Lee";
			registration.CustomerEmail = "ann.lee@example.com";
			return registration;
		}

		/// <summary>A registration service whose user is registered and has a meter.</summary>
		public static IFedExRegistrationService Registered()
		{
			IFedExRegistrationService registration = NewUser();
			Assert.True(registration.RegisterUser(), registration.ErrorMessage);
			Assert.True(registration.Subscribe(), registration.ErrorMessage);
			return registration;
		}

		/// <summary>A call tag service with the credentials of a new user and a pickup tomorrow from 9:00 to 17:00.</summary>
		public static IFedExCallTagService CallTag()
		{
			IFedExRegistrationService registration = Registered();
			IFedExCallTagService callTag = new FedExCallTagService();
			callTag.AccountUsername = registration.AccountUsername;
			callTag.AccountPassword = registration.AccountPassword;
			callTag.CustomerAccountNumber = Account;
			callTag.CustomerMeterNumber = registration.SubscribeMeterNumber;
			callTag.ShipDate = ReadyDate.ToString("yyyy-MM-dd");
			callTag.ShipTime = "09:00:00";
			callTag.ReadyDate = ReadyDate.ToString("yyyy-MM-dd");
			callTag.ReadyTime = "09:00:00";
			callTag.LatestPickupTime = "17:00:00";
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
			return callTag;
		}

		public static DateTime ReadyDate
		{
			get { return DateTime.Today.AddDays(1); }
		}
	}

	[CollectionDefinition("StandIn")]
	public sealed class StandInCollection : ICollectionFixture<StandInFixture>
	{
	}
}
