/*
 * Path pillar that rebuilds on terraforming and scales its height to reach the given bottom.
 */
using UnityEngine;

public class SupportPaths : SupportPillar, ITerraformListener
{
	public void onTerraformed ()
	{
		rebuild ();
	}

	public override void setBottom (Vector3 bottom)
	{
		float dy = transform.position.y - bottom.y;

		Vector3 s = transform.localScale;
		s.y = dy;
		transform.localScale = s;

		base.setBottom (bottom);
	}
}
