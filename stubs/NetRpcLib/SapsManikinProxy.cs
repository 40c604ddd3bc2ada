// Stand-in for the maker's SapsManikinProxy (NetRpcLib.Wcf.Client): the client's proxy of the simulator
// server, connected here to the in-process SimulatorServer stand-in. This part: connection, parameters,
// subscriptions, exceptions, time and files; SapsManikinProxy.Services.cs holds the simulation services.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using NetCommonLib;
using NetDataLib;
using NetDataLib.Client;
using NetFileLib.Wcf.Client;
using NetRpcLib.Wcf;

namespace NetRpcLib.Wcf.Client
{
  public partial class SapsManikinProxy
  {
    public delegate void OnReconnectDelegate();
    public delegate void OnShutDownDelegate();
    public delegate void ModifyWindowPropertiesDelegate(string aWindowId, SetWindowPropertyEnum aVisible, SetWindowPropertyEnum aFloating,
      SetWindowPropertyEnum aActive, SetWindowPropertyEnum aEnabled, SetWindowPropertyEnum aSelected);
    public delegate void ModifyWindowLayoutDelegate(string aWindowLayoutXmlFile);

    public bool usePolling = false;
    public int nrConnectionAttempts = 1;
    internal string mAddress;
    private SimulatorServer mServer = null;
    private bool mCancelConnection = false;
    private OnReconnectDelegate mOnReconnect;
    private OnShutDownDelegate mOnShutDown;
    private ModifyWindowPropertiesDelegate mModifyWindowProperties;
    private ModifyWindowLayoutDelegate mModifyWindowLayout;
    private FileTransferClient mFileTransferClient = new FileTransferClient();
    private List<CompressedDataPacket> mPolledPackets = new List<CompressedDataPacket>();

    /// <summary>Whether the server delivers into the client's jobs; when polling it keeps the packets.</summary>
    public bool CanCallback
    {
      get { return !usePolling; }
    }

    public bool IsConnected
    {
      get { return null != mServer && mServer.mRunning; }
    }

    private SimulatorServer Server
    {
      get
      {
        if (!IsConnected)
        {
          throw new InvalidOperationException("Not connected to the simulator server " + mAddress);
        }
        return mServer;
      }
    }

    #region Connection

    /// <summary>0 when connected; -1 when no server runs at aAddress after nrConnectionAttempts tries.</summary>
    public int ConnectToServer(string aAddress, ClientType aClientType)
    {
      mAddress = aAddress;
      mCancelConnection = false;
      for (int i = 0; i < Math.Max(1, nrConnectionAttempts) && !mCancelConnection; ++i)
      {
        if (0 < i)
        {
          Thread.Sleep(100);
        }
        SimulatorServer lServer = SimulatorServer.Find(aAddress);
        if (null != lServer)
        {
          Reconnect(lServer);
          return 0;
        }
      }
      return -1;
    }

    public bool IsServerConnectionOk()
    {
      return IsConnected;
    }

    /// <summary>Ends the tries of a ConnectToServer that is still going on.</summary>
    public void CancelServerConnectionCheck()
    {
      mCancelConnection = true;
    }

    public void DisconnectAll()
    {
      ExceptionHandlingClient.sGet().ReportNetworkException();
      SimulatorServer.ForgetLostProxy(this);
      if (null != mServer)
      {
        mServer.mSubscriptions.RemoveAll(s => s.mProxy == this);
        mServer.mProxies.Remove(this);
        mServer = null;
      }
    }

    public AliveData GetServerAliveData()
    {
      return new AliveData { mSender = Server.mContent.mName };
    }

    public int getSimulationID()
    {
      return Server.mSimulationId;
    }

    public void SetOnReconnectCallback(OnReconnectDelegate aOnReconnect)
    {
      mOnReconnect = aOnReconnect;
    }

    public void SetOnShutDownCallback(OnShutDownDelegate aOnShutDown)
    {
      mOnShutDown = aOnShutDown;
    }

