// Stand-in for the Unity engine (UnityEngine): coroutine handles and yield instructions, AsyncOperation.
using System;
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal object wait;
        internal float until;
        internal long tick;
        internal int frame;
        internal bool done;
        internal Coroutine parent;
    }

    public sealed class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float end = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (end < 0f) end = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < end) return true;
                end = -1f;
                return false;
            }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal Action run;
        bool allow = true;
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get { return allow; } set { allow = value; } }
        /// <summary>
        /// Handlers added after Complete has run are never called in this stub. Unity instead calls
        /// a handler at once if it is added after the operation has finished.
        /// </summary>
        public event Action<AsyncOperation> completed;
        internal void Complete() { isDone = true; progress = 1f; completed?.Invoke(this); }
    }
}
