using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The menu of animals (unlocked ones with their saved counts, locked ones with their unlock level)
/// and the popup that names a newly unlocked animal. menuOpen is static so CameraPan can read it.
/// </summary>
public class AnimalMenu : MonoBehaviour
{
    public static AnimalMenu instance;
    public static bool menuOpen;

    public GameObject menuPopup;
    public Text entriesText;
    public GameObject newAnimalPopup;
    public Text newAnimalText;

    void Awake() {
        instance = this;
    }

    void Start() {
        newAnimalPopup.SetActive(false);
        Hide();
        Refresh();
    }

    public void Show() {
        Refresh();
        menuPopup.SetActive(true);
        menuOpen = true;
    }

    public void Hide() {
        menuPopup.SetActive(false);
        menuOpen = false;
    }

    /// <summary>
    /// Shows the first newly unlocked animal not shown yet; false when there is none.
    /// </summary>
    public bool ConditionalShowNewAnimalPopup() {
        foreach (var u in AnimalUnlockManager.instance.unlockables) {
            if (PlayerPrefs.GetInt("newAnimal_" + u.animalModel.name, 0) == 1) {
                PlayerPrefs.SetInt("newAnimal_" + u.animalModel.name, 0);
                newAnimalText.text = LocalizationManager.instance.GetLocalizedValueReplace("new_animal", "#", u.animalModel.name);
                newAnimalPopup.SetActive(true);
                return true;
            }
        }

        return false;
    }

    public void Refresh() {
        string entries = string.Empty;

        foreach (var u in AnimalUnlockManager.instance.unlockables) {
            if (AnimalUnlockManager.instance.IsUnlocked(u)) {
                entries += u.animalModel.name + ": " + LocalizationManager.instance.GetLocalizedValueReplace("saved", "#", u.GetNumSaved().ToString()) + "\n";
            } else {
                entries += u.animalModel.name + ": " + LocalizationManager.instance.GetLocalizedValueReplace("level", "#", u.unlockLevel.ToString()) + "\n";
            }
        }

        entriesText.text = entries.TrimEnd();
    }
}
