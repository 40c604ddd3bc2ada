using NetCommonLib;
using NetFileLib;
using NetFileLib.Wcf;
using NetFileLib.Wcf.Client;
using NetParamLibCS;
using NetRpcLib;
using NetRpcLib.Wcf;
using NetRpcLib.Wcf.Client;
using NetDataLib;
using NetDataLib.Client;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Reflection.Emit;
using EventInfo = NetRpcLib.EventInfo;

namespace NetClientLib
{
  /// <summary>
  /// To be used as a static class but need to be an instance for the RPC.
  /// </summary>
  public class NetClientManager : INetClient, IDisposable
  {
    /// <summary>
    /// Address the server is given as the subscriber for data. It is null when startClient got no
    /// data target; addSubscription then passes a null subscriber URI, and stopClient skips
    /// RemoveSubscription.
    /// </summary>
    private Uri mServerDataUri = null;
    /// <summary>
    /// Parsed from the server address passed to startClient. getServerAddress returns only its Host
    /// part, and getServerRpcUri returns the whole object.
    /// </summary>
    private Uri mServerRpcUri = null;
    /// <summary>
    /// Encoding for subscribed data and the suffix of every job name built by makeJobName. It is
    /// XML until startClient stores the caller's choice.
    /// </summary>
    private FormatterType mDataEncodingFormatter;
    /// <summary>
    /// Server identity cached by startClient. getServerHostName asks the proxy again only while
    /// this is null.
    /// </summary>
    private AliveData mServerAliveData = null;
    /// <summary>
    /// Shared facade that holds the DataTransmitJob objects, looked up by job name when stopping,
    /// pulling or processing data.
    /// </summary>
    private ClientFacade mClientFacade = null;
    private ParameterManager mParameterManager = null;
    /// <summary>
    /// Connection used by almost every method below. It is null before the first startClient and
    /// after stopClient, and every startClient replaces it with a new instance.
    /// </summary>
    private SapsManikinProxy mSapsManikinProxy = null;
    /// <summary>
    /// Job names ("list|formatter") of the subscriptions made since the last stopClient. A name is
    /// added before the subscribe call and removed again when that call fails, so an entry means
    /// the subscription is active or being made.
    /// </summary>
    private List<string> mJobNameList = null;
    /// <summary>
    /// Delegates of the subscriptions taken down by stopClient, keyed by full job name. They
    /// survive a reconnecting startClient so addOldJobs can replay them, and only a startClient
    /// with reconnecting false clears them.
    /// </summary>
    private Dictionary<string, DataPacketDelegate> mStoredJobs = null;
    //the lists here are local counterparts to the INetClient interface list that also lists the components
    private SortedList<string, IGenericUserControl> mComponentsList = null;
    private string mExceptionUri;

    private NetClientManager()
    {
      mJobNameList = new List<string>();
      mStoredJobs = new Dictionary<string, DataPacketDelegate>();
      mComponentsList = new SortedList<string, IGenericUserControl>();

      mServerDataUri = null;
      mServerRpcUri = null;
      mServerAliveData = null;
      // Gives makeJobName and subscriptionExists a formatter even before startClient has run.
      mDataEncodingFormatter = FormatterType.XML;

      // Both helpers are fetched once through their sGet accessors and reused by every routing
      // method below.
      mClientFacade = ClientFacade.sGet();
      mParameterManager = ParameterManager.sGet();

      //Ensure that the exception handler exists from the start. This handler cares about the network connection to the server.
      ExceptionHandlingClient.sGet().ReportNetworkException();

      // GC.KeepAlive(this) keeps this instance reachable for the garbage collector up to this
      // call; almost every method below ends with the same call.
      GC.KeepAlive(this);
    }

    /// <summary>
    /// The shared instance, set either by sSet or lazily by sGet.
    /// </summary>
    private static NetClientManager sThis = null;

    /// <summary>
    /// Installs an instance obtained elsewhere as the shared one. Returns 1 when an instance is
    /// already installed (the argument is then ignored), -1 when aNetClient is null or not a
    /// NetClientManager, and 0 after installing it.
    /// </summary>
    public static int sSet(INetClient aNetClient)
    {
      if (null != sThis)
      {
        return 1; // should not be set twice
      }

      NetClientManager lNetClientManager = aNetClient as NetClientManager;
      if (null == lNetClientManager)
      {
        return -1;
      }

      sThis = lNetClientManager;

      return 0;
    }

    /// <summary>
    /// Creates the instance on the first call and returns that same object on every later call; the
    /// constructor is private, so code outside this class gets an instance only through this
    /// method.
    /// </summary>
    public static NetClientManager sGet()
    {
      if (null == sThis)
      {
        sThis = new NetClientManager();
      }

      return sThis;
    }

    /// <summary>
    /// Connects or reconnects to the server in this order: stop any previous session, reset
    /// parameters and stored jobs unless reconnecting, parse the RPC address, create and connect a
    /// new proxy, fetch alive data, record the optional data address and the formatter, and hand
    /// setException to the exception handler. Returns true only when every step succeeds. A
    /// malformed address or any other exception is reported as a network exception and returns
    /// false.
    /// </summary>
    public bool startClient(	string aServerTargetIP,
                              string aServerDataTarget,
                              ClientType clientType,
                              FormatterType aEncodingFormatter,
                              bool aUsePolling,
                              bool reconnecting, int nrConnectionAttempts)
    {
      // stop a previous running/hanging client
      stopClient();

      try
      {
        string comma = ", ";
        ClientWarningManager.get().addDataToLocalLog(
          "NetClientManager::startClient(" + aServerTargetIP + comma + aServerDataTarget + comma + clientType.ToString() + ", " + aEncodingFormatter.ToString() + ")");

        // On a reconnect, the parameters and stored jobs are kept so the delegates saved by the
        // stopClient call above can be replayed through addOldJobs. A fresh start discards them.
        if (!reconnecting)
        {
          mParameterManager.initializeParameters();
          mStoredJobs.Clear();
        }  

        // new Uri throws UriFormatException for a malformed or relative address, which the catch
        // below turns into a false result.
        mServerRpcUri = new Uri(aServerTargetIP);

        // Create the connection to the server. Ref to the proxy will be kept by this class.
        SapsManikinProxy lManikinProxy = new SapsManikinProxy();
        // The field is set before connecting, so after the early false returns below the proxy is
        // still referenced and the next stopClient disconnects it.
        mSapsManikinProxy = lManikinProxy;

        if (null == lManikinProxy) return false;

        // Set polling variable
        lManikinProxy.usePolling = aUsePolling;
        // The attempt count is passed to the proxy unchanged; this class does not use it.
        mSapsManikinProxy.nrConnectionAttempts = nrConnectionAttempts;

        // Start the connection. This is a normal network connect used by non scramnet components in a master/slave setting
        if (0 != mSapsManikinProxy.ConnectToServer(mServerRpcUri.AbsoluteUri, clientType))
        {
          // ConnectToServer reports success with 0. Any other value ends the start with the new
          // proxy kept and the data address and formatter from the previous session left in place.
          return false;
        }

        // get the initial alive/server data
        AliveData lAliveData = mSapsManikinProxy.GetServerAliveData();

        // Stored before the null test, so a null result leaves getServerHostName to fetch the
        // alive data again later.
        mServerAliveData = lAliveData;

        if (null == lAliveData) return false;

        // Initialize the URLs used for subscriptions
        mServerDataUri = null;

        // A null or empty data target leaves mServerDataUri null, and later subscriptions are then
        // made without a subscriber URI.
        if (null != aServerDataTarget && 0 < aServerDataTarget.Length)
        {
          mServerDataUri = new Uri(aServerDataTarget);                
        }

        // Stored only after a successful connect. Job names made from here on carry the new
        // formatter, while names saved by stopClient keep the old one.
        mDataEncodingFormatter = aEncodingFormatter;

        // Manage network exceptions
        ExceptionHandlingClient.sGet().Initialize(setException);
      }
      catch (System.Exception)
      {
        // Any failure in the steps above, including a bad address, is reported as a network
        // exception rather than through ClientWarningManager.
        ExceptionHandlingClient.sGet().ReportNetworkException();
        return false;
      }

      GC.KeepAlive(this);
      return true;
    }


    /// <summary>
    /// This method must be called before the clients host is closed down
    /// </summary>
    public void stopClient()
    {
      // With no active jobs and no proxy, as on the first startClient, this method only logs and
      // clears.
      ClientWarningManager.get().addDataToLocalLog("NetClientManager::stopClient()");

      // Each job is handled inside its own try, so one failing job is reported and the rest are
      // still unsubscribed and stored.
      foreach (string jobName in mJobNameList)
      {
        try
        {
          DataPacketDelegate aDataPacketDelegate = null;

          // The delegate is read from the facade's job here, while the job still exists;
          // RemoveAllConnections runs only after this loop.
          DataTransmitJob aJob = mClientFacade.GetJob(jobName);

          if (null != aJob)
          {
            aDataPacketDelegate = aJob.GetDataPacketDelegate();
          }

          // Server-side removal needs a data address, a proxy and a connection that
          // ExceptionHandlingClient reports as up. When the network is down, the subscription is
          // only remembered locally.
          if (null != mServerDataUri && null != mSapsManikinProxy && ExceptionHandlingClient.sGet().IsConnected())
          {
            mSapsManikinProxy.RemoveSubscription(jobName, mServerDataUri.AbsoluteUri);
          }

          // save the old job so that we can set it up again when the connection is re-established
          if (null != aJob && null != aDataPacketDelegate && !mStoredJobs.ContainsKey(jobName))
          {
            // A name that is already stored keeps its first delegate, so repeated stops do not
            // overwrite it.
            mStoredJobs.Add(jobName, aDataPacketDelegate);
          }
        }
        catch (System.Exception exep)
        {
          ClientWarningManager.get().reportException(exep);
        }
      }

      // After this, subscriptionExists reports false for every list, and addSubscription accepts
      // the same names again.
      mJobNameList.Clear();

      // close down the clients connection to the server
      try
      {
        // Read into a local once, so the null test and the disconnect use the same proxy object.
        SapsManikinProxy lManikinProxy = mSapsManikinProxy;

        if (null != lManikinProxy)
        {
          lManikinProxy.DisconnectAll();
        }

        // Runs after the proxy has disconnected and drops every connection the facade holds.
        mClientFacade.RemoveAllConnections();

      }
      catch (System.Exception exep)
      {
        ClientWarningManager.get().reportException(exep);
      }

      // Nulled whether or not disconnecting succeeded. Methods that test for null then return
      // their defaults; the others report the resulting exception.
      mSapsManikinProxy = null;
    }

