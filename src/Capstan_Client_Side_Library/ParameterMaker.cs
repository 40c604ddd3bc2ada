/*
 * Builds Parameter objects for the client and binds them to Windows Forms controls through one
 * shared instance. Local parameters come from ParameterFactory, get a default value, and have
 * Enabled and Show set by reflection. Mirror parameters are subscribed through NetClientManager on
 * the "Client" or "Server" host, then registered with ParameterManager with
 * NetClientManager.setParameterValue as their write callback. Before the first mirror parameter
 * for each server RPC URI object, saved parameter list files in a per-executable folder under the
 * common application data directory are read and subscribed. Parameters created with a control and
 * a property name are data-bound to that property through paramValue.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms.Design;
using System.Windows.Forms;

using NetRpcLib;
using NetParamLibCS;

using NetDataLib;
using NetCommonLib;

namespace NetClientLib
{
	public partial class ParameterMaker : IDisposable
	{
		#region Constructors and Destructors

		/// <summary>
		/// Private, so instances are obtained only through sGet.
		/// </summary>
		private ParameterMaker()
		{

		}

		#endregion

		#region Singleton related code

		/// <summary>
		/// Creates the instance on the first call and returns that same instance on every later
		/// call.
		/// </summary>
		public static ParameterMaker sGet()
		{ 
			if( null == sThis )
			{
				sThis = new ParameterMaker();
			}
			return sThis; 
		}

		#endregion

		#region Public interface
		
		/// <summary>
		/// Returns null and reports an error when the factory gives no parameter. Otherwise it
		/// applies the default only if one is given, switches Enabled and Show on, and attempts the
		/// control binding. Because the binding's return code is discarded, a null control or
		/// property name leaves the parameter unbound without any report.
		/// </summary>
		public Parameter createLocalParameter(string aParameterName, string aParameterDescr, ParameterType aParameterType,
			VariantType aVariantType, string aDefaultSerializedValue, Control aControl, string aPropertyName)
		{
			Parameter theParameter = ParameterFactory.sGet(). createParameter(aParameterName, aParameterDescr, aParameterType,
				aVariantType, null);
			if(null != theParameter)
			{
				if(null != aDefaultSerializedValue)
				{
					theParameter.SetValue(aDefaultSerializedValue);
				}

				PropertyInfo lEnabledPropertyInfo;
				PropertyInfo lShowPropertyInfo;

				// Properties are looked up by name on the runtime type, so parameter types without
				// Enabled or Show are skipped instead of failing.
				Type lParameterType = theParameter.GetType();
				lEnabledPropertyInfo = lParameterType.GetProperty("Enabled");
				if (null != lEnabledPropertyInfo)
				{
					lEnabledPropertyInfo.SetValue(theParameter, true, null);
				}

				lShowPropertyInfo = lParameterType.GetProperty("Show");
				if (null != lShowPropertyInfo)
				{
					lShowPropertyInfo.SetValue(theParameter, true, null);
				}

				bindControlToParameter(theParameter, aControl, aPropertyName);
			}
			else
			{
				ClientWarningManager.get().reportError("A local parameter could not be created: " + aParameterName);
			}

			return theParameter;
		} 

		/// <summary>
		/// Subscribes on the "Client" host, which goes through addLocalParameterToSubscription with
		/// no byte array index callback.
		/// </summary>
		public Parameter createClientMirrorParameter(string aParameterListName, string aParameterName, 
			ParameterType aParameterType, SendBehavior aSendBehavior, Control aControl, string aPropertyName)
		{
			return createMirrorParameter("Client", aParameterListName, aParameterName,
											aParameterType, aSendBehavior, aControl, aPropertyName);
		}

		/// <summary>
		/// With no control, the binding step returns -2 and nothing is bound.
		/// </summary>
		public Parameter createServerMirrorParameter(string aParameterListName, 
			string aParameterName, ParameterType aParameterType, SendBehavior aSendBehavior)
		{
			return createMirrorParameter("Server", aParameterListName, aParameterName,
											aParameterType, aSendBehavior,null, null);
		}
		
		public Parameter createServerMirrorParameter(string aParameterListName, string aParameterName, 
			ParameterType aParameterType, SendBehavior aSendBehavior, Control aControl, string aPropertyName)
		{
			return createMirrorParameter("Server", aParameterListName, aParameterName,
											aParameterType, aSendBehavior, aControl, aPropertyName);
		}

		/// <summary>
		/// Does nothing when ParameterManager has no parameter of this name and type. Otherwise the
		/// local trace flag is set before the request is forwarded with the type cast to int.
		/// </summary>
		public void traceParameter(string aParameterName, ParameterType aParameterType, bool traceOn)
		{
			Parameter theParameter;
			NetClientManager lNetClientManager = NetClientManager.sGet();
		
			theParameter = ParameterManager.sGet().GetParameter(aParameterName, aParameterType);
			if( null != theParameter)
			{
				theParameter.VariantData.mTraceOn = traceOn;
				lNetClientManager.traceParameter(aParameterName, (int)aParameterType, traceOn);
			}
		}

		public void SaveParameterLists()
		{
			ParameterManager.sGet().SaveParameterLists();
		}

		#endregion

		#region Support functions

		/// <summary>
		/// The checks run in the listed order, so a null parameter reports -1 even when the control
		/// is also null.
		/// </summary>
		private int bindControlToParameter( Parameter aParameter, Control aControl, string aPropertyName)
		{
			// 0 = OK
			// -1 = aParameter not valid
			// -2 = aControl not valid
			// -3 = aPropertyName not valid
			//
			if( null == (object)aParameter )
			{
				return -1;
			}
			if(null == aControl)
			{
				return -2;
			}
			if(null == aPropertyName)
			{
				return -3;
			}

			Type lParameterType = aParameter.GetType();
			PropertyInfo lParameterPropInfo;
			PropertyInfo lControlPropInfo;

			// the following code is for better integration with the flight deck user interface

			Type lControlType = aControl.GetType();
			// The control's Enabled copies the parameter's Enabled, or true when the parameter
			// type has none; a parameter with Enabled false therefore disables its control.
			lControlPropInfo = lControlType.GetProperty("Enabled");
			if( null != lControlPropInfo)
			{
				lParameterPropInfo = lParameterType.GetProperty("Enabled");
				if( null == lParameterPropInfo)
				{
					lControlPropInfo.SetValue(aControl, true, null);
				}
				else
				{
					lControlPropInfo.SetValue(aControl, 
						lParameterPropInfo.GetValue(aParameter, null), null);
				}
			}

			// Visible follows the parameter's Show property in the same way and also defaults to
			// true.
			lControlPropInfo = lControlType.GetProperty("Visible");
			if( null != lControlPropInfo)
			{
				lParameterPropInfo = lParameterType.GetProperty("Show");
				if( null == lParameterPropInfo)
				{
					lControlPropInfo.SetValue(aControl, true, null);
				}
				else
				{
					lControlPropInfo.SetValue(aControl, 
						lParameterPropInfo.GetValue(aParameter, null), null);
				}
			}

			// first, seek ranged parame
			lParameterPropInfo = lParameterType.GetProperty("MinRange");
			// MinRange and MaxRange go to Minimum and Maximum through Convert.ChangeType to the
			// control property's type, so a double 0.5 becomes decimal 0.5 on a control with a
			// decimal Minimum. A value that cannot be converted throws out of this method.
			if( null != lParameterPropInfo )
			{
				lControlPropInfo = lControlType.GetProperty("Minimum");
				if( null != lControlPropInfo )
				{
					lControlPropInfo.SetValue(aControl, Convert.ChangeType(
						lParameterPropInfo.GetValue(aParameter, null), lControlPropInfo.PropertyType), null);
				}
			}

			lParameterPropInfo = lParameterType.GetProperty("MaxRange");
			if( null != lParameterPropInfo )
			{
				lControlPropInfo = lControlType.GetProperty("Maximum");
				if( null != lControlPropInfo )
				{
					lControlPropInfo.SetValue(aControl, Convert.ChangeType(
						lParameterPropInfo.GetValue(aParameter, null), lControlPropInfo.PropertyType), null);
				}
			}

			// See if some other control is already bound to this property
			// If it is remove the old binding since one property can be bound
			// to only one control
			int lFoundIndex = -1;
			// The loop keeps the last match by DataSource reference, so only one earlier binding
			// to this parameter is removed even if several exist.
			for (int t=0; t<aControl.DataBindings.Count; ++t)
			{
				if (aControl.DataBindings[t].DataSource == aParameter)
				{
					lFoundIndex = t;
				}
			}
			if (lFoundIndex>-1)
			{
				aControl.DataBindings.RemoveAt(lFoundIndex);
			}
			// OnPropertyChanged writes control edits back to paramValue as soon as the bound
			// property changes, not only on validation.
			aControl.DataBindings.Add(aPropertyName, aParameter, "paramValue", 
				false, DataSourceUpdateMode.OnPropertyChanged);
			return 0;
		}

		private Parameter createMirrorParameter(string aHostName, string aParameterListName, string aParameterName,
			ParameterType aParameterType, SendBehavior aSendBehavior, Control aControl, string aPropertyName)
		{
			NetClientManager lNetClientManager = NetClientManager.sGet();

			// the saved lists are subscribed once for each start of the client, before its first mirror parameter
			if (lNetClientManager.IsConnected() && !ReferenceEquals(mDefaultSubscriptionsUri, lNetClientManager.getServerRpcUri()))
			{
				// ReferenceEquals compares Uri objects, so a new Uri instance for the same address
				// counts as a new server and runs the defaults again. While disconnected the
				// defaults are skipped.
				mDefaultSubscriptionsUri = lNetClientManager.getServerRpcUri();
				addDefaultSubscriptions();
			}

			ParameterList lParameterList = ParameterManager.sGet().GetParameterList(aParameterListName);
			// The list's DeserializeRawData becomes the data callback of the subscription; a
			// negative return is reported and yields null.
			int ret = lNetClientManager.addSubscription(aHostName, aParameterListName, lParameterList.DeserializeRawData);
			if (ret < 0)
			{
				ClientWarningManager.get().reportError("A parameter list could not be subscribed: " + aParameterListName + ", error code = " + ret);
				return null;
			}

			VariantData[] lVariantDataArray;
			// Only the exact host "Server" asks for a server parameter with a send behavior; any
			// other host takes the local path, which has no send behavior.
			if ("Server" == aHostName)
			{
				lVariantDataArray = lNetClientManager.addServerParameterToSubscription(aHostName, aParameterListName, aParameterName,
					(int)aParameterType, (int)aSendBehavior);
			}
			else
			{
				lVariantDataArray = lNetClientManager.addLocalParameterToSubscription(aHostName, aParameterListName, aParameterName,
					(int)aParameterType, null);
			}

			if (null == lVariantDataArray || 0 == lVariantDataArray.Length)
			{
				ClientWarningManager.get().reportError("A mirror parameter could not be created: " + aParameterName);
				return null;
			}

			// Only the first returned VariantData becomes the Parameter.
			Parameter theParameter = makeParameterFromDefinitions(lVariantDataArray[0], aParameterListName);
			bindControlToParameter(theParameter, aControl, aPropertyName);
			return theParameter;
		}

		/// <summary>
		/// Registers the parameter in the named list with writes routed to
		/// NetClientManager.setParameterValue; returns null for null data.
		/// </summary>
		private Parameter makeParameterFromDefinitions(VariantData aVariantData, string aParameterListName)
		{		
			if( null == aVariantData)
			{
				return null;
			}

			NetClientManager lNetClientManager = NetClientManager.sGet();
			return ParameterManager.sGet().AddParameterListParameter(aParameterListName, aVariantData,
				new SetParamCall(lNetClientManager.setParameterValue));
		}

		/// <summary>
		/// Creates or updates a list parameter from a server entry with the same write callback; an
		/// entry without data gives null.
		/// </summary>
		private Parameter CreateParameterFromServerEntry(ParameterListEntry aEntry, string aParameterListName)
		{		
			if( null == aEntry.mData)
			{
				return null;
			}

			NetClientManager lNetClientManager = NetClientManager.sGet();
			return ParameterManager.sGet().CreateOrUpdateParameterListParameter(aParameterListName,
				aEntry, new SetParamCall(lNetClientManager.setParameterValue));
		}

		/// <summary>
		/// Each csharpList_ file names one parameter list. A list not yet subscribed is subscribed
		/// on "Server" and its current entries are created or updated. The file's parameters are
		/// then subscribed as one batch. A negative subscription result or an empty reply stops all
		/// remaining files through break, and any exception is traced and swallowed.
		/// </summary>
		private void addDefaultSubscriptions()
		{
			try
			{
				NetClientManager lNetClientManager = NetClientManager.sGet();
				ParameterManager lParameterManager = ParameterManager.sGet();

				string lExecutableName = Assembly.GetEntryAssembly().GetName().Name;
				string baseDirectory = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Zalrevel Medical", "LLEAP", "Optimization", lExecutableName);
				// Without the folder there are no saved lists, so nothing is subscribed.
				if (!System.IO.Directory.Exists(baseDirectory))
					return;

				string[] listFiles = System.IO.Directory.GetFiles(baseDirectory, "csharpList_*");
				foreach (string str in listFiles)
				{
					// Adding 11 skips the length of "csharpList_", so a file named
					// csharpList_Vitals yields the list name "Vitals", and any extension stays in
					// the name.
					string paramName = str.Substring(str.LastIndexOf("csharpList_") + 11);
					ParameterList pList = lParameterManager.GetParameterList(paramName);

					if (!lNetClientManager.subscriptionExists(paramName)) // No reason to resubscribe itself
					{
						int ret = lNetClientManager.addSubscription("Server", paramName, pList.DeserializeRawData);
						if (ret < 0)
						{
							ClientWarningManager.get().reportTrace("ParameterMaker::addDefaultSubscriptions() - A parameter list could not be added, error code =  " + ret);
							break;
						}
						ParameterListEntry[] ParameterList = null;
						ParameterList = lNetClientManager.getParameterListEntries(paramName);
						if (ParameterList != null)
						{
							for (int i = 0; i < ParameterList.Length; i++)
								CreateParameterFromServerEntry(ParameterList[i], paramName);
						}
					}

					//
					// Read in the files to get information about what parameters to make and in which lists
					//
					List<ParamSubscribeInfo> lPSIList = new List<ParamSubscribeInfo>();
					System.IO.StreamReader sr = new System.IO.StreamReader(str);
					string streamData = sr.ReadLine();
					// Reading stops at end of file or at the first empty line, so lines after a
					// blank line are ignored.
					while (!string.IsNullOrEmpty(streamData))
					{
						ParamSubscribeInfo lPSI = new ParamSubscribeInfo();
						// The last character is the type and the one before it is dropped:
						// "Pulse:3" gives name "Pulse" and type 3, but "Pulse:12" gives name
						// "Pulse:" and type 2.
						lPSI.aParameterName = streamData.Substring(0, streamData.Length - 2);
						lPSI.aParameterType = int.Parse(streamData.Substring(streamData.Length - 1));
						lPSIList.Add(lPSI);
						streamData = sr.ReadLine();
					}
					sr.Close();

					ParamSubscribeInfo[] lPSIArray = new ParamSubscribeInfo[lPSIList.Count];
					for (int i = 0; i < lPSIList.Count; ++i)
					{
						lPSIArray[i] = lPSIList[i];
					}


					VariantData[] lVariantDataArray;
					// Every saved parameter is subscribed with the raw send behavior 4.
					lVariantDataArray = lNetClientManager.addServerParametersToSubscription(paramName, lPSIArray, 4);

					if (lVariantDataArray == null || lVariantDataArray.Length == 0)
					{
						ClientWarningManager.get().reportTrace("ParameterMaker::addDefaultSubscriptions() - call to server failed");
						break;
					}

					if (null != lVariantDataArray)
					{
						for (int i = 0; i < lVariantDataArray.Length; ++i)
						{
							makeParameterFromDefinitions(lVariantDataArray[i], paramName);
						}
					}
				}
			}
			catch (Exception e)
			{
				ClientWarningManager.get().reportTrace("ParameterMaker::addDefaultSubscriptions() - failed with exception  " + e.ToString());
			}
		}

		#endregion

		#region IDisposable Members

		protected virtual void Dispose(bool disposing)
		{
			if(disposing)
			{
			}
		}

		public void Dispose()
		{
			// Dispose leaves sThis in place, so sGet keeps returning this same instance
			// afterwards.
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		/// <summary>
		/// Shared instance handed out by sGet.
		/// </summary>
		static private ParameterMaker	sThis = null;
		/// <summary>
		/// Uri object for which the saved lists were last subscribed; it stays null until the first
		/// mirror request made while connected.
		/// </summary>
		private Uri mDefaultSubscriptionsUri = null;
	}

}
