// Stand-in for the maker's SapsManikinProxy (NetRpcLib.Wcf.Client): the simulation services that
// NetClientManager forwards, kept as state on the in-process SimulatorServer stand-in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Xml.Serialization;

using NetRpcLib.Wcf;

namespace NetRpcLib.Wcf.Client
{
  public partial class SapsManikinProxy
  {
    private Dictionary<string, string> mProfileCache = new Dictionary<string, string>();

    #region Profile values

    private string profileValue(string aId, string aLocation)
    {
      string lKey = aId + "@" + aLocation;
      if (!mProfileCache.ContainsKey(lKey))
      {
        mProfileCache[lKey] = Server.mContent.mProfile[lKey];
      }
      return mProfileCache[lKey];
    }

    public bool easyGetBool(string aId, string aLocation) { return bool.Parse(profileValue(aId, aLocation)); }
    public int easyGetInt(string aId, string aLocation) { return int.Parse(profileValue(aId, aLocation), CultureInfo.InvariantCulture); }
    public double easyGetDouble(string aId, string aLocation) { return double.Parse(profileValue(aId, aLocation), CultureInfo.InvariantCulture); }
    public string easyGetGString(string aId, string aLocation) { return profileValue(aId, aLocation); }
    public double getProfileDefaultDouble(string aId) { return easyGetDouble(aId, ""); }

    /// <summary>Profile values are read from the server again from now on.</summary>
    public void clearProfileCaches() { mProfileCache.Clear(); }

    #endregion

    #region Session, scenario, patients

    /// <summary>Saves the summary of the session so far and clears the session.</summary>
    public void prepareForNewSession()
    {
      SimulatorServer lServer = Server;
      lServer.mSavedSessionSummary = new string[] { lServer.mScenario ?? lServer.mPatient, getElapsedScenarioTime().ToString(), lServer.mLog.Count.ToString() };
      lServer.mScenario = lServer.mPatient = null;
      lServer.mSessionStart = null;
      lServer.mLog.Clear();
      lServer.mDrugAdministrations.Clear();
      lServer.mLabReports.Clear();
    }

    public int startScenario(string aScenarioName, string aUserId, string aProfileName, string aClientMasterId)
    {
      Server.mScenario = aScenarioName;
      startSession();
      return 0;
    }

    public void restartScenario(string aUserId, string aClientMasterId) { Server.mSessionStart = DateTime.Now; }

    public int switchTheme(string aThemeName)
    {
      Server.mTheme = aThemeName;
      return 0;
    }

    /// <summary>Seconds since the session started; 0 with no session.</summary>
    public int getElapsedScenarioTime()
    {
      DateTime? lStart = Server.mSessionStart;
      return null == lStart ? 0 : (int)(DateTime.Now - lStart.Value).TotalSeconds;
    }

    public ExecutionMode getExecutionMode() { return Server.mContent.mExecutionMode; }
    public bool isBleedingSession() { return Server.mContent.mBleedingScenarios.Contains(Server.mScenario); }
    public string[] getSavedSessionSummaryInfo() { return Server.mSavedSessionSummary; }
    public PatientDescription[] getPatients() { return Server.mContent.mPatients; }

    public void startPatient(string aPatientName, string aProfileName, string aClientMasterId)
    {
      Server.mPatient = aPatientName;
      startSession();
    }

    public void restartPatient(string aClientMasterId) { Server.mSessionStart = DateTime.Now; }
    public ModelControlVariable[] getModelControlVariables() { return Server.mContent.mModelControlVariables; }

    private void startSession()
    {
      Server.mSessionStart = DateTime.Now;
      ++Server.mSimulationId;
    }

    #endregion

    #region Labs, media, RFID, ECG and numerics

    public void orderVenousBloodTest(int aPanels, int[] aIndividualLabs)
    {
      SimulatorServer lServer = Server;
      lServer.mLabReports.Add(new string[] { "LAB" + ++lServer.mLastId, "venous", "panels " + aPanels, "labs " + string.Join(" ", aIndividualLabs) });
    }

