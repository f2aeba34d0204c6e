// Stand-in for FedEx Web Services, which can't be reached from here: a small HTTP server on
// 127.0.0.1 that answers the six SOAP operations FedExLib's proxies call (registerWebUser,
// subscription, versionCapture, processTag, deleteTag, createPendingShipment). It reads each
// request with XmlSerializer into FedExLib's own proxy types, applies the rules of each operation
// to it, and answers with their reply types. Its users, meters, tags and pending shipments live in
// memory for as long as it runs. Production is served at /web-services, the beta at
// /beta/web-services, each with /ship under it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;

using Ship = Brirero.Parcel.FedExLib.ShipWebReference;
using OpenShip = Brirero.Parcel.FedExLib.OpenShipWebReference;
using Registration = Brirero.Parcel.FedExLib.RegistrationWebReference;

namespace FedExWebServices
{
	public sealed class FedExStandIn : IDisposable
	{
		private const string SOAP_NS = "http://schemas.xmlsoap.org/soap/envelope/";

		#region Private Types
		private sealed class User
		{
			public string Key, Password, Account;
		}

		private sealed class Meter
		{
			public string Account, ClientProductId, ClientProductVersion;
		}

		private sealed class Tag
		{
			public string Account, Location;
			public DateTime DispatchDate;
		}

		// A rule the request breaks: answered as a reply of the given severity.
		private sealed class Refusal : Exception
		{
			public readonly string Severity, Code;

			public Refusal(string severity, string code, string message) : base(message)
			{
				Severity = severity;
				Code = code;
			}
		}

		// A request that breaks the schema: answered with a SOAP fault.
		private sealed class SchemaFault : Exception
		{
			public SchemaFault(string message) : base(message) { }
		}

		private sealed class Operation
		{
			public Type RequestType;
			public bool OnShipAddress;
			public Func<object, bool, string, object> Handle;
		}
		#endregion

		#region Private Variables
		private readonly HttpListener _Listener = new HttpListener();
		private readonly Thread _Worker;
		private readonly Random _Random = new Random();
		private readonly Dictionary<string, Operation> _Operations = new Dictionary<string, Operation>();
		private readonly Dictionary<Type, XmlSerializer> _Serializers = new Dictionary<Type, XmlSerializer>();

		// State, by user key, meter number, confirmation number and tracking number.
		private readonly Dictionary<string, User> _Users = new Dictionary<string, User>();
		private readonly Dictionary<string, Meter> _Meters = new Dictionary<string, Meter>();
		private readonly Dictionary<string, Tag> _Tags = new Dictionary<string, Tag>();
		private readonly HashSet<string> _CancelledTags = new HashSet<string>();
		private readonly Dictionary<string, OpenShip.PendingShipmentAccessDetail> _PendingShipments = new Dictionary<string, OpenShip.PendingShipmentAccessDetail>();
		private readonly HashSet<string> _Issued = new HashSet<string>();
		#endregion

		public FedExStandIn(int port)
		{
			Add<Registration.RegisterWebUserRequest>(false, (r, beta, url) => RegisterWebUser(r));
			Add<Registration.SubscriptionRequest>(false, (r, beta, url) => Subscription(r));
			Add<Registration.VersionCaptureRequest>(false, (r, beta, url) => VersionCapture(r));
			Add<Ship.ProcessTagRequest>(true, (r, beta, url) => ProcessTag(r));
			Add<Ship.DeleteTagRequest>(true, (r, beta, url) => DeleteTag(r));
			Add<OpenShip.CreateOpenShipmentRequest>(true, CreatePendingShipment);

			_Listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
			_Worker = new Thread(Serve) { IsBackground = true, Name = "FedExStandIn" };
		}

		public void Start()
		{
			_Listener.Start();
			_Worker.Start();
		}

		public void Join()
		{
			_Worker.Join();
		}

		public void Dispose()
		{
			_Listener.Close();
		}

		#region HTTP and SOAP
		private void Add<TRequest>(bool onShipAddress, Func<TRequest, bool, string, object> handle)
		{
			_Operations.Add(typeof(TRequest).Name, new Operation
			{
				RequestType = typeof(TRequest),
				OnShipAddress = onShipAddress,
				Handle = (request, beta, url) => handle((TRequest)request, beta, url)
			});
		}

