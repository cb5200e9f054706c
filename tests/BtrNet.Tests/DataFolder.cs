using System;
using System.IO;
using Tests.Shared;
using Xunit;

// The engine, BtrNetManager.BtrieveDataPath and BtrNetDALManager.PathBtrieve are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BtrNet.Tests
{
    /// <summary>An empty data folder made by stubs/btrieve/mkbtrdata (2 agendas) in a temp dir.</summary>
    public static class DataFolder
    {
        public static string Create()
        {
            var dir = Path.Combine(Path.GetTempPath(), "btrnet-" + Guid.NewGuid().ToString("N"));
            MkBtrData.Create(dir, 2);
            return dir;
        }
    }
}
