/*
 * Added to a person to show a zap. On start the person thinks "Ouch!", loses all tiredness, gets
 * full sugar boost and has smoke attached to their head. Over 180 seconds the custom colours fade
 * from a dark tint back to their defaults. The smoke is removed halfway through, and the component
 * removes itself at the end.
 */
using UnityEngine;

public class Zapped : MonoBehaviour {
    private Color zappedColor = new Color(0.1f, 0.08f, 0.04f);
    private const float duration = 180f;

    private Person person;
    private Color[] defaultColors;
    private Color[] zappedColors;
    private float time;
    private ParticleSystem zappedParticles;

    private void Awake() {
        person = GetComponent<Person>();
        CustomColorsAbstract c = GetComponent<CustomColorsAbstract>();
        if (c != null) {
            defaultColors = c.getColors();
            // Without CustomColorsAbstract, zappedColors stays null and Update does nothing.
            zappedColors = new Color[defaultColors.Length];
        }
    }

    private void Start() {
        person.think(new Thought(I18N.GetString("Ouch!")));
        person.Tiredness = 0f;
        person.SugarBoost = 1f;

        zappedParticles = (ParticleSystem) Instantiate(ScriptableSingleton<AssetManager>.Instance.zappedSmokeGO);
        zappedParticles.transform.parent = person.head.transform;
        zappedParticles.transform.localPosition = Vector3.zero;
    }

    private void Update() {
        if (zappedColors != null) {
            time += Time.deltaTime;
            for (int i = 0; i < zappedColors.Length; i++) {
                // Blends from the dark tint back to the stored defaults. At time 90 the factor is
                // 0.5, halfway between them. From 180 on the factor is 1, the default colour.
                zappedColors[i] = Color.Lerp(zappedColor, defaultColors[i], Mathf.InverseLerp(0, duration, time));
            }
            CustomColorsUtility.recursiveApply(zappedColors, transform, false);

            // The smoke is removed once, at the halfway mark. Setting zappedParticles to null
            // stops it being destroyed again.
            if (time > duration * 0.5f) {
                if (zappedParticles != null) {
                    Destroy(zappedParticles.gameObject);
                    zappedParticles = null;
                }
            }

            if (time > duration) {
                // Destroys only this component, not the person.
                Destroy(this);
            }
        }
    }

    private void OnDestroy() {
        // Removes the smoke if the component is destroyed before the halfway mark.
        if (zappedParticles != null) {
            Destroy(zappedParticles.gameObject);
        }
    }
}
