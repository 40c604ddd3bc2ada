/*
 * Drives the service calls the client manager passes to the simulator server: profile values,
 * scenarios and patients, lab reports, media, ECG and numerics, drugs, session log, trends and
 * handlers, monitor layouts, window changes for registered clients, baseboard packages,
 * user-defined variables, states, discovery, debriefing and hardware features. Each test seeds
 * mContent before Start. It then checks either the client's answers or fields the server records,
 * such as mTheme, mNumerics or mExceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

using NetRpcLib;
using NetRpcLib.Wcf;
using Xunit;

using MediaType = NetRpcLib.MediaAction.MediaType;
using Window = NetRpcLib.Wcf.SetWindowPropertyEnum;

namespace NetClientLib.Tests
{
  public class ServiceTests : ClientTest
  {
    [Fact]
    public void ProfileValuesAreCachedUntilCleared()
    {
      // Profile keys join a value name and a section with "@". "Weight@" has an empty section and
      // holds the default that getProfileDefaultDouble reads.
      mContent.mProfile["Alarms@Monitor"] = "true";
      mContent.mProfile["Volume@Monitor"] = "7";
      mContent.mProfile["Weight@Patient"] = "72.5";
      mContent.mProfile["Weight@"] = "70.25";
      Start();

      Assert.True(mClient.easyGetBool("Alarms", "Monitor"));
      Assert.Equal(7, mClient.easyGetInt("Volume", "Monitor"));
      Assert.Equal(72.5, mClient.easyGetDouble("Weight", "Patient"));
      // easyGetGString returns the stored text unchanged.
      Assert.Equal("72.5", mClient.easyGetGString("Weight", "Patient"));
      Assert.Equal(70.25, mClient.getProfileDefaultDouble("Weight"));
      // The server value changes after the first read, yet the client keeps answering the cached 7
      // until clearProfileCaches.
      mContent.mProfile["Volume@Monitor"] = "9";
      Assert.Equal(7, mClient.easyGetInt("Volume", "Monitor"));
      mClient.clearProfileCaches();
      Assert.Equal(9, mClient.easyGetInt("Volume", "Monitor"));
    }

    [Fact]
    public void ScenariosRunAndSessionsEnd()
    {
      // Only scenarios listed in mBleedingScenarios make isBleedingSession true after
      // startScenario.
      mContent.mBleedingScenarios = new[] { "Trauma" };
      mContent.mExecutionMode = ExecutionMode.EXECUTION_DEMO;
      Start();

      Assert.Equal(ExecutionMode.EXECUTION_DEMO, mClient.getExecutionMode());
      Assert.Equal(0, mClient.startScenario("Asthma", "ann", "p1", "m1"));
      Assert.False(mClient.isBleedingSession());
      Assert.Equal(0, mClient.startScenario("Trauma", "ann", "p1", "m1"));
      Assert.True(mClient.isBleedingSession());
      mClient.restartScenario("ann", "m1");
      // Right after a restart the elapsed time is 0 or 1. prepareForNewSession resets it to 0 and
      // keeps the last scenario's name first in the saved summary.
      Assert.InRange(mClient.getElapsedScenarioTime(), 0, 1);
      Assert.Equal(0, mClient.switchTheme("Night"));
      Assert.Equal("Night", mServer.mTheme);
      mClient.prepareForNewSession();
      Assert.Equal("Trauma", mClient.getSavedSessionSummaryInfo()[0]);
      Assert.Equal(0, mClient.getElapsedScenarioTime());
    }

    [Fact]
    public void PatientsStart()
    {
      mContent.mPatients = new[] { new PatientDescription { mName = "Adult" }, new PatientDescription { mName = "Child" } };
      mContent.mModelControlVariables = new[] {
        new ModelControlVariable { mName = "HR", mValue = "80" }, new ModelControlVariable { mName = "RR", mValue = "14" } };
      Start();

      Assert.Equal(new[] { "Adult", "Child" }, mClient.getPatients().Select(p => p.mName));
      Assert.Equal(new[] { "HR=80", "RR=14" }, mClient.getModelControlVariables().Select(v => v.mName + "=" + v.mValue));
      // Two starts and one restart leave simulation id 2, and the server's current patient is the
      // last one started.
      mClient.startPatient("Adult", "p1", "m1");
      mClient.startPatient("Child", "p1", "m1");
      mClient.restartPatient("m1");
      Assert.Equal(2, mClient.getSimulationID());
      Assert.Equal("Child", mServer.mPatient);
    }

    [Fact]
    public void LabReportsComeOnce()
    {
      Start();

      // Each order makes one report, named LAB1 and LAB2 here. An empty lab array is accepted.
      mClient.orderVenousBloodTest(1, new[] { 3, 4 });
      mClient.orderVenousBloodTest(2, new int[0]);
      // Fetching LAB1 hands it out, so removing it as unprocessed afterwards fails. LAB2 is
      // removed unread, so no venous report is left.
      string[] lFirst = mClient.getLabReport("venous");
      Assert.Equal(new[] { "LAB1", "venous", "panels 1", "labs 3 4" }, lFirst);
      Assert.False(mClient.removeUnprocessedLabReport(lFirst[0]));
      Assert.True(mClient.removeUnprocessedLabReport("LAB2"));
      Assert.Null(mClient.getLabReport("venous"));
    }

    [Fact]
    public void MediaIsHandedOutWhenDue()
    {
      Start();

      // Within each media type, a delay of 0 goes to getMedia and a positive delay to
      // getMediaDelayed.
      mClient.addMediaAction(new MediaAction { mId = 1 }, MediaType.Image);
      mClient.addMediaAction(new MediaAction { mId = 2, mDelaySeconds = 30 }, MediaType.Image);
      mClient.addMediaAction(new MediaAction { mId = 3, mDelaySeconds = 10 }, MediaType.Sound);
      Assert.Equal(new[] { 1 }, mClient.getMedia(MediaType.Image).Select(m => m.mId));
      Assert.Equal(new[] { 2 }, mClient.getMediaDelayed(MediaType.Image).Select(m => m.mId));
      // An update must name an action of the given type. Id 3 is a Sound, so the Image update
      // fails; id 2 moves from the delayed list to the due one.
      Assert.False(mClient.updateDelayedMediaAction(new MediaActionUpdate { mId = 3 }, MediaType.Image));
      Assert.True(mClient.updateDelayedMediaAction(new MediaActionUpdate { mId = 2 }, MediaType.Image));
      Assert.Equal(new[] { 2 }, mClient.getMedia(MediaType.Image).Select(m => m.mId));
      Assert.Equal(new[] { 3 }, mClient.getMediaDelayed(MediaType.Sound).Select(m => m.mId));
      Assert.Null(mClient.getCurrentRFIDTag());
      mServer.mRFIDTag = "TAG-7";
      Assert.Equal("TAG-7", mClient.getCurrentRFIDTag().mTag);
    }

    [Fact]
    public void EcgAndNumerics()
    {
      Start();

      // syncECGDataStructs(false) returns what setECG31 set, and true returns what SetWaitEcgData
      // set.
      mClient.setECG31(new EcgAction { mRhythm = "Sinus", mRate = 80 });
      mClient.SetWaitEcgData(new EcgAction { mRhythm = "VF", mRate = 200 });
      Assert.Equal("Sinus", mClient.syncECGDataStructs(false).mRhythm);
      Assert.Equal("VF", mClient.syncECGDataStructs(true).mRhythm);
      // For each id the server keeps the first three numeric arguments; the last two do not appear
      // in mNumerics.
      mClient.setNumericParameter(1, 120, 80, 93, 10, 0);
      mClient.setNumericParameter(2, 98, 0, 0, 0, 0);
      Assert.Equal(new[] { 120, 80, 93 }, mServer.mNumerics[1]);
      Assert.Equal(new[] { 98, 0, 0 }, mServer.mNumerics[2]);
    }

    [Fact]
    public void DrugsAreGivenChangedAndEnded()
    {
      mContent.mDrugs = new[] { new DrugAdminInfo { mDrugName = "Adrenaline", mRoute = "IV" },
        new DrugAdminInfo { mDrugName = "Salbutamol", mRoute = "Nebulizer" }, new DrugAdminInfo { mDrugName = "Nitro", mRoute = "Dermal" } };
      Start();

      // Builds "rate cap onHold" for each infusion, then nebulizers, then dermals, joined by "|".
      Func<string> lActive = () => string.Join("|", mClient.getActiveInfusions().Concat<DrugAdministration>(mClient.getActiveNebulizers())
        .Concat(mClient.getActiveDermals()).Select(d => d.mRate + " " + d.mCapTotal + " " + d.mOnHold));
      foreach (DrugAdminInfo lInfo in mClient.getDrugAdminInfo())
      {
        // The three seeded drugs are one IV, one nebulizer and one dermal, so each active list
        // ends up with one entry.
        Assert.True(mClient.administerDrug(new DrugAdministration { mDrugName = lInfo.mDrugName, mRoute = lInfo.mRoute, mRate = 1, mCapTotal = 10 }));
      }
      Assert.False(mClient.administerDrug(new DrugAdministration { mDrugName = "Unknown", mRoute = "IV" }));
      int lKey = mClient.getActiveNebulizers().Single().mIndexKey;
      // Changes only the nebulizer: rate 5, cap -1 leaves the cap at 10, and the entry goes on
      // hold.
      Assert.True(mClient.changeDrugAdministration(lKey, 5, -1, true));
      Assert.Equal("1 10 False|5 10 True|1 10 False", lActive());
      // Key -1 changes every active administration to rate 3, cap 30, not on hold.
      Assert.True(mClient.changeDrugAdministration(-1, 3, 30, false));
      Assert.Equal("3 30 False|3 30 False|3 30 False", lActive());
      Assert.True(mClient.endDrugAdministration(lKey));
      // Once ended, the key is gone: a second end and a change both return false, and two entries
      // remain.
      Assert.False(mClient.endDrugAdministration(lKey));
      Assert.False(mClient.changeDrugAdministration(lKey, 1, 1, false));
      Assert.Equal("3 30 False|3 30 False", lActive());
    }

    [Fact]
    public void SessionLogKeepsEvents()
    {
      mContent.mProbableEvents = new[] { new ProbableEvent { mName = "Shock" } };
      mContent.mEventInfos = new[] { new EventInfo { mEventId = "E1" }, new EventInfo { mEventId = "E2", mName = "CPR" } };
      mContent.mAuscultationPresets["Lung"] = new List<string> { "Normal", "Wheeze" };
      Start();

      EventValue[] lShock = { new EventValue { mEventId = "E1", mValue = "200J" } };
      UnifiedDrugAdministration lDrug = new UnifiedDrugAdministration { mDrugName = "Atropine", mDose = 1 };
      // Reporter and role set before logging appear as attributes on the log elements; the check
      // reads them from the last one.
      mClient.setReporterName("Ann");
      mClient.setEventReportingRole("Nurse");
      mClient.logComment("Start", new[] { new LogArgument { mName = "bed", mValue = "3" } });
      mClient.logInstructorFeedback("Good", null);
      mClient.registerSessionBookmark();
      mClient.eventOccurred(lShock[0]);
      mClient.drugEventOccurred(lDrug);
      mClient.compositeEventOccurred("C1", lShock);
      mClient.eventChecked(7, lShock[0]);
      mClient.drugEventChecked(8, lDrug);
      mClient.compositeEventChecked(9, "C1", lShock);
      mClient.compositeEventsChecked(10, "C1", new[] { new EventKeyAndValues { mKey = 7, mValues = lShock } });
      mClient.changeLogElement(1, "<feedback>Fine</feedback>");
      // Each logging call adds one element, in call order. The bookmark shows as "0", and
      // changeLogElement(1, ...) replaces the text of the second element, the instructor feedback.
      XElement[] lLog = XElement.Parse(mClient.getEventsViewAsXML()).Elements().ToArray();
      Assert.Equal(new[] { "Start bed=3", "Fine", "0", "E1=200J", "Atropine 1", "C1 E1=200J", "7 E1=200J", "8 Atropine 1",
        "9 C1 E1=200J", "10 C1 7:E1=200J" }, lLog.Select(e => e.Value));
      Assert.Equal("Ann Nurse", lLog[9].Attribute("reporter").Value + " " + lLog[9].Attribute("role").Value);
      Assert.Equal("Shock", mClient.getProbableEvents().Single().mName);
      Assert.Equal("CPR", mClient.getEventInfos(new[] { "E2" }).Single().mName);
      Assert.Equal(2, mClient.getAllKnownEventInfos().Length);
      Assert.Equal(new[] { "Normal", "Wheeze" }, mClient.getAuscultationPresets("Lung"));
    }

    [Fact]
    public void TrendsAndHandlers()
    {
      mContent.mTrends.Add(new Trend { mId = 1, mName = "Hypoxia", mLengthSeconds = 60 });
      mContent.mTrends.Add(new Trend { mId = 2, mName = "Sepsis", mLengthSeconds = 120 });
      Start();

      string lFile = Path.Combine(mContent.mFolder, "Bleed.txt");
      File.WriteAllLines(lFile, new[] { "90", "85", "80" });
      // A trend from a client file has a length equal to its line count, 3. Seeded trends report
      // their mLengthSeconds.
      int lBleed = mClient.addTrendFromClient(lFile);
      Assert.Equal(new[] { 60, 120, 3 }, new[] { 1, 2, lBleed }.Select(mClient.getTrendLength));
      mClient.startTrend(1);
      mClient.startTrend(2);
      mClient.startTrend(lBleed);
      mClient.pauseTrend(2);
      mClient.stopTrend(lBleed);
      // After trend 2 is paused and the file trend stopped, only trend 1 is running.
      Assert.Equal(new[] { "Hypoxia" }, mClient.getRunningTrends().Select(t => t.mName));
      // Waiting over a second lets trend 1 play between 1 and 2 seconds before pauseAllTrends.
      Thread.Sleep(1100);
      mClient.pauseAllTrends();
      Assert.False(mClient.isTrendRunning(1));
      Assert.InRange(mClient.getTrendPlayedLength(1), 1, 2);
      // resumeAllTrends brings back trends 1 and 2, and restartTrend runs the file trend again,
      // named after the file without its extension.
      mClient.resumeAllTrends();
      mClient.restartTrend(lBleed);
      Assert.Equal(new[] { "Hypoxia", "Sepsis", "Bleed" }, mClient.getRunningTrends().Select(t => t.mName));
      mClient.startHandler("Alarm");
      mClient.startHandler("Audio");
      // Ids come from getRunningHandlers; stopping the first handler started leaves only Audio.
      mClient.stopHandler(mClient.getRunningHandlers()[0].mId);
      Assert.Equal("Audio", mClient.getRunningHandlers().Single().mName);
    }

    [Fact]
    public void MonitorLayouts()
    {
      mContent.mMonitorLayouts = new[] { "Standard", "Large" };
      Start();

      string[] lLayouts = mClient.getMonitorLayoutNames();
      Assert.Equal(new[] { "Standard", "Large" }, lLayouts);
      foreach (string lLayout in lLayouts)
      {
        // The server records whichever layout was set last.
        mClient.setMonitorLayout(lLayout);
        Assert.Equal(lLayout, mServer.mMonitorLayout);
      }
    }

    [Fact]
    public void ClientsGetTheirWindowChanges()
    {
      Start();

      List<string> lCalls = new List<string>();
      // The properties callback records the window name, the first property and the last one; the
      // client id is not among the recorded values.
      mClient.SetModifyWindowPropertiesCallback((w, v, f, a, e, s) => lCalls.Add(w + " " + v + " " + s));
      mClient.SetModifyWindowLayoutCallback(f => lCalls.Add(f));
      mClient.registerClientInfo(new ClientInfo { mClientId = "C1", mName = "Monitor" });
      mClient.registerClientInfo(new ClientInfo { mClientId = "C2", mName = "Tablet" });
      Assert.Equal(new[] { "Monitor", "Tablet" }, mClient.getRegisteredClientInfos().Select(c => c.mName));
      mClient.ModifyWindowProperties("C2", "Vitals", Window.On, Window.NoChange, Window.NoChange, Window.NoChange, Window.Off);
      mClient.ModifyWindowLayout("C1", "layout.xml");
      Assert.Equal(new[] { "Vitals On Off", "layout.xml" }, lCalls);
      // After C1 is removed, a layout change aimed at it leaves one exception on the server.
      mClient.removeClient("C1");
      Assert.Equal("Tablet", mClient.getRegisteredClientInfos().Single().mName);
      mClient.ModifyWindowLayout("C1", "other.xml");
      Assert.Single(mServer.mExceptions);
    }

    [Fact]
    public void Baseboard()
    {
      Start();

      mClient.BaseboardWrite(1, 2, new byte[] { 3 });
      mClient.BaseboardWrite(4, 5, new byte[] { 6, 7 });
      // The server keeps every written package in order. Flattening class id, message id and data
      // gives 1 to 7.
      Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7 }, mServer.mBaseboardWritten.SelectMany(p => new[] { p.mClassId, p.mMsgId }.Concat(p.mData)));
      mClient.BaseboardSimulatePackage(8, 9, new byte[] { 10 });
      mClient.BaseboardSimulatePackage(11, 12, new byte[0]);
      // A read returns all pending simulated packages and empties the queue, so the next read is
      // empty.
      Assert.Equal(new byte[] { 8, 11 }, mClient.BaseboardRead().Select(p => p.mClassId));
      Assert.Empty(mClient.BaseboardRead());
      // With a 5 second timeout, the read waits for the package another thread posts 100 ms later.
      mClient.BaseboardSetReadTimeout(5000);
      new Thread(() => { Thread.Sleep(100); mClient.BaseboardSimulatePackage(13, 14, new byte[0]); }).Start();
      Assert.Equal(13, mClient.BaseboardRead().Single().mClassId);
      mClient.BaseboardSetState(5, true);
      mClient.BaseboardSetState(4, false);
      Assert.Equal(1u, mClient.BaseboardGetState());
    }

    [Fact]
    public void UserDefinedVariables()
    {
      mContent.mUserDefinedVariables["Pupils"] = new[] { "Normal", "Dilated" };
      mContent.mUserDefinedVariables["Temp"] = new string[0];
      Start();

      Assert.Equal(new[] { "Pupils", "Temp" }, mClient.GetUserDefinedVariables());
      Assert.Equal(new[] { "Normal", "Dilated" }, mClient.GetUserDefinedVariableChoices("Pupils"));
      Assert.Equal(0, mClient.SetUserDefinedVariableValue("Pupils", "Dilated"));
      // Setting a trend stores its target 38.5 as the value text "38.5".
      Assert.Equal(0, mClient.SetUserDefinedVariableValueTrend("Temp", 38.5, 60, 0));
      Assert.Equal(-1, mClient.SetUserDefinedVariableValue("Unknown", "x"));
      Assert.Equal(new[] { "Dilated", "38.5" }, mClient.GetUserDefinedVariables().Select(mClient.GetUserDefinedVariableValue));
      // The server keeps only the subscriptions still switched on; an unknown name answers -1.
      Assert.Equal(0, mClient.SetUserDefinedVariableSubscription("Pupils", true));
      Assert.Equal(0, mClient.SetUserDefinedVariableSubscription("Temp", true));
      Assert.Equal(0, mClient.SetUserDefinedVariableSubscription("Pupils", false));
      Assert.Equal(-1, mClient.SetUserDefinedVariableSubscription("Unknown", true));
      Assert.Equal(new[] { "Temp" }, mServer.mUserDefinedSubscriptions);
    }

    [Fact]
    public void StatesAreEditedAndSaved()
    {
      Start();

      int lNormal = mClient.CreateState("Normal", "en");
      int lArrest = mClient.CreateState("Arrest", "en");
      int lRosc = mClient.CreateState("ROSC", "en");
      // Moving ROSC to index 0 puts it first. Deleting Normal leaves ROSC then Arrest, and only
      // the state set active is marked.
      mClient.MoveState(lRosc, 0);
      mClient.DeleteState(lNormal);
      mClient.SetActiveState(lArrest, 10, "Linear");
      Assert.Equal(new[] { "ROSC False", "Arrest True" }, mClient.GetAvailableStates().Select(s => s.mName + " " + s.mActive));
      mClient.SetWaitingForShocksState(lArrest, 2, 150);
      Assert.Equal(150, mClient.GetResponsesInState(lArrest).mShockThreshold);
      // UpdateState replaces the name and responses and stores the given language.
      mClient.UpdateState(new ExtendedStateInfo { mId = lArrest, mName = "VF arrest", mResponses = new[] { "shock" } }, "fr");
      ExtendedStateInfo lState = mClient.GetResponsesInState(lArrest);
      Assert.Equal("VF arrest fr shock", lState.mName + " " + lState.mLanguage + " " + lState.mResponses.Single());
      // The returned name is relative to the server folder.
      string lFile = mClient.CreateScenarioFileFromCurrentStates();
      Assert.Contains("VF arrest", File.ReadAllText(Path.Combine(mContent.mFolder, lFile)));
    }

    [Fact]
    public void DiscoveryDebriefingAndHardware()
    {
      mContent.mMDNSServices = new[] { new MDNSServiceItemBase { mName = "Sim" }, new MDNSServiceItemBase { mName = "Cam" } };
      mContent.mHWFeatures = new[] { "ECG", "BP" };
      Start();

      // Discovery with true lists the seeded services; with false it returns null.
      Assert.Equal(new[] { "Sim", "Cam" }, mClient.UpdateMDNSDiscovery(true).Select(s => s.mName));
      Assert.Null(mClient.UpdateMDNSDiscovery(false));
      // Of the two addresses, the loopback one is chosen.
      Assert.Equal("127.0.0.1", mClient.GetBestIP(new[] { "192.0.2.1", "127.0.0.1" }));
      // The first request grants 127.0.0.7. A Ver2 request for another address then reports the
      // holder and no grant. Release by a non-holder fails, and after the holder releases, the
      // Ver2 request is granted.
      Assert.True(mClient.SetDebriefingSystem("127.0.0.7", true));
      DebriefState lState = mClient.SetDebriefingSystemVer2("127.0.0.8", true);
      Assert.Equal("127.0.0.7 False", lState.mAddress + " " + lState.mGranted);
      Assert.False(mClient.ReleaseDebriefingSystem("127.0.0.8"));
      Assert.True(mClient.ReleaseDebriefingSystem("127.0.0.7"));
      Assert.True(mClient.SetDebriefingSystemVer2("127.0.0.8", false).mGranted);
      // The server records each device report as its six fields joined by ";".
      mClient.ReportInstructorDevice("S1", "pad1", "Acme", "T", "1", "u1");
      mClient.ReportInstructorDevice("S1", "pad2", "Acme", "T", "2", "u2");
      Assert.Equal(new[] { "S1;pad1;Acme;T;1;u1", "S1;pad2;Acme;T;2;u2" }, mServer.mInstructorDevices);
      Assert.Equal(new[] { "ECG", "BP" }, mClient.GetSupportedHWFeatures());
    }
  }
}
