using System;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;

namespace MM25D.Tests
{
    /// <summary>
    /// Runs a test body in a load context of its own, with fresh copies of the game, its
    /// libraries and MonoGame: the game keeps its state in statics, as one game per process.
    /// </summary>
    public static class Isolated
    {
        private static readonly string[] Fresh = { "MM25D", "MM25D.Tests", "MM25DContentLibBase", "BEPUphysics", "Nuclex.Input", "MonoGame.Framework" };

        /// <summary>
        /// Calls the static method the delegate names, as loaded in a new context.
        /// </summary>
        public static void Run(Action body)
        {
            MethodInfo method = body.Method;
            Assembly tests = new FreshContext().LoadFromAssemblyName(method.DeclaringType.Assembly.GetName());
            try
            {
                tests.GetType(method.DeclaringType.FullName)
                    .GetMethod(method.Name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                    .Invoke(null, null);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        private class FreshContext : AssemblyLoadContext
        {
            protected override Assembly Load(AssemblyName name)
            {
                if (Array.IndexOf(Fresh, name.Name) < 0)
                    return null;
                return LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll"));
            }
        }
    }
}
