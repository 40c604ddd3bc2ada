// Stand-in for the maker's NetDataLib DataTransmitJob: buffers the packets of one subscription
// until the client hands them to the subscription's delegate.
using System.Collections.Generic;

namespace NetDataLib
{
  public class DataTransmitJob
  {
    private DataPacketDelegate mDataPacketDelegate;
    private Queue<DataPacket> mBuffer = new Queue<DataPacket>();

    public DataTransmitJob(DataPacketDelegate aDataPacketDelegate)
    {
      mDataPacketDelegate = aDataPacketDelegate;
    }

    public DataPacketDelegate GetDataPacketDelegate()
    {
      return mDataPacketDelegate;
    }

    public void Receive(DataPacket aDataPacket)
    {
      lock (mBuffer)
      {
        mBuffer.Enqueue(aDataPacket);
      }
    }

    /// <summary>Hands the buffered packets, oldest first, to the delegate.</summary>
    public void ProcessBufferedData()
    {
      DataPacket[] lPackets;
      lock (mBuffer)
      {
        lPackets = mBuffer.ToArray();
        mBuffer.Clear();
      }
      foreach (DataPacket lPacket in lPackets)
      {
        mDataPacketDelegate?.Invoke(lPacket);
      }
    }
  }
}
