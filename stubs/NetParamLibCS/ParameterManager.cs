// Stand-in for the maker's NetParamLibCS ParameterManager: the client's parameters and parameter lists
// by name, and the saved lists that ParameterMaker subscribes at the next start.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

using NetDataLib;
using NetRpcLib;

namespace NetParamLibCS
{
  public class ParameterManager
  {
    private static ParameterManager sThis = null;
    private Dictionary<string, Parameter> mParameters = new Dictionary<string, Parameter>();
    private Dictionary<string, ParameterList> mParameterLists = new Dictionary<string, ParameterList>();

    public static ParameterManager sGet()
    {
      if (null == sThis)
      {
        sThis = new ParameterManager();
      }
      return sThis;
    }

    public void initializeParameters()
    {
      mParameters.Clear();
      mParameterLists.Clear();
    }

    public ParameterList GetParameterList(string aParameterListName)
    {
      ParameterList lList;
      if (!mParameterLists.TryGetValue(aParameterListName, out lList))
      {
        lList = new ParameterList { mName = aParameterListName };
        mParameterLists.Add(aParameterListName, lList);
      }
      return lList;
    }

    /// <summary>A list of parameters that the client itself holds.</summary>
    public int AddComponentParameterList(string aParameterListName)
    {
      GetParameterList(aParameterListName).mHostName = "Client";
      return 0;
    }

    /// <summary>Adds a client parameter to a list; null if the client has no such parameter.</summary>
    public VariantData[] AddParameterListParameter(string aParameterListName, string aParameterName, ParameterType aParameterType,
      ByteArrayIndexDelegate aByteArrayIndexDelegate)
    {
      Parameter lParameter = GetParameter(aParameterName, aParameterType);
      if (null == lParameter)
      {
        return null;
      }
      addToList(GetParameterList(aParameterListName), lParameter);
      return new VariantData[] { lParameter.VariantData };
    }

    /// <summary>The parameter that mirrors aVariantData in a list; values set on it go to the list's host.</summary>
    public Parameter AddParameterListParameter(string aParameterListName, VariantData aVariantData, SetParamCall aSetParamCall)
    {
      ParameterList lList = GetParameterList(aParameterListName);
      Parameter lParameter = GetParameter(aVariantData.mName, (ParameterType)aVariantData.mType);
      if (null == lParameter)
      {
        lParameter = new Parameter(aVariantData);
        AddParameter(lParameter);
      }
      else
      {
        lParameter.SetValue(aVariantData.mValue);
      }
      lParameter.mHostName = lList.mHostName;
      lParameter.mSetParamCall = aSetParamCall;
      addToList(lList, lParameter);
      return lParameter;
    }

    public Parameter CreateOrUpdateParameterListParameter(string aParameterListName, ParameterListEntry aEntry, SetParamCall aSetParamCall)
    {
      return AddParameterListParameter(aParameterListName, aEntry.mData, aSetParamCall);
    }

    public Parameter GetParameter(string aParameterName, ParameterType aParameterType)
    {
      Parameter lParameter;
      return mParameters.TryGetValue(makeKey(aParameterName, (int)aParameterType), out lParameter) ? lParameter : null;
    }

    public string GetParameterValue(string aParameterName, ParameterType aParameterType)
    {
      return GetParameter(aParameterName, aParameterType)?.paramValue;
    }

    /// <summary>0 when set, -1 when the client has no such parameter.</summary>
    public int SetParameterValue(string aParameterName, ParameterType aParameterType, string aParameterValue)
    {
      Parameter lParameter = GetParameter(aParameterName, aParameterType);
      if (null == lParameter)
      {
        return -1;
      }
      lParameter.SetValue(aParameterValue);
      return 0;
    }

    public void ResendParameterValue(string aParameterName, ParameterType aParameterType)
    {
      GetParameter(aParameterName, aParameterType)?.Resend();
    }

    /// <summary>Writes a csharpList_ file for each server list: one "name;type" line a parameter.</summary>
    public void SaveParameterLists()
    {
      string lExecutableName = Assembly.GetEntryAssembly().GetName().Name;
      string lBaseDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Zalrevel Medical", "LLEAP", "Optimization", lExecutableName);
      Directory.CreateDirectory(lBaseDirectory);

      foreach (ParameterList lList in mParameterLists.Values)
      {
        if ("Server" != lList.mHostName || 0 == lList.mParameters.Count)
        {
          continue;
        }
        List<string> lLines = lList.mParameters.ConvertAll(p => p.VariantData.mName + ";" + p.VariantData.mType);
        File.WriteAllLines(Path.Combine(lBaseDirectory, "csharpList_" + lList.mName), lLines);
      }
    }

    internal void AddParameter(Parameter aParameter)
    {
      mParameters[makeKey(aParameter.VariantData.mName, aParameter.VariantData.mType)] = aParameter;
    }

    private static void addToList(ParameterList aList, Parameter aParameter)
    {
      if (!aList.mParameters.Contains(aParameter))
      {
        aList.mParameters.Add(aParameter);
      }
    }

    private static string makeKey(string aParameterName, int aParameterType)
    {
      return aParameterName + "|" + aParameterType;
    }
  }
}
