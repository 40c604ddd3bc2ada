/*
 * Checks that the client manager routes parameter and subscription calls to a component registered
 * under a host name, and that routing stops once the component is removed. The nested Component
 * stands in for a caller's control. It keeps parameter values in a dictionary and records
 * subscribe and resend calls in order, so the test can compare them.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using NetClientLib;
using NetDataLib;
using NetRpcLib;
using Xunit;

namespace NetClientLib.Tests
{
  public class ComponentTests : ClientTest
  {
    /// <summary>A component as a caller hands it in: keeps its own parameters and lists.</summary>
    private class Component : IGenericUserControl
    {
      /// <summary>
      /// Values keyed by parameter name. The indexer throws for a name never set, so a test must
      /// seed every value it reads through this component.
      /// </summary>
      public Dictionary<string, string> mValues = new Dictionary<string, string>();
      public List<string> mCalls = new List<string>();

      public Control OriginalControl { get; set; }
      public DockStyle Dock { get; set; }
      public AnchorStyles Anchor { get; set; }
      public Size Size { get; set; }
      public string Name { get { return "Monitor"; } }
      public string DisplayName { get { return "Patient monitor"; } }
      public bool Undocked { get; set; }
      public bool Hidden { get; set; }
      public bool Paused { get; set; }
      public bool LinkboxDisconnected { get; set; }

      public int AddSubscription(string aParameterListName)
      {
        mCalls.Add("subscribe " + aParameterListName);
        // The fixed return value lets the test see that addSubscription reached this component,
        // which it checks as 7.
        return 7;
      }

      public VariantData[] AddLocalParameterToSubscription(string aParameterListName, string aParameterName, int aParameterType,
        ByteArrayIndexDelegate aByteArrayIndexDelegate)
      {
        return new[] { new VariantData { mName = aParameterName, mType = aParameterType, mValue = mValues[aParameterName] } };
      }

      public string GetParameterValue(string aParameterName, int aParameterType) { return mValues[aParameterName]; }

      public int SetParameterValue(string aParameterName, int aParameterType, string aParameterValue)
      {
        mValues[aParameterName] = aParameterValue;
        return 0;
      }

      public int ResendParameterValue(string aParameterName, int aParameterType)
      {
        mCalls.Add("resend " + aParameterName);
        return 0;
      }
    }

    [Fact]
    public void CallsAreRoutedToTheComponentAddedUnderTheHostName()
    {
      Start();
      Component lComponent = new Component();
      lComponent.mValues["Gain"] = "2";

      Assert.Equal(0, mClient.AddComponent("Monitor", lComponent));
      // A second add under the same name also returns 0. The later checks on lComponent's values
      // and call log show that the first component keeps handling the calls.
      Assert.Equal(0, mClient.AddComponent("Monitor", new Component()));
      Assert.True(mClient.IsComponentLoaded("Monitor"));
      Assert.Equal(new[] { "Monitor" }, mClient.GetComponentsNameList());

      // No component is registered as "Screen", so the manager answers -3.
      Assert.Equal(-3, mClient.addSubscription("Screen", "Display", null));
      Assert.Equal(7, mClient.addSubscription("Monitor", "Display", null));
      Assert.Equal("2", mClient.addLocalParameterToSubscription("Monitor", "Display", "Gain", 0, null)[0].mValue);
      Assert.Equal(0, mClient.setParameterValue("Monitor", "Gain", 0, "3"));
      // The synchronous setter adds a key the component did not have before; the check on
      // lComponent.mValues["Speed"] below confirms it reached the first component.
      Assert.Equal(0, mClient.setParameterValueSynchronous("Monitor", "Speed", 0, "25"));
      Assert.Equal("3", mClient.getParameterValue("Monitor", "Gain", 0));
      Assert.Equal("25", lComponent.mValues["Speed"]);
      mClient.resendParameterValue("Monitor", "Gain", 0);
      // Only subscribe and resend calls are logged, in call order. Reads and writes leave no
      // entry.
      Assert.Equal(new[] { "subscribe Display", "resend Gain" }, lComponent.mCalls);

      Assert.Equal(0, mClient.RemoveComponent("Monitor"));
      Assert.False(mClient.IsComponentLoaded("Monitor"));
      // After removal, subscribing answers -3, reads and local-parameter lookups give null, and
      // setParameterValue answers -2.
      Assert.Equal(-3, mClient.addSubscription("Monitor", "Other", null));
      Assert.Null(mClient.addLocalParameterToSubscription("Monitor", "Other", "Gain", 0, null));
      Assert.Equal(-2, mClient.setParameterValue("Monitor", "Gain", 0, "4"));
      Assert.Null(mClient.getParameterValue("Monitor", "Gain", 0));
    }
  }
}
