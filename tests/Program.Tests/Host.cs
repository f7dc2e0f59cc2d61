using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Program.Tests
{
    /// <summary>
    /// What the host does for a test: a fresh data folder, a quiet log, and frames stepped until a condition holds.
    /// </summary>
    public static class Host
    {
        public static string NewDataFolder()
        {
            Environment.SetEnvironmentVariable("PROGRAM_LOG", Environment.GetEnvironmentVariable("TEST_LOG") ?? "0");
            var dir = Path.Combine(Path.GetTempPath(), "program-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("PROGRAM_DATA_PATH", dir);
            return dir;
        }

        public static void Run(Func<bool> condition, float seconds = 10f)
        {
            Assert.True(EngineLoop.RunUntil(condition, seconds), "timed out");
        }
    }
}
