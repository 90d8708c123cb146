using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The animals a player can rescue, each unlocked from a level on. The level reached, the animals
/// newly unlocked and each animal's saved count are kept in PlayerPrefs.
/// </summary>
public class AnimalUnlockManager : MonoBehaviour
{
    public static AnimalUnlockManager instance;

    [Serializable]
    public class Unlockable
    {
        public GameObject animalModel;
        public int unlockLevel;

        public int GetNumSaved() {
            return PlayerPrefs.GetInt("saved_" + animalModel.name, 0);
        }

        public void AddNumSaved(int n) {
            PlayerPrefs.SetInt("saved_" + animalModel.name, GetNumSaved() + n);
        }
    }

    public List<Unlockable> unlockables;

    void Awake() {
        instance = this;
    }

    public bool IsUnlocked(Unlockable u) {
        return u.unlockLevel <= PlayerPrefs.GetInt("unlockLevelReached", 1);
    }

    public List<Unlockable> GetUnlockedUnlockables() {
        return unlockables.FindAll(IsUnlocked);
    }

    public List<GameObject> GetUnlockedAnimalModels() {
        return GetUnlockedUnlockables().ConvertAll(u => u.animalModel);
    }

    /// <summary>
    /// Animals unlocked by this level are marked new, until AnimalMenu shows them.
    /// </summary>
    public void ReportNewLevel(int level) {
        foreach (var u in unlockables) {
            if (!IsUnlocked(u) && u.unlockLevel <= level) {
                print("animal unlocked: " + u.animalModel.name);
                PlayerPrefs.SetInt("newAnimal_" + u.animalModel.name, 1);
            }
        }

        PlayerPrefs.SetInt("unlockLevelReached", Math.Max(level, PlayerPrefs.GetInt("unlockLevelReached", 1)));
    }
}
