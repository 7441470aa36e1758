/*
 * Keeps a running byte total from raw counts or from the lengths of files on disk. A file that
 * cannot be read adds nothing to the total, and its error is logged instead of being thrown. This
 * lets a caller sum many paths without stopping at the first missing or locked file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TorlaRio.Core.Helpers;

namespace TorlaRio.Core {
    public class FileSizeCounter {
        long _totalBytes = 0;
        public long TotalBytes { get { return _totalBytes; } }

        public void Add(long bytes) {
            _totalBytes += bytes;
        }

        public void Add(string path) {
            var result = GetFileSize(path);
            // Size is null after a failure, so GetValueOrDefault adds 0. For example, totals of
            // 100, then a missing file, then 50 end at 150.
            _totalBytes += result.Size.GetValueOrDefault();
            if (result.Error != null) {
                LogHelper.Error("", result.Error, true);
            }
        }

        /// <summary>
        /// Never throws: any exception from FileInfo is wrapped and returned in Error.
        /// </summary>
        GetFileSizeResult GetFileSize(string path) {
            GetFileSizeResult result = new GetFileSizeResult();
            result.Path = path;
            try {
                result.Size = new FileInfo(path).Length;
            }
            catch (Exception e) {
                result.Error = new Exception("FSC: Get file size error", e);
            }
            return result;
        }
    }

    public class GetFileSizeResult {
        public string Path { get; set; }
        public long? Size { get; set; }
        public Exception Error { get; set; }
    }
}
