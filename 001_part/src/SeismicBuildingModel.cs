using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;

/// <summary>
/// Estimates plan size, inertia, mass, natural frequency and wind response from the BoxCollider
/// elements in structuralElements. All results are written to public fields, so an early return
/// leaves any field not yet updated at its previous value.
/// </summary>
public class SeismicBuildingModel : MonoBehaviour
{
    public float weightFloor;
    public float sumLoads;
    public float buildingWidthManual;
    public float windPressure;
    public float naturalFrequency;
    public float maxAcceleration;
    public float maxDisplacement;
    public float momentOfInertia;
    public float totalArea;
    public Vector2 centroid;
    public float floorHeight;
    public float buildingMass;
    public float buildingWidth;
    public float buildingHeight;
    public float buildingPlanWidth;
    public float buildingPlanDepth;
    public Vector2 seismicCenterOfMass;
    public Vector2 centerOfRigidityX;
    public Vector2 centerOfRigidityZ;
    public float seismicEccentricityX;
    public float seismicEccentricityZ;
    public float seismicEccentricityIndex;

    public float modulusOfElasticity = 3e10f;
    public int numFloors = 17;
    public float slabThickness = 0.3f;
    public Vector3 windDirection = new Vector3(1f, 0f, 0f);
    public float dragCoefficient = 1.3f;
    public List<GameObject> structuralElements = new List<GameObject>();

    /// <summary>
    /// windPressure is in kgf/m², so it is scaled by g before the force is formed as pressure times
    /// exposed face (height × width) times drag coefficient.
    /// </summary>
    private void CalculateWindLoadsForRotatedBuildingLRFD()
    {
        float Cd = dragCoefficient;
        float A = buildingHeight * buildingWidth;

        if (A <= 0)
        {
            Debug.LogError("Building area (width * height) is zero or negative. Cannot calculate wind forces.");
            return;
        }

        float g = 9.81f; // Gravity to convert kgf/m² to N/m² 
        float pressure = windPressure * g; // N/m²
        float force = pressure * A * Cd;


    }

    /// <summary>
    /// The order matters. CalculateBuildingProperties sets floorHeight, totalArea, plan size and
    /// momentOfInertia, and the mass and dynamic steps below read those values.
    /// </summary>
    public void UpdateBuildingMassAndResponse()
    {
        // Keep the wind direction in the horizontal plane
        windDirection = new Vector3(windDirection.x, 0f, windDirection.z);
        // A wind direction with no horizontal part cannot define the road axis, so the method
        // stops before any property is recalculated.
        if (windDirection == Vector3.zero)
        {
            Debug.LogError("Wind direction cannot be zero. Defaulting to (1, 0, 0).");
            return;
        }
        // A unit vector keeps the dot products in CalculateBuildingProperties equal to the cosine
        // of the angle.
        windDirection.Normalize();

        // Calculate building properties
        CalculateBuildingProperties();

        // Calculate building height
        buildingHeight = floorHeight * numFloors;
        if (buildingHeight <= 0)
        {
            Debug.LogError("Calculated building height is zero or negative. Check floorHeight and NumFloors.");
            return;
        }

        // Calculate building weight
        float buildingSlabWeight = (totalArea * floorHeight * 2500f * 1.1f + weightFloor + sumLoads) / floorHeight; // per floors, in kg/floor
        float columnVolume = (buildingPlanWidth * buildingPlanDepth * slabThickness * 2500f) * numFloors; // slab mass over all floors

        // buildingHeight is floorHeight × numFloors, so the first term is (totalArea × floorHeight
        // × 2500 × 1.1 + weightFloor + sumLoads) × numFloors. For example, area 10 m², floorHeight
        // 3.3 m and no loads give 90750 × 17 = 1,542,750 kg.
        buildingMass = buildingSlabWeight * buildingHeight + columnVolume; // estimated

        // This is mass per metre of height. CalculateDynamicPropertiesLRFD treats it as the m in
        // the √(EI/m) term.
        float buildingWeight = buildingMass / buildingHeight;


        // if cannot proceed with calculations return
        if (buildingWeight <= 0)
        {
            Debug.LogError("Building mass must be a positive value to calculate dynamic properties and angle values.");
            return;
        }


        // Calculate dynamic properties (natural frequency, displacement, acceleration)
        float thresholdHeight = 30f; // Threshold height
        // Below 30 m, naturalFrequency, maxDisplacement and maxAcceleration are not recomputed and
        // keep their earlier values.
        if (buildingHeight < thresholdHeight)
        {
            Debug.LogWarning("Building height is lower than threshold " + thresholdHeight.ToString() + "m. Dynamic properties not calculated.");
            CalculateWindLoadsForRotatedBuildingLRFD();
            return;
        }
        CalculateDynamicPropertiesLRFD(buildingWeight);
        ApplyOffsetCalculation(true);
    }

