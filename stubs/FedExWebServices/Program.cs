// Starts the FedEx Web Services stand-in (see FedExStandIn.cs) on 127.0.0.1, on the port given as
// the first argument (default 8081), and serves until the process is ended.
using System;

namespace FedExWebServices
{
	internal static class Program
	{
		private static void Main(string[] args)
		{
			int port = (args.Length > 0) ? int.Parse(args[0]) : 8081;

			using (FedExStandIn standIn = new FedExStandIn(port))
			{
				standIn.Start();
				Console.WriteLine("FedEx Web Services stand-in on http://127.0.0.1:{0}/ (production /web-services, beta /beta/web-services)", port);
				standIn.Join();
			}
		}
	}
}
