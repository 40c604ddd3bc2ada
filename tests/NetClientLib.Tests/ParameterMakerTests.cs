/*
 * Tests the parameter maker in four ways. Local parameters are bound to a control property;
 * client-side parameters are read and written through the manager; mirror parameters follow server
 * or client values and write control edits back; and lists saved to disk are subscribed again at
 * the next start. Bound controls sit on one shared Form that newTextBox shows. Server-side changes
 * reach mirrors only after processBufferedData.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using NetClientLib;
using NetCommonLib;
using NetParamLibCS;
using Xunit;

namespace NetClientLib.Tests
{
  public class ParameterMakerTests : ClientTest
  {
    private readonly ParameterMaker mMaker = ParameterMaker.sGet();
    private readonly Form mForm = new Form();

    /// <summary>
    /// Adds a new TextBox to the shared form and shows the form on every call.
    /// </summary>
    private TextBox newTextBox()
    {
      TextBox lBox = new TextBox();
      mForm.Controls.Add(lBox);
      mForm.Show();
      return lBox;
    }

    [Fact]
    public void LocalParameterBoundToControl()
    {
      Start();
      TextBox lBox = newTextBox();
      // The initial "5" is written to the Text property at creation. Later, SetValue and edits of
      // Text keep the parameter and the box equal in both directions.
      Parameter lParameter = mMaker.createLocalParameter("Volume", "volume", ParameterType.Input, VariantType.Int, "5", lBox, "Text");
      Assert.Equal("5", lBox.Text);
      lParameter.SetValue("6");
      Assert.Equal("6", lBox.Text);
      lBox.Text = "7";
      Assert.Equal("7", lParameter.paramValue);

      // A second local parameter with an existing name comes back null, and a warning naming it is
      // logged.
      Assert.Null(mMaker.createLocalParameter("Volume", "again", ParameterType.Input, VariantType.Int, null, null, null));
      Assert.Contains("A local parameter could not be created: Volume", File.ReadAllText(ClientWarningManager.sLogFile));
    }

    [Fact]
    public void ClientParameterValues()
    {
      Start();
      mMaker.createLocalParameter("Mode", "mode", ParameterType.Output, VariantType.String, "auto", null, null);
      int lChanges = 0;
      ParameterManager.sGet().GetParameter("Mode", ParameterType.Output).paramValueChanged += (s, e) => ++lChanges;

      // Host "Client" reaches local parameters. Mode was created as Output and is addressed with
      // type 1 here; type 0 answers -1.
      Assert.Equal(0, mClient.setParameterValue("Client", "Mode", 1, "manual"));
      Assert.Equal("manual", mClient.getParameterValue("Client", "Mode", 1));
      Assert.Equal(0, mClient.setParameterValueSynchronous("Client", "Mode", 1, "off"));
      Assert.Equal("off", mClient.getParameterValue("Client", "Mode", 1));
      Assert.Equal(-1, mClient.setParameterValue("Client", "Mode", 0, "x"));
      mClient.resendParameterValue("Client", "Mode", 1);
      // Two sets and one resend each raise paramValueChanged, giving 3.
      Assert.Equal(3, lChanges);

      Assert.Equal(0, mClient.addSubscription("Client", "Settings", null));
      Assert.Equal("off", mClient.addLocalParameterToSubscription("Client", "Settings", "Mode", 1, null)[0].mValue);
      // An unknown local name gives null instead of a data array.
      Assert.Null(mClient.addLocalParameterToSubscription("Client", "Settings", "Unknown", 1, null));
    }

    [Fact]
    public void ServerMirrorParameterFollowsServerAndControl()
    {
      AddServerParameter("HR", 0, "60");
      AddServerParameter("RR", 0, "12");
      Start();
      TextBox lBox = newTextBox();

      // The first mirror binds HR to the box; the second has no control and only holds a value.
      // Both take the current server value at creation.
      Parameter lHeartRate = mMaker.createServerMirrorParameter("Vitals", "HR", ParameterType.Input, SendBehavior.OnChange, lBox, "Text");
      Parameter lRespiration = mMaker.createServerMirrorParameter("Vitals", "RR", ParameterType.Input, SendBehavior.OnChange);
      Assert.Equal("60", lBox.Text);
      Assert.Equal("12", lRespiration.paramValue);

      mClient.setParameterValue("Server", "HR", 0, "72");
      mClient.setParameterValue("Server", "RR", 0, "14");
      // Server changes stay buffered, so the box still shows 60 until processBufferedData.
      Assert.Equal("60", lBox.Text);
      mClient.processBufferedData();
      Assert.Equal("72", lBox.Text);
      Assert.Equal("14", lRespiration.paramValue);

      // An edit of the box is written to the server at once, with no buffered step.
      lBox.Text = "80";
      Assert.Equal("80", mClient.getParameterValue("Server", "HR", 0));

      // Tracing through the maker turns trace on for the mirror's data and for the server
      // parameter.
      mMaker.traceParameter("HR", ParameterType.Input, true);
      Assert.True(lHeartRate.VariantData.mTraceOn);
      Assert.True(mServer.mContent.mParameters[0].mTraceOn);

      Assert.Null(mMaker.createServerMirrorParameter("Vitals", "Unknown", ParameterType.Input, SendBehavior.OnChange));
      Assert.Contains("A mirror parameter could not be created: Unknown", File.ReadAllText(ClientWarningManager.sLogFile));
    }

    [Fact]
    public void ClientMirrorParameterFollowsClientAndControl()
    {
      Start();
      mMaker.createLocalParameter("Alarm", "alarm", ParameterType.Input, VariantType.Bool, "False", null, null);
      TextBox lBox = newTextBox();

      // Mirror of the local parameter Alarm in a list named "Local"; it follows client-side sets
      // and writes box edits back.
      Parameter lMirror = mMaker.createClientMirrorParameter("Local", "Alarm", ParameterType.Input, SendBehavior.OnChange, lBox, "Text");
      Assert.Equal("False", lBox.Text);
      mClient.setParameterValue("Client", "Alarm", 0, "True");
      mClient.processBufferedData();
      Assert.Equal("True", lBox.Text);
      lBox.Text = "False";
      Assert.Equal("False", mClient.getParameterValue("Client", "Alarm", 0));

      Assert.Null(mMaker.createClientMirrorParameter("Local", "Unknown", ParameterType.Input, SendBehavior.OnChange, lBox, "Text"));
    }

    /// <summary>
    /// Empty entry point, so that ExecuteAssembly can run this assembly.
    /// </summary>
    private static void Main()
    {
    }

    [Fact]
    public void SavedListsAreSubscribedAtTheNextStart()
    {
      // Under a test runner GetEntryAssembly can be null. Executing this assembly in the current
      // domain makes it the entry assembly, whose name forms the last part of the folder path
      // below.
      if (null == Assembly.GetEntryAssembly())
      {
        AppDomain.CurrentDomain.ExecuteAssembly(typeof(ParameterMakerTests).Assembly.Location);
      }
      AddServerParameter("HR", 0, "60");
      AddServerParameter("RR", 0, "12");
      AddServerParameter("Temp", 1, "37");
      Start();
      mMaker.createServerMirrorParameter("Vitals", "HR", ParameterType.Input, SendBehavior.OnChange);
      mMaker.createServerMirrorParameter("Vitals", "RR", ParameterType.Input, SendBehavior.OnChange);
      mMaker.createServerMirrorParameter("Body", "Temp", ParameterType.Output, SendBehavior.OnChange);
      // Each list goes to a file named csharpList_ plus the list name, with one "name;type" line
      // per parameter: HR;0 and RR;0 for the Input mirrors, Temp;1 for the Output one.
      mMaker.SaveParameterLists();

      // Folder under common application data, with fixed subfolders and the entry assembly name
      // last.
      string lFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
        "Zalrevel Medical", "LLEAP", "Optimization", Assembly.GetEntryAssembly().GetName().Name);
      Assert.Equal(new[] { "HR;0", "RR;0" }, File.ReadAllLines(Path.Combine(lFolder, "csharpList_Vitals")));
      Assert.Equal(new[] { "Temp;1" }, File.ReadAllLines(Path.Combine(lFolder, "csharpList_Body")));

      mClient.stopClient();
      // After the restart the HR mirror no longer exists. By the time the next local and client
      // mirror parameters have been made, both saved lists are subscribed again.
      Assert.True(mClient.startClient(mAddress, null, NetRpcLib.ClientType.Instructor, NetDataLib.FormatterType.XML, false, false, 1));
      Assert.Null(ParameterManager.sGet().GetParameter("HR", ParameterType.Input));
      mMaker.createLocalParameter("Other", "other", ParameterType.Input, VariantType.Int, "0", null, null);
      mMaker.createClientMirrorParameter("Local", "Other", ParameterType.Input, SendBehavior.OnChange, null, null);

      Assert.True(mClient.subscriptionExists("Vitals"));
      Assert.True(mClient.subscriptionExists("Body"));
      mClient.setParameterValue("Server", "Temp", 1, "38");
      mClient.processBufferedData();
      // Temp arrives as an Output value of 38, and RR carries its server value 12, so the restored
      // lists feed parameters again.
      Assert.Equal("38", ParameterManager.sGet().GetParameterValue("Temp", ParameterType.Output));
      Assert.Equal("12", ParameterManager.sGet().GetParameterValue("RR", ParameterType.Input));
      Directory.Delete(lFolder, true);
    }
  }
}
