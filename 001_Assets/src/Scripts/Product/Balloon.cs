/*
 * Simulates a bought balloon that floats on a string above the transform it is attached to, then
 * drifts upward and pops once released. Each physics step moves it with a spring pull toward the
 * anchor, random wobble and damping, and draws the string with a two-point LineRenderer. Unity's
 * visibility callbacks switch the component off while an attached balloon is off screen. When that
 * happens it parents itself to the anchor and stores its offset, and restores that offset when
 * shown again. detach() turns it into a free balloon with upward force and schedules Kill, whose
 * override spawns colored pop particles.
 */
using System;
using UnityEngine;

public class Balloon : OngoingEffectProduct
{
    /// <summary>
    /// Receives the balloon that was just released; detach() raises it at most once, because it
    /// clears all subscribers right after calling them.
    /// </summary>
    public delegate void OnDetachedHandler(Balloon balloon);

    public event OnDetachedHandler OnDetached;

    public const float defaultStringLength = 0.5f;
    public const float defaultStringForce = 30f;

    public FabricEvent popSound;
    public ParticleSystem popParticlesGO;

    [NonSerialized]
    public Transform attachedTo;

    [NonSerialized]
    public float stringLength = defaultStringLength;

    [NonSerialized]
    public float stringForce = defaultStringForce;

    [NonSerialized]
    public bool stretch;


    /// <summary>
    /// Vertical scale factor eased toward the target stretch each step; the x and z scales use its
    /// inverse.
    /// </summary>
    private float currentStretchY = 1;
    private Vector3 velocity;
    private LineRenderer lineRenderer;
    private new Rigidbody rigidbody;
    /// <summary>
    /// Offset from the anchor saved in OnDisable; it stays Vector3.zero until the balloon has been
    /// disabled while attached, and OnEnable skips the restore in that case.
    /// </summary>
    private Vector3 goneInvisibleVector;
    private Vector3 goneInvisibleAngularVelocity;
    /// <summary>
    /// Counts clicks on an attached balloon; on the third click the balloon is released.
    /// </summary>
    private int clicks = 0;

    public override void Initialize()
    {
        base.Initialize();

        // Adds between 0 and 0.15 so balloons held by different people don't all float at the same
        // height.
        this.stringLength += UnityEngine.Random.Range(0, .15f);

        // The string is drawn by a LineRenderer on the first child, so the prefab must keep that
        // child at index 0.
        lineRenderer = transform.GetChild(0).GetComponent<LineRenderer>();
        rigidbody = GetComponent<Rigidbody>();
    }

    protected override void Reset()
    {
        base.Reset();

        // Once the balloon is used up it leaves the person's inventory, but the object stays alive
        // so it can float away and pop on its own.
        removeFromInventoryWhenDepleted = true;
        destroyWhenDepleted = false;
    }

    public override void Start()
    {
        base.Start();

        // Places the balloon stringLength above the anchor, shifted by up to 0.125 on x and z, so
        // its first step doesn't begin with a large spring pull.
        if (attachedTo != null)
        {
            Vector3 pos = attachedTo.position;
            pos.x += UnityEngine.Random.value / 8;
            pos.z += UnityEngine.Random.value / 8;
            pos.y += stringLength;
            this.transform.position = pos;
        }

        // Starts disabled when attached, until Unity reports it visible and OnBecameVisible
        // enables it again.
        if (!isPreview)
            OnBecameInvisible();
    }

    public override void onDepleted(Person person)
    {
        base.onDepleted(person);

        // Running out releases the balloon rather than destroying it.
        detach();
    }

    // Pop effects
    protected override void onKill()
    {
        base.onKill();

        if (popParticlesGO != null)
        {
            ParticleSystem particles = GameObject.Instantiate(popParticlesGO);
            particles.transform.position = transform.position;

            // The pop sound plays on the particle object, so it keeps playing after the balloon is
            // gone.
            Fabric.EventManager.Instance.PostEvent(this.popSound.name, particles.gameObject);

            CustomColorsAbstract customColors = this.GetComponent<CustomColorsAbstract>();
            if (customColors != null)
            {
                foreach (ParticleSystem particle in particles.GetComponentsInChildren<ParticleSystem>())
                {
                    // Every particle system in the effect takes the balloon's first custom color.
                    particle.startColor = customColors.getColors()[0];
                }
            }

            // The particle object removes itself after 5 seconds.
            GameObject.Destroy(particles.gameObject, 5);
        }
    }

