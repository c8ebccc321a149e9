/*
 * Estimates how a building, modelled as a vertical cantilever, responds to wind from the plan
 * layout of its structural elements in the scene. Each public Apply method first sets
 * windDirection. CalculateSectionProperties then fills the centroid, effectiveStiffness and
 * buildingWidth fields, CalculateFrequencies turns those into the two result values, and
 * LogResults prints them. The private steps share state only through these fields, so they must
 * run in that order.
 */
using UnityEngine;
using System.Collections.Generic;

public class BuildingWindResponse : MonoBehaviour
{
    // User-defined inputs
    public float buildingHeight = 100f;       // in meters
    public float buildingMass = 50000f;
    public float modulusOfElasticity = 30e9f; // in Pascals
    public Vector3 windDirection = new Vector3(1f, 0f, 0f);
    public float windPressure = 500f;
    public float dragCoefficient = 1.3f;      // dimensionless
    public List<GameObject> structuralElements = new List<GameObject>();

    // Results
    private float fundamentalFrequency_x;
    private float fundamentalFrequency_y;
    private float effectiveStiffness;
    private float totalCrossSectionalArea;
    private Vector2 centroid;
    private float buildingWidth;

    /// <summary>
    /// Treats each element as a rectangle in the x–z plan, sized by its collider or renderer and
    /// placed at its world position, and sums their second moments about the combined centroid for
    /// bending along the wind.
    /// </summary>
    private void CalculateSectionProperties()
    {
        List<float> areas = new List<float>();
        List<Vector2> positions = new List<Vector2>();
        List<float> Ix_list = new List<float>();
        List<float> Iy_list = new List<float>();

        totalCrossSectionalArea = 0f;
        Vector2 weightedSum = Vector2.zero;

        foreach (var structure in structuralElements)
        {
            Vector3 size = Vector3.zero;

            // A BoxCollider size is scaled only by the element's own localScale; a MeshRenderer's
            // bounds are already a world-space axis-aligned box, so they are used unscaled.
            if (structure.GetComponent<BoxCollider>() != null)
            {
                size = Vector3.Scale(structure.GetComponent<BoxCollider>().size, structure.transform.localScale);
            }
            else if (structure.GetComponent<MeshRenderer>() != null)
            {
                // Get the bounding box size of the MeshRenderer
                Bounds bounds = structure.GetComponent<MeshRenderer>().bounds;
                size = bounds.size;
            }
            else
            {
                Debug.LogError("Structural element " + structure.name + " does not have BoxCollider or MeshRenderer component.");
                // Skipped elements add nothing to any list, so the four lists stay index-aligned
                // for the later loops.
                continue;
            }

            float width = size.x;
            float depth = size.z;
            float area = width * depth;

            Vector3 localPosition = structure.transform.position;
            Vector2 position = new Vector2(localPosition.x, localPosition.z);

            // Rectangle second moments: a 2 m wide, 1 m deep element gives Ix = 2·1³/12 ≈ 0.167
            // and Iy = 1·2³/12 ≈ 0.667.
            float Ix = width * Mathf.Pow(depth, 3f) / 12f;
            float Iy = depth * Mathf.Pow(width, 3f) / 12f;

            areas.Add(area);
            positions.Add(position);
            Ix_list.Add(Ix);
            Iy_list.Add(Iy);

            weightedSum += area * position;
            totalCrossSectionalArea += area;
        }

        // Area-weighted mean position: an area of 2 at x = 0 and an area of 1 at x = 3 put the
        // centroid at x = 1. With no usable elements this is 0/0, and the centroid becomes NaN.
        centroid = weightedSum / totalCrossSectionalArea;

        // Calculate effective stiffness in the direction of wind
        effectiveStiffness = 0f;

        // Wind direction vector
        Vector2 windDir = new Vector2(-windDirection.z, windDirection.x); // Perpendicular to wind direction
        windDir.Normalize();
        // The wind's own direction in the plan: the building bends along it.
        Vector2 windAlong = new Vector2(windDirection.x, windDirection.z).normalized;

        List<float> projectedLengths = new List<float>();

        foreach (var position in positions)
        {
            // Signed offset of the element's centre from the centroid along the wind; its square
            // feeds the parallel-axis term below.
            float projectedLength = Vector2.Dot(position - centroid, windAlong);
            projectedLengths.Add(projectedLength);
        }

        for (int i = 0; i < areas.Count; i++)
        {
            // This is the parallel-axis rule, own inertia plus area times offset squared, both taken
            // along the wind. For example, with the wind along x, a 2 by 1 element 3 m downwind of
            // the centroid gives 1·2³/12 + 2·9 = 18.67.
            float contribution = Iy_list[i] * windAlong.x * windAlong.x + Ix_list[i] * windAlong.y * windAlong.y + areas[i] * Mathf.Pow(projectedLengths[i], 2f);
            effectiveStiffness += contribution;
        }

        // Compute building width in wind direction
        float min = float.PositiveInfinity;
        float max = float.NegativeInfinity;

        foreach (var position in positions)
        {
            // Only element centres are projected, so the elements' own widths are not added to the
            // span. With the wind along x, centres at z = -4 and z = 6 give a width of 10.
            float proj = Vector2.Dot(position - centroid, windDir);
            if (proj < min) min = proj;
            if (proj > max) max = proj;
        }

        buildingWidth = max - min;
    }

