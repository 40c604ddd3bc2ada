// Stand-in for the maker's NetParamLibCS ParameterList and ParameterFactory.
using System.Collections.Generic;

using NetDataLib;

namespace NetParamLibCS
{
  public class ParameterList
  {
    public string mName;
    internal string mHostName = "Server";
    internal List<Parameter> mParameters = new List<Parameter>();

    /// <summary>A DataPacketDelegate: applies a packet's values to the list's parameters.</summary>
    public void DeserializeRawData(DataPacket aDataPacket)
    {
      foreach (VariantData lData in aDataPacket.GetData())
      {
        Parameter lParameter = mParameters.Find(p => p.VariantData.mName == lData.mName && p.VariantData.mType == lData.mType);
        lParameter?.SetValue(lData.mValue);
      }
    }
  }

  public class ParameterFactory
  {
    private static ParameterFactory sThis = null;

    public static ParameterFactory sGet()
    {
      if (null == sThis)
      {
        sThis = new ParameterFactory();
      }
      return sThis;
    }

    /// <summary>A new client parameter, kept by the ParameterManager; null if one of that name and type is there.</summary>
    public Parameter createParameter(string aParameterName, string aParameterDescr, ParameterType aParameterType,
      VariantType aVariantType, SetParamCall aSetParamCall)
    {
      ParameterManager lParameterManager = ParameterManager.sGet();
      if (null != lParameterManager.GetParameter(aParameterName, aParameterType))
      {
        return null;
      }
      Parameter lParameter = new Parameter(new VariantData { mName = aParameterName, mType = (int)aParameterType, mVariantType = (int)aVariantType });
      lParameter.mDescription = aParameterDescr;
      lParameter.mHostName = "Client";
      lParameter.mSetParamCall = aSetParamCall;
      lParameterManager.AddParameter(lParameter);
      return lParameter;
    }
  }
}
