/*
 * Loads cursor files embedded in this assembly. Each cursor is created once, when the class is
 * initialized. A path such as "Cursors/cross.cur" becomes "Core.Map.Resources.Cursors.cross.cur",
 * and a name missing from the manifest throws with the full list of available names.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Input;

namespace Core.Map.Resources
{
    public static class MapEmbeddedResources
    {
        private static Assembly s_currentAssembly;
        private static string s_currentNamespace;

        public static string[] AvailableResources { get; private set; }

        private static Stream GetResourceStream(string resourcePath)
        {
            if (string.IsNullOrEmpty(s_currentNamespace))
            {
                InitResources();
            }

            resourcePath = s_currentNamespace + "." + resourcePath.Replace("/", ".");
            if (!AvailableResources.Contains(resourcePath))
            {
                throw new Exception(resourcePath + " dosen't exist in AvailableResources.\r\nAvailableResources: " + string.Join("\r\n", AvailableResources));
            }
            return s_currentAssembly.GetManifestResourceStream(resourcePath);
        }

        private static Cursor GetCursorFromResources(string resourcePath)
        {
            return new Cursor(GetResourceStream(resourcePath));
        }

        /// <summary>
        /// Runs on the first lookup. The namespace comes from this class, so resources must sit
        /// under it.
        /// </summary>
        private static void InitResources()
        {
            s_currentAssembly = Assembly.GetExecutingAssembly();
            s_currentNamespace = MethodBase.GetCurrentMethod().DeclaringType.Namespace;
            AvailableResources = s_currentAssembly.GetManifestResourceNames();
        }

        /// <summary>
        /// Static initializers run at type initialization, so a failed load surfaces as a
        /// TypeInitializationException on first use of the class.
        /// </summary>
        public static Cursor Cross { get; } = GetCursorFromResources("Cursors/cross.cur");

        public static Cursor CrossPlus { get; } = GetCursorFromResources("Cursors/cross_plus.cur");

        public static Cursor CrossMinus { get; } = GetCursorFromResources("Cursors/cross_minus.cur");
    }
}
