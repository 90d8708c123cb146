using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the stars of the star lane in lane order; the first one stands on the animals' path at x = 0.
/// </summary>
public static class StarController
{
    static List<GameObject> stars = new List<GameObject>();

    public static void ResetStars() {
        stars.Clear();
    }

    public static void AddStar(GameObject star) {
        stars.Add(star);
    }

    /// <summary>
    /// Removes the star just collected and moves the rest one place (0.75) toward the path, so the
    /// next animal meets the next star.
    /// </summary>
    public static void ShiftStars() {
        if (stars.Count == 0) {
            return;
        }

        Object.Destroy(stars[0]);
        stars.RemoveAt(0);

        foreach (var star in stars) {
            star.transform.position -= Vector3.right * 0.75f;
        }
    }
}
