/*
 * Finds scene objects that lie within one unit of a labelled group of objects and writes the
 * position of each close one to the Unity console; the two logging methods differ only in the name
 * prefixes they test. Each one first collects the group by name prefix, then builds a list of the
 * name remainders after a further prefix, then rescans the scene and compares every object with a
 * third prefix against the whole group. The static helpers project a point onto a line segment,
 * and neither logging method calls them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;
using UnityEngine.UI;

public class ProximityLogger : MonoBehaviour
{
    public void LogNearbyPrefabPairs()
    {
        List<string> allNames = new List<string>();
        List<GameObject> allObjects = new List<GameObject>();
        // An object matching both kk and kl is added twice, so the final pass tests it twice.
        foreach (GameObject go in FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID))
        {
            if (go.name.StartsWith(AppText.LabelStrings.kk()))
            {
                allNames.Add(go.name);
                allObjects.Add(go);
            }
            if (go.name.StartsWith((AppText.LabelStrings.kl())))
            {
                allNames.Add(go.name);
                allObjects.Add(go);
            }

        }
        // Filled with the part of each collected name that follows a km or kn prefix; a name equal
        // to the prefix gives an empty string, and a name starting with both prefixes adds two
        // entries.
        List<string> resultWallsx = new List<string>();

        foreach (var name in allNames)
        {
            // The length check keeps Substring in range for names shorter than the prefix.
            if (name.Length >= AppText.LabelStrings.km().Length && name.Substring(0, AppText.LabelStrings.km().Length) == (AppText.LabelStrings.km()))
            {
                resultWallsx.Add(name.Substring(AppText.LabelStrings.km().Length));
            }
            if (name.Length >= AppText.LabelStrings.kn().Length && name.Substring(0, AppText.LabelStrings.kn().Length) == (AppText.LabelStrings.kn()))
            {
                resultWallsx.Add(name.Substring(AppText.LabelStrings.kn().Length));
            }
        }
        allNames.Distinct();
        resultWallsx.Distinct();
        foreach (GameObject go in FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID))
        {
            // Each object with this prefix is compared with every collected object, so its
            // position is logged once per close neighbour; with three neighbours inside one unit
            // it appears three times. If its name also starts with kk or kl, it is compared with
            // itself at distance zero.
            if (go.name.StartsWith(AppText.LabelStrings.ko()))
            {
                foreach (GameObject go1 in allObjects)
                {
                     if (WithinDistance( go.transform.position, go1.transform.position, 1f))
                     {
                            Debug.Log(go.transform.position);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Uses full 3D Euclidean distance with a strict bound: the points (0,0,0) and (0.6,0,0.8) are
    /// exactly 1 apart, so they are not within a threshold of 1.
    /// </summary>
    public bool WithinDistance(Vector3 a, Vector3 b, float threshold)
    {
        return Vector3.Distance(a, b) < threshold;
    }
    /// <summary>
    /// Returns the point on the segment from origin to end that is nearest to point. The offset is
    /// projected onto the unit direction, and that length is clamped to the range from zero to the
    /// segment length. For origin (0,0,0), end (4,0,0) and point (6,3,0), the length 6 clamps to 4,
    /// giving (4,0,0); for point (-2,1,0) it clamps to 0, giving origin. If origin equals end,
    /// Normalize leaves a zero heading and origin is returned.
    /// </summary>
    public static Vector3 ProjectOntoSegmentBoundA(Vector3 origin, Vector3 end, Vector3 point)
    {
        Vector3 heading = (end - origin);
        float magnitudeMax = heading.magnitude;
        heading.Normalize();

        Vector3 lhs = point - origin;
        float dotP = Vector3.Dot(lhs, heading);
        dotP = Mathf.Clamp(dotP, 0f, magnitudeMax);
        return origin + heading * dotP;
    }
    /// <summary>
    /// Same computation as ProjectOntoSegmentBoundA, with the same clamping and results.
    /// </summary>
    public static Vector3 ProjectOntoSegmentBoundB(Vector3 origin, Vector3 end, Vector3 point)
    {
        Vector3 heading = (end - origin);
        float magnitudeMax = heading.magnitude;
        heading.Normalize();

        Vector3 lhs = point - origin;
        float dotP = Vector3.Dot(lhs, heading);
        dotP = Mathf.Clamp(dotP, 0f, magnitudeMax);
        return origin + heading * dotP;
    }
    /// <summary>
    /// Same computation as ProjectOntoSegmentBoundA, with the same clamping and results.
    /// </summary>
    public static Vector3 ProjectOntoSegment(Vector3 origin, Vector3 end, Vector3 point)
    {
        Vector3 heading = (end - origin);
        float magnitudeMax = heading.magnitude;
        heading.Normalize();

        Vector3 lhs = point - origin;
        float dotP = Vector3.Dot(lhs, heading);
        dotP = Mathf.Clamp(dotP, 0f, magnitudeMax);
        return origin + heading * dotP;
    }
    /// <summary>
    /// Same computation as ProjectOntoSegmentBoundA, with the same clamping and results.
    /// </summary>
    public static Vector3 ProjectOntoSegmentBoundC(Vector3 origin, Vector3 end, Vector3 point)
    {
        Vector3 heading = (end - origin);
        float magnitudeMax = heading.magnitude;
        heading.Normalize();

        Vector3 lhs = point - origin;
        float dotP = Vector3.Dot(lhs, heading);
        dotP = Mathf.Clamp(dotP, 0f, magnitudeMax);
        return origin + heading * dotP;
    }

    /// <summary>
    /// Same scan as LogNearbyPrefabPairs, with kp and kq as the group prefixes and ch as the tested
    /// prefix, but here the name remainders are cut at fixed character counts.
    /// </summary>
    public void LogNearbyObjectPairs()
    {
        List<string> allNames = new List<string>();
        List<GameObject> allObjects = new List<GameObject>();
        foreach (GameObject go in FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID))
        {
            if (go.name.StartsWith(AppText.LabelStrings.kp()))
            {
                allNames.Add(go.name);
                allObjects.Add(go);
            }
            if (go.name.StartsWith((AppText.LabelStrings.kq())))
            {
                allNames.Add(go.name);
                allObjects.Add(go);
            }

        }
        List<string> resultWalls = new List<string>();

        foreach (var name in allNames)
        {
            // The guard Length > 17 keeps Substring(0, 18) in range. The remainder after the first
            // 18 characters is kept only when those characters equal kp(), so an 18-character name
            // yields an empty remainder and a 20-character name yields two characters.
            if (name.Length > 17 && name.Substring(0, 18) == (AppText.LabelStrings.kp()))
            {
                resultWalls.Add(name.Substring(18, name.Length - 18));
            }
            // Same rule with 13 characters, applied against kq().
            if (name.Length > 12 && name.Substring(0, 13) == (AppText.LabelStrings.kq()))
            {
                resultWalls.Add(name.Substring(13, name.Length - 13));
            }
        }
        allNames.Distinct();
        resultWalls.Distinct();
        foreach (GameObject go in FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID))
        {
            if (go.name.StartsWith(AppText.LabelStrings.ch()))
            {
                foreach (GameObject go1 in allObjects)
                {
                     // Same strict one-unit test as LogNearbyPrefabPairs, logging a ch object's
                     // position once for each nearby collected object.
                     if (WithinDistance(go.transform.position, go1.transform.position, 1f))
                     {
                            Debug.Log(go.transform.position);
                    }
                }
            }
        }
    }
}
