/*
 * Moves one fly in a bobbing spiral around a random landing point in its parent's space while
 * facing the main camera. Once killed, it climbs faster and wider until it passes height 10 and is
 * destroyed. Awake randomises phases, speed, direction and height, and the visibility callbacks
 * switch Update on and off.
 */
using UnityEngine;

public class Fly : MonoBehaviour {

    private float maxFlightHeight;
    private float speed;

    private float heightPhaseOffset;
    private float circlePhaseOffset;
    private float radiusPhaseOffset;
    private float spiralCount;
    float killVelocity;
    private bool killed;
    private Vector3 landingPos;


    private float r;


    void Awake()
    {
        // Starts disabled, so Update runs only after Unity reports the fly visible.
        OnBecameInvisible();

        heightPhaseOffset = UnityEngine.Random.Range(0f, 2 * Mathf.PI);
        circlePhaseOffset = UnityEngine.Random.Range(0f, 2 * Mathf.PI);
        radiusPhaseOffset = UnityEngine.Random.Range(0f, 2 * Mathf.PI);
        spiralCount = UnityEngine.Random.Range(2f, 4f);

        // The random sign sets whether the fly circles clockwise or counter-clockwise.
        speed = UnityEngine.Random.Range(1.5f, 3f) * (UnityEngine.Random.Range(0, 2) == 0 ? -1 : 1);
        maxFlightHeight = UnityEngine.Random.Range(0.2f, 0.4f);
        landingPos.y = 0.05f;
        landingPos.x = UnityEngine.Random.Range(-0.1f, 0.1f);
        landingPos.z = UnityEngine.Random.Range(-0.1f, 0.1f);
    }

    // Update is called once per frame
    void Update()
    {
        Vector3 pos = transform.localPosition;

        if (killed)
        {
            // Vertical speed grows by 0.5 per second from zero while the radius widens by 0.05 per
            // second.
            pos.y += killVelocity * Time.deltaTime;
            r += Time.deltaTime / 20;
            killVelocity += Time.deltaTime / 2;

            if (pos.y > 10f)
                Destroy(gameObject);

        }
        else
        {
            // Height oscillates between landingPos.y and landingPos.y + maxFlightHeight, e.g. 0.05
            // to 0.45 when the maximum is 0.4.
            pos.y = landingPos.y + ((1 + Mathf.Sin(Time.time * speed + heightPhaseOffset)) / 2) * maxFlightHeight;
            // The radius is half the height times a sine four times slower, so it can go negative
            // and flip the fly across the centre.
            r = (pos.y / 2) * Mathf.Sin(Time.time / 4 * speed + radiusPhaseOffset);
        }

        pos.x = landingPos.x + r * Mathf.Cos(Time.time * speed * spiralCount + circlePhaseOffset);
        pos.z = landingPos.z + r * Mathf.Sin(Time.time * speed * spiralCount + circlePhaseOffset);

        transform.localPosition = pos;

        // Growing offsets add one radian per second to every angle, varying the motion over time.
        heightPhaseOffset += Time.deltaTime;
        circlePhaseOffset += Time.deltaTime;
        radiusPhaseOffset += Time.deltaTime;

        // Needs a camera tagged main; the fly always faces it.
        this.transform.forward = (UnityEngine.Camera.main.transform.position - this.transform.position);
    }

    void OnBecameVisible()
    {
        enabled = true;
    }

    void OnBecameInvisible()
    {
        enabled = false;
    }

    public void Kill()
    {
        killed = true;
    }
}
