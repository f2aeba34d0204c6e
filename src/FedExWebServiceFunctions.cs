using System;
using System.Web.Services.Protocols;

namespace Brirero.Parcel.FedExLib
{
	/// <summary>
	/// Handling shared by the FedEx services: exceptions of a web service call and the
	/// notifications of a FedEx reply.
	/// </summary>
	internal static class FedExWebServiceFunctions
	{
		/// <summary>Logs the exception and records message with its text as an error of lib.</summary>
		public static void HandleWSException(string message, ExtensionLibBase lib, Exception ex)
		{
			lib._TransLog.ErrorEx(message, ex);

			string error = message + " " + ex.Message;
			SoapException soapEx = ex as SoapException;
			if (soapEx != null && soapEx.Detail != null && !string.IsNullOrEmpty(soapEx.Detail.InnerText))
				error += " " + soapEx.Detail.InnerText;
			lib.SetError(error);
		}

		/// <summary>
		/// Records each FedEx notification: ERROR and FAILURE as errors, WARNING and NOTE as
		/// warning alerts; SUCCESS is only logged. T is the Notification type of any of the
		/// web references, which all have Severity, Source, Code and Message.
		/// </summary>
		public static void SetFedExErrorsAndAlerts<T>(ExtensionLibBase lib, T[] notifications, string transactionId)
		{
			Type type = typeof(T);
			foreach (T notification in notifications)
			{
				if (notification == null)
					continue;

				string severity = Convert.ToString(type.GetField("Severity").GetValue(notification));
				string source = Convert.ToString(type.GetField("Source").GetValue(notification));
				string text = string.Format("FedEx {0} {1}: {2} (Transaction ID: {3})",
					severity,
					type.GetField("Code").GetValue(notification),
					type.GetField("Message").GetValue(notification),
					transactionId);

				switch (severity)
				{
					case "ERROR":
					case "FAILURE":
						lib.SetError(text);
						break;
					case "WARNING":
					case "NOTE":
						lib.SetWarningAlert(text, "FedEx " + source);
						break;
					default:
						lib._TransLog.Info(text);
						break;
				}
			}
		}
	}
}