    /// <summary>
    /// Add the old stored jobs.
    /// </summary>
    public void addOldJobs()
    {
      // Replays each stored job whose full name is not already active, resubscribing to the server
      // with the formatter suffix stripped. For example, a stored "Vitals|XML" becomes
      // addSubscription("server", "Vitals", delegate), which rebuilds the job name with the
      // current formatter. Stored entries are never removed here, so a second call skips only the
      // names that are now active.
      foreach (KeyValuePair<string, DataPacketDelegate> pair in mStoredJobs)
      {
        if (mJobNameList.Contains(pair.Key) == false)
        {
          Console.WriteLine("Adding old job: " + pair.Key);
          // The return value is ignored. A failed resubscription takes its name out of
          // mJobNameList again and stays in mStoredJobs for a later attempt.
          addSubscription("server", removeJobName(pair.Key), pair.Value);
        }
      }

      GC.KeepAlive(this);
    }

    public virtual bool isServerConnectionOk()
    {
      // Reads the field once into a local, so the null test and the call use the same proxy even
      // if stopClient clears the field in between. Without a proxy the result is false.
      SapsManikinProxy lProxy = mSapsManikinProxy;

      if (null == lProxy) return false;

      bool retval = lProxy.IsServerConnectionOk();

      GC.KeepAlive(this);

      return retval;
    }

    public virtual void CancelServerConnectionCheck()
    {
      // Does nothing when no proxy exists.
      SapsManikinProxy lProxy = mSapsManikinProxy;

      if (null != lProxy)
        lProxy.CancelServerConnectionCheck();

      GC.KeepAlive(this);

      return;
    }

    public virtual void SetServerTime(DateTime utcTime, DateTime localTime, int bias, DayLightInfo standardPeriod, DayLightInfo daylightSavingPeriod)
    {
      // Forwarded only when a proxy exists; otherwise the time values are dropped without any
      // report.
      SapsManikinProxy lProxy = mSapsManikinProxy;

      if (null != lProxy)
        lProxy.SetServerTime(utcTime, localTime, bias, standardPeriod, daylightSavingPeriod);

      GC.KeepAlive(this);

      return;
    }

    public virtual int GetAvailableDiskSpacePercentage(char drive)
    {
      // Returns 100 when there is no proxy. Exceptions from the proxy call are not caught here and
      // reach the caller.
      SapsManikinProxy lProxy = mSapsManikinProxy;

      if (null != lProxy)
      {
        var result = lProxy.GetAvailableDiskSpacePercentage(drive);
        GC.KeepAlive(this);
        return result;
      }

      GC.KeepAlive(this);

      return 100;
    }

    public virtual bool subscriptionExists(string aParameterListName)
    {
      // Built with the current formatter, so after a formatter change a subscription made under
      // the old one is not found. A null list name returns false.
      string lJobName = makeJobName(aParameterListName, mDataEncodingFormatter);

      if (null == lJobName)
      {
        GC.KeepAlive(this);
        return false;
      }

      bool retVal = mJobNameList.Contains(lJobName);

      GC.KeepAlive(this);
      return retVal;
    }

    public virtual string getServerAddress()
    {
      // Gives only the host name or IP of the address from startClient, without scheme, port or
      // path.
      string lhostname = mServerRpcUri.Host;

      GC.KeepAlive(this);

      return lhostname;
    }

    public virtual string getServerHostName()
    {
      // Normally filled by startClient. It is fetched here only if startClient stored null, and
      // the result is cached for later calls.
      if (null == mServerAliveData)
      {
        mServerAliveData = mSapsManikinProxy.GetServerAliveData();
      }

      GC.KeepAlive(this);

      return mServerAliveData.mSender;
    }

    /// <summary>
    /// Not part of the interface (not remote)
    /// </summary>
    /// <returns>the uri</returns>
    public Uri getServerRpcUri()
    {
      // Returns the same object that startClient stored, or null before the first start.
      return mServerRpcUri;
    }

    public int getSimulationID()
    {
      try
      {
        // Any exception, including one caused by a missing proxy, is swallowed without a report
        // and returns -1.
        int simID = mSapsManikinProxy.getSimulationID();

        GC.KeepAlive(this);

        return simID;
      }
      catch (Exception)
      {
      }

      return -1;
    }

    /// <summary>
    /// Always returns 0. A second registration under an existing host name leaves the first control
    /// in place.
    /// </summary>
    public virtual int AddComponent(string aHostName, IGenericUserControl aComponent)
    {
      if (!mComponentsList.ContainsKey(aHostName))   // component with same name might be loaded multiple times (Restarter)
      {
        mComponentsList.Add(aHostName, aComponent);
      }

      GC.KeepAlive(this);

      return 0;
    }

    public virtual int RemoveComponent(string aHostName)
    {
      // Removing an unknown name is not an error, and the result is always 0.
      mComponentsList.Remove(aHostName);

      GC.KeepAlive(this);

      return 0;
    }

    public virtual bool IsComponentLoaded(string aHostName)
    {
      bool result = mComponentsList.ContainsKey(aHostName);

      GC.KeepAlive(this);

      return result;
    }

    //to fill the debrief icon list box with components
    public virtual IList<string> GetComponentsNameList()
    {
      // Returns the SortedList's Keys view, not a copy. It is read-only, sorted, and reflects
      // components added or removed later.
      IList<string> names = mComponentsList.Keys;

      GC.KeepAlive(this);

      return names;
    }

    public virtual ParameterListEntry[] getParameterListEntries(string aParameterListName)
    {
      // There is no try here, so exceptions from the proxy, or from a missing proxy, reach the
      // caller.
      ParameterListEntry[] list = mSapsManikinProxy.GetParameterListEntries(aParameterListName);

      GC.KeepAlive(this);

      return list;
    }

    /// <summary>
    /// Subscribes a parameter list and records its job name. Returns 1 when the job name is already
    /// active, -1 for a null list name, -3 when the host is neither "server", "client" nor a
    /// registered component, and -4 after an exception. Otherwise it returns the result of the
    /// server, ParameterManager or component call. Any negative result removes the job name again
    /// so the subscription can be retried.
    /// </summary>
    public virtual int addSubscription(string aHostName, string aParameterListName, DataPacketDelegate aDataPacketDelegate)
    {
      string lJobName = null;

      try
      {
        // create the data transmit job
        lJobName = makeJobName(aParameterListName, mDataEncodingFormatter);

        // Only a null list name fails this test, because makeJobName always appends the
        // "|formatter" suffix. An empty list name gives "|XML" and proceeds.
        if (null != lJobName && 0 < lJobName.Length)
        {
          // The key is the list name plus formatter, not the host. The same list therefore cannot
          // be subscribed on two hosts at once: the second call returns 1.
          if (true == mJobNameList.Contains(lJobName))
          {
            return 1;
          }

          // Added before the calls below and taken out again on a negative result or an exception.
          mJobNameList.Add(lJobName);

          // A null or empty host, or "server" in any casing, goes to the proxy.
          if (null == aHostName || 0 == aHostName.Length || aHostName.ToLower().Equals("server"))
          {
            string lSubscriberURI = null;

            if (null != mServerDataUri)
            {
              lSubscriberURI = mServerDataUri.AbsoluteUri;
            }

            GC.KeepAlive(this);

            // The subscriber URI is null when startClient got no data target. The third and fourth
            // arguments are fixed at true and -1 for every subscription.
            int lResult = mSapsManikinProxy.AddSubscription(lSubscriberURI, mDataEncodingFormatter, true, -1, lJobName, aParameterListName, aDataPacketDelegate);

            // a failed subscription is not kept, so that it can be made again
            if (0 > lResult) mJobNameList.Remove(lJobName);

            return lResult;
          }
          else //it's not a subscription to the server
          {
            // "client" in any casing registers the list with the local ParameterManager. The data
            // delegate is not passed on this path.
            if (0 < aHostName.Length && aHostName.ToLower().Equals("client"))
            {
              int retval = mParameterManager.AddComponentParameterList(aParameterListName);

              if (0 > retval) mJobNameList.Remove(lJobName);

              GC.KeepAlive(this);

              return retval;
            }

            IGenericUserControl lControl = null;

            // An unregistered host name withdraws the job name and returns -3.
            if (!mComponentsList.TryGetValue(aHostName, out lControl))
            {
              mJobNameList.Remove(lJobName);
              return -3;
            }

            // The component receives only the list name; the delegate is not passed.
            int controlRetval = lControl.AddSubscription(aParameterListName);

            if (0 > controlRetval) mJobNameList.Remove(lJobName);

            GC.KeepAlive(this);
            return controlRetval;
          }
        }
        else
        {
          return -1;
        }
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);

        // If the failure came before the name was built, lJobName is null and Remove finds nothing
        // to take out.
        mJobNameList.Remove(lJobName);
      }

      GC.KeepAlive(this);

      return -4;
    }


