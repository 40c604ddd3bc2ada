// Stand-in for the server end of the maker's NetFileLib.Wcf: the simulator server's own file folder.
using System.IO;
using System.Linq;

namespace NetFileLib.Wcf
{
  public class FileTransferService
  {
    private readonly string mFolder;

    public FileTransferService(string aFolder)
    {
      mFolder = Path.GetFullPath(aFolder);
      Directory.CreateDirectory(mFolder);
    }

    public string GetPath(string aRemoteFileName)
    {
      return Path.Combine(mFolder, aRemoteFileName);
    }

    /// <summary>The files below aPath that match aFilter, named relative to the server's folder.</summary>
    public string[] GetFiles(string aPath, bool aRecursive, string aFilter)
    {
      return Directory.GetFiles(GetPath(aPath), aFilter, aRecursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
        .Select(f => f.Substring(mFolder.Length + 1)).ToArray();
    }
  }
}
