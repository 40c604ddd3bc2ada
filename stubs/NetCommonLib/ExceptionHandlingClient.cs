// Stand-in for the maker's NetCommonLib ExceptionHandlingClient: knows whether the client is connected
// to the server and which handler takes the client's exceptions there.
using System;

using NetRpcLib;

namespace NetCommonLib
{
  public class ExceptionHandlingClient
  {
    private static ExceptionHandlingClient sThis = null;
    private Func<ExceptionData, long> mHandler = null;

    public static ExceptionHandlingClient sGet()
    {
      if (null == sThis)
      {
        sThis = new ExceptionHandlingClient();
      }
      return sThis;
    }

    /// <summary>The connection to the server is lost: exceptions stay in the local log.</summary>
    public void ReportNetworkException()
    {
      mHandler = null;
    }

    /// <summary>Connected: exceptions go to the server through aHandler from now on.</summary>
    public void Initialize(Func<ExceptionData, long> aHandler)
    {
      mHandler = aHandler;
    }

    public bool IsConnected()
    {
      return null != mHandler;
    }

    internal long Handle(ExceptionData aException)
    {
      Func<ExceptionData, long> lHandler = mHandler;
      return null == lHandler ? -1 : lHandler(aException);
    }
  }
}