    /// <summary>The oldest unprocessed report of the type (id, type, lines), now processed; null when none.</summary>
    public string[] getLabReport(string aReportType)
    {
      string[] lReport = Server.mLabReports.Find(r => r[1] == aReportType);
      Server.mLabReports.Remove(lReport);
      return lReport;
    }

    public bool removeUnprocessedLabReport(string aReportId) { return 0 < Server.mLabReports.RemoveAll(r => r[0] == aReportId); }

    public void addMediaAction(MediaAction aMediaAction, MediaAction.MediaType aType) { Server.mMedia[(int)aType].Add(aMediaAction); }

    /// <summary>A new delay for a delayed action; 0 releases it to getMedia. False for an unknown one.</summary>
    public bool updateDelayedMediaAction(MediaActionUpdate aUpdate, MediaAction.MediaType aType)
    {
      MediaAction lAction = Server.mMedia[(int)aType].Find(m => m.mId == aUpdate.mId && 0 < m.mDelaySeconds);
      if (null == lAction)
      {
        return false;
      }
      lAction.mDelaySeconds = aUpdate.mDelaySeconds;
      return true;
    }

    /// <summary>The actions due now, each handed out once.</summary>
    public MediaAction[] getMedia(MediaAction.MediaType aType)
    {
      List<MediaAction> lMedia = Server.mMedia[(int)aType];
      MediaAction[] lDue = lMedia.FindAll(m => 0 >= m.mDelaySeconds).ToArray();
      lMedia.RemoveAll(lDue.Contains);
      return lDue;
    }

    public MediaAction[] getMediaDelayed(MediaAction.MediaType aType) { return Server.mMedia[(int)aType].FindAll(m => 0 < m.mDelaySeconds).ToArray(); }

    /// <summary>The tag the manikin's reader holds (set by the host); null when none.</summary>
    public PendingRFID getCurrentRFIDTag() { return null == Server.mRFIDTag ? null : new PendingRFID { mTag = Server.mRFIDTag }; }

    public void setECG31(EcgAction aEcgData) { Server.mEcg = aEcgData; }
    public void SetWaitEcgData(EcgAction aWaitEcgData) { Server.mWaitEcg = aWaitEcgData; }

    /// <summary>The current ECG; while running, the waiting ECG data becomes current first.</summary>
    public EcgAction syncECGDataStructs(bool aRunning)
    {
      SimulatorServer lServer = Server;
      if (aRunning && null != lServer.mWaitEcg)
      {
        lServer.mEcg = lServer.mWaitEcg;
        lServer.mWaitEcg = null;
      }
      return lServer.mEcg;
    }

    public void setNumericParameter(int aNumId, int aVal1, int aVal2, int aVal3, int aSeconds, int aTrendShape)
    {
      Server.mNumerics[aNumId] = new int[] { aVal1, aVal2, aVal3 };
    }

    #endregion

    #region Drugs

    public DrugAdminInfo[] getDrugAdminInfo() { return Server.mContent.mDrugs; }

    /// <summary>Starts the administration of a drug that the server knows; false for another.</summary>
    public bool administerDrug(DrugAdministration aDrugAdmin)
    {
      SimulatorServer lServer = Server;
      if (!lServer.mContent.mDrugs.Any(d => d.mDrugName == aDrugAdmin.mDrugName))
      {
        return false;
      }
      DrugAdministration lAdmin = "Nebulizer" == aDrugAdmin.mRoute ? new NebulizerInfo() : "Dermal" == aDrugAdmin.mRoute ? (DrugAdministration)new DermalInfo() : new InfusionInfo();
      lAdmin.mIndexKey = ++lServer.mLastId;
      lAdmin.mDrugName = aDrugAdmin.mDrugName;
      lAdmin.mRoute = aDrugAdmin.mRoute;
      lAdmin.mRate = aDrugAdmin.mRate;
      lAdmin.mCapTotal = aDrugAdmin.mCapTotal;
      lServer.mDrugAdministrations.Add(lAdmin);
      return true;
    }

    public bool endDrugAdministration(int aIndexKey) { return 0 < Server.mDrugAdministrations.RemoveAll(d => d.mIndexKey == aIndexKey); }

