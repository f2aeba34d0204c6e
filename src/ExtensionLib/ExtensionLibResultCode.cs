using System;

/// <summary>
/// Result of the last call of an extension library. The values are flags, so a service can
/// combine a kind of failure with its cause, for example Error | WebService.
/// </summary>
[Flags]
[System.Runtime.InteropServices.ComVisible(true)]
public enum ExtensionLibResultCode : uint
{
	Success     = 0,
	Error       = 1,
	Failure     = 2,
	WebService  = 4,
	Network     = 8,
	InvalidData = 16
}
