/*
 * Tracks every open UI window frame and the foremost one, which is the last frame in the list that
 * is not pinned. The list order matches drawing order: bringing a frame forward moves it to the
 * end of the list and makes it the last sibling. New content is placed in a fresh frame parented
 * under this controller. If an open frame already has the same unique tag, that frame is raised
 * and highlighted instead. Dragged, created or resized frames pass through every
 * WindowCollisionResolver collected at Awake, then are clamped to the screen.
 */
namespace Parkitect.UI
{
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;
    using System.Collections.ObjectModel;

    public class UIWindowsController : MonoBehaviour
    {
        //singleton
        private static UIWindowsController __instance;

        //properties
        public Texture2D moveCursor;
        public Texture2D resizeCursor;

        /// <summary>
        /// Collected once in Awake, so resolvers that appear in the scene later are not included.
        /// </summary>
        private WindowCollisionResolver[] windowCollisionResolvers;

        //window tracking
        private List<UIWindowFrame> uiWindows = new List<UIWindowFrame>();
        /// <summary>
        /// Null until updateForemostWindow finds a frame that is not pinned.
        /// </summary>
        private UIWindowFrame foremostWindow = null;

        public static UIWindowsController Instance
        {
            get
            {
                if (__instance == null)
                {
                    // The returned object is discarded; the new instance's Awake assigns
                    // __instance.
                    GameObject.Instantiate<UIWindowsController>(ScriptableSingleton<UIAssetManager>.Instance.uiWindowsControllerGO);
                }
                return __instance;
            }
        }

        public RectTransform rectTransform { get; private set; }

        void Awake()
        {
            __instance = this;

            rectTransform = GetComponent<RectTransform>();

            // FindObjectsOfType returns only active objects, so inactive resolvers are left out.
            windowCollisionResolvers = FindObjectsOfType<WindowCollisionResolver>();
        }

        public bool isModalWindowOpen()
        {
            // A modal window counts only while it is the foremost frame.
            return foremostWindow != null && foremostWindow.windowSettings.modal;
        }

        /// <summary>
        /// this should be called whenever a window is being dragged around
        /// </summary>
        /// <param name="windowFrame"></param>
        public void resolveWindowCollisions(UIWindowFrame windowFrame)
        {
            foreach (var collisionResolver in windowCollisionResolvers)
            {
                // Every resolver runs in turn, each seeing the position left by the one before it.
                collisionResolver.resolveCollision(windowFrame);
            }

            // Clamping runs last, so staying on screen takes precedence over the resolvers' moves.
            windowFrame.limitToScreenBounds();
        }

        /// <summary>
        /// this should be called when a window has been either created or resized
        /// </summary>
        /// <param name="windowFrame"></param>
        public void pushOutOfColliders(UIWindowFrame windowFrame)
        {
            foreach (var collisionResolver in windowCollisionResolvers)
            {
                collisionResolver.pushOut(windowFrame);
            }

            windowFrame.limitToScreenBounds();
        }

        public void bringWindowToFront(UIWindowFrame windowFrame)
        {
            // Remove followed by Add moves an existing frame to the end; a frame not yet in the
            // list is simply appended.
            this.uiWindows.Remove(windowFrame);
            this.uiWindows.Add(windowFrame);

            // Keeps hierarchy order, and so drawing order, in step with the list order.
            windowFrame.rectTransform.SetAsLastSibling();

            updateForemostWindow();
        }

        private void addWindow(UIWindowFrame windowFrame)
        {
            // Passing false keeps the frame's local layout from the prefab under the new parent.
            windowFrame.transform.SetParent(this.transform, false);

            uiWindows.Add(windowFrame);
            updateForemostWindow();
        }

        public void removeWindow(UIWindowFrame windowFrame)
        {
            this.uiWindows.Remove(windowFrame);
            updateForemostWindow();
        }

