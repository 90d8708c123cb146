using UnityEngine;

/// <summary>
/// Farm piece unlocked in order; upgradeGroup may be null for a standalone piece.
/// </summary>
public class FarmUpgrade : MonoBehaviour
{
    public FarmUpgradeGroup upgradeGroup;


    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