    private void CalculateFrequencies()
    {
        // Total mass times 1000, spread evenly over the height, gives a uniform mass per metre.
        float massPerLength = buildingMass * 1000f / buildingHeight;
        // Tip stiffness 3EI/H³ of a cantilever under a point load at its top.
        float lateralStiffness = 3f * modulusOfElasticity * effectiveStiffness / Mathf.Pow(buildingHeight, 3f);
        float modeConstant = 1.875f;

        // First-mode frequency of a uniform cantilever, (1.875²/(2πH²))·√(EI/m), with the plan
        // second moment used as I.
        fundamentalFrequency_x = Mathf.Pow(modeConstant, 2f) / (2f * Mathf.PI * Mathf.Pow(buildingHeight, 2f)) * Mathf.Sqrt(modulusOfElasticity * effectiveStiffness / massPerLength);
        float windArea = buildingHeight * buildingWidth;

        // The wind force, pressure times 9.81 times the drag coefficient times the face area
        // (height times width), divided by the lateral stiffness.
        float staticDeflection = windPressure * 9.81f * dragCoefficient * windArea / lateralStiffness;
        // Angular frequency squared times the static deflection, so this value grows linearly with
        // the deflection.
        fundamentalFrequency_y = Mathf.Pow(2f * Mathf.PI * fundamentalFrequency_x, 2f) * staticDeflection;
    }

    private void LogResults()
    {
        Debug.Log("gggg:");
        Debug.Log("The effective stiffness (EI_eq) is: " + effectiveStiffness.ToString(AppText.LabelStrings.va()) + " N·m^2");
        Debug.Log("The fundamental frequency (n_x1) is: " + fundamentalFrequency_x.ToString(AppText.LabelStrings.va()) + " Hz");
        Debug.Log("The fundamental frequency (n_y1) is: " + fundamentalFrequency_y.ToString(AppText.LabelStrings.va()) + " Hz");
        Debug.Log("The fundamental frequency (n_y1) is: " + (fundamentalFrequency_y / 9.81f * 1000f).ToString(AppText.LabelStrings.va()) + " Hz");
        Debug.Log("-----------------------------------");
    }

    public void ApplyZeroElevationWind() {
        // Drops any vertical component before the calculations; a wind with zero x and z
        // normalizes to the zero vector.
        windDirection = new Vector3(windDirection.x, 0f, windDirection.z).normalized;
        CalculateSectionProperties();
        CalculateFrequencies();
        LogResults();
    }

    public void ApplyElevatedWind() {
        // Keeps only the plan direction, then adds a fixed vertical component and renormalizes.
        Vector3 plan = new Vector3(windDirection.x, 0f, windDirection.z).normalized;
        windDirection = new Vector3(plan.x, 4093f, plan.z).normalized;
        CalculateSectionProperties();
        CalculateFrequencies();
        LogResults();
    }
}
