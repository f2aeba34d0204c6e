/// <summary>
/// COM interface of what every extension library has.
/// </summary>
[System.Runtime.InteropServices.Guid("5E0D6A3B-2F61-4C1E-9B7A-84C2D1F0A913")]
[System.Runtime.InteropServices.ComVisible(true)]
public interface IExtensionLib
{
	/// <summary>True selects the test (beta) servers.</summary>
	bool TestFlag { get; set; }

	/// <summary>Text of the last result.</summary>
	string ResultMessage { get; }

	/// <summary>The errors of the last call, one a line.</summary>
	string ErrorMessage { get; }

	/// <summary>The warning alerts of the last call, one a line.</summary>
	string WarningAlerts { get; }

	/// <summary>Clears the result, the errors and the alerts of the last call.</summary>
	void Reset();
}
