/*
 * A window body that stores the UIWindowFrame it is attached to when notified.
 */
namespace Parkitect.UI
{
    public class UIWindow : UIWindowBase
    {
        public UIWindowFrame windowFrame { get; private set; }

        public virtual void onAttachedToWindowFrame(UIWindowFrame windowFrame)
        {
            this.windowFrame = windowFrame;
        }
    }
}
