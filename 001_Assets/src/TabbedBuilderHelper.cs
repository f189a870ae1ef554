/*
 * Re-enables the BuilderBase on the same GameObject whenever this helper component is enabled.
 */
using UnityEngine;

public class TabbedBuilderHelper : MonoBehaviour
{
	private BuilderBase builder;

	public TabbedBuilderHelper()
	{
	}

	private void Awake()
	{
		this.builder = base.GetComponent<BuilderBase>();
	}

	private void OnEnable()
	{
		this.builder.enabled = true;
	}
}
