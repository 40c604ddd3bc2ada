/*
 * Exercises the client manager against a live simulator server: connecting and disconnecting,
 * failed starts, reconnection with restored subscriptions, value delivery by callback and by
 * polling, access to server parameters, exception reporting, time, disk and file transfer, and the
 * fallback answers given when no server is reachable. Subscribed values arrive in mReceived
 * through receive. Changed values stay buffered until processBufferedData runs, so tests call it
 * before checking what arrived.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using NetClientLib;
using NetCommonLib;
using NetDataLib;
using NetDataLib.Client;
using NetRpcLib;
using Xunit;

namespace NetClientLib.Tests
{
  public class ConnectionTests : ClientTest
  {
    /// <summary>
    /// Every VariantData handed to the subscription callback during the test, in arrival order.
    /// </summary>
    private readonly List<VariantData> mReceived = new List<VariantData>();

    /// <summary>
    /// Callback given to addSubscription; it appends all entries of each packet.
    /// </summary>
    private void receive(DataPacket aDataPacket)
    {
      mReceived.AddRange(aDataPacket.GetData());
    }

    [Fact]
    public void ConnectsAndDisconnects()
    {
      mContent.mName = "Sim-1";
      Start();

      Assert.Same(mClient, NetClientManager.sGet());
      // sSet with the instance the manager already holds returns 1.
      Assert.Equal(1, NetClientManager.sSet(mClient));
      Assert.True(mClient.isServerConnectionOk());
      Assert.True(mClient.IsConnected());
      Assert.Equal("127.0.0.1", mClient.getServerAddress());
      Assert.Equal("Sim-1", mClient.getServerHostName());
      Assert.Equal("Sim-1", mClient.GetServerAliveData().mSender);
      Assert.Equal(new Uri(mAddress), mClient.getServerRpcUri());
      // A fresh connection reports simulation id 0; after stopClient it reports -1.
      Assert.Equal(0, mClient.getSimulationID());
      mClient.CancelServerConnectionCheck();

      mClient.stopClient();
      Assert.False(mClient.IsConnected());
      Assert.False(mClient.isServerConnectionOk());
      Assert.Equal(-1, mClient.getSimulationID());
    }

    [Fact]
    public void StartFailsWithoutServerOrWithMalformedAddress()
    {
      // Start was not called, so nothing listens on mAddress and startClient returns false. A
      // string that is not a URI also fails.
      Assert.False(mClient.startClient(mAddress, null, ClientType.Monitor, FormatterType.XML, false, false, 2));
      Assert.False(mClient.IsConnected());
      Assert.False(mClient.startClient("no address", null, ClientType.Monitor, FormatterType.XML, false, false, 1));
    }

    [Fact]
    public void ReconnectsAndRestoresSubscriptions()
    {
      AddServerParameter("HR", 0, "60");
      AddServerParameter("SpO2", 0, "98");
      Start();
      mClient.addSubscription("Server", "Vitals", receive);
      mClient.addServerParametersToSubscription("Vitals", new[] {
        new ParamSubscribeInfo { aParameterName = "HR" }, new ParamSubscribeInfo { aParameterName = "SpO2" } }, 0);
      int lShutDowns = 0, lReconnects = 0;
      // The counters show how often each event fires. Stopping the server must fire the shutdown
      // callback once, and a new server at the same address must fire the reconnect callback once
      // before the next check.
      mClient.SetOnShutDownCallback(() => ++lShutDowns);
      mClient.SetOnReconnectCallback(() => ++lReconnects);

      mServer.Stop();
      Assert.Equal(1, lShutDowns);
      Assert.False(mClient.isServerConnectionOk());
      mServer = SimulatorServer.Start(mAddress, mContent);
      Assert.Equal(1, lReconnects);

      // stopClient drops both the subscription and its job. The job key joins the list name and
      // the formatter name with a bar.
      mClient.stopClient();
      Assert.False(mClient.subscriptionExists("Vitals"));
      Assert.Null(ClientFacade.sGet().GetJob("Vitals|XML"));
      // Here the sixth argument is true, unlike in Start. After addOldJobs, the Vitals
      // subscription exists again.
      Assert.True(mClient.startClient(mAddress, mAddress + "data", ClientType.Instructor, FormatterType.XML, false, true, 1));
      mClient.addOldJobs();
      Assert.True(mClient.subscriptionExists("Vitals"));

      // HR is changed in the server content directly, with no set call. resendAllParameters still
      // delivers both subscribed values, giving HR=61 and SpO2=98.
      mServer.mContent.mParameters[0].mValue = "61";
      mClient.resendAllParameters();
      mClient.processBufferedData();
      Assert.Equal(new[] { "HR=61", "SpO2=98" }, mReceived.ConvertAll(d => d.mName + "=" + d.mValue));
      // Resending the job delivers the same two values again, bringing the count to 4.
      mClient.resendJob("Vitals|XML");
      mClient.processBufferedData();
      Assert.Equal(4, mReceived.Count);
    }

    [Fact]
    public void SubscriptionDeliversChangedValuesByCallback()
    {
      AddServerParameter("HR", 0, "60");
      AddServerParameter("RR", 0, "12");
      AddServerParameter("BP", 1, "120");
      Start();

      Assert.Equal(0, mClient.addSubscription("Server", "Vitals", receive));
      // Adding an existing list returns 1 instead of 0 and keeps the list.
      Assert.Equal(1, mClient.addSubscription("Server", "Vitals", receive));
      Assert.True(mClient.subscriptionExists("Vitals"));
      Assert.Equal("60", mClient.addServerParameterToSubscription("Server", "Vitals", "HR", 0, 0)[0].mValue);
      VariantData[] lData = mClient.addServerParametersToSubscription("Vitals", new[] {
        new ParamSubscribeInfo { aParameterName = "RR" }, new ParamSubscribeInfo { aParameterName = "Unknown" } }, 0);
      Assert.Equal("RR", Assert.Single(lData).mName);
      Assert.Equal(new[] { "HR", "RR" }, Array.ConvertAll(mClient.getParameterListEntries("Vitals"), e => e.mData.mName));

      mClient.setParameterValue("Server", "HR", 0, "72");
      // BP is not in the list, so only the HR change is delivered, and only once
      // processBufferedData runs.
      mClient.setParameterValue("Server", "BP", 1, "110");
      Assert.Empty(mReceived);
      mClient.processBufferedData();
      VariantData lReceived = Assert.Single(mReceived);
      Assert.Equal("HR=72", lReceived.mName + "=" + lReceived.mValue);
    }

    [Fact]
    public void SubscriptionDeliversChangedValuesByPolling()
    {
      AddServerParameter("HR", 0, "60");
      // In polling mode both HR changes are kept, not just the last one. preProcessBufferedData
      // alone delivers nothing; processBufferedData then hands over 72 and 75 in order.
      Start(aUsePolling: true);
      mClient.addSubscription("Server", "Vitals", receive);
      mClient.addServerParameterToSubscription("Server", "Vitals", "HR", 0, 0);

      mClient.setParameterValue("Server", "HR", 0, "72");
      mClient.setParameterValue("Server", "HR", 0, "75");
      mClient.preProcessBufferedData(this, EventArgs.Empty);
      Assert.Empty(mReceived);
      mClient.processBufferedData();
      Assert.Equal(new[] { "72", "75" }, mReceived.ConvertAll(d => d.mValue));

      mClient.setParameterValue("Server", "HR", 0, "80");
      // The event-handler overload also delivers, adding 80 as the third entry.
      mClient.processBufferedData(this, EventArgs.Empty);
      Assert.Equal("80", mReceived[2].mValue);
    }

    [Fact]
    public void ServerParameterValues()
    {
      AddServerParameter("HR", 0, "60");
      // Two server parameters share the name HR with types 0 and 1. Each call selects one of them
      // by type.
      AddServerParameter("HR", 1, "61");
      Start();
      // Null and empty host names are accepted, and the calls reach server parameters, as the
      // later read of HR type 1 with a null host shows.
      mClient.addSubscription(null, "Vitals", receive);
      mClient.addServerParameterToSubscription("", "Vitals", "HR", 1, 0);

      Assert.Equal(0, mClient.setParameterValue("Server", "HR", 0, "70"));
      Assert.Equal(0, mClient.setParameterValueSynchronous("Server", "HR", 1, "71"));
      // No HR of type 2 exists, so the set answers -1.
      Assert.Equal(-1, mClient.setParameterValue("Server", "HR", 2, "1"));
      Assert.Equal("70", mClient.getParameterValue("Server", "HR", 0));
      Assert.Equal("71", mClient.getParameterValue(null, "HR", 1));
      Assert.Null(mClient.getParameterValue("Server", "Unknown", 0));

      mClient.resendParameterValue("Server", "HR", 1);
      mClient.processBufferedData();
      // The two 71s come from the synchronous set of the subscribed HR type 1 and from
      // resendParameterValue. The set of type 0 is not subscribed.
      Assert.Equal(new[] { "71", "71" }, mReceived.ConvertAll(d => d.mValue));
      // Tracing affects only the parameter with the given name and type.
      mClient.traceParameter("HR", 1, true);
      Assert.True(mServer.mContent.mParameters[1].mTraceOn);
      Assert.False(mServer.mContent.mParameters[0].mTraceOn);
    }

    [Fact]
    public void ExceptionsGoToTheServerAndLockIdsAreNew()
    {
      Start();
      // A reported exception reaches both the server's exception table and the local log at
      // sLogFile.
      ClientWarningManager.get().reportException(new InvalidOperationException("lost valve"));
      Assert.Contains(mServer.mExceptions.Values, e => "lost valve" == e.mMessage);
      Assert.Contains("lost valve", File.ReadAllText(ClientWarningManager.sLogFile));

      // setException returns the key under which the server stores the exception.
      long lId = mClient.setException(new ExceptionData { mMessage = "second" });
      Assert.Equal("second", mServer.mExceptions[lId].mMessage);
      int lLockId = mClient.getNewLockId();
      Assert.NotEqual(lLockId, mClient.getNewLockId());
    }

    [Fact]
    public void ServerTimeAndDisk()
    {
      Start();
      DateTime lUtc = new DateTime(2020, 3, 4, 5, 6, 7, DateTimeKind.Utc);
      // The time is sent as UTC. GetServerTime returns text that parses as local time, so it is
      // converted back to UTC and must fall within 5 seconds after the time that was set.
      mClient.SetServerTime(lUtc, lUtc.AddHours(1), -60, new DayLightInfo(), new DayLightInfo());
      TimeSpan lDifference = DateTime.Parse(mClient.GetServerTime()).ToUniversalTime() - lUtc;
      Assert.InRange(lDifference.TotalSeconds, 0, 5);
      Assert.InRange(mClient.GetAvailableDiskSpacePercentage('C'), 0, 99);
    }

    [Fact]
    public void FilesMoveBetweenClientAndServer()
    {
      Start();
      // The client-side folder sits next to the server folder with a "-client" suffix, so the two
      // sides never share a directory.
      string lLocal = Path.Combine(mContent.mFolder + "-client", "a.txt");
      Directory.CreateDirectory(Path.GetDirectoryName(lLocal));
      File.WriteAllText(lLocal, "alpha");
      List<int> lProgress = new List<int>();
      mClient.SetTransferProgressCallback((f, p) => lProgress.Add(p));

      Assert.True(mClient.uploadFileAndWait(lLocal, "logs/a.txt"));
      Assert.True(mClient.uploadFileAndWait(lLocal, "logs/sub/b.log"));
      // A missing local file makes the upload return false.
      Assert.False(mClient.uploadFileAndWait(lLocal + ".missing", "c.txt"));
      // The non-recursive listing finds only logs/a.txt. The recursive listing filtered by "*.log"
      // finds only sub/b.log. Paths are relative and use the platform separator.
      Assert.Equal(new[] { Path.Combine("logs", "a.txt") }, mClient.getFilesInDirectory("logs", false, "*"));
      Assert.Equal(new[] { Path.Combine("logs", "sub", "b.log") }, mClient.getFilesInDirectory("logs", true, "*.log"));
      Assert.True(mClient.downloadFileAndWait("logs/sub/b.log", lLocal + ".back"));
      Assert.Equal("alpha", File.ReadAllText(lLocal + ".back"));
      // The progress callback receives percentages, and 100 is among them.
      Assert.Contains(100, lProgress);

      ManualResetEvent lDone = new ManualResetEvent(false);
      List<string> lResults = new List<string>();
      // Asynchronous transfers report an ok flag and the caller's data string through the
      // callback. The download of a file the server lacks reports false.
      transferAndWait(lDone, () => mClient.uploadFile(lLocal, "up.txt", (ok, data) => { lResults.Add(data + ":" + ok); lDone.Set(); }, "up"));
      transferAndWait(lDone, () => mClient.downloadFile("none.txt", lLocal + ".2", (ok, data) => { lResults.Add(data + ":" + ok); lDone.Set(); }, "down"));
      Assert.Equal(new[] { "up:True", "down:False" }, lResults);
      Assert.True(File.Exists(Path.Combine(mContent.mFolder, "up.txt")));
    }

    /// <summary>
    /// Resets the shared event, starts the transfer, then waits up to 5 seconds for the callback to
    /// set the event. Resetting first keeps the previous transfer's signal from ending the wait
    /// early.
    /// </summary>
    private static void transferAndWait(ManualResetEvent aDone, Action aTransfer)
    {
      aDone.Reset();
      aTransfer();
      Assert.True(aDone.WaitOne(5000));
    }

    [Fact]
    public void CallsWithoutServerReportAndAnswerTheirDefault()
    {
      AddServerParameter("HR", 0, "60");
      Start();
      // The server is stopped but stopClient is not called. Each call then answers its fallback
      // value and logs "Not connected to the simulator server" followed by the address.
      mServer.Stop();
      Assert.False(ExceptionHandlingClient.sGet().IsConnected());

      Assert.Null(mClient.getParameterValue("Server", "HR", 0));
      Assert.Equal(0, mClient.getNewLockId());
      // addSubscription answers -4 and creates no list.
      Assert.Equal(-4, mClient.addSubscription("Server", "Vitals", receive));
      Assert.False(mClient.subscriptionExists("Vitals"));
      Assert.NotEqual(0, mClient.setParameterValue("Server", "HR", 0, "70"));
      Assert.NotEqual(0, mClient.setParameterValueSynchronous("Server", "HR", 0, "70"));
      Assert.Null(mClient.GetServerTime());
      Assert.Equal(-1, mClient.setException(new ExceptionData()));
      Assert.Contains("Not connected to the simulator server " + mAddress, File.ReadAllText(ClientWarningManager.sLogFile));

      // After stopClient the calls still give fallbacks: 100 percent disk, 1 for startScenario,
      // false for uploads. The stopped server holds no exceptions from any of them.
      mClient.stopClient();
      Assert.Equal(100, mClient.GetAvailableDiskSpacePercentage('C'));
      Assert.Equal(1, mClient.startScenario("s", "u", "p", "m"));
      Assert.False(mClient.uploadFileAndWait("a", "b"));
      Assert.Empty(mServer.mExceptions);
    }
  }
}
