// A component told when the SerializedMonoBehaviour it belongs to is killed.
public interface OnKillListener
{
    void onKill();
}
