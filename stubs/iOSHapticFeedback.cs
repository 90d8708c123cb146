// Stand-in for the iOS haptics plug-in (iOSHapticFeedback): there is no device here, so each
// feedback is logged.
using UnityEngine;

public class iOSHapticFeedback
{
    public enum iOSFeedbackType { ImpactLight, ImpactMedium, Failure }

    public static iOSHapticFeedback Instance { get; } = new iOSHapticFeedback();

    public void Trigger(iOSFeedbackType type) => Debug.Log("[haptic] " + type);
}
