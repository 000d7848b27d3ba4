/*
 * Before the first scene loads, stores the assembly holding this class in
 * EnvironmentSettings.NativeAssembly for other code.
 */
using System.Reflection;
using UnityEngine;

namespace Adverty
{
    internal class NativeAssemblyGetter
    {
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void OnBeforeSceneLoad()
        {
            EnvironmentSettings.NativeAssembly = typeof(NativeAssemblyGetter).Assembly;
        }
    }
}
