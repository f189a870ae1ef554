// Stand-in for the Unity engine (UnityEngine): hooks the platform's per-frame work into the frame loop.
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    static class PlatformFrameHooks
    {
        // At the end of every EngineHost.Step: culling groups see the frame's camera, then one-frame input resets.
#pragma warning disable CA2255
        [ModuleInitializer]
        internal static void Register() { EngineHost.EndOfFrame += () => { CullingGroup.UpdateAll(); Input.EndFrame(); }; }
#pragma warning restore CA2255
    }
}
