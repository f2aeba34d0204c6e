using System;
using System.Reflection;

namespace Brirero.Parcel.FedExLib
{
	/// <summary>
	/// Names of this library and of the calling program, sent in each transaction ID.
	/// </summary>
	internal static class ReqExtDefines
	{
		/// <summary>This library's name and version, for example "FedExLib 1.0.0.0".</summary>
		public static string GetProductStamp()
		{
			AssemblyName name = typeof(ReqExtDefines).Assembly.GetName();
			return name.Name + " " + name.Version;
		}

		/// <summary>The product name of the calling program, or defaultSuite where it has none.</summary>
		public static string GetProductSuite(string defaultSuite)
		{
			Assembly entry = Assembly.GetEntryAssembly();
			AssemblyProductAttribute product = (entry == null) ? null :
				(AssemblyProductAttribute)Attribute.GetCustomAttribute(entry, typeof(AssemblyProductAttribute));

			if (product == null || string.IsNullOrEmpty(product.Product))
				return defaultSuite;
			return product.Product;
		}
	}
}
