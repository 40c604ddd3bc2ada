// Stand-in for the maker's simulator server. The real server commands the simulator's devices and is
// not rebuilt: this plain in-process server is started by a host (a test, the example) at an address,
// keeps the state that the proxy's calls imply, and answers from the content that the host hands it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

using NetDataLib;
using NetFileLib.Wcf;
using NetRpcLib.Wcf;
using NetRpcLib.Wcf.Client;

namespace NetRpcLib
{
  /// <summary>What only the server's own content can answer; the host fills in what it needs.</summary>
  public class ServerContent
  {
    public string mName = "SimulatorServer";
    public string mFolder = Path.Combine(Path.GetTempPath(), "SimulatorServer");
    public List<VariantData> mParameters = new List<VariantData>();
    /// <summary>The server's parameter lists: the keys of their parameters (name|type), kept across restarts.</summary>
    public Dictionary<string, List<string>> mParameterLists = new Dictionary<string, List<string>>();
    /// <summary>Profile values by "id@location"; a default value by "id@".</summary>
    public Dictionary<string, string> mProfile = new Dictionary<string, string>();
    public PatientDescription[] mPatients;
    public ModelControlVariable[] mModelControlVariables;
    public DrugAdminInfo[] mDrugs = new DrugAdminInfo[0];
    public string[] mBleedingScenarios = new string[0];
    public ExecutionMode mExecutionMode;
    public ProbableEvent[] mProbableEvents;
    public EventInfo[] mEventInfos = new EventInfo[0];
    public Dictionary<string, List<string>> mAuscultationPresets = new Dictionary<string, List<string>>();
    public List<Trend> mTrends = new List<Trend>();
    public string[] mMonitorLayouts;
    /// <summary>User-defined variables and their choices.</summary>
    public Dictionary<string, string[]> mUserDefinedVariables = new Dictionary<string, string[]>();
    public string[] mHWFeatures;
    public MDNSServiceItemBase[] mMDNSServices;
  }

  public class Trend : NamedId
  {
    public int mLengthSeconds;
    internal bool mRunning, mPaused;
    internal TimeSpan mPlayed;
    internal DateTime mStartedAt;

    internal TimeSpan Played
    {
      get { return mRunning && !mPaused ? mPlayed + (DateTime.Now - mStartedAt) : mPlayed; }
    }
  }

  internal class Subscription
  {
    public SapsManikinProxy mProxy;
    public string mJobName, mParameterListName;
    public FormatterType mFormatter;
  }

  public class SimulatorServer
  {
    private static Dictionary<string, SimulatorServer> sServers = new Dictionary<string, SimulatorServer>();
    private static List<SapsManikinProxy> sLostProxies = new List<SapsManikinProxy>();

    public readonly string mAddress;
    public readonly ServerContent mContent;
    public bool mRunning = true;
    internal readonly FileTransferService mFiles;
    internal List<SapsManikinProxy> mProxies = new List<SapsManikinProxy>();
    internal Dictionary<string, VariantData> mParameters = new Dictionary<string, VariantData>();
    internal List<Subscription> mSubscriptions = new List<Subscription>();
    internal int mLastId = 0;

    // the state that the simulation services keep (SapsManikinProxy.Services.cs)
    public Dictionary<long, ExceptionData> mExceptions = new Dictionary<long, ExceptionData>();
    public TimeSpan mTimeOffset = TimeSpan.Zero;
    public int mSimulationId = 0;
    public string mScenario, mPatient, mTheme, mReporterName, mReportingRole, mMonitorLayout, mRFIDTag, mDebriefAddress;
    public DateTime? mSessionStart;
    public string[] mSavedSessionSummary;
    public List<string> mLog = new List<string>();
    public List<DrugAdministration> mDrugAdministrations = new List<DrugAdministration>();
    public List<string[]> mLabReports = new List<string[]>();
    public List<MediaAction>[] mMedia = { new List<MediaAction>(), new List<MediaAction>(), new List<MediaAction>() };
    public EcgAction mEcg, mWaitEcg;
    public Dictionary<int, int[]> mNumerics = new Dictionary<int, int[]>();
    public Dictionary<int, Trend> mTrends = new Dictionary<int, Trend>();
    public Dictionary<int, string> mHandlers = new Dictionary<int, string>();
    public Dictionary<string, ClientInfo> mClients = new Dictionary<string, ClientInfo>();
    internal Dictionary<string, SapsManikinProxy> mClientProxies = new Dictionary<string, SapsManikinProxy>();
    public List<BaseboardPacket> mBaseboardWritten = new List<BaseboardPacket>(), mBaseboardIncoming = new List<BaseboardPacket>();
    public uint mBaseboardState;
    public int mBaseboardReadTimeout;
    public Dictionary<string, string> mUserDefinedValues = new Dictionary<string, string>();
    public List<string> mUserDefinedSubscriptions = new List<string>(), mInstructorDevices = new List<string>();
    public List<ExtendedStateInfo> mStates = new List<ExtendedStateInfo>();
    public bool mListeningToMDNS;

