// Stand-in for the maker's NetParamLibCS: the client's parameter model (Parameter, its enums and SetParamCall).
using System;

using NetDataLib;

namespace NetParamLibCS
{
  public enum ParameterType
  {
    Input,
    Output
  }

  public enum VariantType
  {
    String,
    Int,
    Double,
    Bool
  }

  public enum SendBehavior
  {
    OnChange
  }

  /// <summary>Sets a parameter's value on its host (NetClientManager.setParameterValue).</summary>
  public delegate int SetParamCall(string aHostName, string aParameterName, int aParameterType, string aParameterValue);

  /// <summary>A parameter that a WinForms control binds to through paramValue.</summary>
  public class Parameter
  {
    /// <summary>Raised when paramValue changes: the binding of a control listens to it.</summary>
    public event EventHandler paramValueChanged;

    public string mDescription;
    internal string mHostName;
    internal SetParamCall mSetParamCall;
    private VariantData mVariantData;

    public Parameter(VariantData aVariantData)
    {
      mVariantData = aVariantData;
    }

    public VariantData VariantData
    {
      get { return mVariantData; }
    }

    /// <summary>The value that a control shows; a value set here goes to the parameter's host.</summary>
    public string paramValue
    {
      get { return mVariantData.mValue; }
      set
      {
        if (value == mVariantData.mValue)
        {
          return;
        }
        SetValue(value);
        mSetParamCall?.Invoke(mHostName, mVariantData.mName, mVariantData.mType, value);
      }
    }

    /// <summary>Takes a value from the host and shows it in the bound control.</summary>
    public void SetValue(string aValue)
    {
      mVariantData.mValue = aValue;
      Resend();
    }

    internal void Resend()
    {
      paramValueChanged?.Invoke(this, EventArgs.Empty);
    }
  }
}
