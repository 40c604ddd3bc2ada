/*
 * Starts a simulator server in this process with HR set to 60, connects a client to it, binds a
 * TextBox to that parameter, then changes HR from each side and prints what the other side shows.
 * The server is started first so that the client has an endpoint to connect to, and exit code 1
 * means the connection failed.
 */
using System;
using System.Windows.Forms;

using NetClientLib;
using NetDataLib;
using NetParamLibCS;
using NetRpcLib;

namespace NetClientLib.Example
{
  /// <summary>A caller's part: mirrors the server's heart rate into a TextBox and back.</summary>
  public static class Program
  {
    public static int Main(string[] aArgs)
    {
      string lAddress = 0 < aArgs.Length ? aArgs[0] : "net.tcp://127.0.0.1:8700/";

      // the server stand-in, in process, with one parameter of its own
      ServerContent lContent = new ServerContent();
      lContent.mParameters.Add(new VariantData { mName = "HR", mType = (int)ParameterType.Input, mValue = "60" });
      SimulatorServer lServer = SimulatorServer.Start(lAddress, lContent);

      NetClientManager lClient = NetClientManager.sGet();
      if (!lClient.startClient(lAddress, lAddress + "data", ClientType.Monitor, FormatterType.XML, false, false, 3))
      {
        Console.WriteLine("No server at " + lAddress);
        return 1;
      }
      Console.WriteLine("Connected to " + lClient.getServerHostName() + " at " + lClient.getServerAddress());

      Form lForm = new Form();
      TextBox lHeartRate = new TextBox();
      lForm.Controls.Add(lHeartRate);
      lForm.Show();
      ParameterMaker.sGet().createServerMirrorParameter("Vitals", "HR", ParameterType.Input, SendBehavior.OnChange, lHeartRate, "Text");
      Console.WriteLine("Control shows HR = " + lHeartRate.Text);

      lServer.SetParameterValue("HR", (int)ParameterType.Input, "72");
      // The control's text is printed only after processBufferedData has run on the client.
      lClient.processBufferedData();
      Console.WriteLine("Server set HR = 72, control shows HR = " + lHeartRate.Text);

      lHeartRate.Text = "80";
      Console.WriteLine("Control set HR = 80, server has HR = " + lClient.getParameterValue("Server", "HR", (int)ParameterType.Input));

      // The client is stopped before the server it is connected to.
      lClient.stopClient();
      lServer.Stop();
      Console.WriteLine("Client stopped");
      return 0;
    }
  }
}
