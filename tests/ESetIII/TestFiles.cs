using System;
using System.Collections.Generic;
using System.IO;

namespace ESetIII.Tests
{
    /// <summary>
    /// The files and folders a test makes, deleted after the test whatever its outcome.
    /// </summary>
    public abstract class TestFiles : IDisposable
    {
        private readonly List<string> _lstPaths = new List<string>();

        /// <summary>Notes a file or folder for deletion and hands it on.</summary>
        protected string Made(string strPath)
        {
            _lstPaths.Add(strPath);
            return strPath;
        }

        /// <summary>A copy of the shipped settings store in a new temporary folder.</summary>
        protected string CopyShippedStore()
        {
            string strDirectory = Made(Path.Combine(Path.GetTempPath(), "esetiii-" + Guid.NewGuid().ToString("N")));
            Directory.CreateDirectory(strDirectory);
            string strFile = Path.Combine(strDirectory, "settings.xml");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "settings.xml"), strFile);
            return strFile;
        }

        public void Dispose()
        {
            foreach (string strPath in _lstPaths)
            {
                if (Directory.Exists(strPath))
                    Directory.Delete(strPath, true);
                else if (File.Exists(strPath))
                    File.Delete(strPath);
            }
        }
    }
}