    /// <summary>
    /// Elements without a BoxCollider are skipped. A null entry in structuralElements is not
    /// checked here and throws. floorHeight comes from the shortest element plus slabThickness. If
    /// no element is shorter than the 1000 start value, that start value is used.
    /// </summary>
    private void CalculateBuildingProperties()
    {
        List<float> elementAreas = new List<float>();
        List<Vector2> elementCentroid2D = new List<Vector2>(); // Use 2D for planar calculations
        List<float> elementInertias = new List<float>();      // Inertia about local bending axis (store as float)

        totalArea = 0f;
        Vector2 sumAreaCentroid_weighted = Vector2.zero; // Weighted Sum of (Area * Centroid) for 2D centroid
        float minElementHeight = 1000f; // Smallest element height, used for the floor height
        float minX = float.PositiveInfinity, maxX = float.NegativeInfinity;
        float minZ = float.PositiveInfinity, maxZ = float.NegativeInfinity;

        // Calculate road wind direction
        Vector2 wind2D = new Vector2(windDirection.x, windDirection.z).normalized;

        // Calculate the road-local X-axis (along the road, perpendicular to wind direction)
        Vector2 roadWindDirection = new Vector2(-wind2D.y, wind2D.x).normalized;

        // 1. Iterate through retrieved elements and sum properties
        foreach (GameObject element in structuralElements)
        {
            Vector3 localSize = Vector3.zero;
            Vector3 pos3D = Vector3.zero;

            BoxCollider bc = element.GetComponent<BoxCollider>();
            if (bc == null)
            {
                Debug.LogError("Skipping " + element.name + " — no BoxCollider found.");
                continue;
            }
            // The element pivot is taken as the centre of its XZ footprint. Bounds are the
            // position plus or minus half of worldSize.
            localSize = Vector3.Scale(bc.size, element.transform.localScale);
            pos3D = element.transform.position; // World position of the pivot/column base

            float width = localSize.x;
            float depth = localSize.z;
            float height = localSize.y;

            float elementArea = width * depth;
            Vector2 position2D = new Vector2(pos3D.x, pos3D.z); // Use XZ plane position for 2D centroid

            elementAreas.Add(elementArea);
            elementCentroid2D.Add(position2D);

            // Calculate plan boundaries
            Vector3 worldSize = Vector3.Scale(bc.size, element.transform.lossyScale);

            float elementMinX = pos3D.x - Mathf.Abs(worldSize.x) / 2f;
            float elementMaxX = pos3D.x + Mathf.Abs(worldSize.x) / 2f;
            float elementMinZ = pos3D.z - Mathf.Abs(worldSize.z) / 2f;
            float elementMaxZ = pos3D.z + Mathf.Abs(worldSize.z) / 2f;

            // Track building boundaries
            if (height < minElementHeight) minElementHeight = height;
            if (elementMinX < minX) minX = elementMinX;
            if (elementMaxX > maxX) maxX = elementMaxX;
            if (elementMinZ < minZ) minZ = elementMinZ;
            if (elementMaxZ > maxZ) maxZ = elementMaxZ;

            totalArea += elementArea;
            sumAreaCentroid_weighted += elementArea * position2D;

            // Inertia (local bending axis about its own centroid)
            // Rectangular cross-section: width (local x) and height (local z)
            float IxLocal = (width * Mathf.Pow(depth, 3f)) / 12f; // Inertia about local horizontal axis (Zl)
            float IzLocal = (depth * Mathf.Pow(width, 3f)) / 12f; // Inertia about local vertical axis (Yl)

            // Effective Inertia based on bending axis alignment with the road axis
            float axisRotationRad = element.transform.eulerAngles.y * Mathf.Deg2Rad;
            Vector2 localXAxis = new Vector2(Mathf.Cos(axisRotationRad), Mathf.Sin(axisRotationRad));
            localXAxis.Normalize();

            // alignment is the cosine between the element's local X and the road axis. 1 −
            // alignment² is the squared sine, so the two weights always sum to 1.
            float alignment = Vector2.Dot(localXAxis, roadWindDirection); // Local X-axis alignment with the road axis

            // alignment = 1 (local X along the road axis) -> IEffective = IxLocal * alignment^2 + IzLocal * (1 - alignment^2)
            float perpendicularAlignment = Mathf.Sqrt(Mathf.Max(0f, 1f - alignment * alignment));

            // For example, a 0.4 × 0.8 section has Ix ≈ 0.01707 and Iz ≈ 0.00427. Ieff is Ix when
            // aligned with the road axis, Iz when perpendicular, and a blend in between.
            float elementEffectiveInertia = (IxLocal * alignment * alignment) + (IzLocal * perpendicularAlignment * perpendicularAlignment);
            elementInertias.Add(elementEffectiveInertia);
        }

        buildingPlanWidth = maxX - minX;
        buildingPlanDepth = maxZ - minZ;
        floorHeight = minElementHeight + slabThickness;

        // 2. Calculate 2D Centroid
        if (totalArea > 0)
        {
            centroid = sumAreaCentroid_weighted / totalArea;
        }
        else
        {
            Debug.LogError("Total area is zero, cannot calculate centroid.");
            return;
        }

        // 3. Calculate Building Width and Total Moment of Inertia

        // Calculate Building Width (Planar dimension along the road axis, perpendicular to wind)
        List<float> projections = new List<float>();
        float minProj = float.PositiveInfinity;
        float maxProj = float.NegativeInfinity;
        momentOfInertia = 0f; // Total I = Sum(I_effective + A * d_parallel^2)


        for (int i = 0; i < elementCentroid2D.Count; i++)
        {
            // Projection of element's 2D centroid onto the road axis
            float projection = Vector2.Dot(elementCentroid2D[i] - centroid, roadWindDirection);
            projections.Add(projection);
            if (projection < minProj) minProj = projection;
            if (projection > maxProj) maxProj = projection;

            // Apply Parallel Axis Theorem to find total Moment of Inertia (I_total = I_effective + A * d_parallel^2),
            // with d taken along the wind, the direction the building bends in, as for I_effective.
            float I_total_for_element = elementInertias[i] + (elementAreas[i] * Mathf.Pow(Vector2.Dot(elementCentroid2D[i] - centroid, wind2D), 2f));
            momentOfInertia += I_total_for_element; // Sum of I_total for all elements
        }

        // This is the spread of element centres along the road axis. Element extents beyond their
        // centres are not included.
        buildingWidth = maxProj - minProj;

        // Any positive manual width replaces the derived one. Zero or negative keeps the derived
        // value.
        if (buildingWidthManual > 0)
        {
            buildingWidth = buildingWidthManual;
        }

        if (buildingWidth <= 0)
        {
            Debug.LogError("Calculated building width is zero. Check element widths and relative positions along the rotated axis.");
            return;
        }

        float exponent = 1f;

        if (floorHeight <= 0)
        {
            Debug.LogError("Calculated floor height is zero or negative. Check element heights and slab thickness.");
            return;
        }

        // 4. Building Height
        buildingHeight = floorHeight * numFloors;

        // Recalculate momentOfInertia for all floors
        float numberOfFloors = buildingHeight / floorHeight;
        // numberOfFloors equals numFloors, so with exponent 1 the summed inertia is divided by the
        // floor count. With 17 floors, the inertia becomes one seventeenth of the sum.
        momentOfInertia *= Mathf.Pow(numberOfFloors, -exponent);

        if (momentOfInertia <= 0)
        {
            Debug.LogError("Total Moment of Inertia is zero. Check element inertias and areas.");
            return;
        }

    }