        public void updateForemostWindow()
        {
            // With no windows left, this returns before any change, so foremostWindow keeps its
            // previous value.
            if (uiWindows.Count <= 0)
                return;

            UIWindowFrame newForemostWindow = null;
            // Scans from the front-most end and skips pinned frames. For example, [A, B pinned]
            // gives A. If every frame is pinned, the result is null.
            for (int i = uiWindows.Count - 1; i >= 0; i--)
            {
                var window = uiWindows[i];
                if (window.pinned)
                {
                    continue;
                }

                newForemostWindow = window;
                break;
            }

            // Listeners are notified only on a real change, with the old frame getting false
            // before the new one gets true.
            if (newForemostWindow == foremostWindow)
                return;

            if (foremostWindow != null)
            {
                foremostWindow.onForemostChanged(false);
            }
            foremostWindow = newForemostWindow;
            if (foremostWindow != null)
            {
                foremostWindow.onForemostChanged(true);
            }
        }

        public bool closeForemostWindow()
        {
            if (foremostWindow != null)
            {
                foremostWindow.close();
                // Returns true whenever a foremost frame existed and was asked to close.
                return true;
            }
            return false;
        }

        public ReadOnlyCollection<UIWindowFrame> getWindows()
        {
            // AsReadOnly wraps the live list rather than copying it, so callers see later changes.
            return this.uiWindows.AsReadOnly();
        }

        private UIWindowFrame getTaggedWindow(object uniqueTag)
        {
            // A null tag never matches, so untagged windows are never deduplicated.
            if (uniqueTag != null)
            {
                foreach (UIWindowFrame window in uiWindows)
                {
                    // Equals is called on the requested tag, so string tags compare by value.
                    if (uniqueTag.Equals(window.windowSettings.uniqueTag))
                    {
                        // Finding a match has side effects: the frame is raised and highlighted
                        // before it is returned.
                        bringWindowToFront(window);
                        window.highlight();

                        return window;
                    }
                }
            }
            return null;
        }

        private object getWindowTag(GameObject windowPrefab, object uniqueTagDefaultValue)
        {
            // An explicit tag wins over the prefab's own uniqueTagString, and an empty
            // uniqueTagString means no tag.
            if (uniqueTagDefaultValue != null)
            {
                return uniqueTagDefaultValue;
            }

            // Passing true for includeInactive also finds settings on disabled children.
            var windowSettings = windowPrefab.GetComponentInChildren<UIWindowSettings>(true);
            if (windowSettings != null && windowSettings.uniqueTagString.Length > 0)
            {
                return windowSettings.uniqueTagString;
            }
            return null;
        }

        public T spawnWindowFromPrefab<T>(T contentPrefab, object uniqueTag = null) where T:UIWindow
        {
            uniqueTag = getWindowTag(contentPrefab.gameObject, uniqueTag);

            var taggedWindow = getTaggedWindow(uniqueTag);
            if (taggedWindow != null)
            {
                // Returns the content already inside the existing frame, not a new copy of the
                // prefab.
                return taggedWindow.GetComponentInChildren<T>();
            }


            // The prefab is cloned here; spawnWindow instead frames the content object it was
            // given, without copying it.
            var spawnedContent = (T)GameObject.Instantiate(contentPrefab);
            instantiateWindow(spawnedContent, uniqueTag);
            return spawnedContent;
        }

        public UIWindowFrame spawnWindow(UIWindow windowContent, object uniqueTag = null)
        {
            uniqueTag = getWindowTag(windowContent.gameObject, uniqueTag);

            var taggedWindow = getTaggedWindow(uniqueTag);
            if (taggedWindow != null)
            {
                return taggedWindow;
            }

            return instantiateWindow(windowContent, uniqueTag);
        }

        private UIWindowFrame instantiateWindow(UIWindow windowContent, object uniqueTag = null)
        {
            UIWindowFrame windowFrame = (UIWindowFrame) GameObject.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.uiWindowFrameGO);
            // The frame is registered and parented before content is set. The tag is written
            // afterwards, and only from then on can getTaggedWindow match it.
            addWindow(windowFrame);
            windowFrame.setContent(windowContent);
            windowFrame.windowSettings.uniqueTag = uniqueTag;
            return windowFrame;
        }
    }
}