		private void Serve()
		{
			while (_Listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = _Listener.GetContext();
				}
				catch (Exception)
				{
					// The listener was closed.
					return;
				}

				try
				{
					Respond(context);
				}
				catch (Exception ex)
				{
					Console.Error.WriteLine("FedExStandIn: " + ex);
				}
				finally
				{
					context.Response.Close();
				}
			}
		}

		private void Respond(HttpListenerContext context)
		{
			string path = context.Request.Url.AbsolutePath.TrimEnd('/');
			bool beta = path.StartsWith("/beta/");
			string basePath = beta ? "/beta/web-services" : "/web-services";
			bool onShipAddress = path == basePath + "/ship";

			if (context.Request.HttpMethod != "POST" || (path != basePath && !onShipAddress))
			{
				context.Response.StatusCode = 404;
				return;
			}

			byte[] body;
			try
			{
				XmlDocument envelope = new XmlDocument();
				envelope.Load(context.Request.InputStream);
				XmlNamespaceManager names = new XmlNamespaceManager(envelope.NameTable);
				names.AddNamespace("soap", SOAP_NS);
				XmlElement element = envelope.SelectSingleNode("/soap:Envelope/soap:Body/*", names) as XmlElement;

				Operation operation;
				if (element == null || !_Operations.TryGetValue(element.LocalName, out operation) ||
					element.NamespaceURI != NamespaceOf(operation.RequestType) || operation.OnShipAddress != onShipAddress)
					throw new SchemaFault("The body is not a request of the service at " + path + ".");

				object request;
				try
				{
					request = SerializerFor(operation.RequestType).Deserialize(new XmlNodeReader(element));
				}
				catch (InvalidOperationException ex)
				{
					throw new SchemaFault("The request does not match the schema: " + (ex.InnerException ?? ex).Message);
				}

				string serviceUrl = context.Request.Url.GetLeftPart(UriPartial.Authority) + basePath;
				body = Envelope(operation.Handle(request, beta, serviceUrl));
				context.Response.StatusCode = 200;
			}
			catch (Exception ex) when (ex is SchemaFault || ex is XmlException)
			{
				body = Fault(ex.Message);
				context.Response.StatusCode = 500;
			}

			context.Response.ContentType = "text/xml; charset=utf-8";
			context.Response.ContentLength64 = body.Length;
			context.Response.OutputStream.Write(body, 0, body.Length);
		}

		private static string NamespaceOf(Type type)
		{
			return type.GetCustomAttribute<XmlTypeAttribute>().Namespace;
		}

		private XmlSerializer SerializerFor(Type type)
		{
			XmlSerializer serializer;
			if (!_Serializers.TryGetValue(type, out serializer))
			{
				serializer = new XmlSerializer(type, new XmlRootAttribute(type.Name) { Namespace = NamespaceOf(type) });
				_Serializers.Add(type, serializer);
			}
			return serializer;
		}

		private byte[] Envelope(object reply)
		{
			MemoryStream stream = new MemoryStream();
			using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
			{
				writer.WriteStartElement("soap", "Envelope", SOAP_NS);
				writer.WriteStartElement("soap", "Body", SOAP_NS);
				SerializerFor(reply.GetType()).Serialize(writer, reply);
				writer.WriteEndElement();
				writer.WriteEndElement();
			}
			return stream.ToArray();
		}

		private static byte[] Fault(string message)
		{
			XmlDocument fault = new XmlDocument();
			XmlElement envelope = (XmlElement)fault.AppendChild(fault.CreateElement("soap", "Envelope", SOAP_NS));
			XmlElement content = (XmlElement)envelope.AppendChild(fault.CreateElement("soap", "Body", SOAP_NS))
				.AppendChild(fault.CreateElement("soap", "Fault", SOAP_NS));
			content.AppendChild(fault.CreateElement("faultcode")).InnerText = "soap:Client";
			content.AppendChild(fault.CreateElement("faultstring")).InnerText = message;
			content.AppendChild(fault.CreateElement("detail")).AppendChild(fault.CreateElement("desc")).InnerText = message;
			return new UTF8Encoding(false).GetBytes(fault.OuterXml);
		}
		#endregion