    private SimulatorServer(string aAddress, ServerContent aContent)
    {
      mAddress = aAddress;
      mContent = aContent;
      mFiles = new FileTransferService(aContent.mFolder);
      foreach (VariantData lData in aContent.mParameters)
      {
        mParameters[MakeKey(lData.mName, lData.mType)] = lData;
      }
      foreach (Trend lTrend in aContent.mTrends)
      {
        mTrends[lTrend.mId] = lTrend;
      }
    }

    /// <summary>Starts a server at aAddress (for example net.tcp://127.0.0.1:8700/); clients that lost it reconnect.</summary>
    public static SimulatorServer Start(string aAddress, ServerContent aContent)
    {
      SimulatorServer lServer = new SimulatorServer(aAddress, aContent);
      lock (sServers)
      {
        sServers.Add(new Uri(aAddress).Authority, lServer);
      }
      foreach (SapsManikinProxy lProxy in TakeLostProxies(aAddress))
      {
        lProxy.Reconnect(lServer);
      }
      return lServer;
    }

    /// <summary>Stops the server: its clients are told that it shut down.</summary>
    public void Stop()
    {
      mRunning = false;
      lock (sServers)
      {
        sServers.Remove(new Uri(mAddress).Authority);
        sLostProxies.AddRange(mProxies);
      }
      foreach (SapsManikinProxy lProxy in mProxies.ToArray())
      {
        lProxy.ServerShutDown();
      }
      mProxies.Clear();
    }

    internal static SimulatorServer Find(string aAddress)
    {
      lock (sServers)
      {
        SimulatorServer lServer;
        return sServers.TryGetValue(new Uri(aAddress).Authority, out lServer) ? lServer : null;
      }
    }

    internal static List<SapsManikinProxy> TakeLostProxies(string aAddress)
    {
      lock (sServers)
      {
        List<SapsManikinProxy> lProxies = sLostProxies.FindAll(p => new Uri(p.mAddress).Authority == new Uri(aAddress).Authority);
        sLostProxies.RemoveAll(lProxies.Contains);
        return lProxies;
      }
    }

    internal static void ForgetLostProxy(SapsManikinProxy aProxy)
    {
      lock (sServers)
      {
        sLostProxies.Remove(aProxy);
      }
    }

    internal static string MakeKey(string aParameterName, int aParameterType)
    {
      return aParameterName + "|" + aParameterType;
    }

    internal static VariantData Copy(VariantData aData)
    {
      return new VariantData { mName = aData.mName, mType = aData.mType, mVariantType = aData.mVariantType, mValue = aData.mValue, mTraceOn = aData.mTraceOn };
    }

    /// <summary>Copies of the data of a list's parameters.</summary>
    internal List<VariantData> ListData(string aParameterListName)
    {
      return mContent.mParameterLists[aParameterListName].ConvertAll(k => Copy(mParameters[k]));
    }

    /// <summary>Sets a parameter (the simulator's model, or a client): 0, or -1 for one the server does not hold.</summary>
    public int SetParameterValue(string aParameterName, int aParameterType, string aParameterValue)
    {
      string lKey = MakeKey(aParameterName, aParameterType);
      VariantData lData;
      if (!mParameters.TryGetValue(lKey, out lData))
      {
        return -1;
      }
      lData.mValue = aParameterValue;
      Publish(lKey);
      return 0;
    }

    /// <summary>Sends a parameter's value to every subscription whose list holds it.</summary>
    internal void Publish(string aKey)
    {
      foreach (Subscription lSubscription in mSubscriptions.ToArray())
      {
        if (mContent.mParameterLists[lSubscription.mParameterListName].Contains(aKey))
        {
          lSubscription.mProxy.Deliver(lSubscription, new VariantData[] { Copy(mParameters[aKey]) });
        }
      }
    }

    internal void Log(string aKind, string aText)
    {
      mLog.Add(new XElement(aKind, new XAttribute("id", mLog.Count), new XAttribute("reporter", mReporterName ?? ""),
        new XAttribute("role", mReportingRole ?? ""), aText).ToString());
    }
  }
}
