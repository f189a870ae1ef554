/*
 * Weighted random name picker. probabilitySums holds ascending running totals parallel to names,
 * and a uniform value up to the last total selects a name by binary search.
 */
using UnityEngine;

public class NameList : ScriptableObject {
    [SerializeField]
    private string[] names;

    [SerializeField]
    private float[] probabilitySums;

    public void setValues(string[] names, float[] probabilitySums) {
        this.names = names;
        this.probabilitySums = probabilitySums;
    }

    public string getRandom() {
        return getName(Random.Range(0.0f, getMaxProbabilityValue()));
    }

    public string getName(float probabilityValue) {
        // A miss returns the complement of the next larger entry: sums [0.5, 0.8, 1.0] with 0.6
        // pick names[1].
        int index = System.Array.BinarySearch(probabilitySums, probabilityValue);
        if (index < 0) {
            index = ~index;
        }
        if (index < 0) {
            index = 0;
        }
        return names[index];
    }

    public float getMaxProbabilityValue() {
        return probabilitySums[probabilitySums.Length - 1];
    }
}
