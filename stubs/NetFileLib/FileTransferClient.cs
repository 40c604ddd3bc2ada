// Stand-in for the maker's NetFileLib.Wcf.Client FileTransferClient: moves files between the client and
// the server's folder, waiting or in the background, and reports the progress.
using System;
using System.IO;
using System.Threading;

using NetFileLib;

namespace NetFileLib.Wcf.Client
{
  public class FileTransferClient
  {
    public delegate void FileTransferCompleteDelegate(bool aSucceeded, object aData);
    public delegate void TransferProgressChangedDelegate(string aFileName, int aPercent);

    private TransferProgressChangedDelegate mTransferProgressChanged;

    public void SetTransferProgressCallback(TransferProgressChangedDelegate aTransferProgressChanged)
    {
      mTransferProgressChanged = aTransferProgressChanged;
    }

    /// <summary>Copies aSource to aTarget; false when it can't be read or written.</summary>
    public bool Transfer(string aSource, string aTarget)
    {
      try
      {
        FileCopier.Copy(aSource, aTarget, p => mTransferProgressChanged?.Invoke(aTarget, p));
        return true;
      }
      catch (Exception eXcp) when (eXcp is IOException || eXcp is UnauthorizedAccessException)
      {
        return false;
      }
    }

    public void TransferAsync(string aSource, string aTarget, FileTransferCompleteDelegate aTransferComplete, object aData)
    {
      ThreadPool.QueueUserWorkItem(s => aTransferComplete?.Invoke(Transfer(aSource, aTarget), aData));
    }
  }
}