    /// <summary>Index -1: all; a rate or total below 0: unchanged. False when no administration matches.</summary>
    public bool changeDrugAdministration(int aIndexKey, double aNewRate, double aNewCapTotal, bool aPutOnHold)
    {
      List<DrugAdministration> lAdmins = Server.mDrugAdministrations.FindAll(d => -1 == aIndexKey || d.mIndexKey == aIndexKey);
      foreach (DrugAdministration lAdmin in lAdmins)
      {
        lAdmin.mRate = 0 > aNewRate ? lAdmin.mRate : aNewRate;
        lAdmin.mCapTotal = 0 > aNewCapTotal ? lAdmin.mCapTotal : aNewCapTotal;
        lAdmin.mOnHold = aPutOnHold;
      }
      return 0 < lAdmins.Count;
    }

    public InfusionInfo[] getActiveInfusions() { return Server.mDrugAdministrations.OfType<InfusionInfo>().ToArray(); }
    public NebulizerInfo[] getActiveNebulizers() { return Server.mDrugAdministrations.OfType<NebulizerInfo>().ToArray(); }
    public DermalInfo[] getActiveDermals() { return Server.mDrugAdministrations.OfType<DermalInfo>().ToArray(); }

    #endregion

    #region Session log and events

    public void setReporterName(string aReporterName) { Server.mReporterName = aReporterName; }
    public void setEventReportingRole(string aRoleName) { Server.mReportingRole = aRoleName; }
    public void logComment(string aComment, LogArgument[] aArguments) { Server.Log("comment", aComment + arguments(aArguments)); }
    public void logInstructorFeedback(string aMsg, LogArgument[] aArguments) { Server.Log("feedback", aMsg + arguments(aArguments)); }
    public void registerSessionBookmark() { Server.Log("bookmark", getElapsedScenarioTime().ToString()); }
    public string getEventsViewAsXML() { return "<events>" + string.Concat(Server.mLog) + "</events>"; }

    /// <summary>Replaces the log element with that id (its place in the log).</summary>
    public void changeLogElement(int aElementId, string aNewXMLRepresentation) { Server.mLog[aElementId] = aNewXMLRepresentation; }

    public void eventOccurred(EventValue aEvent) { Server.Log("event", values(aEvent)); }
    public void drugEventOccurred(UnifiedDrugAdministration aDrugAdmin) { Server.Log("drugEvent", aDrugAdmin.mDrugName + " " + aDrugAdmin.mDose); }
    public void compositeEventOccurred(string aCompositeEventId, EventValue[] aEvents) { Server.Log("compositeEvent", aCompositeEventId + " " + values(aEvents)); }
    public void eventChecked(uint aKey, EventValue aEvent) { Server.Log("eventChecked", aKey + " " + values(aEvent)); }
    public void drugEventChecked(uint aKey, UnifiedDrugAdministration aDrugAdmin) { Server.Log("drugEventChecked", aKey + " " + aDrugAdmin.mDrugName + " " + aDrugAdmin.mDose); }
    public void compositeEventChecked(uint aKey, string aCompositeEventId, EventValue[] aEvents) { Server.Log("compositeEventChecked", aKey + " " + aCompositeEventId + " " + values(aEvents)); }

    public void compositeEventsChecked(uint aKey, string aCompositeEventId, EventKeyAndValues[] aEvents)
    {
      Server.Log("compositeEventsChecked", aKey + " " + aCompositeEventId + string.Concat(aEvents.Select(e => " " + e.mKey + ":" + values(e.mValues))));
    }

    public ProbableEvent[] getProbableEvents() { return Server.mContent.mProbableEvents; }
    public EventInfo[] getEventInfos(string[] aEventIds) { return Server.mContent.mEventInfos.Where(e => aEventIds.Contains(e.mEventId)).ToArray(); }
    public EventInfo[] getAllKnownEventInfos() { return Server.mContent.mEventInfos; }
    public List<string> getAuscultationPresets(string aPresetParamId) { return Server.mContent.mAuscultationPresets[aPresetParamId]; }

    private static string arguments(LogArgument[] aArguments)
    {
      return null == aArguments ? "" : string.Concat(aArguments.Select(a => " " + a.mName + "=" + a.mValue));
    }

