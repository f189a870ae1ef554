/*
 * Base for overlays that tint every guest by a stat. update is a coroutine that loops forever.
 * Each pass reads the park's people, skips anyone who is not a Guest, and sets the colour of a
 * per-guest replacement material registered under visualizerTag. Then it waits 1.5 seconds.
 * Subclasses only map a person to a colour through getStatColorFor. onDestroy removes the tagged
 * replacement from every person in the park.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class PersonStatVisualizer : StatVisualizer {
    protected override void initialize() {
    }

    public override IEnumerator update() {
        while (true) {
            // The list is read again on each pass, so guests who arrived since the last pass get
            // tinted too.
            IList<Person> people = GameController.Instance.park.getPeople();
            for (int i = 0; i < people.Count; i++) {
                Person person = people[i];
                if (!(person is Guest)) {
                    continue;
                }
                if (updateVisualizationFor(person)) {
                    // A frame is yielded only for guests whose entry already existed. On the first
                    // pass every new guest is tinted in the same frame; later passes spread the
                    // work over one guest per frame, so 200 tinted guests take 200 frames plus the
                    // 1.5 second wait.
                    yield return null;
                }
            }
            yield return new WaitForSeconds(1.5f);
        }
    }

    protected override void onDestroy() {
        foreach (Person person in GameController.Instance.park.getPeople()) {
            Utility.destroyMaterialManager(person.transform, visualizerTag, false);
        }
    }

    private bool updateVisualizationFor(Person person) {
        MaterialReplacementManager manager = person.GetComponent<MaterialReplacementManager>();

        MaterialReplacementManager.ReplacementEntry entry = null;
        if (manager != null) {
            entry = manager.getReplacementEntry(visualizerTag);
        }
        else {
            manager = person.gameObject.AddComponent<MaterialReplacementManager>();
        }

        bool hasEntry = entry != null;
        if (!hasEntry) {
            // Each guest gets its own copy of the material, so setting its colour does not
            // recolour other guests.
            Material visualizerMaterial = Instantiate(material);
            entry = manager.pushReplacementMaterial(visualizerMaterial, null, visualizerTag);
        }

        entry.replacementMaterial.color = getStatColorFor(person);

        // Returns true only when an entry existed before this call, which is what update uses to
        // decide whether to yield.
        return hasEntry;
    }

    protected abstract Color getStatColorFor(Person person);
}

public class PersonStatVisualizerHappiness : PersonStatVisualizer {
    protected override Color getStatColorFor(Person person) {
        // Happiness is used directly, so high happiness maps to the positive end of the gradient.
        return ScriptableSingleton<AssetManager>.Instance.negativeToPositiveColorPalette.gradient.Evaluate(person.Happiness);
    }
}

public class PersonStatVisualizerHunger : PersonStatVisualizer {
    protected override Color getStatColorFor(Person person) {
        // The stat is inverted so a high need reads as negative; Hunger 0.8 evaluates the gradient
        // at 0.2. The visualizers below use the same inversion.
        return ScriptableSingleton<AssetManager>.Instance.negativeToPositiveColorPalette.gradient.Evaluate(1f - person.Hunger);
    }
}

public class PersonStatVisualizerNausea : PersonStatVisualizer {
    protected override Color getStatColorFor(Person person) {
        return ScriptableSingleton<AssetManager>.Instance.negativeToPositiveColorPalette.gradient.Evaluate(1f - person.Nausea);
    }
}

public class PersonStatVisualizerThirst : PersonStatVisualizer {
    protected override Color getStatColorFor(Person person) {
        return ScriptableSingleton<AssetManager>.Instance.negativeToPositiveColorPalette.gradient.Evaluate(1f - person.Thirst);
    }
}

public class PersonStatVisualizerTiredness : PersonStatVisualizer {
    protected override Color getStatColorFor(Person person) {
        return ScriptableSingleton<AssetManager>.Instance.negativeToPositiveColorPalette.gradient.Evaluate(1f - person.Tiredness);
    }
}

public class PersonStatVisualizerToilet : PersonStatVisualizer {
    protected override Color getStatColorFor(Person person) {
        return ScriptableSingleton<AssetManager>.Instance.negativeToPositiveColorPalette.gradient.Evaluate(1f - person.ToiletUrgency);
    }
}
