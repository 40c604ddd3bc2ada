/*
 * Declares the client contract for a server session: connection checks, hosting named components,
 * parameter subscriptions, value reads and writes, file transfer, session and scenario control,
 * media, ECG and numeric settings, drug administration, logging and events, trends and handlers,
 * user-defined variables, states, discovery and window layout. Most calls take plain strings and
 * ints, and parameter types and send behaviors are passed as int rather than as enums.
 */
using System;
using System.Collections.Generic;

using NetRpcLib;
using NetDataLib;
using NetFileLib.Wcf.Client;

namespace NetClientLib
{
	public interface INetClient
	{
		/// <summary>
		/// isServerConnectionOk answers with a bool, while CancelServerConnectionCheck returns
		/// nothing, so the caller gets no confirmation that a check stopped.
		/// </summary>
		bool isServerConnectionOk();
		void CancelServerConnectionCheck();
		/// <summary>
		/// Server time arrives as UTC and local time together with an int bias and two DayLightInfo
		/// periods, one standard and one daylight saving.
		/// </summary>
		void SetServerTime(DateTime utcTime, DateTime localTime, int bias, DayLightInfo standardPeriod, DayLightInfo daylightSavingPeriod);
		bool subscriptionExists(string aParameterListName);
		string getServerAddress();

		/// <summary>
		/// Components are keyed by a host name string; AddComponent and RemoveComponent report
		/// through an int, IsComponentLoaded through a bool, and GetComponentsNameList returns the
		/// names as an IList.
		/// </summary>
		int AddComponent(string aHostName, IGenericUserControl aComponent);
		int RemoveComponent(string aHostName);
		bool IsComponentLoaded(string aHostName);
		IList<string> GetComponentsNameList();

		/// <summary>
		/// addSubscription registers a DataPacketDelegate per host and list name. The add calls
		/// return VariantData for the added parameters: the server form takes an int send behavior,
		/// the local form a ByteArrayIndexDelegate instead, and the plural form a
		/// ParamSubscribeInfo array with no host name.
		/// </summary>
		int addSubscription(string aHostName, string aParameterListName, DataPacketDelegate aDataPacketDelegate);
		VariantData[] addServerParameterToSubscription(string aHostName, string aParameterListName, string aParameterName, int aParameterType, int aSendBehavior);
		VariantData[] addServerParametersToSubscription(string aParameterListName, ParamSubscribeInfo[] aParameterList, int aSendBehavior);
		VariantData[] addLocalParameterToSubscription(string aHostName, string aParameterListName, string aParameterName, int aParameterType, ByteArrayIndexDelegate aByteArrayIndexDelegate);
		string getParameterValue(string aHostName, string aParameterName, int aParameterType);
		/// <summary>
		/// The plain and Synchronous setters share one signature and both return an int; values
		/// travel as strings with the type as an int.
		/// </summary>
		int setParameterValue(string aHostName, string aParameterName, int aParameterType, string aParameterValue);
		int setParameterValueSynchronous(string aHostName, string aParameterName, int aParameterType, string aParameterValue);
		void resendParameterValue(string aHostName, string aParameterName, int aParameterType);
		void resendJob(string aJobName);
		void resendAllParameters();
		int getNewLockId();
		void traceParameter(string aParameterName, int aParameterType, bool traceOn);

		/// <summary>
		/// uploadFile and downloadFile report completion through the FileTransferCompleteDelegate
		/// and pass the data object along, while the AndWait forms return a bool instead.
		/// </summary>
		void uploadFile(string localFileName, string remoteFileName, FileTransferClient.FileTransferCompleteDelegate transferComplete, object data);
		void downloadFile(string remoteFileName, string localFileName, FileTransferClient.FileTransferCompleteDelegate transferComplete, object data);
		bool uploadFileAndWait(string localFileName, string remoteFileName);
		bool downloadFileAndWait(string remoteFileName, string localFileName);
		string[] getFilesInDirectory(string path, bool recursive, string filter);

		void setReporterName(string aReporterName);
		void setEventReportingRole(string aRoleName);

		/// <summary>
		/// Each easyGet method looks a value up by an id and a location string and returns one
		/// fixed type.
		/// </summary>
		bool easyGetBool(string aid, string alocation);
		int easyGetInt(string aid, string alocation);
		double easyGetDouble(string aid, string alocation);
		string easyGetGString(string aid, string alocation);
		double getProfileDefaultDouble(string aid);

		void prepareForNewSession();
		/// <summary>
		/// startScenario returns an int, while restartScenario takes only the user and client
		/// master ids and returns nothing.
		/// </summary>
		int startScenario(string aScenarioName, string aUserId, string aProfileName, string aClientMasterId);
		void restartScenario(string aUserId, string aClientMasterId);
		void orderVenousBloodTest(int panels, int[] individualLabs);

		/// <summary>
		/// Media actions are grouped by MediaAction.MediaType, with separate arrays for current and
		/// delayed ones; updateDelayedMediaAction reports through a bool.
		/// </summary>
		void addMediaAction(MediaAction mA, MediaAction.MediaType type);
		bool updateDelayedMediaAction(MediaActionUpdate mA, MediaAction.MediaType type);
		MediaAction[] getMedia(MediaAction.MediaType type);
		MediaAction[] getMediaDelayed(MediaAction.MediaType type);
		PendingRFID getCurrentRFIDTag();

		void setECG31(EcgAction ecgData);
		EcgAction syncECGDataStructs(bool running);
		void SetWaitEcgData(EcgAction _waitEcgData);
		/// <summary>
		/// setNumericParameter takes a numeric id, three int values, a duration in seconds and a
		/// trend shape, all as ints.
		/// </summary>
		void setNumericParameter(int numId, int val1, int val2, int val3, int seconds, int trendshape);

