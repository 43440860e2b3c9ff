// Stand-in engine hooks for the media/scene part (not a Unity API): the scenes the host declares and
// the record of what was sent to Analytics and Android.
using System;
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
    public static partial class Engine
    {
        /// <summary>Scenes SceneManager.LoadScene can build by name; the Action creates the scene's root objects.</summary>
        public static readonly Dictionary<string, Action> DeclaredScenes = new Dictionary<string, Action>();

        /// <summary>Each Analytics event and Android call, as printed ("[Analytics] ...", "[Android] ...").</summary>
        public static readonly List<string> Recorded = new List<string>();

        internal static void Record(string line)
        {
            lock (Recorded)
            {
                Recorded.Add(line);
            }
            Console.WriteLine(line);
        }
    }
}
