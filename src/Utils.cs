/*
 * Builds strings of random upper-case hexadecimal digits from one shared Random, locked because a
 * Random instance must not be used from several threads at once.
 */
using System;
using System.Text;

namespace Brirero.Parcel.FedExLib
{
	internal static class Utils
	{
		private static readonly Random _Random = new Random();

		/// <summary>Returns that many random hexadecimal digits.</summary>
		public static string GetRandomHexNumber(int digits)
		{
			StringBuilder hex = new StringBuilder(digits);
			lock (_Random)
			{
				for (int i = 0; i < digits; i++)
					hex.Append(_Random.Next(16).ToString("X"));
			}
			return hex.ToString();
		}
	}
}
