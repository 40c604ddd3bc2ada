// Stand-in for the maker's NetDataLib.Client ClientFacade: the client's data transmit jobs by name.
using System.Collections.Generic;

namespace NetDataLib.Client
{
  public class ClientFacade
  {
    private static ClientFacade sThis = null;
    private Dictionary<string, DataTransmitJob> mJobs = new Dictionary<string, DataTransmitJob>();

    public static ClientFacade sGet()
    {
      if (null == sThis)
      {
        sThis = new ClientFacade();
      }
      return sThis;
    }

    public DataTransmitJob GetJob(string aJobName)
    {
      lock (mJobs)
      {
        DataTransmitJob lJob;
        return mJobs.TryGetValue(aJobName, out lJob) ? lJob : null;
      }
    }

    public void AddJob(string aJobName, DataPacketDelegate aDataPacketDelegate)
    {
      lock (mJobs)
      {
        mJobs[aJobName] = new DataTransmitJob(aDataPacketDelegate);
      }
    }

    public void RemoveJob(string aJobName)
    {
      lock (mJobs)
      {
        mJobs.Remove(aJobName);
      }
    }

    public void ProcessBufferedData(string aJobName)
    {
      GetJob(aJobName)?.ProcessBufferedData();
    }

    public void RemoveAllConnections()
    {
      lock (mJobs)
      {
        mJobs.Clear();
      }
    }
  }
}
