// Stand-in for the Unity engine (UnityEngine): LayerMask with a layer-name table.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator LayerMask(int v) => new LayerMask { m_Mask = v };

        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };
        public static int NameToLayer(string name) => name == null ? -1 : Array.IndexOf(names, name);
    }
}