    private static string values(params EventValue[] aEvents)
    {
      return string.Join(" ", aEvents.Select(e => e.mEventId + "=" + e.mValue));
    }

    #endregion

    #region Trends and handlers

    public int getTrendLength(int aTrendId) { return Server.mTrends[aTrendId].mLengthSeconds; }

    public int getTrendPlayedLength(int aTrendId)
    {
      Trend lTrend = Server.mTrends[aTrendId];
      return Math.Min(lTrend.mLengthSeconds, (int)lTrend.Played.TotalSeconds);
    }

    public bool isTrendRunning(int aTrendId) { Trend lTrend = Server.mTrends[aTrendId]; return lTrend.mRunning && !lTrend.mPaused; }

    public void startTrend(int aTrendId) { playTrend(Server.mTrends[aTrendId], true, false, TimeSpan.Zero); }
    public void stopTrend(int aTrendId) { Trend lTrend = Server.mTrends[aTrendId]; playTrend(lTrend, false, false, lTrend.Played); }
    public void restartTrend(int aTrendId) { startTrend(aTrendId); }
    public void pauseTrend(int aTrendId) { Trend lTrend = Server.mTrends[aTrendId]; playTrend(lTrend, lTrend.mRunning, true, lTrend.Played); }
    public void resumeTrend(int aTrendId) { Trend lTrend = Server.mTrends[aTrendId]; playTrend(lTrend, lTrend.mRunning, false, lTrend.Played); }
    public void pauseAllTrends() { foreach (int lId in Server.mTrends.Keys) pauseTrend(lId); }
    public void resumeAllTrends() { foreach (int lId in Server.mTrends.Keys) resumeTrend(lId); }

    private static void playTrend(Trend aTrend, bool aRunning, bool aPaused, TimeSpan aPlayed)
    {
      aTrend.mRunning = aRunning;
      aTrend.mPaused = aPaused;
      aTrend.mPlayed = aPlayed;
      aTrend.mStartedAt = DateTime.Now;
    }

    /// <summary>Adds a trend from the client's file, one sample (second) a line; answers its id.</summary>
    public int addTrendFromClient(string aTrendNameFullPath)
    {
      SimulatorServer lServer = Server;
      Trend lTrend = new Trend { mId = lServer.mTrends.Keys.DefaultIfEmpty(0).Max() + 1, mName = Path.GetFileNameWithoutExtension(aTrendNameFullPath), mLengthSeconds = File.ReadAllLines(aTrendNameFullPath).Length };
      lServer.mTrends.Add(lTrend.mId, lTrend);
      return lTrend.mId;
    }

    public NamedId[] getRunningTrends() { return Server.mTrends.Values.Where(t => t.mRunning && !t.mPaused).ToArray(); }

    public void startHandler(string aHandlerName) { Server.mHandlers.Add(++Server.mLastId, aHandlerName); }
    public void stopHandler(int aHandlerId) { Server.mHandlers.Remove(aHandlerId); }
    public NamedId[] getRunningHandlers() { return Server.mHandlers.Select(h => new NamedId { mId = h.Key, mName = h.Value }).ToArray(); }

    #endregion

    #region Monitor layouts, clients and their windows

    public string[] getMonitorLayoutNames() { return Server.mContent.mMonitorLayouts; }
    public void setMonitorLayout(string aLayoutName) { Server.mMonitorLayout = aLayoutName; }

    /// <summary>Registers this proxy's client: window changes for its id come here.</summary>
    public void registerClientInfo(ClientInfo aClientInfo)
    {
      Server.mClients[aClientInfo.mClientId] = aClientInfo;
      Server.mClientProxies[aClientInfo.mClientId] = this;
    }

    public void removeClient(string aClientId)
    {
      Server.mClients.Remove(aClientId);
      Server.mClientProxies.Remove(aClientId);
    }

    public ClientInfo[] getRegisteredClientInfos() { return Server.mClients.Values.ToArray(); }
    public void SetModifyWindowPropertiesCallback(ModifyWindowPropertiesDelegate aModifyWindowProperties) { mModifyWindowProperties = aModifyWindowProperties; }
    public void SetModifyWindowLayoutCallback(ModifyWindowLayoutDelegate aModifyWindowLayout) { mModifyWindowLayout = aModifyWindowLayout; }

