using System;
using System.IO;

namespace ImporterTests
{
    internal static class TestFiles
    {
        public static string NewFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), "cyvenex-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
