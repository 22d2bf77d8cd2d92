using System;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>Each test starts from a reset engine stand-in and empty PlayerPrefs.</summary>
    public abstract class EngineTest
    {
        [ModuleInitializer]
        internal static void useTempData()
        {
            string dir = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);
            Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", dir);
            Debug.echo = false;
        }

        protected EngineTest()
        {
            StandIn.Reset();
            Screen.width = 1080;
            Screen.height = 1920;
        }
    }
}
