/*
 * Holds the single IronPython engine and its runtime as static properties, which the `Code` and
 * `Scope` types read. `Initialize` must run before either type is used, and `Finalize` shuts the
 * runtime down.
 */
using Microsoft.Scripting.Hosting;
using IronPython.Hosting;

namespace DorsaNia
{
    class ScriptManager
    {
        public static ScriptRuntime Runtime { get; private set; }
        public static ScriptEngine Engine { get; private set; }
        public static bool Initialize()
        {
            ScriptManager.Engine = Python.CreateEngine();
            ScriptManager.Runtime = ScriptManager.Engine.Runtime;
            return true;
        }
        /// <summary>
        /// Safe to call before `Initialize`: a null runtime is skipped, and the method still
        /// returns true.
        /// </summary>
        public static bool Finalize()
        {
            if (ScriptManager.Runtime != null)
            {
                ScriptManager.Runtime.Shutdown();
            }
            return true;
        }
    }
}
