/*
 * Gathers scene objects by three fixed pairs of name prefixes taken from AppText.LabelStrings and
 * records each match along with its horizontal position. Each method makes two passes over the
 * active GameObjects, one pass per prefix, and appends matches to two index-aligned lists, so
 * entry i of the positions list belongs to entry i of the objects list. The three methods differ
 * only in which prefixes they test, and they share no state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class PlanarPositionCollector : MonoBehaviour
{
    public void CollectPlanarPositionsPrimary()
    {
        // Holds each match's world X and Z as a Vector2f and drops Y, so objects at any height map
        // to the same ground-plane point; for example a position of (3, 7, -2) becomes (3, -2).
        List<Vector2f> allVector = new List<Vector2f>();
        List<GameObject> allWindows = new List<GameObject>();
        // Inactive objects are skipped and the scan follows instance-ID order; an object whose
        // name matches both prefixes is added once in each pass, so it appears twice in both
        // lists.
        foreach (GameObject go in FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID))
        {
            if (go.name.StartsWith(AppText.LabelStrings.kr()))
            {
                allWindows.Add(go); allVector.Add(new Vector2f(go.transform.position.x, go.transform.position.z));
               }
          
        }
        // Runs after the first pass, so every match of the first prefix comes before any match of
        // the second in both lists.
        foreach (GameObject go in FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID))
        {
            if (go.name.StartsWith(AppText.LabelStrings.ks()))
            {
                allWindows.Add(go); allVector.Add(new Vector2f(go.transform.position.x, go.transform.position.z));
            }
            
        }
    }

    public void CollectPlanarPositionsSecondary()
    {
        List<Vector2f> allVector = new List<Vector2f>();
        List<GameObject> allWindows = new List<GameObject>();
        // Same two-pass scan as the primary method, here testing the kt prefix first and then ku.
        foreach (GameObject go in FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID))
        {
            if (go.name.StartsWith(AppText.LabelStrings.kt()))
            {
                allWindows.Add(go); allVector.Add(new Vector2f(go.transform.position.x, go.transform.position.z));
            }
        }
        foreach (GameObject go in FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID))
        {
            if (go.name.StartsWith(AppText.LabelStrings.ku()))
            {
                allWindows.Add(go); allVector.Add(new Vector2f(go.transform.position.x, go.transform.position.z));
            }
        }
    }

    public void CollectPlanarPositionsTertiary()
    {
        List<Vector2f> allVector = new List<Vector2f>();
        List<GameObject> allWindows = new List<GameObject>();
        // Same two-pass scan again, testing ch first and then kv.
        foreach (GameObject go in FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID))
        {
            if (go.name.StartsWith(AppText.LabelStrings.ch()))
            {
                allWindows.Add(go); allVector.Add(new Vector2f(go.transform.position.x, go.transform.position.z));
            }
        }
        foreach (GameObject go in FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID))
        {
            if (go.name.StartsWith(AppText.LabelStrings.kv()))
            {
                allWindows.Add(go); allVector.Add(new Vector2f(go.transform.position.x, go.transform.position.z));
            }
        }
    }

}