    private void ApplyOffsetCalculation(bool isOffsetCalculationApplied)
    {
    }


    /// <summary>
    /// Calculates the seismic eccentricities in the X and Z directions by comparing
    /// the center of mass (COM) to the center of rigidity (COR) of the building.
    /// Also calculates a seismic eccentricity index which combines both X and Z directions.
    /// </summary>
    public void ComputeEccentricityUnitScaled()
    {
        // Resetting first means every early return below leaves zeros rather than stale results.
        seismicEccentricityX = 0f;
        seismicEccentricityZ = 0f;
        seismicEccentricityIndex = 0f;
        seismicCenterOfMass = Vector2.zero;
        centerOfRigidityX = Vector2.zero;
        centerOfRigidityZ = Vector2.zero;

        if (structuralElements == null || structuralElements.Count == 0)
        {
            Debug.LogWarning("No structural elements found to calculate seismic eccentricities.");
            return;
        }

        float totalMassOrWeight = 0f;
        Vector2 sumMassTimesPosition = Vector2.zero;

        List<Vector2> allColumnPositions = new List<Vector2>();
        List<float> columnRigidityPerX = new List<float>();
        List<float> columnRigidityPerZ = new List<float>();

        float minX = Mathf.Infinity, maxX = -Mathf.Infinity;
        float minZ = Mathf.Infinity, maxZ = -Mathf.Infinity;

        foreach (GameObject element in structuralElements)
        {
            if (element == null) continue;
            BoxCollider bc = element.GetComponent<BoxCollider>();
            if (bc == null)
            {
                Debug.LogWarning("Skipping element " + element.name + " — no BoxCollider found.");
                continue;
            }

            Vector3 localSize = Vector3.Scale(bc.size, element.transform.localScale);
            Vector3 pos = element.transform.position;

            float width = Mathf.Abs(localSize.x);
            float depth = Mathf.Abs(localSize.z);
            float height = Mathf.Abs(localSize.y);

            // Zero-size elements would add nothing to mass and would produce zero rigidity, so
            // they are dropped.
            if (width <= 0 || depth <= 0 || height <= 0) continue;

            Vector2 position2D = new Vector2(pos.x, pos.z);

            Vector3 worldSize = Vector3.Scale(bc.size, element.transform.lossyScale);

            float elementMinX = pos.x - Mathf.Abs(worldSize.x) * 0.5f;
            float elementMaxX = pos.x + Mathf.Abs(worldSize.x) * 0.5f;
            float elementMinZ = pos.z - Mathf.Abs(worldSize.z) * 0.5f;
            float elementMaxZ = pos.z + Mathf.Abs(worldSize.z) * 0.5f;

            if (elementMinX < minX) minX = elementMinX;
            if (elementMaxX > maxX) maxX = elementMaxX;
            if (elementMinZ < minZ) minZ = elementMinZ;
            if (elementMaxZ > maxZ) maxZ = elementMaxZ;

            // 1. Center of Mass (weight distribution)
            float elementArea = width * depth;
            float elementWeight = elementArea * height * 2500f;
            totalMassOrWeight += elementWeight;
            sumMassTimesPosition += elementWeight * position2D;

            // 2. Rigidity (proxy for stiffness X = b * h^3 / 12)
            float IxLocal = width * Mathf.Pow(depth, 3f) / 12f;
            float IzLocal = depth * Mathf.Pow(width, 3f) / 12f;

            float axisRotationRad = element.transform.eulerAngles.y * Mathf.Deg2Rad;
            // Local X axis of element in the XZ plane
            Vector2 localXAxis = new Vector2(Mathf.Cos(axisRotationRad), Mathf.Sin(axisRotationRad)).normalized;
            Vector2 globalX_axis = new Vector2(1f, 0f);
            // roadX_axis is (0, 1), so alignmentWithRoadX is the sine of the yaw. Only its square
            // is used, so its sign does not matter.
            Vector2 roadX_axis = new Vector2(-globalX_axis.y, globalX_axis.x).normalized;
            float alignmentWithRoadX = Vector2.Dot(localXAxis, roadX_axis);
            // Max(0, …) keeps rounding from giving a tiny negative value under the square root.
            float alignmentWithRoadZ = Mathf.Sqrt(Mathf.Max(0, 1f - alignmentWithRoadX * alignmentWithRoadX));

            float rigidityX = IxLocal * alignmentWithRoadX * alignmentWithRoadX + IzLocal * alignmentWithRoadZ * alignmentWithRoadZ;

            Vector2 globalZ_axis = new Vector2(0f, 1f);
            // roadZ_axis is (−1, 0), so this alignment is minus the cosine of the yaw. Only its
            // square is used.
            Vector2 roadZ_axis = new Vector2(-globalZ_axis.y, globalZ_axis.x).normalized;
            float alignmentWithRoadZ_ForZ = Vector2.Dot(localXAxis, roadZ_axis);
            float alignmentWithRoadX_ForZ = Mathf.Sqrt(Mathf.Max(0, 1f - alignmentWithRoadZ_ForZ * alignmentWithRoadZ_ForZ));
            float rigidityZ = IxLocal * alignmentWithRoadZ_ForZ * alignmentWithRoadZ_ForZ + IzLocal * alignmentWithRoadX_ForZ * alignmentWithRoadX_ForZ;

            allColumnPositions.Add(position2D);
            columnRigidityPerX.Add(Mathf.Max(rigidityX, 0f));
            columnRigidityPerZ.Add(Mathf.Max(rigidityZ, 0f));
        }

        if (allColumnPositions.Count == 0)
        {
            Debug.LogWarning("No valid structural elements found to calculate seismic eccentricities.");
            return;
        }

        // Estimate building width (planWidth)
        buildingPlanWidth = maxX - minX;
        buildingPlanDepth = maxZ - minZ;

        // Include Slab Weight and Sum Loads
        Vector2 centerOfPlan = new Vector2((minX + maxX) * 0.5f, (minZ + maxZ) * 0.5f);
        // A single slab covers the bounding rectangle of the plan. Its weight is lumped at the
        // plan centre, not at the element centroid.
        float slabWeight = Mathf.Max(0f, buildingPlanWidth * buildingPlanDepth) * slabThickness * 2500f;
        float loadWeight = 0f;
        if (numFloors > 0)
        {
            float g = 9.81f;
            // Dividing the loads by g turns them into mass units, so they match the 2500 kg/m³
            // element masses. The result is then split per floor.
            float extraLiveLoad = (weightFloor + sumLoads) / g;
            loadWeight = Mathf.Max(0f, extraLiveLoad / numFloors); // Lumped to one floor
        }

        totalMassOrWeight = totalMassOrWeight + slabWeight + loadWeight;
        sumMassTimesPosition = sumMassTimesPosition + centerOfPlan * (slabWeight + loadWeight);

        if (totalMassOrWeight <= 0f)
        {
            Debug.LogWarning("Total mass/weight is zero, cannot calculate center of mass.");
            return;
        }

        // Calculate COM
        seismicCenterOfMass = sumMassTimesPosition / totalMassOrWeight;

        // 2. Calculate Center of Rigidity (COR)
        float sumRigidityX = 0f, sumRigidityZ = 0f;
        float sumRxX = 0f, sumRyX = 0f;
        float sumRzZ = 0f, sumRxZ = 0f;

        for (int i = 0; i < allColumnPositions.Count; i++)
        {
            float rigX = columnRigidityPerX[i];
            float rigZ = columnRigidityPerZ[i];
            Vector2 pos = allColumnPositions[i];

            if (rigX > 0)
            {
                sumRigidityX += rigX;
                sumRxX += rigX * pos.x;
                sumRyX += rigX * pos.y;
            }

            if (rigZ > 0)
            {
                sumRigidityZ += rigZ;
                sumRzZ += rigZ * pos.y;
                sumRxZ += rigZ * pos.x;
            }
        }

        if (sumRigidityX > 0)
        {
            centerOfRigidityX = new Vector2(sumRxX / sumRigidityX, sumRyX / sumRigidityX);
        }
        else
        {
            // With no rigidity in this direction, the centre of rigidity falls back to the centre
            // of mass. This makes the eccentricity in that direction zero.
            centerOfRigidityX = seismicCenterOfMass;
        }

        if (sumRigidityZ > 0)
        {
            centerOfRigidityZ = new Vector2(sumRxZ / sumRigidityZ, sumRzZ / sumRigidityZ);
        }
        else
        {
            centerOfRigidityZ = seismicCenterOfMass;
        }

        // 5. Calculate Seismic Eccentricities
        seismicEccentricityX = Mathf.Abs(seismicCenterOfMass.x - centerOfRigidityX.x);
        // The X eccentricity uses only the X rigidity centre, and the Z eccentricity uses only the
        // Z rigidity centre. Vector2.y holds world Z.
        seismicEccentricityZ = Mathf.Abs(seismicCenterOfMass.y - centerOfRigidityZ.y);

        float eccRatioX = buildingPlanWidth > 0 ? seismicEccentricityX / buildingPlanWidth : 0f;
        float eccRatioZ = buildingPlanDepth > 0 ? seismicEccentricityZ / buildingPlanDepth : 0f;

        // The index combines the eccentricities as fractions of plan size. For example, 1 m over a
        // 20 m width and 0.6 m over a 15 m depth give √(0.05² + 0.04²) ≈ 0.064.
        seismicEccentricityIndex = Mathf.Sqrt(eccRatioX * eccRatioX + eccRatioZ * eccRatioZ);
    }