    public void ModifyWindowProperties(string aClientId, string aWindowId, SetWindowPropertyEnum aVisible, SetWindowPropertyEnum aFloating,
      SetWindowPropertyEnum aActive, SetWindowPropertyEnum aEnabled, SetWindowPropertyEnum aSelected)
    {
      Server.mClientProxies[aClientId].mModifyWindowProperties?.Invoke(aWindowId, aVisible, aFloating, aActive, aEnabled, aSelected);
    }

    public void ModifyWindowLayout(string aClientId, string aWindowLayoutXmlFile)
    {
      Server.mClientProxies[aClientId].mModifyWindowLayout?.Invoke(aWindowLayoutXmlFile);
    }

    #endregion

    #region Baseboard

    public void BaseboardWrite(byte aClassId, byte aMsgId, byte[] aData)
    {
      Server.mBaseboardWritten.Add(new BaseboardPacket { mClassId = aClassId, mMsgId = aMsgId, mData = aData });
    }

    /// <summary>A packet as if the baseboard had sent it: BaseboardRead gives it.</summary>
    public void BaseboardSimulatePackage(byte aClassId, byte aMsgId, byte[] aData)
    {
      List<BaseboardPacket> lIncoming = Server.mBaseboardIncoming;
      lock (lIncoming)
      {
        lIncoming.Add(new BaseboardPacket { mClassId = aClassId, mMsgId = aMsgId, mData = aData });
        Monitor.PulseAll(lIncoming);
      }
    }

    /// <summary>The packets received, waiting up to the read timeout (ms) for one.</summary>
    public BaseboardPacket[] BaseboardRead()
    {
      List<BaseboardPacket> lIncoming = Server.mBaseboardIncoming;
      lock (lIncoming)
      {
        if (0 == lIncoming.Count)
        {
          Monitor.Wait(lIncoming, Server.mBaseboardReadTimeout);
        }
        BaseboardPacket[] lPackets = lIncoming.ToArray();
        lIncoming.Clear();
        return lPackets;
      }
    }

    public void BaseboardSetState(uint aState, bool aEnable) { Server.mBaseboardState = aEnable ? Server.mBaseboardState | aState : Server.mBaseboardState & ~aState; }
    public uint BaseboardGetState() { return Server.mBaseboardState; }
    public void BaseboardSetReadTimeout(int aTimeout) { Server.mBaseboardReadTimeout = aTimeout; }

    #endregion

    #region User-defined variables

    public string[] GetUserDefinedVariables() { return Server.mContent.mUserDefinedVariables.Keys.ToArray(); }
    public string[] GetUserDefinedVariableChoices(string aName) { return Server.mContent.mUserDefinedVariables[aName]; }

    public string GetUserDefinedVariableValue(string aName)
    {
      string lValue;
      return Server.mUserDefinedValues.TryGetValue(aName, out lValue) ? lValue : null;
    }

    /// <summary>0 when set, -1 for an unknown variable.</summary>
    public int SetUserDefinedVariableValue(string aName, string aValue)
    {
      if (!Server.mContent.mUserDefinedVariables.ContainsKey(aName))
      {
        return -1;
      }
      Server.mUserDefinedValues[aName] = aValue;
      return 0;
    }

    public int SetUserDefinedVariableValueTrend(string aName, double aValue, int aSeconds, int aTrendShape)
    {
      return SetUserDefinedVariableValue(aName, aValue.ToString(CultureInfo.InvariantCulture));
    }

    public int SetUserDefinedVariableSubscription(string aName, bool aSubscribe)
    {
      if (!Server.mContent.mUserDefinedVariables.ContainsKey(aName))
      {
        return -1;
      }
      Server.mUserDefinedSubscriptions.Remove(aName);
      if (aSubscribe)
      {
        Server.mUserDefinedSubscriptions.Add(aName);
      }
      return 0;
    }

    #endregion

    #region States

