// Stand-in for the Unity engine (UnityEngine): Animator that keeps its parameters, layers and the state it was told to
// play (time runs on Time.time times speed, plus Update(dt)); no clips are sampled, the only transitions taken are
// the controller's trigger transitions (a trigger set plays its state at once).
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }
    public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }

    public struct AnimatorStateInfo
    {
        internal int full, shortHash, tag, layer;
        internal float time, len;
        internal bool looping;
        public int fullPathHash { get { return full; } }
        public int shortNameHash { get { return shortHash; } }
        public int tagHash { get { return tag; } }
    }

    // The controller asset: its layers and states. AddLayer/AddState are host hooks standing in for the asset's content.
    public class RuntimeAnimatorController : Object
    {
        internal readonly List<string> layers = new List<string> { "Base Layer" };
        internal readonly List<AnimatorStateInfo> states = new List<AnimatorStateInfo>();
        internal readonly Dictionary<int, string> triggers = new Dictionary<int, string>();
        public void AddTransition(string trigger, string toState) { triggers[Animator.StringToHash(trigger)] = toState; }
        public void AddLayer(string name) { layers.Add(name); }
        public void AddState(string fullPath, string tag, float length, bool loop)
        {
            int dot = fullPath.LastIndexOf('.');
            string shortName = fullPath.Substring(dot + 1);
            states.Add(new AnimatorStateInfo { layer = Math.Max(layers.IndexOf(dot < 0 ? "" : fullPath.Substring(0, dot)), 0), full = Animator.StringToHash(fullPath), shortHash = Animator.StringToHash(shortName), tag = tag == null ? 0 : Animator.StringToHash(tag), len = length, looping = loop });
        }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class Animator : Behaviour
    {
        [Serializable] sealed class Layer { public AnimatorStateInfo state; public float weight, elapsed, synced; }
        // Lists, not dictionaries, so that Object.Instantiate gives the copy its own parameters and states.
        PropertySheet parameters = new PropertySheet();
        List<Layer> layerStates = new List<Layer>();
        List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
        float _speed = 1f;

        [SerializeField] RuntimeAnimatorController controller; // serialized: a copy keeps its controller
        public RuntimeAnimatorController runtimeAnimatorController { get { return controller; } set { controller = value; } }
        public bool fireEvents { get; set; } = true;
        public Vector3 lookAtPosition { get; private set; }
        public float lookAtWeight { get; private set; }
        public float speed { get { return _speed; } set { for (int i = 0; i < layerStates.Count; i++) if (layerStates[i] != null) Sync(i); _speed = value; } }
        public int layerCount { get { return runtimeAnimatorController != null ? runtimeAnimatorController.layers.Count : 1; } }

        // Unity hashes names with CRC-32.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            }
            return (int)~crc;
        }

        public void SetBool(string name, bool value) { parameters.Set(StringToHash(name), value); }
        public void SetBool(int id, bool value) { parameters.Set(id, value); }
        public bool GetBool(int id) { return parameters.Get<bool>(id); }
        public void SetFloat(int id, float value) { parameters.Set(id, value); }
        public void SetInteger(int id, int value) { parameters.Set(id, value); }
        public void SetTrigger(int id)
        {
            if (controller != null && controller.triggers.TryGetValue(id, out string state)) Play(state);
            else parameters.Set(id, true);
        }
        public void ResetTrigger(int id) { parameters.Set(id, false); }

        public int GetLayerIndex(string layerName) { return runtimeAnimatorController != null ? runtimeAnimatorController.layers.IndexOf(layerName) : layerName == "Base Layer" ? 0 : -1; }
        public string GetLayerName(int layerIndex) { return runtimeAnimatorController != null ? runtimeAnimatorController.layers[layerIndex] : "Base Layer"; }
        public float GetLayerWeight(int layerIndex) { return LayerAt(layerIndex).weight; }
        public void SetLayerWeight(int layerIndex, float weight) { LayerAt(layerIndex).weight = weight; }
        public void SetLookAtPosition(Vector3 position) { lookAtPosition = position; }
        /// <summary>
        /// Only the overall weight is kept; bodyWeight and headWeight are ignored, whereas Unity
        /// applies all three to look-at IK.
        /// </summary>
        public void SetLookAtWeight(float weight, float bodyWeight, float headWeight) { lookAtWeight = weight; }

        Layer LayerAt(int i)
        {
            if (i < 0 || i >= layerCount) throw new IndexOutOfRangeException("Invalid Layer Index '" + i + "'");
            while (layerStates.Count <= i) layerStates.Add(null);
            return layerStates[i] ?? (layerStates[i] = new Layer { weight = i == 0 ? 1f : 0f, synced = Time.time, state = new AnimatorStateInfo { len = 1f } });
        }
        Layer Sync(int i)
        {
            Layer l = LayerAt(i);
            l.elapsed += (Time.time - l.synced) * _speed; l.synced = Time.time;
            return l;
        }

        public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
        public void Play(string stateName, int layer, float normalizedTime)
        {
            string full = stateName.Contains(".") ? stateName : GetLayerName(Math.Max(layer, 0)) + "." + stateName;
            Enter(StringToHash(full), StringToHash(stateName.Substring(stateName.LastIndexOf('.') + 1)), layer, normalizedTime);
        }
        public void Play(int stateNameHash) { Play(stateNameHash, -1, float.NegativeInfinity); }
        public void Play(int stateNameHash, int layer, float normalizedTime) { Enter(stateNameHash, stateNameHash, layer, normalizedTime); }

        void Enter(int full, int shortHash, int layer, float normalizedTime)
        {
            var info = new AnimatorStateInfo { full = full, shortHash = shortHash, len = 1f };
            if (runtimeAnimatorController != null)
                foreach (AnimatorStateInfo s in runtimeAnimatorController.states)
                    if ((s.full == full || s.shortHash == full) && (layer < 0 || s.layer == layer)) { info = s; break; }
            layer = layer >= 0 ? layer : info.layer;
            Layer l = Sync(layer);
            AnimatorStateInfo old = Current(layer);
            bool same = old.full == info.full && old.full != 0;
            l.state = info;
            if (!same || !float.IsNegativeInfinity(normalizedTime)) l.elapsed = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime * info.len;
            if (same) return;
            if (old.full != 0) foreach (StateMachineBehaviour b in behaviours.ToArray()) b.OnStateExit(this, old, layer);
            foreach (StateMachineBehaviour b in behaviours.ToArray()) b.OnStateEnter(this, Current(layer), layer);
        }
        AnimatorStateInfo Current(int layer)
        {
            Layer l = Sync(layer);
            AnimatorStateInfo s = l.state;
            if (s.full != 0 && !s.looping && l.elapsed >= s.len)
            {
                // a clip that is not looped ends: its exit transition goes back to the layer's entry
                l.state = new AnimatorStateInfo { len = 1f };
                l.elapsed = 0f;
                foreach (StateMachineBehaviour b in behaviours.ToArray()) b.OnStateExit(this, s, layer);
                s = l.state;
            }
            float n = s.len > 0f ? l.elapsed / s.len : 0f;
            s.time = n;
            return s;
        }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return Current(layerIndex); }
        public void Update(float deltaTime) { for (int i = 0; i < layerStates.Count; i++) if (layerStates[i] != null) Sync(i).elapsed += deltaTime * _speed; }
        public void Rebind() { layerStates.Clear(); }
    }

    public static class AnimatorUtility
    {
        /// <summary>
        /// Does nothing in this stub. Unity removes the GameObject's child transform hierarchy
        /// except the exposed transforms, so child objects stay findable here.
        /// </summary>
        public static void OptimizeTransformHierarchy(GameObject go, string[] exposedTransforms) { }
    }
}
