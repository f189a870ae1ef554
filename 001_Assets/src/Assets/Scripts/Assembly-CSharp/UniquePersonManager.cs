/*
 * Keeps the unique persons and tracks which of their ids are free to be given out. OnEnable
 * numbers the kickstarter persons first and then the regular ones, and marks every id free.
 * Callers pick a random free id, reserve it while it is used and return it afterwards. Nothing
 * here stops the same id being picked twice if it is not reserved.
 */
using System;
using System.Collections.Generic;

public class UniquePersonManager : ScriptableSingleton<UniquePersonManager> {
    [UnityEngine.SerializeField]
    private UniquePerson[] uniquePersons;
    [UnityEngine.SerializeField]
    private UniquePersonKickstarter[] kickstarterPersons;

    [NonSerialized]
    private List<UniquePerson> totalUniquePersons = new List<UniquePerson>();
    [NonSerialized]
    private List<int> totalAvailableUniquePersons = new List<int>();

    public void OnEnable() {
        // Both lists are cleared first so a repeated OnEnable rebuilds the ids from scratch and
        // does not append duplicates.
        totalUniquePersons.Clear();
        totalAvailableUniquePersons.Clear();
        foreach (UniquePerson uniquePerson in kickstarterPersons) {
            addAvailableUniquePerson(uniquePerson);
        }
        foreach (UniquePerson uniquePerson in uniquePersons) {
            addAvailableUniquePerson(uniquePerson);
        }
    }

    private void addAvailableUniquePerson(UniquePerson uniquePerson) {
        // The id equals the list index, so getUniquePerson is a direct lookup. With 3 kickstarter
        // and 2 regular persons, the regular ones get ids 3 and 4.
        uniquePerson.id = totalUniquePersons.Count;
        totalUniquePersons.Add(uniquePerson);
        totalAvailableUniquePersons.Add(uniquePerson.id);
    }

    public void addKickstarterPersons(List<UniquePersonKickstarter> newKickstarterPersons) {
        List<UniquePersonKickstarter> kickstarterPersonsList = new List<UniquePersonKickstarter>(kickstarterPersons);
        foreach (UniquePersonKickstarter kickstarterPerson in newKickstarterPersons) {
            // A new entry is added only if no existing entry has the same backerID.
            if (kickstarterPersonsList.FindIndex((x) => x.backerID == kickstarterPerson.backerID) < 0) {
                kickstarterPersonsList.Add(kickstarterPerson);
            }
        }
        // Only the serialized array is replaced. The merged persons get ids and become available
        // at the next OnEnable.
        kickstarterPersons = kickstarterPersonsList.ToArray();
    }

    public UniquePerson getUniquePerson(int id) {
        if ((id < 0) || (id >= totalUniquePersons.Count)) {
            return null;
        }
        return totalUniquePersons[id];
    }

    public int getRandomAvailableUniquePersonId() {
        if (totalAvailableUniquePersons.Count <= 0) {
            // Returns -1 when every id is reserved or the lists are empty.
            return -1;
        }
        // The id is chosen but not reserved; call reserveAvailableUniquePersonId before picking
        // again.
        int randomUniquePersonIndex = UnityEngine.Random.Range(0, totalAvailableUniquePersons.Count);
        int id = totalAvailableUniquePersons[randomUniquePersonIndex];
        return id;
    }

    public void reserveAvailableUniquePersonId(int id) {
        // Does nothing if the id is not currently available.
        totalAvailableUniquePersons.Remove(id);
    }

    public void returnAvailableUniquePersonId(int id) {
        // The check keeps the free list from holding the same id twice.
        if (!isUniquePersonIdAvailable(id)) {
            totalAvailableUniquePersons.Add(id);
        }
    }

    public bool isUniquePersonIdAvailable(int id) {
        return totalAvailableUniquePersons.Contains(id);
    }

    public int getUniquePersonIdByTag(UniquePerson.Tag tag) {
        foreach (UniquePerson person in totalUniquePersons) {
            // Returns the first person with that tag, in id order.
            if (person.tag == tag) {
                return person.id;
            }
        }
        return -1;
    }
}
