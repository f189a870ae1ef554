/*
 * Data for a named special person, edited in the inspector. It holds names, a tag, appearance
 * selectors and trait values, each value next to its own use flag. The nested selectors SkinColor,
 * PersonColor, Eyes and Brows turn into concrete values. For RANDOM they draw from the
 * System.Random passed in, so a seeded generator gives the same result again; otherwise they
 * return the stored value or palette entry. UniquePersonKickstarter adds backer fields. id is
 * overwritten by UniquePersonManager when it loads.
 */
using System;
using UnityEngine;

[Serializable]
public class UniquePerson {
    public enum Tag {
        NONE,
        GORDON
    }

    [Serializable]
    public class SkinColor {
        public enum Type {
            RANDOM,
            CUSTOM,
            SPECIFIC,
        }
        public Type type;
        public Color customColor;
        public int specificColorIndex;

        public Color getColor(System.Random randomGenerator) {
            if (type == Type.RANDOM) {
                return ScriptableSingleton<AssetManager>.Instance.skinColorPalette.getRandomColor(randomGenerator);
            }
            else if (type == Type.SPECIFIC) {
                // specificColorIndex must be a valid index into the skin palette's colors.
                return ScriptableSingleton<AssetManager>.Instance.skinColorPalette.colors[specificColorIndex];
            }
            else {
                // CUSTOM, and any other type value, falls through to the stored colour.
                return customColor;
            }
        }
    }

    [Serializable]
    public class PersonColor {
        public enum Type {
            RANDOM,
            CUSTOM,
        }
        public Type type;
        public Color customColor;

        public Color getColor(System.Random randomGenerator) {
            if (type == Type.RANDOM) {
                return Utility.RandomSaturatedColor(randomGenerator);
            }
            else {
                return customColor;
            }
        }
    }

    [Serializable]
    public class Eyes {
        public enum Type {
            RANDOM,
            SPECIFIC,
        }
        public Type type;
        public int eyesIndex;

        public int getEyesIndex(System.Random randomGenerator) {
            if (type == Type.RANDOM) {
                // The upper bound is exclusive, so with 8 eye offsets the result is 0 to 7.
                return randomGenerator.Next(0, ScriptableSingleton<PeopleFaceMaterialManager>.Instance.eyeUVOffsets.Length);
            }
            else {
                return eyesIndex;
            }
        }
    }

    [Serializable]
    public class Brows {
        public enum Type {
            RANDOM,
            SPECIFIC,
        }
        public Type type;
        public int browsIndex;

        public int getBrowsIndex(System.Random randomGenerator) {
            if (type == Type.RANDOM) {
                // The upper bound is exclusive, so the result is a valid index into browUVOffsets.
                return randomGenerator.Next(0, ScriptableSingleton<PeopleFaceMaterialManager>.Instance.browUVOffsets.Length);
            }
            else {
                return browsIndex;
            }
        }
    }

    [Serializable]
    public class SpecialThoughtEntry {
        public Thought.Emotion emotion;
        public string text;
    }

    public string forename, surname, nickname;
    public Tag tag;

    public BodyPartsContainer bodyPartsContainer;
    public VOContainer voiceContainer;
    public SkinColor skinColor;
    public PersonColor hairColor;
    public PersonColor customColorSlot2;
    public PersonColor customColorSlot3;
    public Eyes eyes;
    public Brows brows;

    public bool useGender;
    public Person.Gender gender;

    public bool useNauseaTolerance;
    [Range(0f, 1f)]
    public float nauseaTolerance;

    public bool useMoney;
    public float money;

    public bool useIntensity;
    [Range(0f, 1f)]
    public float minIntensity, maxIntensity;

    public bool usePatience;
    [Range(0f, 1f)]
    public float patience;

    public bool useGrumpiness;
    [Range(0f, 1f)]
    public float grumpiness;

    public bool useTidiness;
    [Range(0f, 1f)]
    public float tidiness;

    public bool useGenerosity;
    [Range(0f, 1f)]
    public float generosity;

    public SpecialThoughtEntry[] specialThoughts;

    [HideInInspector]
    public int id;

    public bool hasName() {
        // True as soon as any one of the three names is non-empty.
        return forename.Length > 0 || surname.Length > 0 || nickname.Length > 0;
    }
}

[Serializable]
public class UniquePersonKickstarter : UniquePerson {
    [Multiline]
    public string comment;
    /// <summary>
    /// UniquePersonManager uses this to skip duplicate backers when merging.
    /// </summary>
    public int backerID;
    public int pledgeTier;
}
