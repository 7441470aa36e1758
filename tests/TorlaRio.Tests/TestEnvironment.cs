using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TorlaRio.Tests
{
    /// <summary>
    /// Points the per-user local application data folder (XDG_DATA_HOME under Mono) at a fresh
    /// temp folder for one test and removes it afterwards.
    /// </summary>
    public sealed class TempLocalAppData : IDisposable
    {
        private readonly string _previous = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        public string Root { get; } = Path.Combine(Path.GetTempPath(), "trtest-" + Guid.NewGuid().ToString("N"));

        public TempLocalAppData()
        {
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Root);
        }

        /// <summary>Creates a folder under the temp root and returns its full path.</summary>
        public string Dir(params string[] parts)
        {
            var path = Path.Combine(Root, Path.Combine(parts));
            Directory.CreateDirectory(path);
            return path;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _previous);
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
