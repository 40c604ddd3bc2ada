// Stand-in for the maker's NetDataLib: the data that a subscription carries from the server to the client.
using System.IO;
using System.IO.Compression;
using System.Xml.Serialization;

namespace NetDataLib
{
  public enum FormatterType
  {
    XML
  }

  /// <summary>One parameter's data.</summary>
  public class VariantData
  {
    public string mName;
    public int mType;
    public int mVariantType;
    public string mValue;
    public bool mTraceOn;
  }

  public delegate void DataPacketDelegate(DataPacket aDataPacket);

  public class JobData
  {
    public string mName;
    public FormatterType mFormatter;
  }

  /// <summary>The changed parameters of one list, encoded by the job's formatter.</summary>
  public class DataPacket
  {
    private static readonly XmlSerializer sXmlSerializer = new XmlSerializer(typeof(VariantData[]));

    public JobData mJobData;
    public byte[] mRawData;

    public DataPacket(JobData aJobData, byte[] aRawData)
    {
      mJobData = aJobData;
      mRawData = aRawData;
    }

    public DataPacket(string aJobName, FormatterType aFormatter, VariantData[] aData)
      : this(new JobData { mName = aJobName, mFormatter = aFormatter }, null)
    {
      MemoryStream lStream = new MemoryStream();
      sXmlSerializer.Serialize(lStream, aData);
      mRawData = lStream.ToArray();
    }

    public VariantData[] GetData()
    {
      return (VariantData[])sXmlSerializer.Deserialize(new MemoryStream(mRawData));
    }
  }

  /// <summary>A DataPacket compressed for the polling transfer.</summary>
  public class CompressedDataPacket
  {
    private JobData mJobData;
    private byte[] mCompressedData;

    public CompressedDataPacket(DataPacket aDataPacket)
    {
      mJobData = aDataPacket.mJobData;
      MemoryStream lStream = new MemoryStream();
      using (GZipStream lZip = new GZipStream(lStream, CompressionMode.Compress))
      {
        lZip.Write(aDataPacket.mRawData, 0, aDataPacket.mRawData.Length);
      }
      mCompressedData = lStream.ToArray();
    }

    /// <param name="aRelease">true: the compressed buffer is given back once the packet is made</param>
    public DataPacket GetDataPacket(bool aRelease)
    {
      MemoryStream lStream = new MemoryStream();
      using (GZipStream lZip = new GZipStream(new MemoryStream(mCompressedData), CompressionMode.Decompress))
      {
        lZip.CopyTo(lStream);
      }
      if (aRelease)
      {
        mCompressedData = null;
      }
      return new DataPacket(mJobData, lStream.ToArray());
    }
  }
}
