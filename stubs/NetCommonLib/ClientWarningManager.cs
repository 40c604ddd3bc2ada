// Stand-in for the maker's NetCommonLib ClientWarningManager: writes the client's local log and
// hands exceptions to the server while the client is connected.
using System;
using System.IO;

using NetRpcLib;

namespace NetCommonLib
{
  public class ClientWarningManager
  {
    /// <summary>The client's local log file (README.md names it).</summary>
    public static readonly string sLogFile = Path.Combine(Path.GetTempPath(), "NetClientLib.log");

    private static ClientWarningManager sThis = null;
    private bool mSending = false;

    public static ClientWarningManager get()
    {
      if (null == sThis)
      {
        sThis = new ClientWarningManager();
      }
      return sThis;
    }

    public void addDataToLocalLog(string aData)
    {
      writeLine("DATA", aData);
    }

    public void reportTrace(string aTrace)
    {
      writeLine("TRACE", aTrace);
    }

    public void reportError(string aError)
    {
      writeLine("ERROR", aError);
    }

    public void reportException(Exception aException)
    {
      writeLine("EXCEPTION", aException.ToString());

      ExceptionHandlingClient lClient = ExceptionHandlingClient.sGet();
      if (!mSending && lClient.IsConnected())
      {
        // a send that fails itself reports again: it is not sent a second time
        mSending = true;
        try
        {
          lClient.Handle(new ExceptionData { mMessage = aException.Message, mStackTrace = aException.StackTrace });
        }
        finally
        {
          mSending = false;
        }
      }
    }

    private void writeLine(string aKind, string aText)
    {
      lock (this)
      {
        File.AppendAllText(sLogFile, DateTime.Now.ToString("s") + " " + aKind + " " + aText + Environment.NewLine);
      }
    }
  }
}
