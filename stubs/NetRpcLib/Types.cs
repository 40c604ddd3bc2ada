// Stand-in for the data types of the maker's NetRpcLib and NetRpcLib.Wcf, with only the fields
// that the simulator server stand-in and its proxy use.

using NetDataLib;

namespace NetRpcLib
{
  public enum ClientType { Instructor, Monitor }

  public delegate void ByteArrayIndexDelegate(int aIndex);

  public class AliveData { public string mSender; }
  public class DayLightInfo { }
  public class ParamSubscribeInfo { public string aParameterName; public int aParameterType; }
  public class ParameterListEntry { public VariantData mData; }
  public class ExceptionData { public string mMessage, mStackTrace; }

  public class MediaAction
  {
    public enum MediaType { Image, Video, Sound }
    public int mId;
    public string mFileName;
    public int mDelaySeconds;
  }
  public class MediaActionUpdate { public int mId; public int mDelaySeconds; }
  public class PendingRFID { public string mTag; }
  public class EcgAction { public string mRhythm; public int mRate; }
  public class PatientDescription { public string mName; }
  public class ModelControlVariable { public string mName, mValue; }

  public class DrugAdminInfo { public string mDrugName, mRoute; }
  public class DrugAdministration { public int mIndexKey; public string mDrugName, mRoute; public double mRate, mCapTotal; public bool mOnHold; }
  public class UnifiedDrugAdministration { public string mDrugName; public double mDose; }
  public class InfusionInfo : DrugAdministration { }
  public class NebulizerInfo : DrugAdministration { }
  public class DermalInfo : DrugAdministration { }

  public class LogArgument { public string mName, mValue; }
  public class ProbableEvent { public string mEventId, mName; }
  public class EventInfo { public string mEventId, mName; }
  public class EventValue { public string mEventId, mValue; }
  public class EventKeyAndValues { public uint mKey; public EventValue[] mValues; }
  public class NamedId { public int mId; public string mName; }

  public class StateInfo { public int mId; public string mName; public bool mActive; }
  public class ExtendedStateInfo : StateInfo { public string mLanguage; public string[] mResponses; public int mNrShocksNeeded, mShockThreshold; }

  public class MDNSServiceItemBase { public string mName, mAddress; }
  public class DebriefState { public string mAddress; public bool mGranted; }
  public class ClientInfo { public string mClientId, mName; }
  public class BaseboardPacket { public byte mClassId, mMsgId; public byte[] mData; }
}

namespace NetRpcLib.Wcf
{
  public enum ExecutionMode { EXECUTION_NORMAL, EXECUTION_DEMO }

  public enum SetWindowPropertyEnum { NoChange, Off, On }
}