    private void FixedUpdate()
    {
        if (this.attachedTo == null)
        {
            // this happens whilst loading an existing park and a balloon was just dropped
            // which ended up above the castle out of visible range and floated upward forever.
            // This is a catch all solution for now that we should maybe refactor later.
            if (this.transform.position.y > defaultStringForce)
            {
                // A free balloon higher than defaultStringForce, which is 30, is killed outright.
                Kill();
                return;
            }
        }

        float stringWidth = 0.005f;
        // With an orthographic camera the width follows the zoom: size 6 gives 6 / 2 / 100 = 0.03,
        // and size 2 gives 0.01, which is raised to the 0.02 floor.
        if (Camera.main.orthographic)
            stringWidth = Mathf.Max(0.02f, Mathf.Min(0.04f, Camera.main.orthographicSize / 2 / 100));


        this.lineRenderer.SetWidth(stringWidth, stringWidth);
        // A free balloon draws its string hanging stringLength straight down from itself.
        if (attachedTo != null)
            this.lineRenderer.SetPosition(0, attachedTo.position);
        else
            this.lineRenderer.SetPosition(0, transform.position + stringLength * Vector3.down);

        this.lineRenderer.SetPosition(1, transform.position);


        if (this.attachedTo == null)
        {
            // A free balloon without a ConstantForce has not gone through detach() yet, so it is
            // released properly here.
            if (GetComponent<ConstantForce>() == null)
                detach();
            return;
        }

        // One random value goes into x and z, and six times that value into y on top of a steady
        // 0.05 lift, so attached balloons bob and sway.
        float randomIncrease = UnityEngine.Random.Range(-0.008f, 0.008f);
        this.velocity.x += randomIncrease;
        this.velocity.z += randomIncrease;
        this.velocity.y += 0.05f + (randomIncrease * 6);

        Vector3 diff = (this.attachedTo.position - this.transform.position);
        // A spring toward the anchor in proportion to how far the balloon is beyond stringLength.
        // Horizontal parts are scaled by stringForce (30), and the vertical part is replaced at
        // the next line using a factor of 10.
        Vector3 increase = diff.normalized * (diff.magnitude - stringLength) * stringForce * Time.deltaTime;
        increase.y = (diff.normalized * (diff.magnitude - stringLength) * 10 * Time.deltaTime).y;
        this.velocity += increase;

        // Damping that keeps 96% of the velocity each step, so the spring and wobble don't build
        // up without limit.
        this.velocity *= 0.96f;

        float newStretchY = 1;
        // Stretch applies only when moving faster than 0.2. Falling while above the string length
        // stretches up to 2, for example increase.y of 0.2 gives 1 + 0.2 * 2.75 = 1.55. Rising
        // while below it squashes down to at least 0.8.
        if (this.stretch && this.attachedTo != null)
        {
            float deltaY = transform.position.y - attachedTo.position.y;
            if (this.velocity.magnitude > 0.2f)
            {
                if (deltaY > stringLength && velocity.y < 0)
                {
                    newStretchY = Mathf.Min(2f, 1f + Mathf.Abs(increase.y) * 2.75f);
                }
                else if (deltaY < stringLength && velocity.y > 0)
                {
                    newStretchY = Mathf.Max(0.8f, 1f - (stringLength - deltaY) * 0.6f);
                }
            }
        }
        this.currentStretchY = Mathf.Lerp(this.currentStretchY, newStretchY, Time.deltaTime * 2);
        Vector3 localScale = transform.localScale;
        // x and z use the inverse of the vertical factor, so a stretch of 1.25 makes the balloon
        // 0.8 wide.
        localScale.x = 1 / this.currentStretchY;
        localScale.y = this.currentStretchY;
        localScale.z = 1 / this.currentStretchY;
        transform.localScale = localScale;

        // The velocity is kept in this class and written to the Rigidbody each step, so this
        // field, not the Rigidbody, carries the motion from step to step.
        this.rigidbody.velocity = this.velocity;
    }

