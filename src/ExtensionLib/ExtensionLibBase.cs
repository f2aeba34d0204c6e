/*
 * Holds the outcome of the last call of a service: result code and message, accumulated errors and
 * warning alerts, plus the test flag. Derived services record results through the protected
 * SetResult, SetError and SetWarningAlert methods, each of which also writes the transaction log,
 * and callers read them back through IExtensionLib. Reset returns everything but the test flag to
 * its initial state.
 */
using System;
using System.Collections.Generic;
using Brirero.DiagLib;

/// <summary>
/// Base of every extension library: the result code and message of the last call, its errors
/// and warning alerts, the test flag and the transaction log.
/// </summary>
public abstract class ExtensionLibBase : IExtensionLib, IDisposable
{
	#region Protected Variables
	protected ExtensionLibResultCode _ResultCode = ExtensionLibResultCode.Success;
	protected bool _TestFlag = false;
	protected bool disposedValue = false;

	// The transaction log of this instance, and the log shared by all extension libraries.
	protected internal readonly DiagLogger _TransLog;
	/// <summary>
	/// Static, so one logger named ExtensionLib is shared by every instance of every derived class.
	/// </summary>
	protected internal static readonly DiagLogger Logger = new DiagLogger("ExtensionLib");
	#endregion

	#region Private Variables
	private string _ResultMessage = string.Empty;
	private readonly List<string> _Errors = new List<string>();
	private readonly List<string> _WarningAlerts = new List<string>();
	#endregion

	protected ExtensionLibBase()
	{
		// GetType gives the runtime type, so each derived service logs under its own full class
		// name.
		_TransLog = new DiagLogger(GetType().FullName);
	}

	#region Public Properties
	public bool TestFlag
	{
		get { return _TestFlag; }
		set { _TestFlag = value; }
	}

	public string ResultMessage
	{
		get { return _ResultMessage; }
	}

	public string ErrorMessage
	{
		// Errors are joined one to a line; with none recorded the result is an empty string, not
		// null, which is what the example program's Length check relies on.
		get { return string.Join(Environment.NewLine, _Errors); }
	}

	public string WarningAlerts
	{
		get { return string.Join(Environment.NewLine, _WarningAlerts); }
	}
	#endregion

	#region Public Methods
	public virtual void Reset()
	{
		// TestFlag is left as it is, so a caller's choice of servers survives a Reset.
		_ResultCode = ExtensionLibResultCode.Success;
		_ResultMessage = string.Empty;
		_Errors.Clear();
		_WarningAlerts.Clear();
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}
	#endregion

	#region Result Methods
	/// <summary>
	/// Replaces only code and message; errors and alerts keep accumulating until Reset.
	/// </summary>
	protected internal void SetResult(ExtensionLibResultCode code, string message)
	{
		_ResultCode = code;
		_ResultMessage = message;
		_TransLog.InfoFormat("Result {0}: {1}", code, message);
	}

	protected internal void SetError(string message)
	{
		_Errors.Add(message);
		_TransLog.Info("Error: " + message);
	}

	protected internal void SetWarningAlert(string message, string source)
	{
		_WarningAlerts.Add(source + ": " + message);
		_TransLog.Warn(source + ": " + message);
	}

	protected internal void SetWarningAlert(string message, object sender, string method)
	{
		// The source becomes the sender's short type name and the method, as in
		// FedExCallTagService.CancelCallTag; a null sender throws here.
		SetWarningAlert(message, sender.GetType().Name + "." + method);
	}
	#endregion

	protected virtual void Dispose(bool disposing)
	{
	}
}