    /// <summary>
    /// Acts only for the server host (null, empty or "server" in any casing). Any other host name
    /// returns null without a report; an exception returns null after a report.
    /// </summary>
    public virtual VariantData[] addServerParameterToSubscription(string aHostName,
                                                                  string aParameterListName,
                                                                  string aParameterName,
                                                                  int aParameterType,
                                                                  int aSendBehavior)
    {
      try
      {
        if (null == aHostName || 0 == aHostName.Length || aHostName.ToLower().Equals("server"))
        {
          VariantData[] retvalue = mSapsManikinProxy.AddParameterToSubscription(aParameterListName, aParameterName, aParameterType, aSendBehavior);

          GC.KeepAlive(this);

          return retvalue;
        }
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return null;
    }

    /// <summary>
    /// Always sends to the server, whatever list is named. The result is null after a reported
    /// exception.
    /// </summary>
    public virtual VariantData[] addServerParametersToSubscription(string aParameterListName,
                                                                  ParamSubscribeInfo[] aParameterList,
                                                                  int aSendBehavior)
    {
      try
      {
        VariantData[] retvalue = mSapsManikinProxy.AddParametersToSubscription(aParameterListName, aParameterList, aSendBehavior);

        GC.KeepAlive(this);

        return retvalue;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return null;
    }

    /// <summary>
    /// "client" in any casing adds the parameter to the ParameterManager list. Every other name,
    /// including "server", is looked up as a component and returns null when none is registered. A
    /// null host name throws inside the try and ends as a reported exception with null.
    /// </summary>
    public virtual VariantData[] addLocalParameterToSubscription(string aHostName,
                                                                string aParameterListName,
                                                                string aParameterName
                                                                , int aParameterType,
                                                                ByteArrayIndexDelegate aByteArrayIndexDelegate)
    {
      IGenericUserControl lControl = null;

      try
      {
        if (0 < aHostName.Length && aHostName.ToLower().Equals("client"))
        {
          // The int type is cast to ParameterType for the local manager but passed as an int to
          // components.
          VariantData[] lvarlist = mParameterManager.AddParameterListParameter(aParameterListName, aParameterName, (ParameterType)aParameterType, aByteArrayIndexDelegate);

          if (null == lvarlist)
          {
            return null;
          }

          return lvarlist;
        }
        else
        {
          lControl = null;

          if (!mComponentsList.TryGetValue(aHostName, out lControl)) return null;

          var retval = lControl.AddLocalParameterToSubscription(aParameterListName, aParameterName, aParameterType, aByteArrayIndexDelegate);

          GC.KeepAlive(this);

          return retval;
        }
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return null;
    }

    /// <summary>
    /// Get the client side parameter value kept by the parameter manager
    /// The client side value is only used in the GUI, logging and communication clients
    /// </summary>
    /// <param name="aParameterName">name of variable (Ex: HASDATA)</param>
    /// <param name="aParameterType">type of variable (Ex: input)</param>
    /// <returns>A string</returns>
    public virtual string getParameterValue(string aHostName, string aParameterName, int aParameterType)
    {
      // Uses the same three-way routing as addSubscription: the proxy first, then "client" for the
      // local ParameterManager, then a registered component. Returns null for an unknown component
      // or after a reported exception, so a null result does not say which case happened.
      IGenericUserControl lControl = null;

      try
      {
        if (null == aHostName || 0 == aHostName.Length || aHostName.ToLower().Equals("server"))
        {
          string retval = mSapsManikinProxy.GetParameterValue(aParameterName, aParameterType);

          GC.KeepAlive(this);

          return retval;
        }
        else
        {
          if (0 < aHostName.Length && aHostName.ToLower().Equals("client"))
          {
            string retval = mParameterManager.GetParameterValue(aParameterName, (ParameterType)aParameterType);

            GC.KeepAlive(this);

            return retval;
          }
          else
          {
            lControl = null;

            if (!mComponentsList.TryGetValue(aHostName, out lControl)) return null;

            var retval = lControl.GetParameterValue(aParameterName, aParameterType);

            GC.KeepAlive(this);

            return retval;
          }
        }
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return null;
    }

    /// <summary>
    /// Set the server value and send a parameter list updated event to the local client updater.
    /// </summary>
    /// <param name="aParameterName"></param>
    /// <param name="aParameterType"></param>
    /// <param name="aParameterValue"></param>
    /// <returns></returns>
    public virtual int setParameterValue(string aHostName, string aParameterName, int aParameterType, string aParameterValue)
    {
      // Returns the target's own result, -2 when the host names no registered component, or -3
      // after a reported exception.
      IGenericUserControl lControl = null;

      try
      {
        if (null == aHostName || 0 == aHostName.Length || aHostName.ToLower().Equals("server"))
        {
          int result = mSapsManikinProxy.SetParameterValue(aParameterName, aParameterType, aParameterValue);

          GC.KeepAlive(this);

          return result;
        }
        else
        {
          if (0 < aHostName.Length && aHostName.ToLower().Equals("client"))
          {
            int retval = mParameterManager.SetParameterValue(aParameterName, (ParameterType)aParameterType, aParameterValue);

            GC.KeepAlive(this);

            return retval;
          }
          else
          {
            lControl = null;

            if (!mComponentsList.TryGetValue(aHostName, out lControl)) return -2;

            var retval = lControl.SetParameterValue(aParameterName, aParameterType, aParameterValue);

            GC.KeepAlive(this);

            return retval;
          }
        }
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return -3;
    }

    /// <summary>
    /// Tries to set the given parameter at the sender, and only to the sender, synchronously. Returns 0 if succeeded.
    /// If not succeeded the value is likely set in the sender but was not persisted in the server, hence the client
    /// needs to set the "last value"
    /// </summary>
    /// <param name="aParameterName"></param>
    /// <param name="aParameterType"></param>
    /// <param name="aParameterValue"></param>
    /// <returns></returns>
    public virtual int setParameterValueSynchronous(string aHostName, string aParameterName, int aParameterType, string aParameterValue)
    {
      // Only the server path uses the synchronous proxy call. "client" and component hosts get the
      // same SetParameterValue calls as setParameterValue, with the same -2 and -3 codes.
      IGenericUserControl lControl = null;

      try
      {
        if (null == aHostName || 0 == aHostName.Length || aHostName.ToLower().Equals("server"))
        {
          int result = mSapsManikinProxy.SetParameterValueSynchronous(aParameterName, aParameterType, aParameterValue);

          GC.KeepAlive(this);

          return result;
        }
        else
        {
          if (0 < aHostName.Length && aHostName.ToLower().Equals("client"))
          {
            int retval = mParameterManager.SetParameterValue(aParameterName, (ParameterType)aParameterType, aParameterValue);

            GC.KeepAlive(this);

            return retval;
          }
          else
          {
            lControl = null;

            if (!mComponentsList.TryGetValue(aHostName, out lControl)) return -2;

            var retval = lControl.SetParameterValue(aParameterName, aParameterType, aParameterValue);

            GC.KeepAlive(this);

            return retval;
          }
        }
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return -3;
    }

    /// <summary>
    /// Uses the same routing as setParameterValue. An unknown component is ignored without a
    /// report, and nothing is returned in any case.
    /// </summary>
    public virtual void resendParameterValue(string aHostName, string aParameterName, int aParameterType)
    {
      IGenericUserControl lControl = null;

      try
      {
        if (null == aHostName || 0 == aHostName.Length || aHostName.ToLower().Equals("server"))
        {
          mSapsManikinProxy.ResendParameterValue(aParameterName, aParameterType);
        }
        else
        {
          if (0 < aHostName.Length && aHostName.ToLower().Equals("client"))
          {
            mParameterManager.ResendParameterValue(aParameterName, (ParameterType)aParameterType);
          }
          else
          {
            lControl = null;

            if (mComponentsList.TryGetValue(aHostName, out lControl))
            {
              lControl.ResendParameterValue(aParameterName, aParameterType);
            }
          }
        }
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);
    }

    public virtual void resendAllParameters()
    {
      // Walks the active job names and asks the server to resend each one. resendJob catches its
      // own exceptions, so one failing job does not stop the others.
      foreach (string jobName in mJobNameList)
      {
        try
        {
          resendJob(jobName);
        }
        catch (Exception eXcp)
        {
          ClientWarningManager.get().reportException(eXcp);
        }
      }

      GC.KeepAlive(this);
    }

    /// <summary>
    /// Logs locally and forwards the full job name, for example "Vitals|XML", not the bare list
    /// name.
    /// </summary>
    public virtual void resendJob(string aJobName)
    {
      ClientWarningManager.get().addDataToLocalLog(
        "NetClientManager::resendJob(" + aJobName + ")");

      try
      {
        mSapsManikinProxy.ResendJob(aJobName);
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);
    }

    /// <summary>
    /// startClient passes this method to ExceptionHandlingClient.Initialize. It returns the id the
    /// server assigns to the exception, or -1 if the call fails; that failure is itself reported
    /// through ClientWarningManager.
    /// </summary>
    public virtual long setException(ExceptionData aException)
    {
      try
      {
        long aServerExceptionId = mSapsManikinProxy.SetException(aException);

        GC.KeepAlive(this);

        return aServerExceptionId;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return -1;
    }

    /// <summary>
    /// Returns the lock id from the server, or 0 after a reported exception.
    /// </summary>
    public virtual int getNewLockId()
    {
      try
      {
        int clientMasterId = mSapsManikinProxy.GetNewLockId();

        GC.KeepAlive(this);

        return clientMasterId;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);
      return 0;
    }

    /// <summary>
    /// Forwards the trace switch for one parameter; a failure is only reported.
    /// </summary>
    public virtual void traceParameter(string aParameterName, int aParameterType, bool traceOn)
    {
      try
      {
        mSapsManikinProxy.traceParameter(aParameterName, aParameterType, traceOn);
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);
    }

    /// <summary>
    /// transferComplete and data go to the proxy unchanged. Only exceptions thrown while handing
    /// over the transfer are caught and reported here.
    /// </summary>
    public virtual void uploadFile(string localFileName, string remoteFileName, FileTransferClient.FileTransferCompleteDelegate transferComplete, object data)
    {
      try
      {
        mSapsManikinProxy.UploadFile(localFileName, remoteFileName, transferComplete, data);
      }
      catch (Exception exp)
      {
        ClientWarningManager.get().reportException(exp);
      }
    }

    /// <summary>
    /// Same hand-over as uploadFile, with the remote and local names in the opposite order.
    /// </summary>
    public virtual void downloadFile(string remoteFileName, string localFileName, FileTransferClient.FileTransferCompleteDelegate transferComplete, object data)
    {
      try
      {
        mSapsManikinProxy.DownloadFile(remoteFileName, localFileName, transferComplete, data);
      }
      catch (Exception exp)
      {
        ClientWarningManager.get().reportException(exp);
      }

      GC.KeepAlive(this);
    }

    /// <summary>
    /// Blocking variant that returns the proxy's result, or false after a reported exception.
    /// </summary>
    public virtual bool uploadFileAndWait(string localFileName, string remoteFileName)
    {
      try
      {
        bool result = mSapsManikinProxy.UploadFileAndWait(localFileName, remoteFileName);

        GC.KeepAlive(this);

        return result;
      }
      catch (Exception exp)
      {
        ClientWarningManager.get().reportException(exp);
      }

      GC.KeepAlive(this);

      return false;
    }

    /// <summary>
    /// Blocking download that returns the proxy's result, or false after a reported exception.
    /// </summary>
    public virtual bool downloadFileAndWait(string remoteFileName, string localFileName)
    {
      try
      {
        bool result = mSapsManikinProxy.DownloadFileAndWait(remoteFileName, localFileName);

        return result;
      }
      catch (Exception exp)
      {
        ClientWarningManager.get().reportException(exp);
      }

      GC.KeepAlive(this);

      return false;
    }

    /// <summary>
    /// Registers the delegate on the current proxy's FileTransferClient only when a proxy exists
    /// and the delegate is non-null; otherwise the call is ignored. startClient creates a new
    /// proxy, so a registration made before it is not on the new proxy.
    /// </summary>
    public void SetTransferProgressCallback(FileTransferClient.TransferProgressChangedDelegate TransferProgressChanged)
    {
      if (mSapsManikinProxy != null && TransferProgressChanged != null)
      {
        mSapsManikinProxy.GetFileTransferClient().SetTransferProgressCallback(TransferProgressChanged);
      }

      GC.KeepAlive(this);
    }

    /// <summary>
    /// Forwards the reporter name; a failure is only reported.
    /// </summary>
    public virtual void setReporterName(string aReporterName)
    {
      try
      {
        mSapsManikinProxy.setReporterName(aReporterName);
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);
    }

    /// <summary>
    /// Forwards the role name; a failure is only reported.
    /// </summary>
    public virtual void setEventReportingRole(string aRoleName)
    {
      try
      {
        mSapsManikinProxy.setEventReportingRole(aRoleName);
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);
    }

    /// <summary>
    /// Reads a flag by id and location from the server. false covers both a real false and a
    /// reported failure.
    /// </summary>
    public virtual bool easyGetBool(string aid, string alocation)
    {
      try
      {
        bool boolvalue = mSapsManikinProxy.easyGetBool(aid, alocation);

        GC.KeepAlive(this);

        return boolvalue;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return false;
    }

    /// <summary>
    /// Returns 0 after a reported failure, which is also a possible real value.
    /// </summary>
    public virtual int easyGetInt(string aid, string alocation)
    {
      try
      {
        int intvalue = mSapsManikinProxy.easyGetInt(aid, alocation);

        GC.KeepAlive(this);

        return intvalue;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return 0;
    }

    /// <summary>
    /// Returns 0.0 after a reported failure, which is also a possible real value.
    /// </summary>
    public virtual double easyGetDouble(string aid, string alocation)
    {
      try
      {
        double doublevalue = mSapsManikinProxy.easyGetDouble(aid, alocation);

        GC.KeepAlive(this);

        return doublevalue;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return 0.0;
    }

    /// <summary>
    /// Returns null after a reported failure.
    /// </summary>
    public virtual string easyGetGString(string aid, string alocation)
    {
      try
      {
        string stringvalue = mSapsManikinProxy.easyGetGString(aid, alocation);

        GC.KeepAlive(this);

        return stringvalue;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return null;
    }

    /// <summary>
    /// Returns -1.0 after a reported failure.
    /// </summary>
    public virtual double getProfileDefaultDouble(string aid)
    {
      try
      {
        double doublevalue = mSapsManikinProxy.getProfileDefaultDouble(aid);

        GC.KeepAlive(this);

        return doublevalue;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return -1.0;
    }

    /// <summary>
    /// Exceptions are swallowed here without any report.
    /// </summary>
    public virtual void prepareForNewSession()
    {
      try
      {
        mSapsManikinProxy.prepareForNewSession();
      }
      catch (Exception)
      {
      }

      GC.KeepAlive(this);
    }

    /// <summary>
    /// Logs a trace with all four arguments, then returns the server's result, or 1 after a
    /// reported exception.
    /// </summary>
    public virtual int startScenario(string aScenarioName, string aUserId, string aProfileName, string aClientMasterId)
    {
      string comma = ", ";
      ClientWarningManager.get().reportTrace("NetClientManager::startScenario(" + aScenarioName + comma + aUserId + comma + aProfileName + comma + aClientMasterId + ")");

      try
      {
        int result = mSapsManikinProxy.startScenario(aScenarioName, aUserId, aProfileName, aClientMasterId);

        GC.KeepAlive(this);

        return result;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
        GC.KeepAlive(this);
        return 1;
      }
    }

    /// <summary>
    /// Logs a trace, then forwards the call; a failure is only reported.
    /// </summary>
    public virtual void restartScenario(string aUserId, string aClientMasterId)
    {
      ClientWarningManager.get().reportTrace("NetClientManager::restartScenario(" + aUserId + ", " + aClientMasterId + ")");

      try
      {
        mSapsManikinProxy.restartScenario(aUserId, aClientMasterId);
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);
    }

    /// <summary>
    /// Returns the server's result, or 1 after a reported exception.
    /// </summary>
    public virtual int switchTheme(string ThemeName)
    {
      ClientWarningManager.get().reportTrace("NetClientManager::switchTheme(" + ThemeName + ")");

      try
      {
        int result = mSapsManikinProxy.switchTheme(ThemeName);

        GC.KeepAlive(this);

        return result;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
        GC.KeepAlive(this);
        return 1;
      }
    }

    /// <summary>
    /// Forwards the panel value and the lab array unchanged; a failure is only reported.
    /// </summary>
    public virtual void orderVenousBloodTest(int panels, int[] individualLabs)
    {
      try
      {
        mSapsManikinProxy.orderVenousBloodTest(panels, individualLabs);
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }
    }

    /// <summary>
    /// Forwards the action with its media type; a failure is only reported.
    /// </summary>
    public virtual void addMediaAction(MediaAction mA, MediaAction.MediaType type)
    {
      try
      {
        mSapsManikinProxy.addMediaAction(mA, type);
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }
    }


    /// <summary>
    /// Returns the server's answer, or false after a reported exception.
    /// </summary>
    public virtual bool updateDelayedMediaAction(MediaActionUpdate mA, MediaAction.MediaType type)
    {
      try
      {
        bool result = mSapsManikinProxy.updateDelayedMediaAction(mA, type);

        GC.KeepAlive(this);

        return result;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return false;
    }

    // This will be called quite often (once per second), but in previous implementation
    // a message was sent each time regardless of whether there was anything to display.
    public virtual MediaAction[] getMedia(MediaAction.MediaType type)
    {
      try
      {
        MediaAction[] mediaActions = mSapsManikinProxy.getMedia(type);

        GC.KeepAlive(this);

        return mediaActions;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      // null also covers a missing proxy, because the resulting exception is caught above.
      return null;
    }

    // This will be called quite often (once per second), but in previous implementation
    // a message was sent each time regardless of whether there was anything to display.
    public virtual MediaAction[] getMediaDelayed(MediaAction.MediaType type)
    {
      try
      {
        MediaAction[] mediaActions = mSapsManikinProxy.getMediaDelayed(type);

        GC.KeepAlive(this);

        return mediaActions;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      // Like getMedia, a reported failure returns null.
      return null;
    }

    /// <summary>
    /// Returns the proxy's result, or null after a reported exception.
    /// </summary>
    public virtual PendingRFID getCurrentRFIDTag()
    {
      try
      {
        PendingRFID pendingTags = mSapsManikinProxy.getCurrentRFIDTag();

        GC.KeepAlive(this);

        return pendingTags;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return null;
    }

    /// <summary>
    /// Forwards the ECG data; a failure is only reported.
    /// </summary>
    public virtual void setECG31(EcgAction ecgData)
    {
      try
      {
        mSapsManikinProxy.setECG31(ecgData);
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }
    }

    // This will be called quite often (once per 125 msec. Not a smooth 8Hz call though.)
    // Note, there's no use in trying to use the data at any faster rate, since data will be old or doubled. A sync method.
    public virtual EcgAction syncECGDataStructs(bool running)
    {
      try
      {
        EcgAction ecgAction = mSapsManikinProxy.syncECGDataStructs(running);

        GC.KeepAlive(this);

        return ecgAction;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      // Returns null after a reported exception, so callers polling at this rate must accept a
      // null result.
      return null;
    }


    /// <summary>
    /// Forwards the waiting ECG data; a failure is only reported.
    /// </summary>
    public virtual void SetWaitEcgData(EcgAction _waitEcgData)
    {
      try
      {
        mSapsManikinProxy.SetWaitEcgData(_waitEcgData);
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }
    }

    /// <summary>
    /// All six values are forwarded unchanged, with no range checks made here.
    /// </summary>
    public virtual void setNumericParameter(int numId, int val1, int val2, int val3, int seconds, int trendshape)
    {
      try
      {
        mSapsManikinProxy.setNumericParameter(numId, val1, val2, val3, seconds, trendshape);
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }
    }

    /// <summary>
    /// Returns the patient list, or null after a reported exception.
    /// </summary>
    public virtual PatientDescription[] getPatients()
    {
      try
      {
        PatientDescription[] patientsRequest = mSapsManikinProxy.getPatients();

        GC.KeepAlive(this);

        return patientsRequest;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return null;
    }

    /// <summary>
    /// Logs a trace with its arguments, then forwards; a failure is only reported.
    /// </summary>
    public virtual void startPatient(string aPatientName, string aProfileName, string aClientMasterId)
    {
      string comma = ", ";
      ClientWarningManager.get().reportTrace("NetClientManager::startPatient(" + aPatientName + comma + aProfileName + comma + aClientMasterId + ")");
      try
      {
        mSapsManikinProxy.startPatient(aPatientName, aProfileName, aClientMasterId);
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);
    }


    /// <summary>
    /// Logs a trace, then forwards; a failure is only reported.
    /// </summary>
    public virtual void restartPatient(string aClientMasterId)
    {
      ClientWarningManager.get().reportTrace("NetClientManager::restartPatient(" + aClientMasterId + ")");
      try
      {
        mSapsManikinProxy.restartPatient(aClientMasterId);
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);
    }

    /// <summary>
    /// Returns the variables, or null after a reported exception.
    /// </summary>
    public virtual ModelControlVariable[] getModelControlVariables()
    {
      try
      {
        ModelControlVariable[] modelsRequest = mSapsManikinProxy.getModelControlVariables();

        GC.KeepAlive(this);

        return modelsRequest;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return null;
    }


    /// <summary>
    /// Returns the drug information, or null after a reported exception.
    /// </summary>
    public virtual DrugAdminInfo[] getDrugAdminInfo()
    {
      try
      {
        DrugAdminInfo[] infoRequest = mSapsManikinProxy.getDrugAdminInfo();

        GC.KeepAlive(this);

        return infoRequest;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return null;
    }

    /// <summary>
    /// Returns the server's answer, or false after a reported exception.
    /// </summary>
    public virtual bool administerDrug(DrugAdministration drugAdmin)
    {
      try
      {
        bool result = mSapsManikinProxy.administerDrug(drugAdmin);

        GC.KeepAlive(this);

        return result;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return false;
    }

    /// <summary>
    /// Returns false both when the server refuses and after a reported exception.
    /// </summary>
    public virtual bool endDrugAdministration(int indexKey)
    {
      try
      {
        bool result = mSapsManikinProxy.endDrugAdministration(indexKey);

        GC.KeepAlive(this);

        return result;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return false;
    }

    /// <summary>
    /// Change rate and/or total for one or ALL the drugs currently administrated
    /// </summary>
    /// <param name="indexKey">drug admin to change. Use index -1 to change ALL drugs</param>
    /// <param name="newRate">new rate, &lt;0: no change</param>
    /// <param name="newCapTotal">new total, &lt;0: no change</param>
    /// <param name="putOnHold">put the new administration on hold (true) or start new one (false)</param>
    /// <returns>If the drug(s) are changed it returns true, else false. false if indexKey not found</returns>
    public virtual bool changeDrugAdministration(int indexKey, double newRate, double newCapTotal, bool putOnHold)
    {
      try
      {
        bool result = mSapsManikinProxy.changeDrugAdministration(indexKey, newRate, newCapTotal, putOnHold);

        GC.KeepAlive(this);

        return result;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      // false here means an exception was reported, which the caller cannot tell apart from "not
      // changed".
      return false;
    }

    /// <summary>
    /// Returns the active infusions, or null after a reported exception.
    /// </summary>
    public virtual InfusionInfo[] getActiveInfusions()
    {
      try
      {
        var infoArray = mSapsManikinProxy.getActiveInfusions();

        GC.KeepAlive(this);

        return infoArray;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return null;
    }

    /// <summary>
    /// Returns the active nebulizers, or null after a reported exception.
    /// </summary>
    public virtual NebulizerInfo[] getActiveNebulizers()
    {
      try
      {
        var infoArray = mSapsManikinProxy.getActiveNebulizers();

        GC.KeepAlive(this);

        return infoArray;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return null;
    }

    /// <summary>
    /// Returns the active dermal items, or null after a reported exception.
    /// </summary>
    public virtual DermalInfo[] getActiveDermals()
    {
      try
      {
        var infoArray = mSapsManikinProxy.getActiveDermals();

        GC.KeepAlive(this);

        return infoArray;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return null;
    }

    /// <summary>
    /// Returns the server's XML text, or null after a reported exception.
    /// </summary>
    public virtual string getEventsViewAsXML()
    {
      try
      {
        string eventsAsXML = mSapsManikinProxy.getEventsViewAsXML();

        GC.KeepAlive(this);

        return eventsAsXML;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return null;
    }

    /// <summary>
    /// ElementId will be the id up to 'The last comment' if comment selected 
    /// </summary>
    /// <param name="elementId">Needed to find the correct log element</param>
    /// <param name="newXMLRepresentation"></param>
    public virtual void changeLogElement(int elementId, string newXMLRepresentation)
    {
      try
      {
        // Forwards the id and new XML unchanged; a failure is only reported.
        mSapsManikinProxy.changeLogElement(elementId, newXMLRepresentation);
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }
    }

    /// <summary>
    /// Forwards the comment with its arguments; a failure is only reported.
    /// </summary>
    public virtual void logComment(string comment, LogArgument[] arguments)
    {
      try
      {
        mSapsManikinProxy.logComment(comment, arguments);
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }
    }

    /// <summary>
    /// Forwards the feedback with its arguments; a failure is only reported.
    /// </summary>
    public virtual void logInstructorFeedback(string msg, LogArgument[] arguments)
    {
      try
      {
        mSapsManikinProxy.logInstructorFeedback(msg, arguments);
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }
    }

    /// <summary>
    /// Forwards the bookmark request; a failure is only reported.
    /// </summary>
    public virtual void registerSessionBookmark()
    {
      try
      {
        mSapsManikinProxy.registerSessionBookmark();
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }
    }

    /// <summary>
    /// Returns the server's list, or null after a reported exception.
    /// </summary>
    public virtual ProbableEvent[] getProbableEvents()
    {
      try
      {
        ProbableEvent[] probableEventsArray = mSapsManikinProxy.getProbableEvents();

        GC.KeepAlive(this);

        return probableEventsArray;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return null;
    }
    /// <summary>
    /// Returns the infos for the given ids, or null after a reported exception.
    /// </summary>
    public virtual EventInfo[] getEventInfos(string[] eventIds)
    {
      try
      {
        EventInfo[] eventInfos = mSapsManikinProxy.getEventInfos(eventIds);

        GC.KeepAlive(this);

        return eventInfos;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return null;
    }

    /// <summary>
    /// Returns every known info, or null after a reported exception.
    /// </summary>
    public virtual EventInfo[] getAllKnownEventInfos()
    {
      try
      {
        EventInfo[] eventInfos = mSapsManikinProxy.getAllKnownEventInfos();

        GC.KeepAlive(this);

        return eventInfos;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return null;
    }

    /// <summary>
    /// The event notifications and checks below forward their arguments unchanged and return
    /// nothing; a failure is only reported through ClientWarningManager.
    /// </summary>
    public virtual void eventOccurred(EventValue eventWithValue)
    {
      try
      {
        mSapsManikinProxy.eventOccurred(eventWithValue);
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }
    }

    /// <summary>
    /// Forwards the drug administration unchanged; a failure is only reported.
    /// </summary>
    public virtual void drugEventOccurred(UnifiedDrugAdministration drugAdmin)
    {
      try
      {
        mSapsManikinProxy.drugEventOccurred(drugAdmin);
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }
    }

    /// <summary>
    /// Forwards the composite id with its events unchanged; a failure is only reported.
    /// </summary>
    public virtual void compositeEventOccurred(string compositeEventId, EventValue[] eventsWithValues)
    {
      try
      {
        mSapsManikinProxy.compositeEventOccurred(compositeEventId, eventsWithValues);
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }
    }

    /// <summary>
    /// Forwards the key with the event unchanged; a failure is only reported.
    /// </summary>
    public virtual void eventChecked(uint key, EventValue eventWithValue)
    {
      try
      {
        mSapsManikinProxy.eventChecked(key, eventWithValue);
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }
    }

    /// <summary>
    /// Forwards the key with the drug administration unchanged; a failure is only reported.
    /// </summary>
    public virtual void drugEventChecked(uint key, UnifiedDrugAdministration drugAdmin)
    {
      try
      {
        mSapsManikinProxy.drugEventChecked(key, drugAdmin);
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }
    }

    /// <summary>
    /// Forwards the key, composite id and events unchanged; a failure is only reported.
    /// </summary>
    public virtual void compositeEventChecked(uint key, string compositeEventId, EventValue[] eventsWithValues)
    {
      try
      {
        mSapsManikinProxy.compositeEventChecked(key, compositeEventId, eventsWithValues);
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }
    }

    /// <summary>
    /// Takes EventKeyAndValues entries rather than plain values and forwards them unchanged; a
    /// failure is only reported.
    /// </summary>
    public virtual void compositeEventsChecked(uint key, string compositeEventId, EventKeyAndValues[] eventsWithValues)
    {
      try
      {
        mSapsManikinProxy.compositeEventsChecked(key, compositeEventId, eventsWithValues);
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }
    }

    /// <summary>
    /// Returns the server's elapsed time, or -1 after a reported exception.
    /// </summary>
    public virtual int getElapsedScenarioTime()
    {
      try
      {
        int elapsedTime = mSapsManikinProxy.getElapsedScenarioTime();

        GC.KeepAlive(this);

        return elapsedTime;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return -1;
    }

    /// <summary>
    /// Returns the presets, or null after a reported exception.
    /// </summary>
    public virtual List<string> getAuscultationPresets(string presetParamId)
    {
      try
      {
        List<string> presets = mSapsManikinProxy.getAuscultationPresets(presetParamId);

        GC.KeepAlive(this);

        return presets;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return null;
    }

    /// <summary>
    /// Returns the trend length, or -1 after a reported exception.
    /// </summary>
    public virtual int getTrendLength(int trendID)
    {
      try
      {
        int length = mSapsManikinProxy.getTrendLength(trendID);

        GC.KeepAlive(this);

        return length;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return -1;
    }

    /// <summary>
    /// Returns the played length, or -1 after a reported exception.
    /// </summary>
    public virtual int getTrendPlayedLength(int trendID)
    {
      try
      {
        int length = mSapsManikinProxy.getTrendPlayedLength(trendID);

        GC.KeepAlive(this);

        return length;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return -1;
    }

    /// <summary>
    /// false also covers a reported exception.
    /// </summary>
    public virtual bool isTrendRunning(int trendID)
    {
      try
      {
        bool result = mSapsManikinProxy.isTrendRunning(trendID);

        GC.KeepAlive(this);

        return result;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return false;
    }

    /// <summary>
    /// Forwards the handler name; a failure is only reported.
    /// </summary>
    public virtual void startHandler(string handlerName)
    {
      try
      {
        mSapsManikinProxy.startHandler(handlerName);
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }
    }

    /// <summary>
    /// Forwards the handler id; a failure is only reported.
    /// </summary>
    public virtual void stopHandler(int handlerId)
    {
      try
      {
        mSapsManikinProxy.stopHandler(handlerId);
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }
    }

    /// <summary>
    /// The trend controls here and below forward the trend id and return nothing; a failure shows
    /// only in the ClientWarningManager report.
    /// </summary>
    public virtual void startTrend(int trendID)
    {
      try
      {
        mSapsManikinProxy.startTrend(trendID);
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }
    }

    /// <summary>
    /// Forwards the trend id; a failure is only reported.
    /// </summary>
    public virtual void stopTrend(int trendID)
    {
      try
      {
        mSapsManikinProxy.stopTrend(trendID);
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }
    }

    /// <summary>
    /// Forwards the trend id; a failure is only reported.
    /// </summary>
    public virtual void restartTrend(int trendID)
    {
      try
      {
        mSapsManikinProxy.restartTrend(trendID);
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }
    }

    /// <summary>
    /// Forwards the trend id; a failure is only reported.
    /// </summary>
    public virtual void pauseTrend(int trendID)
    {
      try
      {
        mSapsManikinProxy.pauseTrend(trendID);
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }
    }

    /// <summary>
    /// Forwards the trend id; a failure is only reported.
    /// </summary>
    public virtual void resumeTrend(int trendID)
    {
      try
      {
        mSapsManikinProxy.resumeTrend(trendID);
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }
    }

    /// <summary>
    /// Applies to all trends; a failure is only reported.
    /// </summary>
    public virtual void pauseAllTrends()
    {
      try
      {
        mSapsManikinProxy.pauseAllTrends();
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }
    }

    /// <summary>
    /// Applies to all trends; a failure is only reported.
    /// </summary>
    public virtual void resumeAllTrends()
    {
      try
      {
        mSapsManikinProxy.resumeAllTrends();
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }
    }

    /// <summary>
    /// Returns the id the server assigns to the new trend, or -1 after a reported exception.
    /// </summary>
    public virtual int addTrendFromClient(string trendNameFullPath)
    {
      try
      {
        int newId = mSapsManikinProxy.addTrendFromClient(trendNameFullPath);

        GC.KeepAlive(this);

        return newId;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return -1;
    }

    /// <summary>
    /// Reads the field once into a local. It returns EXECUTION_NORMAL both when no proxy exists and
    /// after a reported exception.
    /// </summary>
    public virtual NetRpcLib.Wcf.ExecutionMode getExecutionMode()
    {
      try
      {
        SapsManikinProxy lProxy = mSapsManikinProxy;

        if (null == lProxy)
        {
          return NetRpcLib.Wcf.ExecutionMode.EXECUTION_NORMAL;
        }

        NetRpcLib.Wcf.ExecutionMode retval = lProxy.getExecutionMode();

        GC.KeepAlive(this);

        return retval;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return NetRpcLib.Wcf.ExecutionMode.EXECUTION_NORMAL;
    }

    /// <summary>
    /// Returns the server's answer, or false after a reported exception.
    /// </summary>
    public virtual bool isBleedingSession()
    {
      try
      {
        bool bleeding = mSapsManikinProxy.isBleedingSession();

        GC.KeepAlive(this);

        return bleeding;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return false;
    }

    /// <summary>
    /// Returns the report lines for the type, or null after a reported exception.
    /// </summary>
    public virtual string[] getLabReport(string reportType)
    {
      try
      {
        string[] report = mSapsManikinProxy.getLabReport(reportType);

        GC.KeepAlive(this);

        return report;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return null;
    }

    /// <summary>
    /// Returns the server's answer, or false after a reported exception.
    /// </summary>
    public virtual bool removeUnprocessedLabReport(string reportId)
    {
      try
      {
        bool isRemoved = mSapsManikinProxy.removeUnprocessedLabReport(reportId);

        GC.KeepAlive(this);

        return isRemoved;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return false;
    }

    /// <summary>
    /// Returns the summary strings, or null after a reported exception.
    /// </summary>
    public virtual string[] getSavedSessionSummaryInfo()
    {
      try
      {
        string[] info = mSapsManikinProxy.getSavedSessionSummaryInfo();

        GC.KeepAlive(this);

        return info;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return null;
    }

    /// <summary>
    /// Returns the running trends, or null after a reported exception.
    /// </summary>
    public virtual NamedId[] getRunningTrends()
    {
      try
      {
        NamedId[] trends = mSapsManikinProxy.getRunningTrends();

        GC.KeepAlive(this);

        return trends;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return null;
    }

    /// <summary>
    /// Returns the running handlers, or null after a reported exception.
    /// </summary>
    public virtual NamedId[] getRunningHandlers()
    {
      try
      {
        NamedId[] handlers = mSapsManikinProxy.getRunningHandlers();

        GC.KeepAlive(this);

        return handlers;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return null;
    }

    /// <summary>
    /// Returns the layout names, or null after a reported exception.
    /// </summary>
    public virtual string[] getMonitorLayoutNames()
    {
      try
      {
        string[] names = mSapsManikinProxy.getMonitorLayoutNames();

        GC.KeepAlive(this);

        return names;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return null;
    }

    /// <summary>
    /// Forwards the layout name; a failure is only reported.
    /// </summary>
    public virtual void setMonitorLayout(string layoutName)
    {
      try
      {
        mSapsManikinProxy.setMonitorLayout(layoutName);
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);
    }

    /// <summary>
    /// The path, recursion flag and filter are applied by the server. Returns the file names, or
    /// null after a reported exception.
    /// </summary>
    public virtual string[] getFilesInDirectory(string path, bool recursive, string filter)
    {
      try
      {
        string[] files = mSapsManikinProxy.getFilesInDirectory(path, recursive, filter);

        GC.KeepAlive(this);

        return files;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return null;
    }

    /// <summary>
    /// Forwards the client info; a failure is only reported.
    /// </summary>
    public virtual void registerClientInfo(ClientInfo clientInfo)
    {
      try
      {
        mSapsManikinProxy.registerClientInfo(clientInfo);
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);
    }

    /// <summary>
    /// Forwards the client id; a failure is only reported.
    /// </summary>
    public virtual void removeClient(string clientId)
    {
      try
      {
        mSapsManikinProxy.removeClient(clientId);
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);
    }

    /// <summary>
    /// Returns the registered infos, or null after a reported exception.
    /// </summary>
    public virtual ClientInfo[] getRegisteredClientInfos()
    {
      try
      {
        ClientInfo[] clientInfos = mSapsManikinProxy.getRegisteredClientInfos();

        GC.KeepAlive(this);

        return clientInfos;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return null;
    }

    /// <summary>
    /// Returns the packets read, or null after a reported exception.
    /// </summary>
    public virtual BaseboardPacket[] BaseboardRead()
    {
      try
      {
        BaseboardPacket[] packets = mSapsManikinProxy.BaseboardRead();

        GC.KeepAlive(this);

        return packets;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return null;
    }

    /// <summary>
    /// classId, msgId and data are forwarded unchanged, with no length check made here.
    /// </summary>
    public virtual void BaseboardWrite(byte classId, byte msgId, byte[] data)
    {
      try
      {
        mSapsManikinProxy.BaseboardWrite(classId, msgId, data);
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);
    }

    /// <summary>
    /// Takes the same arguments as BaseboardWrite but calls the proxy's simulate method; a failure
    /// is only reported.
    /// </summary>
    public virtual void BaseboardSimulatePackage(byte classId, byte msgId, byte[] data)
    {
      try
      {
        mSapsManikinProxy.BaseboardSimulatePackage(classId, msgId, data);
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);
    }

    /// <summary>
    /// Forwards the state value with its enable flag; a failure is only reported.
    /// </summary>
    public virtual void BaseboardSetState(uint state, bool enable)
    {
      try
      {
        mSapsManikinProxy.BaseboardSetState(state, enable);
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);
    }

    /// <summary>
    /// 0 after a reported exception cannot be told apart from a real state of 0.
    /// </summary>
    public virtual uint BaseboardGetState()
    {
      try
      {
        uint state = mSapsManikinProxy.BaseboardGetState();

        GC.KeepAlive(this);

        return state;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return 0;
    }

    /// <summary>
    /// The timeout value is forwarded unchanged; a failure is only reported.
    /// </summary>
    public virtual void BaseboardSetReadTimeout(int timeout)
    {
      try
      {
        mSapsManikinProxy.BaseboardSetReadTimeout(timeout);
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);
    }

    #region Buffered data processing

    /// <summary>
    /// Lets the facade process the buffered data of every active job and always returns 0. The list
    /// is copied first, so changes to mJobNameList made during the loop do not break the
    /// enumeration.
    /// </summary>
    public int processBufferedData()
    {
      try
      {
        List<string> lListHelper = new List<string>();

        lListHelper.AddRange(mJobNameList);

        foreach (string lhelpString in lListHelper)
        {
          mClientFacade.ProcessBufferedData(lhelpString);
        }
      }
      catch (InvalidOperationException eo)
      {
        // An InvalidOperationException goes only to the local log, with its message and stack
        // trace; any other exception is reported.
        ClientWarningManager.get().addDataToLocalLog("ProcessBufferData: Failed with InvalidOperationException: " + eo.Message);
        ClientWarningManager.get().addDataToLocalLog("ProcessBufferData: Stack trace: " + eo.StackTrace);
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }
      GC.KeepAlive(this);
      return 0;
    }

    /// <summary>
    /// Event-handler form that first pulls pending updates from the server and delivers them to
    /// their jobs, then runs the parameterless processBufferedData so buffered data is handled even
    /// when nothing new arrived.
    /// </summary>
    public void processBufferedData(object sender, EventArgs eventData)
    {
      DataTransmitJob lJob;
      DataPacket lDataPacket;

      CompressedDataPacket[] lCompressedDataPacketOnLoan;


      SapsManikinProxy lProxy = mSapsManikinProxy;

      // Pulling happens only when the proxy exists, has no callback channel (CanCallback false)
      // and is connected; otherwise only the buffered processing below runs.
      if (lProxy != null && !lProxy.CanCallback && mSapsManikinProxy.IsConnected)
      {
        lCompressedDataPacketOnLoan = mSapsManikinProxy.GetCompressedParameterListUpdates();  // returns null if no data (not true for DATA?)

        if (null != lCompressedDataPacketOnLoan)
        {
          for (int i = 0; i < lCompressedDataPacketOnLoan.Length; i++)
          {
            // Only the job lookup and delivery below are inside the per-packet try; unpacking a
            // packet is not.
            lDataPacket = lCompressedDataPacketOnLoan[i].GetDataPacket(true);

            // The job name carried in the packet selects the facade job, and packets for an
            // unknown job are dropped without a report.
            string lJobName = lDataPacket.mJobData.mName;

            try
            {
              lJob = mClientFacade.GetJob(lJobName);

              if (null != lJob)
              {
                lJob.Receive(lDataPacket);   // in the end a datapacketdelegate is called (found in subscriptionkeep class)
              }
            }
            catch (Exception eXcp)
            {
              ClientWarningManager.get().reportException(eXcp);
            }
          }
        }

      }

      processBufferedData(); // Do this BEFORE return even if no data. Old data may pending...

      return;
    }

    /// <summary>
    /// Performs the same pull and delivery as processBufferedData(object, EventArgs) but leaves out
    /// the buffered processing step. This lets a caller run the two phases at different times.
    /// </summary>
    public void preProcessBufferedData(object sender, EventArgs eventData)
    {
      DataTransmitJob lJob;
      DataPacket lDataPacket;

      CompressedDataPacket[] lCompressedDataPacketOnLoan;


      SapsManikinProxy lProxy = mSapsManikinProxy;

      if (lProxy != null && !lProxy.CanCallback && mSapsManikinProxy.IsConnected)
      {
        lCompressedDataPacketOnLoan = mSapsManikinProxy.GetCompressedParameterListUpdates();  // returns null if no data (not true for DATA?)

        if (null != lCompressedDataPacketOnLoan)
        {
          for (int i = 0; i < lCompressedDataPacketOnLoan.Length; i++)
          {
            lDataPacket = lCompressedDataPacketOnLoan[i].GetDataPacket(true);

            string lJobName = lDataPacket.mJobData.mName;

            try
            {
              lJob = mClientFacade.GetJob(lJobName);

              if (null != lJob)
              {
                lJob.Receive(lDataPacket);   // in the end a datapacketdelegate is called (found in subscriptionkeep class)
              }
            }
            catch (Exception eXcp)
            {
              ClientWarningManager.get().reportException(eXcp);
            }
          }
        }

      }
      GC.KeepAlive(this);
      return;
    }


    #endregion

    /// <summary>
    /// Registers on the current proxy only when both the proxy and the delegate exist; otherwise
    /// the call is ignored. startClient creates a new proxy, so a registration made before it is
    /// not on the new proxy.
    /// </summary>
    public void SetOnReconnectCallback(SapsManikinProxy.OnReconnectDelegate onReconnect)
    {
      if (mSapsManikinProxy != null && onReconnect != null)
      {
        mSapsManikinProxy.SetOnReconnectCallback(onReconnect);
      }

      GC.KeepAlive(this);
    }

    /// <summary>
    /// Follows the same rule as SetOnReconnectCallback: the delegate is registered only on an
    /// existing proxy and ignored otherwise.
    /// </summary>
    public void SetOnShutDownCallback(SapsManikinProxy.OnShutDownDelegate onShutDown)
    {
      if (mSapsManikinProxy != null && onShutDown != null)
      {
        mSapsManikinProxy.SetOnShutDownCallback(onShutDown);
      }

      GC.KeepAlive(this);
    }

    /// <summary>
    /// Both branches end in GC.KeepAlive, so a missing proxy or delegate drops the registration
    /// without any report.
    /// </summary>
    public void SetModifyWindowPropertiesCallback(SapsManikinProxy.ModifyWindowPropertiesDelegate modifyWindowProperties)
    {
      if (null != mSapsManikinProxy && null != modifyWindowProperties)
      {
        mSapsManikinProxy.SetModifyWindowPropertiesCallback(modifyWindowProperties);
        GC.KeepAlive(this);
      }
      else
      {
        GC.KeepAlive(this);
      }
    }

    /// <summary>
    /// Follows the same conditions as SetModifyWindowPropertiesCallback.
    /// </summary>
    public void SetModifyWindowLayoutCallback(SapsManikinProxy.ModifyWindowLayoutDelegate modifyWindowLayout)
    {
      if (null != mSapsManikinProxy && null != modifyWindowLayout)
      {
        mSapsManikinProxy.SetModifyWindowLayoutCallback(modifyWindowLayout);
        GC.KeepAlive(this);
      }
      else
      {
        GC.KeepAlive(this);
      }
    }


    //  ############################# AVS2 Server Functions #################################

    /// <summary>
    /// Gets the server time.
    /// </summary>
    /// <returns>The server time, or null on failure</returns>
    public virtual string GetServerTime()
    {
      try
      {
        string aTime = mSapsManikinProxy.GetServerTime();

        GC.KeepAlive(this);

        return aTime;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      // A missing proxy also ends here, through the caught exception.
      return null;
    }

    /// <summary>
    /// Gets the alive data of the server, e.g. to know which server and version is running.
    /// </summary>
    /// <returns>The alive data</returns>
    public virtual AliveData GetServerAliveData()
    {
      // Reads the alive data fresh from the proxy; unlike getServerHostName, it neither reads nor
      // updates mServerAliveData.
      try
      {
        AliveData aAliveData = mSapsManikinProxy.GetServerAliveData();

        GC.KeepAlive(this);

        return aAliveData;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return null;
    }

    /// <summary>
    /// Returns the variable names, or null after a reported exception.
    /// </summary>
    public virtual string[] GetUserDefinedVariables()
    {
      try
      {
        var variables = mSapsManikinProxy.GetUserDefinedVariables();

        GC.KeepAlive(this);

        return variables;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return null;
    }

    /// <summary>
    /// Returns the choices for the named variable, or null after a reported exception.
    /// </summary>
    public virtual string[] GetUserDefinedVariableChoices(string name)
    {
      try
      {
        var variableChoices = mSapsManikinProxy.GetUserDefinedVariableChoices(name);

        GC.KeepAlive(this);

        return variableChoices;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return null;
    }

    /// <summary>
    /// Returns the value, or null after a reported exception.
    /// </summary>
    public virtual string GetUserDefinedVariableValue(string name)
    {
      try
      {
        var variableValue = mSapsManikinProxy.GetUserDefinedVariableValue(name);

        GC.KeepAlive(this);

        return variableValue;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return null;
    }

    /// <summary>
    /// Returns the server's result, or 0 after a reported exception, so 0 alone does not prove
    /// success.
    /// </summary>
    public virtual int SetUserDefinedVariableValue(string name, string value)
    {
      try
      {
        var retVal = mSapsManikinProxy.SetUserDefinedVariableValue(name, value);

        GC.KeepAlive(this);

        return retVal;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return 0;
    }

    /// <summary>
    /// Passes the target value, the duration in seconds and the shape code unchanged. Returns 0
    /// after a reported exception.
    /// </summary>
    public virtual int SetUserDefinedVariableValueTrend(string name, double value, int seconds, int trendshape)
    {
      try
      {
        var retVal = mSapsManikinProxy.SetUserDefinedVariableValueTrend(name, value, seconds, trendshape);

        GC.KeepAlive(this);

        return retVal;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return 0;
    }


    /// <summary>
    /// Returns the server's result, or 0 after a reported exception.
    /// </summary>
    public virtual int SetUserDefinedVariableSubscription(string name, bool subscribe)
    {
      try
      {
        var retVal = mSapsManikinProxy.SetUserDefinedVariableSubscription(name, subscribe);

        GC.KeepAlive(this);

        return retVal;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return 0;
    }

    /// <summary>
    /// Returns the states, or null after a reported exception.
    /// </summary>
    public virtual StateInfo[] GetAvailableStates()
    {
      try
      {
        var states = mSapsManikinProxy.GetAvailableStates();

        GC.KeepAlive(this);

        return states;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return null;
    }

    /// <summary>
    /// Forwards the state id, duration and curve name unchanged; a failure is only reported.
    /// </summary>
    public virtual void SetActiveState(int stateId, int durationSeconds, string trendCurveEnumName)
    {
      try
      {
        mSapsManikinProxy.SetActiveState(stateId, durationSeconds, trendCurveEnumName);
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }
    }

    /// <summary>
    /// Forwards the id and target index unchanged; a failure is only reported.
    /// </summary>
    public virtual void MoveState(int stateIdToMove, int toIndex)
    {
      try
      {
        mSapsManikinProxy.MoveState(stateIdToMove, toIndex);
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }
    }

    /// <summary>
    /// Forwards the state id, shock count and threshold unchanged; a failure is only reported.
    /// </summary>
    public virtual void SetWaitingForShocksState(int stateId, int nrShocksNeeded, int shockThreshold)
    {
      try
      {
        mSapsManikinProxy.SetWaitingForShocksState(stateId, nrShocksNeeded, shockThreshold);
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }
    }

    /// <summary>
    /// Returns the state's responses, or null after a reported exception.
    /// </summary>
    public virtual ExtendedStateInfo GetResponsesInState(int stateId)
    {
      try
      {
        var responses = mSapsManikinProxy.GetResponsesInState(stateId);

        GC.KeepAlive(this);

        return responses;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return null;
    }

    /// <summary>
    /// Returns the new state's id, or -1 after a reported exception.
    /// </summary>
    public virtual int CreateState(string newName, string language)
    {
      try
      {
        var newStateId = mSapsManikinProxy.CreateState(newName, language);

        GC.KeepAlive(this);

        return newStateId;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return -1;
    }

    /// <summary>
    /// Forwards the state id; a failure is only reported.
    /// </summary>
    public virtual void DeleteState(int stateId)
    {
      try
      {
        mSapsManikinProxy.DeleteState(stateId);
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }
      GC.KeepAlive(this);
    }

    /// <summary>
    /// Returns the file name from the server, or null after a reported exception.
    /// </summary>
    public virtual string CreateScenarioFileFromCurrentStates()
    {
      try
      {
        var stateFileName = mSapsManikinProxy.CreateScenarioFileFromCurrentStates();

        GC.KeepAlive(this);

        return stateFileName;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return null;
    }

    /// <summary>
    /// Forwards the new info with its language; a failure is only reported.
    /// </summary>
    public virtual void UpdateState(ExtendedStateInfo newStateInfo, string language)
    {
      try
      {
        mSapsManikinProxy.UpdateState(newStateInfo, language);
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);
    }

    /// <summary>
    /// Reads the field once into a local and returns false when no proxy exists or after a reported
    /// exception.
    /// </summary>
    public virtual bool IsConnected()
    {
      try
      {
        SapsManikinProxy lProxy = mSapsManikinProxy;

        if (null == lProxy) return false;

        bool res = lProxy.IsConnected;

        GC.KeepAlive(this);

        return res;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return false;
    }

    /// <summary>
    /// Passes the listen flag and returns the discovered services, or null after a reported
    /// exception.
    /// </summary>
    public virtual MDNSServiceItemBase[] UpdateMDNSDiscovery(bool listenToMDNS)
    {
      try
      {
        var list = mSapsManikinProxy.UpdateMDNSDiscovery(listenToMDNS);

        GC.KeepAlive(this);

        return list;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);

      return null;
    }

    /// <summary>
    /// Lets the proxy choose from the candidate list. Returns null after a reported exception.
    /// </summary>
    public virtual string GetBestIP(string[] list)
    {
      try
      {
        var ipAddress = mSapsManikinProxy.GetBestIP(list);

        GC.KeepAlive(this);

        return ipAddress;
      }
      catch (Exception eX)
      {
        ClientWarningManager.get().reportException(eX);
      }

      GC.KeepAlive(this);

      return null;
    }

    /// <summary>
    /// Returns the server's answer, or false after a reported exception.
    /// </summary>
    public virtual bool SetDebriefingSystem(string address, bool isAVS2Server)
    {
      try
      {
        var result = mSapsManikinProxy.SetDebriefingSystem(address, isAVS2Server);

        GC.KeepAlive(this);

        return result;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }
      return false;
    }

    /// <summary>
    /// Returns the debrief state, or null after a reported exception.
    /// </summary>
    public virtual DebriefState SetDebriefingSystemVer2(string address, bool isAVS2Server)
    {
      try
      {
        var result = mSapsManikinProxy.SetDebriefingSystemVer2(address, isAVS2Server);

        GC.KeepAlive(this);

        return result;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }
      return null;
    }

    /// <summary>
    /// Returns the server's answer, or false after a reported exception.
    /// </summary>
    public virtual bool ReleaseDebriefingSystem(string address)
    {
      try
      {
        var result = mSapsManikinProxy.ReleaseDebriefingSystem(address);

        GC.KeepAlive(this);

        return result;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      return false;
    }


    /// <summary>
    /// Forwards the six device strings unchanged; a failure is only reported.
    /// </summary>
    public virtual void ReportInstructorDevice(string sessionId, string hostName, string manufacturer,
                                               string model, string serialNr, string uuid)
    {
      try
      {
        mSapsManikinProxy.ReportInstructorDevice(sessionId, hostName, manufacturer, model, serialNr, uuid);
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      GC.KeepAlive(this);
    }


    /// <summary>
    /// Returns the feature names, or null after a reported exception.
    /// </summary>
    public virtual string[] GetSupportedHWFeatures()
    {
      try
      {
        string[] result = mSapsManikinProxy.GetSupportedHWFeatures();

        GC.KeepAlive(this);

        return result;
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }

      return null;
    }


    /// <summary>
    /// Each of the five SetWindowPropertyEnum values is forwarded unchanged with the client and
    /// window ids; a failure is only reported.
    /// </summary>
    public virtual void ModifyWindowProperties(string aClientId, string aWindowId,
                                                NetRpcLib.Wcf.SetWindowPropertyEnum aVisible,
                                                NetRpcLib.Wcf.SetWindowPropertyEnum aFloating,
                                                NetRpcLib.Wcf.SetWindowPropertyEnum aActive,
                                                NetRpcLib.Wcf.SetWindowPropertyEnum aEnabled,
                                                NetRpcLib.Wcf.SetWindowPropertyEnum aSelected)
    {
      try
      {
        mSapsManikinProxy.ModifyWindowProperties(aClientId, aWindowId, aVisible, aFloating,
                                                aActive, aEnabled, aSelected);
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }
    }

    /// <summary>
    /// Forwards the client id and layout file name; a failure is only reported.
    /// </summary>
    public virtual void ModifyWindowLayout(string aClientId, string aWindowLayoutXmlFile)
    {
      try
      {
        mSapsManikinProxy.ModifyWindowLayout(aClientId, aWindowLayoutXmlFile);
      }
      catch (Exception eXcp)
      {
        ClientWarningManager.get().reportException(eXcp);
      }
    }


    /// <summary>
    /// Forces all data to be collected on server next time when called in startScenario or startPatient
    /// </summary>
    public virtual void clearProfileCaches()
    {
      // There is no try here, so exceptions from the proxy, or from a missing proxy, reach the
      // caller.
      mSapsManikinProxy.clearProfileCaches();

      GC.KeepAlive(this);
    }

    /// <summary>
    /// Create a job name from a name and a data formatter
    /// </summary>
    /// <param name="aParameterListName">The parameter list name to use</param>
    /// <param name="aFormatter">The formatter to use</param>
    /// <returns>A string with the joined name</returns>
    private string makeJobName(string aParameterListName, Enum aFormatter)
    {
      // A null list name returns null, which addSubscription turns into -1 and subscriptionExists
      // into false.
      if (null == aParameterListName)
      {
        GC.KeepAlive(this);
        return null;
      }
      // The enum is converted with its ToString name. For example, "Vitals" with FormatterType.XML
      // gives "Vitals|XML".
      string lJobName = aParameterListName + "|" + aFormatter;

      GC.KeepAlive(this);
      return lJobName;
    }


    private string removeJobName(string jobName)
    {
      // Job names come from makeJobName, so they contain "|". The result is everything before the
      // first one; for example, "Vitals|XML" gives "Vitals".
      int lIndexForSplit = jobName.IndexOf("|");
      string retVal = jobName.Substring(0, lIndexForSplit);

      GC.KeepAlive(this);

      return retVal;
    }

    // #################################################
    #region IDispose pattern implementation
    // #################################################

    /// <summary>
    /// Dispose()
    /// </summary>
    /// <param name="disposing">true when called from Dispose()</param>
    protected virtual void Dispose(bool disposing)
    {
    }

    /// <summary>
    /// Releases unmanaged and - optionally - managed resources.
    /// Dispose()
    /// </summary>
    public void Dispose()
    {
      // Dispose(bool) has an empty body in this class, so disposing neither stops the client nor
      // clears the shared instance. stopClient must still be called on its own.
      Dispose(true);
      GC.SuppressFinalize(this);
      GC.KeepAlive(this);
    }
    #endregion
  }
}
