/*
 * Base class for the client tests. Each test instance takes a fresh loopback port and a unique
 * temp folder for server content, and holds the one client manager returned by sGet. A test fills
 * mContent first and then calls Start, which launches the simulator server and connects the
 * client. Dispose stops the client and then any server still running. Parallel runs are switched
 * off for the assembly because every test shares that manager and the static port counter.
 */
using System;
using System.IO;

using NetClientLib;
using NetDataLib;
using NetRpcLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NetClientLib.Tests
{
  /// <summary>Each test: its own server stand-in on a loopback address, and the client that a caller starts.</summary>
  public abstract class ClientTest : IDisposable
  {
    /// <summary>
    /// Static counter shared by all test instances. The increment comes before use, so the first
    /// instance gets port 8701.
    /// </summary>
    private static int sPort = 8700;

    protected readonly string mAddress = "net.tcp://127.0.0.1:" + ++sPort + "/";
    protected readonly ServerContent mContent = new ServerContent();
    protected readonly NetClientManager mClient = NetClientManager.sGet();
    protected SimulatorServer mServer;

    protected ClientTest()
    {
      // A GUID-named folder under the temp path keeps one test's server files apart from
      // another's.
      mContent.mFolder = Path.Combine(Path.GetTempPath(), "NetClientLibTests", Guid.NewGuid().ToString());
    }

    protected void AddServerParameter(string aName, int aType, string aValue)
    {
      mContent.mParameters.Add(new VariantData { mName = aName, mType = aType, mValue = aValue });
    }

    /// <summary>Starts the server with mContent and the client against it.</summary>
    protected void Start(bool aUsePolling = false)
    {
      mServer = SimulatorServer.Start(mAddress, mContent);
      // The data address is the RPC address plus "data". Asserting the start result makes a test
      // fail here instead of at a later call.
      Assert.True(mClient.startClient(mAddress, mAddress + "data", ClientType.Instructor, FormatterType.XML, aUsePolling, false, 1));
    }

    public void Dispose()
    {
      mClient.stopClient();
      // mServer is null when Start was never called, and a test may already have stopped it.
      if (null != mServer && mServer.mRunning)
      {
        mServer.Stop();
      }
    }
  }
}
