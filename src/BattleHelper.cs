using UnityEngine;

/// <summary>
/// Helper class that contains points for enemies
/// </summary>
public class BattleHelper : AObject
{
    // Hided positions for protection enemies
    public Vector3[] securePoints;

    // Hided positions for bandits enemies
    public Vector3[] banditsPoints;

    // Main reference for fast access
    private static BattleHelper helperReference;

    /// <summary>
    /// Search active components in scene
    /// </summary>
    public static BattleHelper Find()
    {
        if (helperReference == null)
        {
            helperReference = FindObjectOfType<BattleHelper>();
        }

        return helperReference;
    }

    /// <summary>
    /// Get best secure point for enemy.
    /// </summary>
    public Vector3 GetSecurePoint(Vector3 point, Vector3 target, float minRange)
    {
        // Only points farther than minRange from point qualify. With none, point itself is
        // returned.
        var max = 0f;
        var result = point;

        for (int i = 0; i < securePoints.Length; i++)
        {
            // Stored points are offsets from this helper's position.
            var worldPoint = position + securePoints[i];
            if (Utils.IsRangeHigh(point, worldPoint, minRange))
            {
                var angle = Vector3.Angle(target - point, worldPoint - point);

                // The widest angle from the direction to the target wins, up to 180 degrees for a
                // point directly away. A point at exactly 0 degrees never beats the starting max
                // of 0.
                if (angle > max)
                {
                    max = angle;
                    result = worldPoint;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Get best hidden point for bandits due target
    /// </summary>
    public Vector3 GetBanditsPoint(Vector3 point, Vector3 target, float minRange)
    {
        var max = 0f;
        var result = point;

        for (int i = 0; i < banditsPoints.Length; i++)
        {
            var worldPoint = position + banditsPoints[i];
            if (Utils.IsRangeHigh(point, worldPoint, minRange))
            {
                var angle = Vector3.Angle(target - point, worldPoint - point);

                if (angle > max)
                {
                    max = angle;
                    result = worldPoint;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Helper method fo debug
    /// </summary>
    void OnDrawGizmosSelected()
    {
        if (securePoints != null)
        {
            Gizmos.color = Color.green;
            for (int i = 0; i < securePoints.Length; i++)
            {
                // Green marks secure points and red marks bandit points, drawn at the same offsets
                // the lookups use.
                Gizmos.DrawSphere(position + securePoints[i], 1f);
            }
        }

        if (banditsPoints != null)
        {
            Gizmos.color = Color.red;
            for (int i = 0; i < banditsPoints.Length; i++)
            {
                Gizmos.DrawSphere(position + banditsPoints[i], 1f);
            }
        }
    }
}
