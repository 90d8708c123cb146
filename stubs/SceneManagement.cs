// Stand-in for Unity's scene loading (UnityEngine.SceneManagement.SceneManager). Scenes are not
// files here: each is built in code by a builder that the program registers under the scene's name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        static Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static string pending;

        public static void AddScene(string name, Action builder) { builders[name] = builder; }

        /// <summary>
        /// At the end of the frame every object not kept by DontDestroyOnLoad is destroyed, then
        /// the scene is built; its objects wake once all of them are there.
        /// </summary>
        public static void LoadScene(string name) { pending = name; }

        internal static void LoadPending()
        {
            if (pending == null) return;
            string name = pending;
            pending = null;
            foreach (var g in Engine.objects.Where(g => g.transform.parent == null && !g.kept).ToList()) Object.Destroy(g);
            Engine.DestroyPending();
            Engine.loading = true;
            builders[name]();
            Engine.loading = false;
            Engine.AwakePending();
        }
    }
}
