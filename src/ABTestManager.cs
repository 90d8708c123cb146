/// <summary>
/// The A/B-test cohorts in force. All flags are off for the control cohort; the A/B service turns
/// on those of the player's cohort before the first scene starts.
/// </summary>
public static class ABTestManager
{
    public static bool TestingStarLane;
    public static bool TestingGameplaySpeedAndDifficultyIncrease;
    public static bool TestingTinyLoops;
    public static bool TestingStagesResetOnComplete;
    public static bool TestingSounds;
    public static bool TestingCameraBehind;
    public static bool TestingStages;
    public static bool TestingAnimalUnlocks;
    public static bool TestingNoFarmNaming;
    public static bool TestingTryAgainButton;
    public static bool TestingNoBuses;
    public static bool TestingHarderBalancing;
    public static bool TestingNewCars;
    public static bool TestingAd45_45_3;
    public static bool TestingAd120_30_3;
    public static bool TestingAd60_30_3;
}