    public StateInfo[] GetAvailableStates() { return Server.mStates.ToArray(); }
    public ExtendedStateInfo GetResponsesInState(int aStateId) { return Server.mStates.Find(s => s.mId == aStateId); }

    public void SetActiveState(int aStateId, int aDurationSeconds, string aTrendCurveEnumName)
    {
      Server.mStates.ForEach(s => s.mActive = s.mId == aStateId);
    }

    public void SetWaitingForShocksState(int aStateId, int aNrShocksNeeded, int aShockThreshold)
    {
      ExtendedStateInfo lState = GetResponsesInState(aStateId);
      lState.mNrShocksNeeded = aNrShocksNeeded;
      lState.mShockThreshold = aShockThreshold;
    }

    public int CreateState(string aNewName, string aLanguage)
    {
      ExtendedStateInfo lState = new ExtendedStateInfo { mId = ++Server.mLastId, mName = aNewName, mLanguage = aLanguage, mResponses = new string[0] };
      Server.mStates.Add(lState);
      return lState.mId;
    }

    public void DeleteState(int aStateId) { Server.mStates.RemoveAll(s => s.mId == aStateId); }

    public void MoveState(int aStateIdToMove, int aToIndex)
    {
      ExtendedStateInfo lState = Server.mStates.First(s => s.mId == aStateIdToMove);
      Server.mStates.Remove(lState);
      Server.mStates.Insert(aToIndex, lState);
    }

    public void UpdateState(ExtendedStateInfo aNewStateInfo, string aLanguage)
    {
      aNewStateInfo.mLanguage = aLanguage;
      Server.mStates[Server.mStates.FindIndex(s => s.mId == aNewStateInfo.mId)] = aNewStateInfo;
    }

    /// <summary>Writes the current states to a scenario file in the server's folder; answers its name there.</summary>
    public string CreateScenarioFileFromCurrentStates()
    {
      string lFileName = "scenario" + ++Server.mLastId + ".xml";
      using (FileStream lFile = File.Create(Server.mFiles.GetPath(lFileName)))
      {
        new XmlSerializer(typeof(List<ExtendedStateInfo>)).Serialize(lFile, Server.mStates);
      }
      return lFileName;
    }

    #endregion

    #region Discovery, debriefing, hardware

    public MDNSServiceItemBase[] UpdateMDNSDiscovery(bool aListenToMDNS)
    {
      Server.mListeningToMDNS = aListenToMDNS;
      return aListenToMDNS ? Server.mContent.mMDNSServices : null;
    }

    /// <summary>The first address of the list that belongs to this machine, else the first.</summary>
    public string GetBestIP(string[] aList)
    {
      _ = Server;
      string[] lOwn = NetworkInterface.GetAllNetworkInterfaces().SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(a => a.Address.ToString()).ToArray();
      return aList.FirstOrDefault(lOwn.Contains) ?? aList.FirstOrDefault();
    }

    /// <summary>Takes the one debriefing system for aAddress; false while another holds it.</summary>
    public bool SetDebriefingSystem(string aAddress, bool aIsAVS2Server)
    {
      SimulatorServer lServer = Server;
      if (null != lServer.mDebriefAddress && aAddress != lServer.mDebriefAddress)
      {
        return false;
      }
      lServer.mDebriefAddress = aAddress;
      return true;
    }

    public DebriefState SetDebriefingSystemVer2(string aAddress, bool aIsAVS2Server)
    {
      bool lGranted = SetDebriefingSystem(aAddress, aIsAVS2Server);
      return new DebriefState { mAddress = Server.mDebriefAddress, mGranted = lGranted };
    }

    public bool ReleaseDebriefingSystem(string aAddress)
    {
      if (aAddress != Server.mDebriefAddress)
      {
        return false;
      }
      Server.mDebriefAddress = null;
      return true;
    }

    public void ReportInstructorDevice(string aSessionId, string aHostName, string aManufacturer, string aModel, string aSerialNr, string aUuid)
    {
      Server.mInstructorDevices.Add(string.Join(";", aSessionId, aHostName, aManufacturer, aModel, aSerialNr, aUuid));
    }

    public string[] GetSupportedHWFeatures() { return Server.mContent.mHWFeatures; }

    #endregion
  }
}