    internal void Reconnect(SimulatorServer aServer)
    {
      bool lWasLost = null != mServer;
      mServer = aServer;
      aServer.mProxies.Add(this);
      if (lWasLost)
      {
        mOnReconnect?.Invoke();
      }
    }

    internal void ServerShutDown()
    {
      ExceptionHandlingClient.sGet().ReportNetworkException();
      mOnShutDown?.Invoke();
    }

    #endregion

    #region Parameters and subscriptions

    public int AddSubscription(string aSubscriberUri, FormatterType aFormatter, bool aActive, int aInterval,
      string aJobName, string aParameterListName, DataPacketDelegate aDataPacketDelegate)
    {
      SimulatorServer lServer = Server;
      ClientFacade.sGet().AddJob(aJobName, aDataPacketDelegate);
      lServer.mSubscriptions.Add(new Subscription { mProxy = this, mJobName = aJobName, mParameterListName = aParameterListName, mFormatter = aFormatter });
      if (!lServer.mContent.mParameterLists.ContainsKey(aParameterListName))
      {
        lServer.mContent.mParameterLists.Add(aParameterListName, new List<string>());
      }
      return 0;
    }

    public void RemoveSubscription(string aJobName, string aSubscriberUri)
    {
      Server.mSubscriptions.RemoveAll(s => s.mProxy == this && s.mJobName == aJobName);
      ClientFacade.sGet().RemoveJob(aJobName);
    }

    public VariantData[] AddParameterToSubscription(string aParameterListName, string aParameterName, int aParameterType, int aSendBehavior)
    {
      return AddParametersToSubscription(aParameterListName,
        new ParamSubscribeInfo[] { new ParamSubscribeInfo { aParameterName = aParameterName, aParameterType = aParameterType } }, aSendBehavior);
    }

    /// <summary>Adds the parameters to the server's list; answers the data of those that the server holds.</summary>
    public VariantData[] AddParametersToSubscription(string aParameterListName, ParamSubscribeInfo[] aParameterList, int aSendBehavior)
    {
      SimulatorServer lServer = Server;
      List<string> lList = lServer.mContent.mParameterLists[aParameterListName];
      List<VariantData> lAnswer = new List<VariantData>();
      foreach (ParamSubscribeInfo lInfo in aParameterList)
      {
        string lKey = SimulatorServer.MakeKey(lInfo.aParameterName, lInfo.aParameterType);
        VariantData lData;
        if (lServer.mParameters.TryGetValue(lKey, out lData))
        {
          if (!lList.Contains(lKey))
          {
            lList.Add(lKey);
          }
          lAnswer.Add(SimulatorServer.Copy(lData));
        }
      }
      return lAnswer.ToArray();
    }

    public ParameterListEntry[] GetParameterListEntries(string aParameterListName)
    {
      SimulatorServer lServer = Server;
      if (!lServer.mContent.mParameterLists.ContainsKey(aParameterListName))
      {
        return null;
      }
      return lServer.ListData(aParameterListName).ConvertAll(d => new ParameterListEntry { mData = d }).ToArray();
    }

    public string GetParameterValue(string aParameterName, int aParameterType)
    {
      VariantData lData;
      return Server.mParameters.TryGetValue(SimulatorServer.MakeKey(aParameterName, aParameterType), out lData) ? lData.mValue : null;
    }

    /// <summary>0 when set, -1 when the server has no such parameter.</summary>
    public int SetParameterValue(string aParameterName, int aParameterType, string aParameterValue)
    {
      return Server.SetParameterValue(aParameterName, aParameterType, aParameterValue);
    }

    public int SetParameterValueSynchronous(string aParameterName, int aParameterType, string aParameterValue)
    {
      return Server.SetParameterValue(aParameterName, aParameterType, aParameterValue);
    }

    public void ResendParameterValue(string aParameterName, int aParameterType)
    {
      Server.Publish(SimulatorServer.MakeKey(aParameterName, aParameterType));
    }

    /// <summary>Sends all the parameters of the job's list again.</summary>
    public void ResendJob(string aJobName)
    {
      SimulatorServer lServer = Server;
      foreach (Subscription lSubscription in lServer.mSubscriptions.FindAll(s => s.mProxy == this && s.mJobName == aJobName))
      {
        Deliver(lSubscription, lServer.ListData(lSubscription.mParameterListName).ToArray());
      }
    }