    private void OnMouseDown()
    {
        // Clicking a free balloon pops it at once.
        if (this.attachedTo == null)
        {
            Kill();
            return;
        }

        // Pushes the balloon horizontally away from the camera by 2 units of velocity.
        Vector3 dir = this.transform.position - Camera.main.transform.position;
        dir.y = 0;
        this.velocity += dir.normalized * 2;

        ++this.clicks;

        if (this.clicks >= 3 && this.attachedTo != null)
        {
            Person person = this.attachedTo.GetComponentInParent<Person>();
            // One chance in ten that the owner reacts with a sad thought when the balloon is
            // clicked loose.
            if (person != null && UnityEngine.Random.Range(0, 10) == 0)
                person.think(new Thought(I18N.GetString("Hey! My balloon..."), Thought.Emotion.SAD));
            detach();
        }
    }

    private void OnBecameVisible()
    {
        // Attached balloons are disabled while off screen, so showing them again restarts their
        // updates.
        this.enabled = true; // Fix flying balloons, as they don't get updated if they are outside of the view
    }

    // might also be InActive, because people are inside a vehicle
    private void OnBecameInvisible()
    {
        if (this.attachedTo != null)
        {
            // Only attached balloons stop updating; free ones keep running so they can rise and be
            // killed.
            this.enabled = false;
        }
    }


    private void OnEnable()
    {
        // Reverses what OnDisable turned off. The null checks cover OnEnable running before
        // Initialize has set the fields.
        if (lineRenderer != null)
            lineRenderer.enabled = true;

        if (rigidbody != null)
            rigidbody.isKinematic = false;

        // Required so the balloon won't stay attached after a mouse exit while detached.
        transform.parent = gameController.park.unclassifiedParent.transform;
        
        if (this.attachedTo != null &&
            goneInvisibleVector != Vector3.zero)
        {
            // Puts the balloon back at its saved offset from the anchor, which may have moved
            // while the balloon was hidden, and restores its spin.
            this.transform.rotation = Quaternion.identity;

            this.rigidbody.angularVelocity = goneInvisibleAngularVelocity;

            // Required so the balloon won't jump to a weird position after a click from
            // a position from the balloon, which serves as anchor point.
            this.transform.position = this.attachedTo.position + goneInvisibleVector;
        }
    }

    private void OnDisable()
    {
        // Freezes an attached balloon while hidden: the string is hidden and the Rigidbody becomes
        // kinematic.
        if (this.attachedTo != null)
        {
            lineRenderer.enabled = false;

            rigidbody.isKinematic = true;

            // Remember the position the balloon would have relative to its anchor.
            // Must be done before resetting the parent.
            goneInvisibleVector = transform.position - attachedTo.position;

            goneInvisibleAngularVelocity = rigidbody.angularVelocity;

            // This is required if a balloon gets detached in the next frame. But only if it's not
            // being destroyed, otherwise an exception is thrown.
            if(gameObject.activeInHierarchy)
                transform.parent = attachedTo.transform;
        }
    }

    private void detach()
    {
        // Subscribers run before attachedTo is cleared, so they can still see what the balloon was
        // attached to.
        if (OnDetached != null)
        {
            OnDetached(this);
            OnDetached = null;
        }

        attachedTo = null;
        this.transform.parent = null;

        // An upward force of 0.5 makes the free balloon rise, and its presence tells FixedUpdate
        // that detach() has already run.
        ConstantForce force = this.gameObject.AddComponent<ConstantForce>();
        force.force = new Vector3(0, 0.5f, 0);

        // A free balloon pops after 10 seconds if it has not already been killed.
        Invoke("Kill", 10f);
    }
}
