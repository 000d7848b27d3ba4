// Stand-in for the Anti-Cheat Toolkit's obscured types: plain values, kept in PlayerPrefs.
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    public struct ObscuredInt
    {
        int _value;

        public static implicit operator ObscuredInt(int value)
        {
            return new ObscuredInt { _value = value };
        }

        public static implicit operator int(ObscuredInt value)
        {
            return value._value;
        }
    }

    public static class ObscuredPrefs
    {
        public static void SetInt(string key, int value)
        {
            PlayerPrefs.SetInt(key, value);
        }
    }
}
