/*
 * Draws one short-lived lightning bolt with a LineRenderer. The straight line from startPoint to
 * endPoint is split by repeated midpoint displacement, with each pass halving the horizontal
 * jitter. Occasional forks spawn further, thinner bolts from the prefab. Once the line is built,
 * the bolt fades its color in while its width shrinks to zero over about half a second, then
 * destroys itself.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LightningBolt : MonoBehaviour
{
	/// <summary>
	/// NonSerialized, so these keep the values set in code or by a parent bolt, not values stored
	/// on the prefab.
	/// </summary>
	[System.NonSerialized]
    public float maximumOffset = 10f;
    [System.NonSerialized]
    public float forkChance = 0.1f;
    [System.NonSerialized]
    public float width = 0.4f;

    struct Segment
    {
        public Vector3 startPoint, endPoint;

        public Segment(Vector3 startPoint, Vector3 endPoint)
        {
            this.startPoint = startPoint;
            this.endPoint = endPoint;
        }
    }

    private LineRenderer line;
    private List<Segment> segmentList = new List<Segment>();
    private Vector3 startPoint = Vector3.up;
    private Vector3 endPoint = Vector3.zero;

	void Start ()
    {
	    line = gameObject.GetComponent<LineRenderer>();
        StartCoroutine(Lightning());
    }

    /// <summary>
    /// Takes effect only if called before Start runs the coroutine, i.e. right after instantiation.
    /// </summary>
    public void setPoints(Vector3 start, Vector3 end)
    {
        startPoint = start;
        endPoint = end;
    }

	IEnumerator Lightning ()
	{
        segmentList.Add(new Segment(startPoint, endPoint));

        float offsetAmount = maximumOffset;

        // Passes equal startPoint.y / 10 rounded up, capped at 5, and each pass doubles the
        // segments: a start at y 30 gives 3 passes and 8 segments, while y 50 or more gives 32.
        for (int i = 0; i < System.Math.Min(startPoint.y / 10f, 5); i++)
        {
            List<Segment> subSegmentList = new List<Segment>();

            foreach (Segment segment in segmentList)
            {
                Vector3 midPoint = (segment.startPoint + segment.endPoint) / 2f;
                // Jitter is on x and z only, so heights stay on the straight line.
                midPoint += new Vector3(UnityEngine.Random.Range(-offsetAmount, offsetAmount), 0f, UnityEngine.Random.Range(-offsetAmount, offsetAmount));

                subSegmentList.Add(new Segment(segment.startPoint, midPoint));
                subSegmentList.Add(new Segment(midPoint, segment.endPoint));

                if (UnityEngine.Random.value < forkChance)
                {
                    Vector3 forkDirection = midPoint - segment.startPoint;
                    Vector3 forkEndPoint = ((forkDirection + new Vector3(UnityEngine.Random.Range(-offsetAmount, offsetAmount), 0f, UnityEngine.Random.Range(-offsetAmount, offsetAmount))) * 0.7f) + midPoint;

                    // Fields set straight after Instantiate are in place before the fork's Start
                    // builds its line on a later frame. Each fork's forkChance halves and its
                    // width shrinks by 0.7, so forking dies out.
                    LightningBolt forkedBolt = LightningBolt.Instantiate<LightningBolt>(ScriptableSingleton<AssetManager>.Instance.lightningBoltGO);
                    forkedBolt.startPoint = midPoint;
                    forkedBolt.endPoint = forkEndPoint;
                    forkedBolt.maximumOffset = offsetAmount;
                    forkedBolt.forkChance = forkChance / 2f;
                    forkedBolt.width = width * 0.7f;
                }
            }

            segmentList = subSegmentList;
            offsetAmount /= 2f;
        }

        // N segments need N + 1 points: the N start points, then the last end point.
        line.SetVertexCount(segmentList.Count + 1);
        line.SetPositions(segmentList.Select(s => s.startPoint).ToArray());
        line.SetPosition(segmentList.Count, segmentList.Last().endPoint);

		float t = 0f;
	    while (t < 1f)
		{
		  // Advances 2 per second of game time, so the fade lasts about 0.5 seconds.
		  t = Mathf.Clamp01(t + Time.deltaTime * 2f);

            Color color = Color.white;
            color.a = t;

            float newWidth = Mathf.Lerp(width, 0f, t);
            line.SetColors(color, color);
		    line.SetWidth(newWidth, newWidth);

            yield return null;
		}

        Destroy(gameObject);
	}
}