		#region Replies and Rules
		// A reply of the request's namespace with one notification; it echoes the request's
		// TransactionDetail. The reply types of the three namespaces share these field names.
		private static TReply Reply<TReply>(object request, string severity, string code, string message) where TReply : new()
		{
			TReply reply = new TReply();
			FieldInfo highest = typeof(TReply).GetField("HighestSeverity");
			object level = Enum.Parse(highest.FieldType, severity);
			highest.SetValue(reply, level);

			FieldInfo list = typeof(TReply).GetField("Notifications");
			Type noteType = list.FieldType.GetElementType();
			object note = Activator.CreateInstance(noteType);
			noteType.GetField("Severity").SetValue(note, level);
			noteType.GetField("Source").SetValue(note, new Uri(NamespaceOf(typeof(TReply))).Segments[2].TrimEnd('/'));
			noteType.GetField("Code").SetValue(note, code);
			noteType.GetField("Message").SetValue(note, message);
			Array notes = Array.CreateInstance(noteType, 1);
			notes.SetValue(note, 0);
			list.SetValue(reply, notes);

			typeof(TReply).GetField("TransactionDetail").SetValue(reply, request.GetType().GetField("TransactionDetail").GetValue(request));
			return reply;
		}

		// Runs the operation's work; a broken rule becomes a reply of its severity.
		private static object Answer<TReply>(object request, Func<TReply> work) where TReply : new()
		{
			try
			{
				return work();
			}
			catch (Refusal refusal)
			{
				return Reply<TReply>(request, refusal.Severity, refusal.Code, refusal.Message);
			}
		}

		private static void Require(bool rule, string message)
		{
			if (!rule)
				throw new Refusal("ERROR", "2000", message);
		}

		// FAILURE unless the request carries the user credential of a registered user.
		private User Authenticate(dynamic request)
		{
			dynamic credential = request.WebAuthenticationDetail?.UserCredential;
			string key = credential?.Key, password = credential?.Password;
			User user;
			if (key == null || !_Users.TryGetValue(key, out user) || user.Password != password)
				throw new Refusal("FAILURE", "1000", "Authentication Failed: the user credential is missing or wrong.");
			return user;
		}

		// The user, whose account the request names, with a meter issued to it where one is needed.
		private User AuthenticateAccount(dynamic request, bool needsMeter)
		{
			User user = Authenticate(request);
			string account = request.ClientDetail?.AccountNumber;
			Require(account == user.Account, "ClientDetail.AccountNumber is not the account of the user credential.");
			if (needsMeter)
			{
				string meter = request.ClientDetail.MeterNumber;
				Meter issued;
				Require(meter != null && _Meters.TryGetValue(meter, out issued) && issued.Account == account,
					"ClientDetail.MeterNumber '" + meter + "' is not a meter issued to account " + account + ".");
			}
			return user;
		}

		// The schema's PackageCount is a positive integer.
		private static void CheckPackageCount(string packageCount)
		{
			int count;
			if (!int.TryParse(packageCount, out count) || count <= 0)
				throw new SchemaFault("PackageCount '" + packageCount + "' is not a positive integer.");
		}

		private string NewNumber(int digits)
		{
			return NewText(digits, "0123456789");
		}