    /// <summary>
    /// Calculates dynamic properties for LRFD.
    /// </summary>
    private void CalculateDynamicPropertiesLRFD(float weight)
    {
        if (weight <= 0)
        {
            Debug.LogError("Weight must be a positive value to calculate dynamic properties.");
            return;
        }

  

        if (momentOfInertia <= 0)
        {
            Debug.LogError("Building dimensions/inertia must be positive. Cannot calculate dynamic properties.");
            return;
        }

        // --- 1. Calculate Stiffness (k) in N/m ---
            float k = (3f * modulusOfElasticity * momentOfInertia) / Mathf.Pow(buildingHeight, 3f);

        if (k <= 0)
        {
            Debug.LogError("Calculated stiffness is zero/negative. Check building dimensions.");
            return;
        }

        // --- 2. Calculate Natural Frequency (f1) in Hz ---
     
            float eigenvalue_f1 = 1.875f; // βL for the first mode
        
    

        // Formula uses Young's Modulus (E)
        float denominator_ratio = (modulusOfElasticity * momentOfInertia) / weight;

        // This guard keeps the square root below from receiving a non-positive value.
        if (denominator_ratio <= 0)
        {
            Debug.LogError("Effective E*I/m ratio is zero/negative. Check inputs.");
            return;
        }

        naturalFrequency = (Mathf.Pow(eigenvalue_f1, 2f) / (2.0f * Mathf.PI * Mathf.Pow(buildingHeight, 2f))) * Mathf.Sqrt(denominator_ratio);



        // Wind force on the exposed face
        float Cd_ = dragCoefficient;
        float A_ = buildingHeight * buildingWidth; 

        if (A_ <= 0)
        {
            Debug.LogError("Building area (width * height) is zero or negative. Cannot calculate wind forces.");
            return;
        }

        // This is the same force as in CalculateWindLoadsForRotatedBuildingLRFD: pressure in
        // kgf/m² × 9.81 × Cd × face area, in newtons.
        float F_horizontal = windPressure * 9.81f * Cd_ * A_;



        // --- 3. Calculate Max Top Displacement (D_max) ---
        maxDisplacement = F_horizontal / k;

        // Check for unit consistency (E in N/m², F in N, L in m, I in m^4)
        if (float.IsNaN(maxDisplacement) || float.IsInfinity(maxDisplacement))
        {
            Debug.LogError("Max Displacement (D_max) calculation resulted in NaN or Infinity. Check units/inputs.");
            return;
        }

        // --- 4. Calculate Maximum Acceleration (acc_max) ---
        // a_max = ωn^2 * D_max

        maxAcceleration = Mathf.Pow(2f*Mathf.PI * naturalFrequency, 2f) * maxDisplacement; // in m/s² (NOT cm/s²)

        // Check for unit consistency
        if (float.IsNaN(maxAcceleration) || float.IsInfinity(maxAcceleration))
        {
            Debug.LogError("Max Acceleration (acc_max) calculation resulted in NaN or Infinity. Check units/inputs.");
            return;
        }
    }
}