    public void traceParameter(string aParameterName, int aParameterType, bool aTraceOn)
    {
      Server.mParameters[SimulatorServer.MakeKey(aParameterName, aParameterType)].mTraceOn = aTraceOn;
    }

    /// <summary>The packets kept for a polling client since the last call; null when there are none.</summary>
    public CompressedDataPacket[] GetCompressedParameterListUpdates()
    {
      lock (mPolledPackets)
      {
        CompressedDataPacket[] lPackets = 0 == mPolledPackets.Count ? null : mPolledPackets.ToArray();
        mPolledPackets.Clear();
        return lPackets;
      }
    }

    internal void Deliver(Subscription aSubscription, VariantData[] aData)
    {
      DataPacket lDataPacket = new DataPacket(aSubscription.mJobName, aSubscription.mFormatter, aData);
      if (CanCallback)
      {
        ClientFacade.sGet().GetJob(aSubscription.mJobName)?.Receive(lDataPacket);
      }
      else
      {
        lock (mPolledPackets)
        {
          mPolledPackets.Add(new CompressedDataPacket(lDataPacket));
        }
      }
    }

    #endregion

    #region Exceptions, ids, time and disk

    /// <summary>Keeps the exception on the server; answers its id there.</summary>
    public long SetException(ExceptionData aException)
    {
      SimulatorServer lServer = Server;
      long lId = ++lServer.mLastId;
      lServer.mExceptions.Add(lId, aException);
      return lId;
    }

    public int GetNewLockId()
    {
      return ++Server.mLastId;
    }

    public void SetServerTime(DateTime aUtcTime, DateTime aLocalTime, int aBias, DayLightInfo aStandardPeriod, DayLightInfo aDaylightSavingPeriod)
    {
      Server.mTimeOffset = aUtcTime - DateTime.UtcNow;
    }

    /// <summary>The server's clock (UTC, round-trip format).</summary>
    public string GetServerTime()
    {
      return (DateTime.UtcNow + Server.mTimeOffset).ToString("o");
    }

    /// <summary>Free space of the drive (with drive letters), else of the server's root file system.</summary>
    public int GetAvailableDiskSpacePercentage(char aDrive)
    {
      _ = Server;
      DriveInfo lDrive = new DriveInfo('\\' == Path.DirectorySeparatorChar ? aDrive + ":\\" : "/");
      return (int)(100 * lDrive.AvailableFreeSpace / lDrive.TotalSize);
    }

    #endregion

    #region Files

    public FileTransferClient GetFileTransferClient()
    {
      return mFileTransferClient;
    }

    public void UploadFile(string aLocalFileName, string aRemoteFileName, FileTransferClient.FileTransferCompleteDelegate aTransferComplete, object aData)
    {
      mFileTransferClient.TransferAsync(aLocalFileName, Server.mFiles.GetPath(aRemoteFileName), aTransferComplete, aData);
    }

    public void DownloadFile(string aRemoteFileName, string aLocalFileName, FileTransferClient.FileTransferCompleteDelegate aTransferComplete, object aData)
    {
      mFileTransferClient.TransferAsync(Server.mFiles.GetPath(aRemoteFileName), aLocalFileName, aTransferComplete, aData);
    }

    public bool UploadFileAndWait(string aLocalFileName, string aRemoteFileName)
    {
      return mFileTransferClient.Transfer(aLocalFileName, Server.mFiles.GetPath(aRemoteFileName));
    }

    public bool DownloadFileAndWait(string aRemoteFileName, string aLocalFileName)
    {
      return mFileTransferClient.Transfer(Server.mFiles.GetPath(aRemoteFileName), aLocalFileName);
    }

    public string[] getFilesInDirectory(string aPath, bool aRecursive, string aFilter)
    {
      return Server.mFiles.GetFiles(aPath, aRecursive, aFilter);
    }

    #endregion
  }
}
