/*
 * Builds a finite-element model of a slab from scene objects, solves it, and turns the results
 * into coloured result meshes, reinforcement geometry and a DXF export. PylonRoutine is a Unity
 * coroutine. It reads sizes and loads from the UI and makes one node per distinct rounded point of
 * the plate meshes and the two bar groups. It joins plates as TriangleElement and bars as
 * BarElement, fixes the bar bottoms and loads the top level. After solving, it derives moment and
 * reinforcement layers from element stresses, writes bar forces into group object names, and fills
 * shared fields such as femLayers, chordLengths and meshVertices.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BriefFiniteElementNet;
using BriefFiniteElementNet.Elements;
using BriefFiniteElementNet.Materials;
using BriefFiniteElementNet.Sections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Node = BriefFiniteElementNet.Node;

public partial class FemRebarViewer : MonoBehaviour
{
    /// <summary>
    /// Each yield hands control back to Unity, so the scene keeps rendering between the heavy
    /// stages. A float.Parse failure on any UI field throws and ends the coroutine before any of
    /// the later stages run.
    /// </summary>
    private IEnumerator PylonRoutine()
    {
        // Waits one second before the first UI read.
        yield return new WaitForSeconds(1f);
        // The dropdown text is taken as millimetres. For example, an option of "500" gives
        // meshSize 0.5. meshSize sets the tributary area of each loaded node further down.
        meshSize = float.Parse(FEMsize.options[FEMsize.value].text.Trim()) / 1000.0f; //локальная размерность сетки конечноых элементов
        // scale is the vertical centre of BoundBox and offset is its height. Both are used later
        // as the slab's mid-plane and its thickness.
        var scale = BoundBox.transform.position.y;
        var offset = BoundBox.transform.localScale.y;
        // topLevel is the upper face of the box. For example, a centre of 3.0 and a height of 0.2
        // give 3.1.
        var topLevel = scale + offset / 2;

        // Takes the height of the first child of an object named uj(). If several objects carry
        // that name, the last one in instance-ID order wins. loadScaleA stays at its previous
        // value when no such object exists.
        foreach (var sceneObject in FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID))
        {
            if (sceneObject.name == AppText.LabelStrings.uj())
            {
                foreach (Transform child in sceneObject.transform)
                {
                    loadScaleA = child.transform.localScale.y;
                    break;
                }
            }
        }
        var model = new Model();
        // loadFactor later multiplies every summed bar force written into the group names.
        var loadFactor = float.Parse(NumEtagey.text.Trim());
        float Nvremen1 = float.Parse(Nvremen.text.Trim()); //нагрузка на пол временная
        float Npost1 = float.Parse(Npost.text.Trim()); //нагрузка на пол постоянная
        float KVremen1 = float.Parse(Kvremen.options[Kvremen.value].text.Trim()); //коэфф нагрузки временная
        float Kpostoyannaya1 = float.Parse(Kpost.options[Kpost.value].text.Trim()); //коэфф нагрузки постоянная
        var totalLoad = Nvremen1 + Npost1; //  общая сумма воздействия на пол (сумма всех нагрузок)
        // Load-weighted mean of the two factors. For example, Nvremen1 2, Npost1 3, KVremen1 1.2
        // and Kpostoyannaya1 1.1 give 5 / (1.667 + 2.727) ≈ 1.138. The result later divides the
        // nodal Z displacement for the stressX layer.
        var thickness = totalLoad / (Nvremen1 / KVremen1 + Npost1 / Kpostoyannaya1);

        // allPoints gathers every point that becomes a node. vertices keeps only the lower bar
        // ends, which later get fixed supports and are read back for reactions.
        var vertices = new List<Vector3>();
        var allPoints = new List<Vector3>();

        var plates = new List<GameObject>();
        foreach (var sceneObject in FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID))
        {
            if (sceneObject.name == AppText.LabelStrings.ur())
            {
                plates.Add(sceneObject.gameObject);
                var mesh = sceneObject.GetComponent<MeshFilter>();
                var toWorld = sceneObject.transform.localToWorldMatrix;
                // Each world-space vertex is rounded to 4 decimals. This lets shared corners of
                // neighbouring plates, and bar ends lying on a plate, become one node after
                // Distinct.
                for (var i = 0; i < mesh.mesh.vertices.Length; i++)
                {
                    var vec3 = toWorld.MultiplyPoint3x4(mesh.mesh.vertices[i]);
                    var v1 = Math.Round((decimal)vec3.x, 4, MidpointRounding.AwayFromZero);
                    var v2 = Math.Round((decimal)vec3.y, 4, MidpointRounding.AwayFromZero);
                    var v3 = Math.Round((decimal)vec3.z, 4, MidpointRounding.AwayFromZero);

                    allPoints.Add(new Vector3((float)v1, (float)v2, (float)v3));
                }
            }
            if (sceneObject.name == AppText.LabelStrings.uj())
            {
                foreach (Transform child in sceneObject.transform)
                {
                    var v1 = Math.Round((decimal)child.transform.position.x, 4, MidpointRounding.AwayFromZero);
                    // Every bar child of this group gets the same lower height, topLevel -
                    // loadScaleA. Only its X and Z come from the child's position.
                    var v2 = Math.Round((decimal)(topLevel - loadScaleA), 4, MidpointRounding.AwayFromZero);
                    var v3 = Math.Round((decimal)child.transform.position.z, 4, MidpointRounding.AwayFromZero);

                    allPoints.Add(new Vector3((float)v1, (float)v2, (float)v3));
                    vertices.Add(new Vector3((float)v1, (float)v2, (float)v3));
                }

            }
            // The uh group is handled exactly like the uj group, so both add lower bar ends to the
            // node and support lists.
            if (sceneObject.name == AppText.LabelStrings.uh())
            {
                foreach (Transform child in sceneObject.transform)
                {
                    var v1 = Math.Round((decimal)child.transform.position.x, 4, MidpointRounding.AwayFromZero);
                    var v2 = Math.Round((decimal)(topLevel - loadScaleA), 4, MidpointRounding.AwayFromZero);
                    var v3 = Math.Round((decimal)child.transform.position.z, 4, MidpointRounding.AwayFromZero);

                    allPoints.Add(new Vector3((float)v1, (float)v2, (float)v3));
                    vertices.Add(new Vector3((float)v1, (float)v2, (float)v3));
                }
            }
        }
        // Vector3 equality here is exact per component. Only the earlier rounding makes nearly
        // equal points merge.
        var distinctPoints = allPoints.Distinct();

        var nodeIndex = 0;

        foreach (var v in distinctPoints)
        {
            // Unity's Y-up point is stored as (x, z, y), so the model's Z axis is vertical. Labels
            // are "0", "1", ... in Distinct order, and later code looks nodes up by these labels.
            model.Nodes.Add(new Node(v.x, v.z, v.y) { Label = nodeIndex.ToString() });
            nodeIndex++;
        }

        // Each plate becomes one triangle from its first three mesh vertices. The mesh needs at
        // least three vertices, or the indexing throws.
        foreach (var plate in plates)
        {
            var vertsnum = new List<Vector3>();
            var mesh = plate.GetComponent<MeshFilter>();
            var toWorld = plate.transform.localToWorldMatrix;
            for (var i = 0; i < mesh.mesh.vertices.Length; i++)
            {
                vertsnum.Add(toWorld.MultiplyPoint3x4(mesh.mesh.vertices[i]));
            }

            var dot0 = vertsnum[0];
            var dot1 = vertsnum[1];
            var dot2 = vertsnum[2];


            // v1 holds the rounded Z and v2 the rounded Y. This matches the node's swapped axes in
            // the comparison below.
            var v0 = Math.Round((decimal)dot0.x, 4, MidpointRounding.AwayFromZero);
            var v2 = Math.Round((decimal)dot0.y, 4, MidpointRounding.AwayFromZero);
            var v1 = Math.Round((decimal)dot0.z, 4, MidpointRounding.AwayFromZero);

            var v01 = Math.Round((decimal)dot1.x, 4, MidpointRounding.AwayFromZero);
            var v21 = Math.Round((decimal)dot1.y, 4, MidpointRounding.AwayFromZero);
            var v11 = Math.Round((decimal)dot1.z, 4, MidpointRounding.AwayFromZero);

            var v02 = Math.Round((decimal)dot2.x, 4, MidpointRounding.AwayFromZero);
            var v22 = Math.Round((decimal)dot2.y, 4, MidpointRounding.AwayFromZero);
            var v12 = Math.Round((decimal)dot2.z, 4, MidpointRounding.AwayFromZero);

            // Each label starts as jt() and is replaced only when a node matches that corner. If
            // several nodes match, the last one scanned wins.
            var labelA = AppText.LabelStrings.jt();
            var labelB = AppText.LabelStrings.jt();
            var labelC = AppText.LabelStrings.jt();

            foreach (var node in model.Nodes)
            {
                var x = Math.Round((decimal)node.Location.X, 4, MidpointRounding.AwayFromZero);
                var y = Math.Round((decimal)node.Location.Y, 4, MidpointRounding.AwayFromZero);
                var z = Math.Round((decimal)node.Location.Z, 4, MidpointRounding.AwayFromZero);

                if ((float)x == (float)v0 && (float)y == (float)v1 && (float)z == (float)v2)
                {
                    labelA = node.Label;
                }
                if ((float)x == (float)v01 && (float)y == (float)v11 && (float)z == (float)v21)
                {
                    labelB = node.Label;
                }
                if ((float)x == (float)v02 && (float)y == (float)v12 && (float)z == (float)v22)
                {
                    labelC = node.Label;
                }

            }

            // Every plate shares one material (E 6e9, Poisson 0.16) and a section whose thickness
            // is offset, the BoundBox height.
            var materialsht = UniformIsotropicMaterial.CreateFromYoungPoisson(6.0e9, 0.16);
            var secheniest = new UniformParametric2DSection(offset);

            var triangleElement = new TriangleElement { Material = materialsht, Section = secheniest };
            triangleElement.Nodes[0] = model.Nodes[labelA];
            triangleElement.Nodes[1] = model.Nodes[labelB];
            triangleElement.Nodes[2] = model.Nodes[labelC];
            model.Elements.Add(triangleElement);
        }

        //balka
        new GameObject(AppText.LabelStrings.gms());
        // No element is added between here and the bar loops, so the element list holds all plates
        // followed by all bars.
        var triangleIndices = new List<int>();
        var barIndex = 0;
        foreach (var sceneObject in FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID))
        {
            if (sceneObject.name == AppText.LabelStrings.uj())
            {
                foreach (Transform beam in sceneObject.transform)
                {
                    // Point _0 is the lower end at topLevel - loadScaleA, and point _1 the upper
                    // end at topLevel, both at the bar's X and Z.
                    decimal v1_0 = Math.Round((decimal)beam.transform.position.x, 4, MidpointRounding.AwayFromZero);
                    decimal v2_0 = Math.Round((decimal)(topLevel - loadScaleA), 4, MidpointRounding.AwayFromZero);
                    decimal v3_0 = Math.Round((decimal)beam.transform.position.z, 4, MidpointRounding.AwayFromZero);

                    decimal v1_1 = Math.Round((decimal)beam.transform.position.x, 4, MidpointRounding.AwayFromZero);
                    decimal v2_1 = Math.Round((decimal)topLevel, 4, MidpointRounding.AwayFromZero);
                    decimal v3_1 = Math.Round((decimal)beam.transform.position.z, 4, MidpointRounding.AwayFromZero);

                    var a1 = AppText.LabelStrings.jt();
                    var b1 = AppText.LabelStrings.jt();

                    foreach (var node in model.Nodes)
                    {
                        decimal v1 = Math.Round((decimal)node.Location.X, 4, MidpointRounding.AwayFromZero);
                        decimal v3 = Math.Round((decimal)node.Location.Z, 4, MidpointRounding.AwayFromZero);
                        decimal v2 = Math.Round((decimal)node.Location.Y, 4, MidpointRounding.AwayFromZero);

                        // The comparison works on rounded decimals, with the node's Y checked
                        // against the world Z and the node's Z against the height.
                        if (v1 == v1_0 && v3 == v2_0 && v2 == v3_0)
                        {
                            a1 = node.Label;
                        }

                        // The upper end is found by comparing the node's double coordinates with
                        // the rounded values cast to float. The bar's self-weight is applied at
                        // that node.
                        if (node.Location.X == (float)v1_1 && node.Location.Y == (float)v3_1 && node.Location.Z == (float)v2_1)
                        {
                            b1 = node.Label;
                            // For example, loadScaleA 0.4 and localScale.z 0.3 give 0.4·0.2·0.3 =
                            // 0.024, ×2500 = 60, ×1.1 = 66, ×9.81 ≈ 647.5. This is pushed down at
                            // the top node. The load is added during the node scan, before the bar
                            // itself is built.
                            var beamWeight = loadScaleA * 0.2f * beam.transform.localScale.z * 2500 * 1.1f * 9.81f;
                            var load = new NodalLoad(new Force(0, 0, -beamWeight, 0, 0, 0));
                            node.Loads.Add(load);
                        }
                    }

                    // A failure while building the bar, such as an unmatched end, is logged and
                    // that bar is skipped.
                    try
                    {


                        var material_beam = UniformIsotropicMaterial.CreateFromYoungPoisson(3e10, 0.16);
                        var section_beam = new UniformParametric1DSection(1e5, 1e6, 1.0e6);

                        // The label is the child's name, then wt(), then the running barIndex.
                        // Later code matches group names against the start of this label.
                        var element_beam = new BarElement(model.Nodes[a1], model.Nodes[b1]) { Label = beam.name + AppText.LabelStrings.wt() + barIndex.ToString() };
                        Element ele = element_beam;
                        (ele as BarElement).Material = material_beam;
                        (ele as BarElement).Section = section_beam;
                        model.Elements.Add(ele);
                        // Each bar is counted, here and in the uh group, so that the plates can be
                        // told from the bars.
                        triangleIndices.Add(1);
                        barIndex++;
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }

            // поперечные балки
            if (sceneObject.name == AppText.LabelStrings.uh())
            {
                // Same steps as the uj group, including the self-weight at the top node. barIndex
                // keeps counting across both groups.
                foreach (Transform crossBeam in sceneObject.transform)
                {
                    var v1_0 = Math.Round((decimal)crossBeam.transform.position.x, 4, MidpointRounding.AwayFromZero);
                    var v2_0 = Math.Round((decimal)(topLevel - loadScaleA), 4, MidpointRounding.AwayFromZero);
                    var v3_0 = Math.Round((decimal)crossBeam.transform.position.z, 4, MidpointRounding.AwayFromZero);

                    var v1_1 = Math.Round((decimal)crossBeam.transform.position.x, 4, MidpointRounding.AwayFromZero);
                    var v2_1 = Math.Round((decimal)topLevel, 4, MidpointRounding.AwayFromZero);
                    var v3_1 = Math.Round((decimal)crossBeam.transform.position.z, 4, MidpointRounding.AwayFromZero);

                    var a1 = AppText.LabelStrings.jt();
                    var b1 = AppText.LabelStrings.jt();

                    foreach (var node in model.Nodes)
                    {
                        if (node.Location.X == (float)v1_0 && node.Location.Y == (float)v3_0 && node.Location.Z == (float)v2_0)
                        {
                            a1 = node.Label;
                        }

                        if (node.Location.X == (float)v1_1 && node.Location.Y == (float)v3_1 && node.Location.Z == (float)v2_1)
                        {
                            b1 = node.Label;
                            var beamWeight = loadScaleA * 0.2f * crossBeam.transform.localScale.z * 2500 * 1.1f * 9.81f;
                            var load = new NodalLoad(new Force(0, 0, -beamWeight, 0, 0, 0));
                            node.Loads.Add(load);
                        }
                    }

                    try
                    {

                        var material_crossBeam = UniformIsotropicMaterial.CreateFromYoungPoisson(3e10, 0.16);
                        var section_crossBeam = new UniformParametric1DSection(1e5, 1e6, 1.0e6);

                        var element_crossBeam = new BarElement(model.Nodes[a1], model.Nodes[b1]) { Label = crossBeam.name + AppText.LabelStrings.wt() + barIndex.ToString() };
                        Element elejh = element_crossBeam;
                        (elejh as BarElement).Material = material_crossBeam;
                        (elejh as BarElement).Section = section_crossBeam;
                        model.Elements.Add(elejh);
                        triangleIndices.Add(1);
                        barIndex++;
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }

                }


            }

        }

        yield return new WaitForSeconds(0.1f);

        // Any node lying exactly on a lower bar end gets all six degrees of freedom fixed.
        foreach (var node in model.Nodes)
        {
            foreach (var support in vertices)
            {
                if (node.Location.X == support.x)
                {
                    if (node.Location.Y == support.z)
                    {
                        if (node.Location.Z == support.y)
                        {
                            node.Constraints = new Constraint(DofConstraint.Fixed, DofConstraint.Fixed, DofConstraint.Fixed, DofConstraint.Fixed, DofConstraint.Fixed, DofConstraint.Fixed);
                        }
                    }
                }
            }
        }

        //panel



        var panelLoad = totalLoad * 9.81f * meshSize * meshSize;

        // Per-node load for a square of side meshSize. For example, totalLoad 5 and meshSize 0.5
        // give 5·9.81·0.25 = 12.26. offset 0.2 adds 0.2·0.25·9.81·2500·1.1 = 1348.9, for a total
        // of about 1361.1.
        var selfWeight = offset * (meshSize * meshSize) * 9.81f * 2500 * 1.1f;

        var nodeLoadValue = panelLoad + selfWeight;

        // One NodalLoad instance is added to every node on the top level.
        var floorLoad = new NodalLoad(new Force(0, 0, -nodeLoadValue, 0, 0, 0));

        // This is the same top face as topLevel, rounded to 4 decimals in decimal. Nodes built
        // from rounded points match it exactly.
        var roofLevel = Math.Round((decimal)BoundBox.transform.position.y + (decimal)(BoundBox.transform.localScale.y / 2), 4, MidpointRounding.AwayFromZero);

        foreach (var node in model.Nodes)
        {
            // Plate nodes and the upper bar ends at this height all get the floor load. Upper bar
            // ends also keep their self-weight.
            if (node.Location.Z == (float)roofLevel)
            {
                node.Loads.Add(floorLoad);
            }
        }

        // The second argument rises from 0.3 to 1 over the routine as each stage finishes.
        LoadRangeSlider.SetWarningLevels(0f, 0.3f);

        yield return new WaitForSeconds(0.1f);

        Destroy(GameObject.Find(AppText.LabelStrings.uq()));
        // Solves the default load case. The stress, displacement, reaction and bar-force reads
        // below all depend on it.
        model.Solve(BuiltInSolverType.ConjugateGradient); //самый продолжитечльный процесс

        LoadRangeSlider.SetWarningLevels(0f, 0.5f);

        yield return new WaitForSeconds(0.1f);
        // The fields are replaced, not appended, so each run starts them empty.
        chordLengths = new List<double>();
        meshVertices = new List<Vector3>();

        new GameObject(AppText.LabelStrings.cj());


        foreach (var node in model.Nodes)
        {
            foreach (var support in vertices)
            {

                if (node.Location.X == support.x)
                {
                    if (node.Location.Y == support.z)
                    {
                        if (node.Location.Z == support.y)
                        {
                            var reaction = node.GetSupportReaction();
                            // Vertical reaction divided by 9800 and rounded to 2 places. For
                            // example, Fz 49000 gives 5.0. Each support that matches a vertices
                            // entry adds one value to chordLengths and its point to meshVertices.
                            // A point listed twice adds twice.
                            var dtrub = Math.Round((double)reaction.Fz / (9800), 2);

                            chordLengths.Add(dtrub);
                            meshVertices.Add(support);
                        }
                    }
                }
            }
        }



        var stressX = new List<float>();
        var stressY = new List<float>();
        var stressZ = new List<float>();
        var strainX = new List<float>();
        var strainY = new List<float>();
        var vonMises = new List<float>();
        var displacementX = new List<float>();
        var displacementY = new List<float>();
        var displacementZ = new List<float>();
        var nodeTemperatures = new List<float>();
        var nodeLoads = new List<float>();
        var triangles = new List<TriangleElement>();

        // Elements were added as all plates first, then the bars. triangleIndices counts the bars
        // of both groups, so nodeCount is the number of plates and the split below halves them.
        var nodeCount = model.Elements.Count - triangleIndices.Count;

        // minX comes from GetSteelYieldStrength, and maxX is the dropdown factor that scales every
        // reinforcement value below.
        var minX = GetSteelYieldStrength();


        // моменты по полкам
        float maxX = float.Parse(ReserveCoefficientDropdown.options[ReserveCoefficientDropdown.value].text.Trim());

        // minY and maxY are millimetre inputs turned into metres. minZ is the thickness minus two
        // protective layers. For example, offset 0.2 and minY 0.025 give 0.15.
        var minY = float.Parse(ProtectiveLayerInput.text) / 1000f;
        var maxY = float.Parse(TreshinaDiam.options[TreshinaDiam.value].text.Trim()) / 1000f;
        var minZ = (float)(offset - (minY * 2f));
        var maxZ = GetStoikostFactor();
        // First half of the plates: s2 is sampled with third coordinate -1 and s3 with +1, both at
        // (1/6, 1/6). s2 feeds stressY and stressZ, and s3 feeds the strain lists and the moments.
        for (int l1 = 0; l1 < nodeCount / 2; l1++)
        {
            try
            {
                var triangle = model.Elements[l1] as TriangleElement;
                var manager = triangle.GetTransformationManager();
                var s2 = manager.TransformLocalToGlobal(triangle.GetLocalInternalStress(LoadCase.DefaultLoadCase, new double[] { 1.0 / 6, 1.0 / 6, -1 }));
                var s3 = manager.TransformLocalToGlobal(triangle.GetLocalInternalStress(LoadCase.DefaultLoadCase, new double[] { 1.0 / 6, 1.0 / 6, 1 }));
                stressY.Add((float)s2.S11);
                stressZ.Add((float)s2.S22);

                strainX.Add((float)s3.S11);
                strainY.Add((float)s3.S22);


                // Node 0's displacement is scaled by 1000. Its Z, divided by the load factor
                // thickness, gives one stressX entry per processed element.
                var disp = (1000 * triangle.Nodes[0].GetNodalDisplacement().Displacements);
                stressX.Add(((float)disp.Z) / thickness);

                // The formula reduces to stress × offset² / 6. For example, offset 0.2 and S11 1e6
                // give 1e6·0.04/6 ≈ 6667.
                var momentsPl = (float)(s3.S11 * 1 * Math.Pow(offset, 3) / 12 / offset * 2);
                var momentsPl1 = (float)(s3.S22 * 1 * Math.Pow(offset, 3) / 12 / offset * 2);
                displacementX.Add(momentsPl1);
                vonMises.Add(momentsPl);
                // r1 divides the moment by 9800, then by minX times the depth left after two
                // protective layers.
                var r1 = (float)((displacementX[displacementX.Count - 1] / (9800)) / (minX * (offset - minY * 2)));
                // A negative root argument makes Math.Sqrt return NaN. That case is set to 0, so
                // only r1 can be chosen for it.
                var re1 = maxZ * Math.Sqrt(1166.8611435239206 * (displacementX[displacementX.Count - 1] / (9800) / ((minZ - minZ / 6) * 2.038736E+07f)) * (offset / 2) * maxY);

                if (float.IsNaN((float)re1))
                {
                    re1 = 0;
                }

                var r2 = (float)((vonMises[vonMises.Count - 1] / (9800)) / (minX * (offset - minY * 2)));
                var re2 = maxZ * Math.Sqrt(1166.8611435239206 * (vonMises[vonMises.Count - 1] / (9800) / ((minZ - minZ / 6) * 2.038736E+07f)) * (offset / 2) * maxY);

                if (float.IsNaN((float)re2))
                {
                    re2 = 0;
                }



                // For a negative moment, the larger of |r1| and |re1| is scaled by maxX. For
                // example, 0.0003 and 0.0002 with maxX 1.15 give 0.000345. A zero or positive
                // moment adds 0.
                if (momentsPl1 < 0)
                {
                    if (Math.Abs(r1) <= Math.Abs(re1))
                    {
                        displacementZ.Add((float)Math.Abs(re1 * maxX));
                    }

                    if (Math.Abs(r1) > Math.Abs(re1))
                    {
                        displacementZ.Add((float)Math.Abs(r1 * maxX));
                    }
                }

                if (momentsPl1 >= 0)
                {
                    displacementZ.Add(0);
                }

                if (momentsPl < 0)
                {
                    if (Math.Abs(r2) <= Math.Abs(re2))
                    {
                        displacementY.Add((float)Math.Abs(re2 * maxX));
                    }

                    if (Math.Abs(r2) > Math.Abs(re2))
                    {
                        displacementY.Add((float)Math.Abs(r2 * maxX));
                    }
                }

                if (momentsPl >= 0)
                {
                    displacementY.Add(0);
                }

                triangles.Add(triangle);
            }
            catch
            {

            }
        }

        // Second half of the plates, with the two sampling points swapped. s3 (+1) fills stressY
        // and stressZ, and s2 (-1) gives the moments. These entries are appended after the
        // first-half ones in each list.
        for (int l2 = nodeCount / 2; l2 < nodeCount; l2++)
        {
            try
            {
                var triangle = model.Elements[l2] as TriangleElement;

                var manager = triangle.GetTransformationManager();
                var s3 = manager.TransformLocalToGlobal(triangle.GetLocalInternalStress(LoadCase.DefaultLoadCase, new double[] { 1.0 / 6, 1.0 / 6, 1 }));
                var s2 = manager.TransformLocalToGlobal(triangle.GetLocalInternalStress(LoadCase.DefaultLoadCase, new double[] { 1.0 / 6, 1.0 / 6, -1 }));
                stressY.Add((float)s3.S11);
                stressZ.Add((float)s3.S22);

                strainX.Add((float)s2.S11);
                strainY.Add((float)s2.S22);


                var disp = (1000 * triangle.Nodes[0].GetNodalDisplacement().Displacements);
                stressX.Add(((float)disp.Z) / thickness);

                var momentsPl = (float)(s2.S11 * 1 * Math.Pow(offset, 3) / 12 / offset * 2);
                var momentsPl1 = (float)(s2.S22 * 1 * Math.Pow(offset, 3) / 12 / offset * 2);
                displacementX.Add(momentsPl1);
                vonMises.Add(momentsPl);
                var r1 = (float)((displacementX[displacementX.Count - 1] / (9800)) / (minX * (offset - minY * 2)));
                var re1 = maxZ * Math.Sqrt(1166.8611435239206 * (displacementX[displacementX.Count - 1] / (9800) / ((minZ - minZ / 6) * 2.038736E+07f)) * (offset / 2) * maxY);

                if (float.IsNaN((float)re1))
                {
                    re1 = 0;
                }

                var r2 = (float)((vonMises[vonMises.Count - 1] / (9800)) / (minX * (offset - minY * 2)));
                var re2 = maxZ * Math.Sqrt(1166.8611435239206 * (vonMises[vonMises.Count - 1] / (9800) / ((minZ - minZ / 6) * 2.038736E+07f)) * (offset / 2) * maxY);

                if (float.IsNaN((float)re2))
                {
                    re2 = 0;
                }

                if (momentsPl1 < 0)
                {
                    if (Math.Abs(r1) <= Math.Abs(re1))
                    {
                        displacementZ.Add((float)Math.Abs(re1 * maxX));
                    }

                    if (Math.Abs(r1) > Math.Abs(re1))
                    {
                        displacementZ.Add((float)Math.Abs(r1 * maxX));
                    }
                }

                if (momentsPl1 >= 0)
                {
                    displacementZ.Add(0);
                }

                if (momentsPl < 0)
                {
                    if (Math.Abs(r2) <= Math.Abs(re2))
                    {
                        displacementY.Add((float)Math.Abs(re2 * maxX));
                    }

                    if (Math.Abs(r2) > Math.Abs(re2))
                    {
                        displacementY.Add((float)Math.Abs(r2 * maxX));
                    }
                }

                if (momentsPl >= 0)
                {
                    displacementY.Add(0);
                }
                triangles.Add(triangle);
            }
            catch
            {

            }
        }

        yield return new WaitForSeconds(0.1f);

        // Without an interactable Slider the factor is 1000. limit keeps 1000 when the two maxima
        // are equal.
        var limit = 1000f;
        var sliderFactor = 1000f;

        if (Slider.interactable)
        {
            sliderFactor = Slider.value;
        }

        // limit is the larger maximum times the factor. For example, 0.002 with Slider.value 0.8
        // gives 0.0016. Max throws on an empty list, ending the coroutine.
        if (displacementY.Max() > displacementZ.Max())
            limit = displacementY.Max() * sliderFactor;
        if (displacementZ.Max() > displacementY.Max())
            limit = displacementZ.Max() * sliderFactor;

        // This pass repeats the stress and moment work. It fills nodeLoads and nodeTemperatures,
        // appending again to the earlier lists and to triangles.
        for (int l1 = 0; l1 < nodeCount / 2; l1++)
        {
            try
            {
                var triangle = model.Elements[l1] as TriangleElement;
                var manager = triangle.GetTransformationManager();
                var s2 = manager.TransformLocalToGlobal(triangle.GetLocalInternalStress(LoadCase.DefaultLoadCase, new double[] { 1.0 / 6, 1.0 / 6, -1 }));
                var s3 = manager.TransformLocalToGlobal(triangle.GetLocalInternalStress(LoadCase.DefaultLoadCase, new double[] { 1.0 / 6, 1.0 / 6, 1 }));
                stressY.Add((float)s2.S11);
                stressZ.Add((float)s2.S22);

                strainX.Add((float)s3.S11);
                strainY.Add((float)s3.S22);

                var momentsPl = (float)(s3.S11 * 1 * Math.Pow(offset, 3) / 12 / offset * 2);
                var momentsPl1 = (float)(s3.S22 * 1 * Math.Pow(offset, 3) / 12 / offset * 2);
                displacementX.Add(momentsPl1);
                vonMises.Add(momentsPl);
                var r1 = (float)((displacementX[displacementX.Count - 1] / (9800)) / (minX * (offset - minY * 2)));
                var re1 = maxZ * Math.Sqrt(1166.8611435239206 * (displacementX[displacementX.Count - 1] / (9800) / ((minZ - minZ / 6) * 2.038736E+07f)) * (offset / 2) * maxY);

                if (float.IsNaN((float)re1))
                {
                    re1 = 0;
                }

                var r2 = (float)((vonMises[vonMises.Count - 1] / (9800)) / (minX * (offset - minY * 2)));
                var re2 = maxZ * Math.Sqrt(1166.8611435239206 * (vonMises[vonMises.Count - 1] / (9800) / ((minZ - minZ / 6) * 2.038736E+07f)) * (offset / 2) * maxY);

                if (float.IsNaN((float)re2))
                {
                    re2 = 0;
                }


                // Here the moment sign is reversed: a zero or positive moment gives a value and a
                // negative one gives 0. Values below limit use |value·maxX|. Values above it use
                // limit·maxX. A value exactly equal to limit adds nothing.
                if (momentsPl1 >= 0)
                {
                    if (Math.Abs(r1) <= Math.Abs(re1))
                    {
                        if (Math.Abs(re1) < limit)
                        {
                            nodeLoads.Add((float)Math.Abs(re1 * maxX));
                        }

                        if (Math.Abs(re1) > limit)
                        {
                            nodeLoads.Add(limit * maxX);
                        }

                    }

                    if (Math.Abs(r1) > Math.Abs(re1))
                    {

                        if (Math.Abs(r1) < limit)
                        {
                            nodeLoads.Add((float)Math.Abs(r1 * maxX));
                        }

                        if (Math.Abs(r1) > limit)
                        {
                            nodeLoads.Add(limit * maxX);
                        }

                    }
                }

                if (momentsPl1 < 0)
                {
                    nodeLoads.Add(0);
                }

                if (momentsPl >= 0)
                {
                    if (Math.Abs(r2) <= Math.Abs(re2))
                    {
                        if (Math.Abs(re2) < limit)
                        {
                            nodeTemperatures.Add((float)Math.Abs(re2 * maxX));
                        }

                        if (Math.Abs(re2) > limit)
                        {
                            nodeTemperatures.Add(limit * maxX);
                        }

                    }

                    if (Math.Abs(r2) > Math.Abs(re2))
                    {

                        if (Math.Abs(r2) < limit)
                        {
                            nodeTemperatures.Add((float)Math.Abs(r2 * maxX));
                        }

                        if (Math.Abs(r2) > limit)
                        {
                            nodeTemperatures.Add(limit * maxX);
                        }

                    }
                }

                if (momentsPl < 0)
                {
                    nodeTemperatures.Add(0);
                }

                triangles.Add(triangle);
            }
            catch
            {

            }
        }

        // The second half of the clamped pass, with the same swapped sampling points as before.
        for (int l2 = nodeCount / 2; l2 < nodeCount; l2++)
        {
            try
            {
                var triangle = model.Elements[l2] as TriangleElement;
                var manager = triangle.GetTransformationManager();
                var s3 = manager.TransformLocalToGlobal(triangle.GetLocalInternalStress(LoadCase.DefaultLoadCase, new double[] { 1.0 / 6, 1.0 / 6, 1 }));
                var s2 = manager.TransformLocalToGlobal(triangle.GetLocalInternalStress(LoadCase.DefaultLoadCase, new double[] { 1.0 / 6, 1.0 / 6, -1 }));
                stressY.Add((float)s3.S11);
                stressZ.Add((float)s3.S22);

                strainX.Add((float)s2.S11);
                strainY.Add((float)s2.S22);

                var momentsPl = (float)(s2.S11 * 1 * Math.Pow(offset, 3) / 12 / offset * 2);
                var momentsPl1 = (float)(s2.S22 * 1 * Math.Pow(offset, 3) / 12 / offset * 2);
                displacementX.Add(momentsPl1);
                vonMises.Add(momentsPl);
                var r1 = (float)((displacementX[displacementX.Count - 1] / (9800)) / (minX * (offset - minY * 2)));
                var re1 = maxZ * Math.Sqrt(1166.8611435239206 * (displacementX[displacementX.Count - 1] / (9800) / ((minZ - minZ / 6) * 2.038736E+07f)) * (offset / 2) * maxY);

                if (float.IsNaN((float)re1))
                {
                    re1 = 0;
                }

                var r2 = (float)((vonMises[vonMises.Count - 1] / (9800)) / (minX * (offset - minY * 2)));
                var re2 = maxZ * Math.Sqrt(1166.8611435239206 * (vonMises[vonMises.Count - 1] / (9800) / ((minZ - minZ / 6) * 2.038736E+07f)) * (offset / 2) * maxY);

                if (float.IsNaN((float)re2))
                {
                    re2 = 0;
                }


                if (momentsPl1 >= 0)
                {
                    if (Math.Abs(r1) <= Math.Abs(re1))
                    {
                        if (Math.Abs(re1) < limit)
                        {
                            nodeLoads.Add((float)Math.Abs(re1 * maxX));
                        }

                        if (Math.Abs(re1) > limit)
                        {
                            nodeLoads.Add(limit * maxX);
                        }

                    }

                    if (Math.Abs(r1) > Math.Abs(re1))
                    {

                        if (Math.Abs(r1) < limit)
                        {
                            nodeLoads.Add((float)Math.Abs(r1 * maxX));
                        }

                        if (Math.Abs(r1) > limit)
                        {
                            nodeLoads.Add(limit * maxX);
                        }

                    }
                }

                if (momentsPl1 < 0)
                {
                    nodeLoads.Add(0);
                }

                if (momentsPl >= 0)
                {
                    if (Math.Abs(r2) <= Math.Abs(re2))
                    {
                        if (Math.Abs(re2) < limit)
                        {
                            nodeTemperatures.Add((float)Math.Abs(re2 * maxX));
                        }

                        if (Math.Abs(re2) > limit)
                        {
                            nodeTemperatures.Add(limit * maxX);
                        }

                    }

                    if (Math.Abs(r2) > Math.Abs(re2))
                    {

                        if (Math.Abs(r2) < limit)
                        {
                            nodeTemperatures.Add((float)Math.Abs(r2 * maxX));
                        }

                        if (Math.Abs(r2) > limit)
                        {
                            nodeTemperatures.Add(limit * maxX);
                        }

                    }
                }

                if (momentsPl < 0)
                {
                    nodeTemperatures.Add(0);
                }

                triangles.Add(triangle);
            }
            catch
            {

            }
        }

        var bars = new List<BarElement>();
        for (int l3 = 0; l3 < model.Elements.Count; l3++)
        {
            try
            {
                // Bars are picked out by their runtime type name, compared with gmt().
                if (model.Elements[l3].GetType().Name == AppText.LabelStrings.gmt())
                {
                    var bar = model.Elements[l3] as BarElement;
                    bars.Add(bar);
                }
            }
            catch
            {
            }
        }

        Transform ds333;
        // For each group, sums the axial force Fx of every bar whose label starts with the group's
        // name. Each force is taken at 0.999999999, divided by 9.81 and multiplied by loadFactor.
        // A label shorter than the group name throws in Substring and is skipped.
        foreach (var groupObject in multiChildGroups)
        {
            var forces = new List<float>();
            for (int l3 = 0; l3 < bars.Count; l3++)
            {
                try
                {
                    var bar = bars[l3];

                    if (bar.Label.Substring(0, groupObject.name.Length) == groupObject.name)
                    {
                        var myy = (float)bar.GetExactInternalForceAt(0.999999999).Fx / 9.81f;

                        forces.Add(myy * loadFactor);
                    }
                }
                catch
                {
                }
            }




            // The second child's name is split on ';' and field 13 gets the sum divided by 1000.
            // For example, 25000 becomes "25". The name must have at least 14 fields, and only the
            // first 14 are joined back with ux().
            ds333 = groupObject.gameObject.transform.GetChild(1);
            var df = ds333.name.Split(';').ToList();
            df[13] = (forces.Sum() / 1000).ToString();
            ds333.name = (df[0] + AppText.LabelStrings.ux() + df[1] + AppText.LabelStrings.ux() + df[2] + AppText.LabelStrings.ux() + df[3] + AppText.LabelStrings.ux() + df[4]
             + AppText.LabelStrings.ux() + df[5] + AppText.LabelStrings.ux() + df[6] + AppText.LabelStrings.ux() + df[7] + AppText.LabelStrings.ux() + df[8] + AppText.LabelStrings.ux() + df[9]
             + AppText.LabelStrings.ux() + df[10] + AppText.LabelStrings.ux() + df[11] + AppText.LabelStrings.ux() + df[12] + AppText.LabelStrings.ux() + df[13]);
        }

        Transform ds444;
        foreach (var groupObject in singleChildGroups)
        {
            var forces = new List<float>();
            for (int l3 = 0; l3 < bars.Count; l3++)
            {
                try
                {
                    var bar = bars[l3];

                    if (bar.Label.Substring(0, groupObject.name.Length) == groupObject.name)
                    {
                        var myy = (float)bar.GetExactInternalForceAt(0.999999999).Fx / 9.81f;

                        forces.Add(myy * loadFactor);
                    }
                }
                catch
                {
                }
            }

            // Single-child groups store the sum in field 12 of their only child, and only fields 0
            // to 12 are kept.
            ds444 = groupObject.gameObject.transform.GetChild(0);
            var df = ds444.name.Split(';').ToList();
            df[12] = (forces.Sum() / 1000).ToString();
            ds444.name = (df[0] + AppText.LabelStrings.ux() + df[1] + AppText.LabelStrings.ux() + df[2] + AppText.LabelStrings.ux() + df[3] + AppText.LabelStrings.ux() + df[4]
            + AppText.LabelStrings.ux() + df[5] + AppText.LabelStrings.ux() + df[6] + AppText.LabelStrings.ux() + df[7] + AppText.LabelStrings.ux() + df[8] + AppText.LabelStrings.ux() + df[9]
            + AppText.LabelStrings.ux() + df[10] + AppText.LabelStrings.ux() + df[11] + AppText.LabelStrings.ux() + df[12]);
        }

        LoadRangeSlider.SetWarningLevels(0f, 0.55f);
        yield return new WaitForSeconds(0.1f);

        // The list order fixes the indices used below. layers[0] is stressX, 5 is vonMises, 6 is
        // displacementX, 7 to 10 are the reinforcement layers. femLayers holds the same list.
        var layers = new List<List<float>> { stressX, stressY, stressZ, strainX, strainY, vonMises, displacementX, displacementY, displacementZ, nodeTemperatures, nodeLoads };
        femLayers = layers;

        // The result meshes are drawn 0.01 above displasment's height.
        var maxValue = displasment.transform.position.y + 0.01f;
        var utcNow = DateTime.UtcNow;


        // Each layer is meshed under its own parent. A child whose name is max, ux(), then min is
        // added beside it.
        CombineElementMeshes2(stressX.Count, stressX, triangles, new Vector3(0f, maxValue, 0f), displasment, FemMaterial);
        var displacementMax = stressX.Max();
        var displacementMin = stressX.Min();
        var ds = new GameObject(displacementMax.ToString().Trim() + AppText.LabelStrings.ux() + displacementMin.ToString().Trim());
        ds.transform.SetParent(displasment.transform);

        LoadRangeSlider.SetWarningLevels(0f, 0.6f);

        var utcNow1 = DateTime.UtcNow;
        // Only the time spent building the first layer's mesh is logged, in whole seconds.
        var utcdif = (int)(utcNow1 - utcNow).TotalSeconds;
        Debug.Log(utcdif.ToString() + AppText.LabelStrings.gmu());

        yield return new WaitForSeconds(1f);


        // The moment layers have their name extremes divided by 9800. The reinforcement layers
        // below divide by 0.0001, so 0.00035 becomes 3.5.
        CombineElementMeshes2(vonMises.Count, vonMises, triangles, new Vector3(0f, maxValue, 0f), MarkersX, FemMaterial);
        var momentXMax = vonMises.Max() / 9800;
        var momentXMin = vonMises.Min() / 9800;
        var ds1 = new GameObject(momentXMax.ToString().Trim() + AppText.LabelStrings.ux() + momentXMin.ToString().Trim());
        ds1.transform.SetParent(MarkersX.transform);

        LoadRangeSlider.SetWarningLevels(0f, 0.65f);
        yield return new WaitForSeconds(1f);

        CombineElementMeshes2(displacementX.Count, displacementX, triangles, new Vector3(0f, maxValue, 0f), MarkersY, FemMaterial);
        var momentYMax = displacementX.Max() / 9800;
        var momentYMin = displacementX.Min() / 9800;
        var ds2 = new GameObject(momentYMax.ToString().Trim() + AppText.LabelStrings.ux() + momentYMin.ToString().Trim());
        ds2.transform.SetParent(MarkersY.transform);

        LoadRangeSlider.SetWarningLevels(0f, 0.7f);
        yield return new WaitForSeconds(1f);

        CombineElementMeshes2(displacementY.Count, displacementY, triangles, new Vector3(0f, maxValue, 0f), AxLowerRoot, FemMaterial);
        var bottomXMax = displacementY.Max() / (0.0001f);
        var bottomXMin = displacementY.Min() / (0.0001f);
        var ds6 = new GameObject(bottomXMax.ToString().Trim() + AppText.LabelStrings.ux() + bottomXMin.ToString().Trim());
        ds6.transform.SetParent(AxLowerRoot.transform);

        LoadRangeSlider.SetWarningLevels(0f, 0.75f);
        yield return new WaitForSeconds(1f);

        CombineElementMeshes2(displacementZ.Count, displacementZ, triangles, new Vector3(0f, maxValue, 0f), Ayniz, FemMaterial);
        var bottomYMax = displacementZ.Max() / (0.0001f);
        var bottomYMin = displacementZ.Min() / (0.0001f);
        var ds4 = new GameObject(bottomYMax.ToString().Trim() + AppText.LabelStrings.ux() + bottomYMin.ToString().Trim());
        ds4.transform.SetParent(Ayniz.transform);

        LoadRangeSlider.SetWarningLevels(0f, 0.8f);
        yield return new WaitForSeconds(1f);

        CombineElementMeshes2(nodeTemperatures.Count, nodeTemperatures, triangles, new Vector3(0f, maxValue, 0f), Axverh, FemMaterial);
        var topXMax = nodeTemperatures.Max() / (0.0001f);
        var topXMin = nodeTemperatures.Min() / (0.0001f);
        var ds3 = new GameObject(topXMax.ToString().Trim() + AppText.LabelStrings.ux() + topXMin.ToString().Trim());
        ds3.transform.SetParent(Axverh.transform);

        LoadRangeSlider.SetWarningLevels(0f, 0.85f);
        yield return new WaitForSeconds(1f);

        CombineElementMeshes2(nodeLoads.Count, nodeLoads, triangles, new Vector3(0f, maxValue, 0f), Ayverh, FemMaterial);
        var topYMax = nodeLoads.Max() / (0.0001f);
        var topYMin = nodeLoads.Min() / (0.0001f);
        var ds5 = new GameObject(topYMax.ToString().Trim() + AppText.LabelStrings.ux() + topYMin.ToString().Trim());
        ds5.transform.SetParent(Ayverh.transform);

        LoadRangeSlider.SetWarningLevels(0f, 0.9f);
        yield return new WaitForSeconds(1f);

        // With the toggle on, three cube sets are kept for the dataset. loadScale and minStress
        // take the layer maxima divided by 10000, and displayScale and maxStress the minima.
        if (CreateDataSet.isOn)
        {
            femRoot = new GameObject(AppText.LabelStrings.gmv());
            CreateElementCubes(layers[0], triangles, 0f, femRoot, AppText.LabelStrings.gmw(), 1000);

            resultRoot = new GameObject(AppText.LabelStrings.gmx());
            CreateElementCubes(layers[5], triangles, 0f, resultRoot, AppText.LabelStrings.wv(), 10000);

            loadScale = layers[5].Max() / 10000;
            displayScale = layers[5].Min() / 10000;

            diagramRoot = new GameObject(AppText.LabelStrings.gmy());
            CreateElementCubes(layers[6], triangles, 0f, diagramRoot, AppText.LabelStrings.ww(), 10000);

            minStress = layers[6].Max() / 10000;
            maxStress = layers[6].Min() / 10000;
        }

        // The four reinforcement layers always get cube sets at scale 0.0001. They are only needed
        // to build rebar and are destroyed after the export.
        var bottomXData = new GameObject(AppText.LabelStrings.gmz());
        CreateElementCubes(layers[7], triangles, 0f, bottomXData, AppText.LabelStrings.gna(), 0.0001f);

        var bottomYData = new GameObject(AppText.LabelStrings.gnb());
        CreateElementCubes(layers[8], triangles, 0f, bottomYData, AppText.LabelStrings.gnc(), 0.0001f);

        var topXData = new GameObject(AppText.LabelStrings.gnd());
        CreateElementCubes(layers[9], triangles, 0f, topXData, AppText.LabelStrings.gne(), 0.0001f);

        var topYData = new GameObject(AppText.LabelStrings.gnf());
        CreateElementCubes(layers[10], triangles, 0f, topYData, AppText.LabelStrings.gng(), 0.0001f);


        var colorBarObject = new GameObject(AppText.LabelStrings.gnh());
        var labelObject = new GameObject(AppText.LabelStrings.gni());
        var axisObject = new GameObject(AppText.LabelStrings.gnj());
        var cursorObject = new GameObject(AppText.LabelStrings.gnk());

        var backgroundDiameter = float.Parse(DiamFona.options[DiamFona.value].text) / 1000;
        var backgroundStep = float.Parse(ShagFon.options[ShagFon.value].text) / 1000;

        // Bar heights measured from the slab mid-plane. For example, with scale 3, offset 0.2,
        // minY 0.025 and diameter 0.012, the bottom rows sit at 2.925 and 2.937 and the top rows
        // at 3.075 and 3.063. Each builder runs in its own try, so one failure leaves the other
        // three in place.
        try
        {
            BuildRebarRows(bottomXData, colorBarObject, scale - offset / 2 + minY);
        }
        catch (Exception)
        {
        }

        try
        {
            PlaceRebarSegmentsX(bottomYData, labelObject, scale - offset / 2 + minY + backgroundDiameter);
        }
        catch (Exception)
        {
        }

        try
        {
            BuildRebarRows(topXData, axisObject, scale + offset / 2 - minY);
        }
        catch (Exception)
        {
        }


        try
        {
            PlaceRebarSegmentsX(topYData, cursorObject, scale + offset / 2 - minY - backgroundDiameter);
        }
        catch (Exception)
        {
        }
        


        // The exporter is added and called while the data and rebar objects still exist. Unity's
        // Destroy takes effect only after the current frame.
        var timestamp = DateTime.Now.ToString(AppText.LabelStrings.rx());
        gameObject.AddComponent<DxfExporter>().SaveDxfFromCode(timestamp);

        Destroy(bottomXData);
        Destroy(bottomYData);
        Destroy(topXData);
        Destroy(topYData);

        LoadRangeSlider.SetWarningLevels(0f, 0.95f);
        yield return new WaitForSeconds(1f);

        // The four rebar containers are flattened into one list and merged into pylonRoot. The
        // containers are destroyed only after a further one-second wait.
        GenerateRebar(pylonRoot);

        var rebarObjects = new List<GameObject>();

        foreach (Transform child in colorBarObject.transform)
        {
            rebarObjects.Add(child.gameObject);
        }

        foreach (Transform child in labelObject.transform)
        {
            rebarObjects.Add(child.gameObject);
        }

        foreach (Transform child in axisObject.transform)
        {
            rebarObjects.Add(child.gameObject);
        }

        foreach (Transform child in cursorObject.transform)
        {
            rebarObjects.Add(child.gameObject);
        }

        CombineRebarMeshes(rebarObjects, new Vector3(0, 0), pylonRoot);

        yield return new WaitForSeconds(1f);

        Destroy(colorBarObject);
        Destroy(labelObject);
        Destroy(axisObject);
        Destroy(cursorObject);
        // The scene is cleared only when no dataset was requested.
        if (!CreateDataSet.isOn)
        {
            ClearScene();
        }

        LoadRangeSlider.SetWarningLevels(0f, 0.98f);
        yield return new WaitForSeconds(1f);

        // Each last step is in its own try, so a failure still lets the assets unload and the
        // timer update.
        try
        {
            DuplicateLabels();
        }
        catch
        {
            // ignored
        }

        try
        {
            GenerateRebar();
        }
        catch
        {
            // ignored
        }

        Resources.UnloadUnusedAssets();

        LoadRangeSlider.SetWarningLevels(0f, 1f);
        yield return new WaitForSeconds(0.1f);

        var finishTime = DateTime.UtcNow;
        // startTime is a field. Timer shows whole seconds since it, and SolverFon is hidden once
        // everything is done.
        var elapsed = (int)(finishTime - startTime).TotalSeconds;
        Timer.text = elapsed.ToString();

        SolverFon.SetActive(false);
    }
}
