// A tool staff carry in their hand (broom, wrench); the animator holds it differently than a carried item.
public class ToolItem : Item {
}
