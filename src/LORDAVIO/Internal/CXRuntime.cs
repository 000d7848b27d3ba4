/*
 * Supplies a MonoBehaviour for static code to run coroutines on, caching a found CxApi or else
 * creating an object with an empty CXRuntime.
 */
using UnityEngine;

using CoreX;

namespace LORDAVIO.Internal
{
    public class CXRuntime : MonoBehaviour
    {
    }	

	public static class InternalUtil
	{
		static MonoBehaviour _runtime;
		public static MonoBehaviour GetRuntimeBehaviour()
		{
			if (_runtime)
			{
				return _runtime;
			}

			_runtime = MonoBehaviour.FindObjectOfType<CxApi>();

			// Fallback runtime behaviour
			if (!_runtime)
			{
				GameObject o = new GameObject();
				o.name = "[cx-runtime]";
				_runtime = o.AddComponent<CXRuntime>();
			}

			return _runtime;
		}
	}
}
