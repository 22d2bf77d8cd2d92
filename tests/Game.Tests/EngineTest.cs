using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>Each test starts from a reset engine stand-in and empty PlayerPrefs.</summary>
    public abstract class EngineTest : IDisposable
    {
        [ModuleInitializer]
        internal static void useTempData()
        {
            string dir = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);
            Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", dir);
            Debug.echo = false;
        }

        /// <summary>The game's static fields as a fresh process has them (collections with their
        /// first items), taken once before any test runs.</summary>
        static readonly List<KeyValuePair<FieldInfo, object>> initialStatics = snapshot();

        static List<KeyValuePair<FieldInfo, object>> snapshot()
        {
            var list = new List<KeyValuePair<FieldInfo, object>>();
            foreach (Type t in typeof(SongData).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
            {
                RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsLiteral) continue;
                    object v = f.GetValue(null);
                    list.Add(new KeyValuePair<FieldInfo, object>(f, v is ICollection c && !(v is Array) ? new object[] { v, c.Cast<object>().ToList() } : v));
                }
            }
            return list;
        }

        protected EngineTest()
        {
            StandIn.Reset();
            foreach (var p in initialStatics)
            {
                object v = p.Value;
                if (v is object[] pair && pair.Length == 2 && pair[1] is List<object> items)
                {
                    v = pair[0];
                    v.GetType().GetMethod("Clear").Invoke(v, null);
                    if (v is IList l) foreach (object item in items) l.Add(item);
                    else if (v is IDictionary d) foreach (object item in items) d.Add(((dynamic)item).Key, ((dynamic)item).Value);
                }
                if (!p.Key.IsInitOnly) p.Key.SetValue(null, v);
                // A queue's action that was running when the engine was reset never completes.
                if (v is QuaroNor.ActionQueue queue) queue.clear();
            }
            Screen.width = 1080;
            Screen.height = 1920;
        }
    
        /// <summary>A script's exception is logged by the engine and the frame goes on, as in Unity;
        /// a test still fails on one.</summary>
        public void Dispose()
        {
            Assert.Empty(StandIn.exceptions);
        }
    }
}