		private string NewText(int length, string alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789")
		{
			string text;
			do
			{
				text = new string(Enumerable.Range(0, length).Select(i => alphabet[_Random.Next(alphabet.Length)]).ToArray());
			}
			while (!_Issued.Add(text));
			return text;
		}
		#endregion

		#region Registration
		private object RegisterWebUser(Registration.RegisterWebUserRequest request)
		{
			return Answer(request, () =>
			{
				if (request.WebAuthenticationDetail?.ParentCredential == null)
					throw new Refusal("FAILURE", "1000", "Authentication Failed: the parent credential is missing.");

				string account = request.ClientDetail?.AccountNumber;
				Registration.ParsedContact contact = request.UserContactAndAddress?.Contact;
				Require(!string.IsNullOrEmpty(account), "ClientDetail.AccountNumber is required.");
				Require(!string.IsNullOrEmpty(contact?.PersonName?.FirstName), "The contact's first name is required.");
				Require(!string.IsNullOrEmpty(contact.PersonName.LastName), "The contact's last name is required.");
				Require(!string.IsNullOrEmpty(contact.EMailAddress), "The contact's e-mail address is required.");

				User user = new User { Key = NewText(16), Password = NewText(25), Account = account };
				_Users.Add(user.Key, user);

				var reply = Reply<Registration.RegisterWebUserReply>(request, "SUCCESS", "0000", "User " + user.Key + " registered for account " + account + ".");
				reply.UserCredential = new Registration.WebAuthenticationCredential { Key = user.Key, Password = user.Password };
				return reply;
			});
		}

		private object Subscription(Registration.SubscriptionRequest request)
		{
			return Answer(request, () =>
			{
				User user = AuthenticateAccount(request, false);
				string meter = NewNumber(9);
				_Meters.Add(meter, new Meter { Account = user.Account });

				var reply = Reply<Registration.SubscriptionReply>(request, "SUCCESS", "0000", "Meter " + meter + " issued for account " + user.Account + ".");
				reply.MeterDetail = new Registration.MeterDetail { MeterNumber = meter };
				return reply;
			});
		}

		private object VersionCapture(Registration.VersionCaptureRequest request)
		{
			return Answer(request, () =>
			{
				AuthenticateAccount(request, true);
				Meter meter = _Meters[request.ClientDetail.MeterNumber];
				meter.ClientProductId = request.ClientDetail.ClientProductId;
				meter.ClientProductVersion = request.ClientDetail.ClientProductVersion;

				return Reply<Registration.VersionCaptureReply>(request, "SUCCESS", "0000", string.Format("Version {0} {1} captured for meter {2}.",
					meter.ClientProductId, meter.ClientProductVersion, request.ClientDetail.MeterNumber));
			});
		}
		#endregion

		#region Ship
		private object ProcessTag(Ship.ProcessTagRequest request)
		{
			Ship.RequestedShipment shipment = request.RequestedShipment;
			CheckPackageCount(shipment?.PackageCount);

			return Answer(request, () =>
			{
				User user = AuthenticateAccount(request, true);

				IEnumerable<Ship.Weight> weights = (shipment.RequestedPackageLineItems ?? new Ship.RequestedPackageLineItem[0])
					.Select(item => item.Weight).Concat(new[] { shipment.TotalWeight }).Where(weight => weight != null);
				Require(weights.Any() && weights.All(weight => weight.Value > 0), "The weight must be above zero.");

				Ship.PickupDetail pickup = shipment.PickupDetail;
				Require(pickup != null && pickup.ReadyDateTimeSpecified && pickup.LatestPickupDateTimeSpecified &&
					pickup.LatestPickupDateTime > pickup.ReadyDateTime, "The latest pickup time must be after the ready time.");

				string postalCode = new string((shipment.Shipper?.Address?.PostalCode ?? "").Where(char.IsLetterOrDigit).ToArray()).ToUpperInvariant();
				Require(postalCode.Length > 0, "The shipper's postal code is required.");

				Ship.CompletedTagDetail tag = new Ship.CompletedTagDetail
				{
					ConfirmationNumber = NewNumber(10),
					DispatchDate = pickup.ReadyDateTime.Date,
					DispatchDateSpecified = true,
					Location = "FX" + postalCode.Substring(0, Math.Min(3, postalCode.Length)),
					AccessTime = XmlConvert.ToString(pickup.LatestPickupDateTime - pickup.ReadyDateTime),
					CutoffTime = pickup.LatestPickupDateTime,
					CutoffTimeSpecified = true
				};
				if (shipment.ServiceType != Ship.ServiceType.FEDEX_GROUND)
				{
					tag.DeliveryCommitment = pickup.ReadyDateTime.Date.AddDays(TransitDays(shipment.ServiceType));
					tag.DeliveryCommitmentSpecified = true;
				}
				_Tags.Add(tag.ConfirmationNumber, new Tag { Account = user.Account, Location = tag.Location, DispatchDate = tag.DispatchDate });

				var reply = Reply<Ship.ProcessTagReply>(request, "SUCCESS", "0000", "Tag " + tag.ConfirmationNumber + " dispatched to " + tag.Location + ".");
				reply.CompletedShipmentDetail = new Ship.CompletedShipmentDetail
				{
					MasterTrackingId = new Ship.TrackingId { TrackingNumber = NewNumber(12) },
					TagDetail = tag
				};
				return reply;
			});
		}

		private static int TransitDays(Ship.ServiceType service)
		{
			switch (service)
			{
				case Ship.ServiceType.FEDEX_2_DAY:
				case Ship.ServiceType.FEDEX_2_DAY_AM:
					return 2;
				case Ship.ServiceType.FEDEX_EXPRESS_SAVER:
					return 3;
				default:
					return 1;
			}
		}

		private object DeleteTag(Ship.DeleteTagRequest request)
		{
			return Answer(request, () =>
			{
				User user = AuthenticateAccount(request, true);
				string number = request.ConfirmationNumber;
				Tag tag = null;
				Require(!_CancelledTags.Contains(number ?? ""), "Tag " + number + " is already cancelled.");
				Require(number != null && _Tags.TryGetValue(number, out tag) && tag.Account == user.Account,
					"No tag with confirmation number " + number + " for account " + user.Account + ".");

				// A location needs its date; a date, given alone or with it, must be the tag's.
				if (!string.IsNullOrEmpty(request.DispatchLocationId))
					Require(request.DispatchLocationId == tag.Location, "Tag " + number + " is not dispatched to " + request.DispatchLocationId + ".");
				if (!string.IsNullOrEmpty(request.DispatchLocationId) || request.DispatchDateSpecified)
					Require(request.DispatchDateSpecified && request.DispatchDate.Date == tag.DispatchDate.Date,
						"Tag " + number + " is not dispatched on " + request.DispatchDate.ToString("yyyy-MM-dd") + ".");
				_Tags.Remove(number);
				_CancelledTags.Add(number);

				return Reply<Ship.ShipmentReply>(request, "SUCCESS", "0000", "Tag " + number + " cancelled.");
			});
		}
		#endregion

		#region OpenShip
		private object CreatePendingShipment(OpenShip.CreateOpenShipmentRequest request, bool beta, string serviceUrl)
		{
			OpenShip.RequestedShipment shipment = request.RequestedShipment;
			CheckPackageCount(shipment?.PackageCount);

			return Answer(request, () =>
			{
				User user = AuthenticateAccount(request, true);
				Require(request.Actions != null && request.Actions.Contains(OpenShip.CreateOpenShipmentActionType.TRANSFER), "The TRANSFER action is required.");

				OpenShip.PendingShipmentDetail pending = shipment.SpecialServicesRequested?.PendingShipmentDetail;
				Require(pending?.EmailLabelDetail?.Recipients != null && pending.EmailLabelDetail.Recipients.Any(recipient => !string.IsNullOrEmpty(recipient?.EmailAddress)),
					"A recipient e-mail address is required in EmailLabelDetail.");
				Require(pending.ExpirationDateSpecified && pending.ExpirationDate.Date >= DateTime.Today, "The expiration date has passed.");

				string trackingNumber = NewNumber(12);
				OpenShip.PendingShipmentAccessDetail access = new OpenShip.PendingShipmentAccessDetail
				{
					EmailLabelUrl = serviceUrl + "/label/" + trackingNumber,
					UserId = NewText(8),
					Password = NewText(10)
				};
				_PendingShipments.Add(trackingNumber, access);

				var reply = Reply<OpenShip.CreateOpenShipmentReply>(request, "SUCCESS", "0000", "Pending shipment " + trackingNumber + " created for account " + user.Account + ".");
				reply.CompletedShipmentDetail = new OpenShip.CompletedShipmentDetail
				{
					CompletedPackageDetails = new[] { new OpenShip.CompletedPackageDetail { TrackingIds = new[] { new OpenShip.TrackingId { TrackingNumber = trackingNumber } } } },
					// The beta leaves the label access detail out.
					AccessDetail = beta ? null : new[] { access }
				};
				return reply;
			});
		}
		#endregion
	}
}
