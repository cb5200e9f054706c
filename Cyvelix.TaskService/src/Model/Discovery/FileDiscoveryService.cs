/*
 * Lists the files in one directory that match any of several semicolon-separated wildcard
 * patterns. It raises FileEvent once for each match, so subscribers act on each file as it is
 * found rather than getting a list back.
 */
using System;
using System.IO;

namespace Cyvelix.TaskService.Model.Discovery
{
    public class FileDiscoveryService : IFileDiscoveryService
    {
        #region IFileDiscoveryService Members

        public event EventHandler<FileEventArgs> FileEvent;

        public void Search(string strDirectory, string strPattern)
        {
            DirectoryInfo dirInfo = new DirectoryInfo(strDirectory);

            // "*.dll;*.exe" splits into two patterns that are searched in turn, so a file matching
            // both is reported twice. A null pattern string throws here, before the directory
            // check.
            string[] arPattern = strPattern.Split(new char[] { ';' });

            // A missing directory ends the search with no event and no error.
            if (!dirInfo.Exists) return;

            foreach (String pattern in arPattern)
            {
                FileInfo[] files = dirInfo.GetFiles(pattern);
                if (files != null)
                {
                    foreach (var file in files)
                    {
                        if (FileEvent != null)
                            FileEvent(this, new FileEventArgs(file));
                    }
                }
            }
        }

        #endregion IFileDiscoveryService Members
    }

    public class FileEventArgs : EventArgs
    {
        private FileInfo _fileInfo;

        /// <summary>
        /// Rejects a null file so handlers can read Info without checking it.
        /// </summary>
        internal FileEventArgs(FileInfo fileInfo)
        {
            if (fileInfo == null)
            {
                throw new ArgumentNullException("fileInfo");
            }

            _fileInfo = fileInfo;
        }

        public FileInfo Info
        {
            get
            {
                return _fileInfo;
            }
        }
    }
}