		PatientDescription[] getPatients();
		void startPatient(string aPatientName, string aProfileName, string aClientMasterId);
		void restartPatient(string aClientMasterId);
		ModelControlVariable[] getModelControlVariables();

		/// <summary>
		/// After creation a drug administration is addressed by its int indexKey; a change carries
		/// a new rate, a new cap total and a hold flag, and each reports through a bool.
		/// </summary>
		DrugAdminInfo[] getDrugAdminInfo();
		bool administerDrug(DrugAdministration drugAdmin);
		bool endDrugAdministration(int indexKey);
		bool changeDrugAdministration(int indexKey, double newRate, double newCapTotal, bool putOnHold);
		InfusionInfo[] getActiveInfusions();
		NebulizerInfo[] getActiveNebulizers();
		DermalInfo[] getActiveDermals();

		/// <summary>
		/// Log calls take a message with a LogArgument array; changeLogElement replaces an element,
		/// identified by an int, with new XML text.
		/// </summary>
		void changeLogElement(int elementId, string newXMLRepresentation);
		void logComment(string comment, LogArgument[] arguments);
		void registerSessionBookmark();
		void logInstructorFeedback(string msg, LogArgument[] arguments);

		ProbableEvent[] getProbableEvents();
		EventInfo[] getEventInfos(string[] eventIds);
		EventInfo[] getAllKnownEventInfos();
		/// <summary>
		/// Single events, drug events and composite events each have their own report call; a
		/// composite event carries its member events with their values.
		/// </summary>
		void eventOccurred(EventValue eventWithValue);
		void drugEventOccurred(UnifiedDrugAdministration drugAdmin);
		void compositeEventOccurred(string compositeEventId, EventValue[] eventsWithValues);
		int getElapsedScenarioTime();
		List<string> getAuscultationPresets(string presetParamId);

		/// <summary>
		/// Trends are addressed by an int id throughout. addTrendFromClient takes a full path and
		/// returns an int, while startHandler takes a name and stopHandler takes an int id.
		/// </summary>
		int getTrendLength(int trendID);
		int getTrendPlayedLength(int trendID);
		bool isTrendRunning(int trendID);
		void startHandler(string handlerName);
		void stopHandler(int handlerId);
		void startTrend(int trendID);
		void stopTrend(int trendID);
		void restartTrend(int trendID);
		void pauseTrend(int trendID);
		void resumeTrend(int trendID);
		void pauseAllTrends();
		void resumeAllTrends();
		int addTrendFromClient(string trendNameFullPath);

		NetRpcLib.Wcf.ExecutionMode getExecutionMode();
		bool isBleedingSession();
		string[] getLabReport(string reportType);
		bool removeUnprocessedLabReport(string reportId);
		string[] getSavedSessionSummaryInfo();
		NamedId[] getRunningTrends();
		NamedId[] getRunningHandlers();
		string[] getMonitorLayoutNames();
		void setMonitorLayout(string layoutName);
		string GetServerTime();

		/// <summary>
		/// SetUserDefinedVariableValueTrend takes a double target, a duration in seconds and a
		/// trend shape; the setters return an int.
		/// </summary>
		string[] GetUserDefinedVariables();
		string[] GetUserDefinedVariableChoices(string name);
		string GetUserDefinedVariableValue(string name);
		int SetUserDefinedVariableValue(string name, string value);
		int SetUserDefinedVariableValueTrend(string name, double value, int seconds, int trendshape);
		int SetUserDefinedVariableSubscription(string name, bool subscribe);

		/// <summary>
		/// States are addressed by an int id. CreateState returns the id it assigns, and updates
		/// and creation take a language string.
		/// </summary>
		StateInfo[] GetAvailableStates();
		void SetActiveState(int stateId, int durationSeconds, string trendCurveEnumName);
		ExtendedStateInfo GetResponsesInState(int stateId);
		void SetWaitingForShocksState(int stateId, int nrShocksNeeded, int shockThreshold);
		int CreateState(string newName, string language);
		void DeleteState(int stateId);
		string CreateScenarioFileFromCurrentStates();
		void UpdateState(ExtendedStateInfo newStateInfo, string language);

		/// <summary>
		/// UpdateMDNSDiscovery switches listening on or off and returns discovered items; GetBestIP
		/// reduces a list of address strings to one string.
		/// </summary>
		MDNSServiceItemBase[] UpdateMDNSDiscovery(bool listenToMDNS);
		string GetBestIP(string[] list);
		bool SetDebriefingSystem(string address, bool isAVS2Server);
		DebriefState SetDebriefingSystemVer2(string address, bool isAVS2Server);
		string[] GetSupportedHWFeatures();

		/// <summary>
		/// Each window property gets its own SetWindowPropertyEnum, so visibility, floating,
		/// active, enabled and selected can be set independently for a client's window.
		/// </summary>
		void ModifyWindowProperties(string aClientId, string aWindowId, NetRpcLib.Wcf.SetWindowPropertyEnum aVisible,
			NetRpcLib.Wcf.SetWindowPropertyEnum aFloating, NetRpcLib.Wcf.SetWindowPropertyEnum aActive,
			NetRpcLib.Wcf.SetWindowPropertyEnum aEnabled, NetRpcLib.Wcf.SetWindowPropertyEnum aSelected);
		void ModifyWindowLayout(string aClientId, string aWindowLayoutXmlFile);
		void clearProfileCaches();
	}
}
