using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("Program.Tests.AppStartsFirst", "Program.Tests")]

namespace Program.Tests
{
    /// <summary>
    /// What the host does for a test: a fresh data folder, a quiet log, and frames stepped until a condition holds.
    /// </summary>
    public static class Host
    {
        static readonly string s_Data = Path.Combine(Path.GetTempPath(), "program-tests", Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The data folder emptied, as on a fresh install. It is one folder for the whole run, since the app keeps
        /// paths under it in statics, as a process would.
        /// </summary>
        public static string NewDataFolder()
        {
            Environment.SetEnvironmentVariable("PROGRAM_LOG", Environment.GetEnvironmentVariable("TEST_LOG") ?? "0");
            Environment.SetEnvironmentVariable("PROGRAM_DATA_PATH", s_Data);
            if (Directory.Exists(s_Data)) Directory.Delete(s_Data, true);
            Directory.CreateDirectory(s_Data);
            PlayerPrefs.DeleteAll();
            return s_Data;
        }

        public static void Run(Func<bool> condition, float seconds = 10f)
        {
            Assert.True(EngineLoop.RunUntil(condition, seconds), "timed out");
        }
    }

    /// <summary>
    /// The app's start-up tests run first, in a process whose app statics no other test has touched yet.
    /// </summary>
    public sealed class AppStartsFirst : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections) =>
            collections.OrderBy(c => c.DisplayName.Contains(nameof(StartTests)) ? 0 : 1).ThenBy(c => c.DisplayName);
    }
}
