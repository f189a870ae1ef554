using System.Collections.Generic;

// The handlers the cancel key (Escape) works through: the last one pushed is the one that gets closed first.
public class EscapeHierarchy
{
	public delegate void EscapeHandler();

	private static EscapeHierarchy __instance;

	public static EscapeHierarchy Instance
	{
		get
		{
			if (__instance == null)
			{
				__instance = new EscapeHierarchy();
			}
			return __instance;
		}
	}

	private readonly List<EscapeHandler> handlers = new List<EscapeHandler>();

	public void push(EscapeHandler handler)
	{
		handlers.Remove(handler);
		handlers.Add(handler);
	}

	public void remove(EscapeHandler handler)
	{
		handlers.Remove(handler);
	}

	public EscapeHandler getCurrent()
	{
		for (int i = handlers.Count - 1; i >= 0; i--)
		{
			// skip handlers whose owner has been destroyed in the meantime
			UnityEngine.Object owner = handlers[i].Target as UnityEngine.Object;
			if (!ReferenceEquals(owner, null) && owner == null)
			{
				handlers.RemoveAt(i);
				continue;
			}
			return handlers[i];
		}
		return null;
	}
}
