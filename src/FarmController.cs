/*
 * Tracks how many farm upgrades are unlocked and the farm name, both stored in PlayerPrefs.
 * FarmUpgradeGroup gathers FarmUpgrade children, and within a group Refresh shows only the latest
 * unlocked member. FarmController activates the first upgradeNumber entries of farmUpgrades.
 * Upgrade increments the count, refreshes, pans the camera and saves. The farm label is filled
 * through LocalizationManager, except for four language codes.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System;
using DG.Tweening;

[Serializable]
public class FarmUpgradeGroup : MonoBehaviour
{
    public List<FarmUpgrade> upgrades = new List<FarmUpgrade>();
    private void Awake()
    {
        // This overload skips inactive children, and the list is filled once, here in Awake.
        var children = GetComponentsInChildren<FarmUpgrade>();
        for (int i = 0; i < children.Length; i++)
        {
            upgrades.Add(children[i]);
        }
    }

    private void Update()
    {

    }
}

public class FarmController : MonoBehaviour
{
    public static FarmController instance;
    public List<FarmUpgrade> farmUpgrades;
    public TextMeshPro farmNameText;

    public int upgradeNumber = 1;

    public string farmName;

    void Awake()
    {
        instance = this;

        // The default of 1 keeps the first upgrade visible on a first run.
        upgradeNumber = PlayerPrefs.GetInt("upgradeNumber", 1);

        farmName = PlayerPrefs.GetString("farmName", "Player");

        var language = LocalizationManager.instance.GetCurrentLanguage();
        // For these four language codes the label is left blank instead of localized.
        if (language != "ch-s" && language != "ch-t" && language != "jap" && language != "ru")
        {
            farmNameText.text = LocalizationManager.instance.GetLocalizedValueReplace("players_farm", "[Player Name]", farmName);
        }
        else
        {
            farmNameText.text = string.Empty;
        }
    }
    void Start()
    {
        // This runs after Awake has loaded upgradeNumber, and false keeps the camera still on
        // load.
        Refresh(false);
    }

    public int GetMaxUpgradeNumber()
    {
        return farmUpgrades.Count;
    }
    public void Upgrade()
    {
        upgradeNumber++;
        Refresh(true);

        // The new count is saved only after Refresh has applied it.
        PlayerPrefs.SetInt("upgradeNumber", upgradeNumber);
    }

    public void SetFarmName(string n)
    {
        farmName = n;
        PlayerPrefs.SetString("farmName", farmName);

        var language = LocalizationManager.instance.GetCurrentLanguage();
        if (language != "ch-s" && language != "ch-t" && language != "jap" && language != "ru")
        {
            farmNameText.text = LocalizationManager.instance.GetLocalizedValueReplace("players_farm", "[Player Name]", farmName);
        }
        else
        {
            farmNameText.text = string.Empty;
        }
    }

    public int GetUpgradeCost()
    {
        // Example: upgradeNumber 1 costs 10, and 3 costs 20.
        return (upgradeNumber * 5) + 5;
    }

    private void Refresh(bool shouldRepositionCamera = false)
    {
        Transform newestUpgrade = null;

        for (int i = 0; i < farmUpgrades.Count; i++)
        {
            // Indices 0 to upgradeNumber-1 are unlocked, and every later entry is hidden.
            if (i < upgradeNumber)
            {
                // If it's the final in the upgrade group, show it

                if (farmUpgrades[i].upgradeGroup != null)
                {
                    // Example: group members sit at indices 2 and 5. With upgradeNumber 6,
                    // highestIndex becomes 5, so index 2 is hidden and 5 is shown. With
                    // upgradeNumber 4, index 2 is shown.
                    var highestIndex = 0;

                    for (int j = 0; j < farmUpgrades[i].upgradeGroup.upgrades.Count; j++)
                    {
                        // IndexOf is -1 for members not in farmUpgrades, which never raise highestIndex.
                        var listIndex = farmUpgrades.IndexOf(farmUpgrades[i].upgradeGroup.upgrades[j]);
                        if (listIndex < upgradeNumber && listIndex > highestIndex)
                        {
                            highestIndex = listIndex;
                        }
                    }


                    if (i == highestIndex)
                    {
                        farmUpgrades[i].gameObject.SetActive(true);
                    }
                    else
                    {
                        farmUpgrades[i].gameObject.SetActive(false);
                    }

                }
                else
                {
                    farmUpgrades[i].gameObject.SetActive(true);
                }


                if (i == upgradeNumber - 1 && shouldRepositionCamera)
                {
                    newestUpgrade = farmUpgrades[i].transform;

                    // Index 0 is the first upgrade and gets no punch animation.
                    if (i != 0) newestUpgrade.DOPunchScale(Vector3.one * 0.12f, 1.5f, 4, 0);
                }
            }
            else
            {
                farmUpgrades[i].gameObject.SetActive(false);
            }

            // Runs inside the loop, so once newestUpgrade is set, the camera tween is reissued on
            // every later iteration.
            if (newestUpgrade != null && shouldRepositionCamera)
            {
                // The z distance from camera to upgrade, divided by the tangent of a fixed angle
                // in radians, gives an x offset. Only the camera's x is tweened, over 0.8 seconds.
                var xMove = (newestUpgrade.position.z - CameraPan.instance.transform.position.z) / Mathf.Tan(1.3613569f);
                print(xMove);

                print(newestUpgrade.position.z - CameraPan.instance.transform.position.z);
                CameraPan.instance.transform.DOMoveX(newestUpgrade.position.x + xMove, 0.8f);
            }
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
}
