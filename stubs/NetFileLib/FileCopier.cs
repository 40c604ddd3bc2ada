// Stand-in for the maker's NetFileLib: copies a file in chunks and reports the progress.
using System;
using System.IO;

namespace NetFileLib
{
  public static class FileCopier
  {
    public static void Copy(string aSource, string aTarget, Action<int> aProgress)
    {
      Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(aTarget)));
      using (FileStream lIn = File.OpenRead(aSource))
      using (FileStream lOut = File.Create(aTarget))
      {
        byte[] lBuffer = new byte[65536];
        int lRead;
        while (0 < (lRead = lIn.Read(lBuffer, 0, lBuffer.Length)))
        {
          lOut.Write(lBuffer, 0, lRead);
          aProgress((int)(0 == lIn.Length ? 100 : 100 * lIn.Position / lIn.Length));
        }
      }
    }
  }
}
