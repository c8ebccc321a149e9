/*
 * Builds a grid of bars for a beam as one combined mesh, using the bounding box and the cover,
 * diameter and spacing values entered in the UI. The five parameterless Build…Cage methods parse
 * those inputs into metres, count the bars in each direction and all pass the same values to
 * BuildCageCore. The three layout methods take the same parameters and repeat its steps with
 * another collider layer, height or colour range. Each builder sweeps rays through the beam
 * colliders, pairs the sorted hit coordinates into solid spans and drops a temporary cube bar into
 * each span. The cubes are coloured, merged onto a new named object parented to the beam, and then
 * destroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using TMPro;
using ProceduralPrimitivesUtil;
using Random = UnityEngine.Random;

/// <summary>
/// UI inputs and materials are wired in the inspector and feed the builders. The only field a build
/// writes is Raycast. Each cast overwrites it and the next lines read it at once, so nothing
/// carries over from one build to the next.
/// </summary>
public class RebarCageBuilder : MonoBehaviour
{
    public GameObject camera;
    /// <summary>
    /// Read on every build. Its position is taken as the centre of the beam's box, and its
    /// localScale as the box's full width (x), height (y) and length (z) in metres. Using the scale
    /// directly as extents matches an unrotated unit cube scaled to the beam.
    /// </summary>
    public GameObject BoundBox;

    /// <summary>
    /// Hit record shared by every Physics.Raycast call in all builders. Each cast overwrites it,
    /// and only the statements right after a successful cast read its point.
    /// </summary>
    RaycastHit Raycast;
    /// <summary>
    /// Assigned to each temporary cube bar. The merged object gets the CombineMat material instead,
    /// so this one does not carry over to the built cage.
    /// </summary>
    public Material RebarMat;
    /// <summary>
    /// Material for the merged cage object. The wrappers pass this field in, and inside each
    /// builder the parameter of the same name hides it.
    /// </summary>
    public Material CombineMat;

    /// <summary>
    /// Passed into the isOnCombineMeshVertical slot of the builders.
    /// </summary>
    public Toggle ArmOptim;
    /// <summary>
    /// Passed into the isOnCombineMeshLong slot. Its isOn state decides whether any bars are
    /// generated at all. With it off, the builder still creates an empty merged object.
    /// </summary>
    public Toggle ArmToggle1;
    /// <summary>
    /// ArmToggle2, ArmToggle3 and ArmToggle4 fill the isOnCombineMeshUp, isOnCombineMeshDown and
    /// isOnCombineMesh slots, in that order.
    /// </summary>
    public Toggle ArmToggle2;
    public Toggle ArmToggle3;
    public Toggle ArmToggle4;
    /// <summary>
    /// Top cover in millimetres, read into StepDown. The centres of the top z-running bars sit this
    /// far below the top face plus half a bar diameter.
    /// </summary>
    public TMP_InputField TopHeight;
    /// <summary>
    /// Bottom cover in millimetres, read into StepUp. The bottom bar layers are measured up from
    /// the bottom face by this amount.
    /// </summary>
    public TMP_InputField BottomHeight;
    /// <summary>
    /// Millimetres trimmed from each end of every bar, read into StepVert. A 4 m span with 30
    /// entered here gives a 3.94 m bar.
    /// </summary>
    public TMP_InputField Hbok;

    /// <summary>
    /// ArmVerhDX through ArmVerhShagY describe the top layers: the diameter and spacing of the bars
    /// running along z, then the diameter and spacing of the bars running along x. Each selected
    /// option's text is parsed as a number of millimetres.
    /// </summary>
    public TMP_Dropdown ArmVerhDX;
    public TMP_Dropdown ArmVerhShagX;
    public TMP_Dropdown ArmVerhDY;
    public TMP_Dropdown ArmVerhShagY;

    /// <summary>
    /// The bottom layers mirror the four top dropdowns: diameter and spacing for the z-running
    /// bars, then for the x-running bars, all given as millimetre text.
    /// </summary>
    public TMP_Dropdown BottomBarDiameterX;
    public TMP_Dropdown ArmNizShagX;
    public TMP_Dropdown BottomBarDiameterY;
    public TMP_Dropdown ArmNizShagY;
    /// <summary>
    /// Carries a TextMeshProUGUI whose current text is the scene name of the beam that should
    /// receive the cage. It is looked up again on every build.
    /// </summary>
    public GameObject name;
    /// <summary>
    /// Collects every build input from the UI and hands it to BuildCageCore. float.Parse follows
    /// the current culture, so text it cannot read throws before any object is created. A spacing
    /// of 0 gives an infinite ratio, and Convert.ToInt32 rejects that with an overflow.
    /// </summary>
    public void BuildStandardCage()
    {
        // Finds the parent beam by the text shown in the name label. Find returns null when no
        // active object has that name, and the cage is then left unparented.
        GameObject parent = GameObject.Find(name.GetComponent<TextMeshProUGUI>().text);

        // World-space centre of the box. The builders add or subtract half the size from it to
        // reach each face.
        var scaleBbxBeam = BoundBox.transform.position.x;
        var scaleBbyBeam = BoundBox.transform.position.y;
        var scaleBbzBeam = BoundBox.transform.position.z;

        // Full extents in metres. The width and length also decide how many bars fit at the chosen
        // spacing.
        var BbxBeam = BoundBox.transform.localScale.x;
        var BbyBeam = BoundBox.transform.localScale.y;
        var BbzBeam = BoundBox.transform.localScale.z;

        // Converts millimetre text to metres; for example "40" becomes 0.04. The top cover goes
        // into StepDown and the bottom cover into StepUp, and the builders use them under those
        // names.
        float StepDown = float.Parse(TopHeight.text) / 1000f;
        float StepUp = float.Parse(BottomHeight.text) / 1000f;
        float StepVert = float.Parse(Hbok.text) / 1000f;

        // Diameter of the top bars running along z. It sets their cross-section and places their
        // centre half a diameter below the cover line.
        float ArmVerUglInc = float.Parse(ArmVerhDX.options[ArmVerhDX.value].text) / 1000f;

        float ArmVerhShagX = float.Parse(this.ArmVerhShagX.options[this.ArmVerhShagX.value].text) / 1000f;
        // Number of z-running top bars across the width, computed as Math.Round(width / spacing).
        // A 0.3 m width at 100 mm spacing gives 3. Exact halves round to the even integer, so a
        // ratio of 2.5 gives 2 and 3.5 gives 4.
        int qV = Convert.ToInt32(Math.Round(BbxBeam / ArmVerhShagX));

        // Diameter of the top bars running along x. The builders place this layer directly under
        // the z-running top layer.
        float ArmVerUglIncT = float.Parse(ArmVerhDY.options[ArmVerhDY.value].text) / 1000f;

        float ArmVerhShagY = float.Parse(this.ArmVerhShagY.options[this.ArmVerhShagY.value].text) / 1000f;

        // Number of x-running top rows along the length. For example, 4 m at 200 mm gives 20 rows.
        int qVV = Convert.ToInt32(Math.Round(BbzBeam / ArmVerhShagY));

        // The bottom-layer values use the same millimetre-to-metre conversion and rounding as the
        // top ones.
        float ArmNizInc = float.Parse(BottomBarDiameterX.options[BottomBarDiameterX.value].text) / 1000f;

        float ArmNizhShagX = float.Parse(ArmNizShagX.options[ArmNizShagX.value].text) / 1000f;

        // Number of z-running bottom bars across the width. A 0.3 m width at 150 mm gives exactly
        // 2.
        int qN = Convert.ToInt32(Math.Round(BbxBeam / ArmNizhShagX));

        float ArmNizUglIncT = float.Parse(BottomBarDiameterY.options[BottomBarDiameterY.value].text) / 1000f;

        float ArmNizhShagYT = float.Parse(ArmNizShagY.options[ArmNizShagY.value].text) / 1000f;

        // Number of x-running bottom rows along the length. A 250 mm spacing on a 4 m beam gives
        // 16.
        int qTN = Convert.ToInt32(Math.Round(BbzBeam / ArmNizhShagYT));

        // The toggles are passed by position, so ArmToggle1 lands on isOnCombineMeshLong, the one
        // switch the builder checks.
        BuildCageCore(scaleBbxBeam, scaleBbyBeam, scaleBbzBeam, BbxBeam, BbyBeam, BbzBeam, StepDown, StepUp, StepVert, ArmVerUglInc, ArmVerhShagX, qV, ArmVerUglIncT, ArmVerhShagY, qVV, ArmNizInc, ArmNizhShagX, qN, ArmNizUglIncT, ArmNizhShagYT, qTN, ArmOptim, ArmToggle1, ArmToggle2, ArmToggle3, ArmToggle4, CombineMat, parent);
    }

    /// <summary>
    /// Runs the same four-group build as BuildCageCore, except that rays stop only on colliders in
    /// the "Beamctr" layer and the merged object's layer is looked up by name. It also parents
    /// without a check, so a null gameobjectBeam throws at SetParent after the mesh is built and
    /// before the temporary cubes are destroyed.
    /// </summary>
    public void BuildCageLayoutA(float scaleBbxBeam, float scaleBbyBeam, float scaleBbzBeam, float BbxBeam, float BbyBeam, float BbzBeam, float StepDown, float StepUp, float StepVert, float ArmVerUglInc, float ArmVerhShagX, int qV, float ArmVerUglIncT, float ArmVerhShagY, int qVV, float ArmNizInc, float ArmNizhShagX, int qN, float ArmNizUglIncT, float ArmNizhShagYT, int qTN, UnityEngine.UI.Toggle isOnCombineMeshVertical, UnityEngine.UI.Toggle isOnCombineMeshLong, UnityEngine.UI.Toggle isOnCombineMeshUp, UnityEngine.UI.Toggle isOnCombineMeshDown, UnityEngine.UI.Toggle isOnCombineMesh, UnityEngine.Material CombineMat, UnityEngine.GameObject gameobjectBeam)
    {
        // Gathers every temporary cube. This list drives the colouring, the merge and the
        // take-off, and its objects are destroyed at the end.
        List<GameObject> result2 = new List<GameObject>();
        // All bar generation is inside this check. When the toggle is off, the list stays empty
        // and the rest of the method still makes an empty merged object.
        if (isOnCombineMeshLong.isOn)
        {
            // Ray origins for the z-running top bars, just outside the front and back faces. With
            // centre (0, 1, 0), size (0.3, 0.5, 4), 40 mm cover and a 12 mm bar, this gives x =
            // -0.1, y = 1.25 - 0.04 - 0.006 = 1.204 and z = -2.05. The next line gives the same
            // point at z = +2.05.
            Vector3 v1_start1_rebarVerh = new Vector3(scaleBbxBeam - BbxBeam / 2 + 0.05f, scaleBbyBeam + BbyBeam / 2 - StepDown - ArmVerUglInc / 2, scaleBbzBeam - BbzBeam / 2 - 0.05f);
            Vector3 v1_start2_rebarVerh = new Vector3(scaleBbxBeam - BbxBeam / 2 + 0.05f, scaleBbyBeam + BbyBeam / 2 - StepDown - ArmVerUglInc / 2, scaleBbzBeam + BbzBeam / 2 + 0.05f);
            // Makes one pass per bar, each at its own x. The rays from both ends share that x and
            // height, so their hits lie on one line.
            for (int qV_count = 0; qV_count < qV; qV_count++)
            {
                List<float> messages_v1_z = new List<float>();
                Ray messagever_up = new Ray(v1_start1_rebarVerh, Vector3.forward);

                // The mask is rebuilt on every pass. Only colliders in this layer stop the rays,
                // so other scene objects do not cut the bars.
                LayerMask LayerMaskLocal = LayerMask.GetMask(new string[] { "Beamctr" });
                // The forward ray records the first beam surface met from the front end.
                if (Physics.Raycast(messagever_up, out Raycast, 1000f, LayerMaskLocal))
                {

                    messages_v1_z.Add(Raycast.point.z);
                    // The next cast restarts 0.05 m past the hit so that it does not report the
                    // same surface again. Surfaces that lie closer than that behind a hit are
                    // stepped over.
                    Vector3 v2_start2_rebarVerh = new Vector3(Raycast.point.x, Raycast.point.y, Raycast.point.z + 0.05f);
                    // Follows further surfaces along +z until a cast finds nothing. The count of
                    // 10000 caps this walk.
                    for (int qV_count2 = 0; qV_count2 < 10000; qV_count2++)
                    {
                        Ray messagever_up2 = new Ray(v2_start2_rebarVerh, Vector3.forward);

                        if (Physics.Raycast(messagever_up2, out Raycast, 1000f, LayerMaskLocal))
                        {
                            messages_v1_z.Add(Raycast.point.z);
                            v2_start2_rebarVerh = new Vector3(Raycast.point.x, Raycast.point.y, Raycast.point.z + 0.05f);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                // A second sweep runs from the far end toward -z and adds the surfaces met from
                // that side to the same list.
                Ray messagever_up1 = new Ray(v1_start2_rebarVerh, Vector3.back);
                if (Physics.Raycast(messagever_up1, out Raycast, 1000f, LayerMaskLocal))
                {
                    messages_v1_z.Add(Raycast.point.z);
                    Vector3 v2_start1_rebarVerh = new Vector3(Raycast.point.x, Raycast.point.y, Raycast.point.z - 0.05f);
                    for (int qV_count2 = 0; qV_count2 < 10000; qV_count2++)
                    {
                        Ray messagever_up2 = new Ray(v2_start1_rebarVerh, Vector3.back);

                        if (Physics.Raycast(messagever_up2, out Raycast, 1000f, LayerMaskLocal))
                        {
                            messages_v1_z.Add(Raycast.point.z);
                            v2_start1_rebarVerh = new Vector3(Raycast.point.x, Raycast.point.y, Raycast.point.z - 0.05f);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                // Sorting by z lets consecutive values be read as the two ends of one span.
                var e_v2 = messages_v1_z.OrderBy(a => a);
                List<float> d_v2 = e_v2.ToList<float>();
                // A single hit cannot bound a span, so no bar is made from it.
                if (d_v2.Count > 1)
                {
                    int CountMod_v1 = 0;
                    // Reads the values two at a time: indices 0 and 1, then 2 and 3, and so on.
                    // With an odd count, the last value stays unpaired and makes no bar.
                    for (int d_v2_count = 0; d_v2_count < e_v2.Count() / 2; d_v2_count++)
                    {
                        // Bar centre along z. Hits at -2 and 2 put it at 0; hits at -2 and 0.5 put
                        // it at -0.75.
                        float midpoint_a = (d_v2[CountMod_v1] + d_v2[CountMod_v1 + 1]) / 2;
                        // Bar length is the span minus StepVert at each end: 4 - 2 × 0.03 = 3.94.
                        // A span shorter than 2 × StepVert gives a zero or negative length.
                        float output_mod = Math.Abs(d_v2[CountMod_v1] - d_v2[CountMod_v1 + 1]) - StepVert * 2;
                        int mod2 = 1;
                        // A unit cube stands in for the bar. Its name is what the colouring loop
                        // later matches.
                        GameObject tier = GameObject.CreatePrimitive(PrimitiveType.Cube);
                        tier.name = "Proceduralemf";
                        tier.transform.position = new Vector3(v1_start1_rebarVerh.x, v1_start1_rebarVerh.y, midpoint_a);
                        // The x and z scales take the bar diameter and the y scale takes the
                        // length, because a unit cube scales straight to metres. Dividing by mod2,
                        // which is 1, leaves the length as it is.
                        tier.transform.localScale = new Vector3(ArmVerUglInc, output_mod / mod2, ArmVerUglInc);

                        // Euler (0, 90, 90) turns the cube's local y axis onto world z, so the
                        // long side runs along the span found above.
                        tier.transform.rotation = Quaternion.Euler(0, 90, 90);
                        tier.GetComponent<Renderer>().material = RebarMat;
                        result2.Add(tier);
                        CountMod_v1 += 2;
                    }

                }
                // Both ray origins move one spacing along x for the next bar. In the 3-bar example
                // they run x = -0.1, 0.0, 0.1.
                v1_start1_rebarVerh = new Vector3(v1_start1_rebarVerh.x + ArmVerhShagX, v1_start1_rebarVerh.y, v1_start1_rebarVerh.z);
                v1_start2_rebarVerh = new Vector3(v1_start2_rebarVerh.x + ArmVerhShagX, v1_start2_rebarVerh.y, v1_start2_rebarVerh.z);
            }
            // Origins for the x-running top bars start on the left and right faces at the front
            // face's z. Their centre height is ArmVerUglInc/2 + ArmVerUglIncT/2 below the
            // z-running layer, so the two layers just touch. With 12 mm and 10 mm bars: 1.25 -
            // 0.04 - 0.005 - 0.012 = 1.193.
            Vector3 v1_start1_rebarVerht = new Vector3(scaleBbxBeam - BbxBeam / 2, scaleBbyBeam + BbyBeam / 2 - StepDown - ArmVerUglIncT / 2 - ArmVerUglInc, scaleBbzBeam - BbzBeam / 2);
            Vector3 v1_start2_rebarVerht = new Vector3(scaleBbxBeam + BbxBeam / 2, scaleBbyBeam + BbyBeam / 2 - StepDown - ArmVerUglIncT / 2 - ArmVerUglInc, scaleBbzBeam - BbzBeam / 2);
            // Makes one row per pass, starting at the front face and moving back along z.
            for (int Vert_mod_count = 0; Vert_mod_count < qVV; Vert_mod_count++)
            {
                List<float> messages_v1_x = new List<float>();

                Ray messageVerh_right = new Ray(v1_start1_rebarVerht, Vector3.right);

                LayerMask LayerMaskLocal = LayerMask.GetMask(new string[] { "Beamctr" });

                // This is the same surface walk as above, now along +x, with each restart 0.05 m
                // past the last hit.
                if (Physics.Raycast(messageVerh_right, out Raycast, 1000f, LayerMaskLocal))
                {
                    messages_v1_x.Add(Raycast.point.x);
                    Vector3 v2_start1_rebarVerht = new Vector3(Raycast.point.x + 0.05f, Raycast.point.y, Raycast.point.z);

                    for (int Vert_mod_count2 = 0; Vert_mod_count2 < 10000; Vert_mod_count2++)
                    {
                        
                        Ray messageVerh_right2 = new Ray(v2_start1_rebarVerht, Vector3.right);

                        if (Physics.Raycast(messageVerh_right2, out Raycast, 1000f, LayerMaskLocal))
                        {
                            messages_v1_x.Add(Raycast.point.x);
                            v2_start1_rebarVerht = new Vector3(Raycast.point.x + 0.05f, Raycast.point.y, Raycast.point.z);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                // Walks from the right face toward -x, adding the far-side surfaces to the same
                // list.
                Ray messageVerh_left = new Ray(v1_start2_rebarVerht, Vector3.left);
                if (Physics.Raycast(messageVerh_left, out Raycast, 1000f, LayerMaskLocal))
                {
                    messages_v1_x.Add(Raycast.point.x);
                    Vector3 v2_start2_rebarVerht = new Vector3(Raycast.point.x - 0.05f, Raycast.point.y, Raycast.point.z);
                    for (int Vert_mod_count2 = 0; Vert_mod_count2 < 10000; Vert_mod_count2++)
                    {

                        Ray messageVerh_right2 = new Ray(v2_start2_rebarVerht, Vector3.left);

                        if (Physics.Raycast(messageVerh_right2, out Raycast, 1000f, LayerMaskLocal))
                        {
                            messages_v1_x.Add(Raycast.point.x);
                            v2_start2_rebarVerht = new Vector3(Raycast.point.x - 0.05f, Raycast.point.y, Raycast.point.z);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                // The x hits are paired as the z hits were. Hits at -0.15 and 0.15 give a bar
                // centred at 0 with a length of 0.3 - 0.06 = 0.24.
                var e_v_x1 = messages_v1_x.OrderBy(a => a);
                List<float> d_v_x1 = e_v_x1.ToList<float>();
                if (d_v_x1.Count > 1)
                {
                    int CountMod_v1 = 0;
                    for (int d_v2_x1_count = 0; d_v2_x1_count < e_v_x1.Count() / 2; d_v2_x1_count++)
                    {
                        float midpoint_a = (d_v_x1[CountMod_v1] + d_v_x1[CountMod_v1 + 1]) / 2;
                        float output_mod = Math.Abs(d_v_x1[CountMod_v1] - d_v_x1[CountMod_v1 + 1]) - StepVert * 2;
                        int mod2 = 1;
                        GameObject tier = GameObject.CreatePrimitive(PrimitiveType.Cube);
                        tier.name = "Proceduralemf";
                        // Centred on the span midpoint in x, at the row's height and z.
                        tier.transform.position = new Vector3(midpoint_a, v1_start1_rebarVerht.y, v1_start1_rebarVerht.z);
                        tier.transform.localScale = new Vector3(ArmVerUglIncT, output_mod / mod2, ArmVerUglIncT);
                        // Euler (0, 0, 90) lays the cube's local y axis along world x.
                        tier.transform.rotation = Quaternion.Euler(0, 0, 90);
                        tier.GetComponent<Renderer>().material = RebarMat;
                        result2.Add(tier);
                        CountMod_v1 += 2;
                    }

                }
                // The next row sits one ArmVerhShagY further along z. With 20 rows at 0.2 m, the
                // rows run from z = -2 to 1.8.
                v1_start1_rebarVerht = new Vector3(v1_start1_rebarVerht.x, v1_start1_rebarVerht.y, v1_start1_rebarVerht.z + ArmVerhShagY);
                v1_start2_rebarVerht = new Vector3(v1_start2_rebarVerht.x, v1_start2_rebarVerht.y, v1_start2_rebarVerht.z + ArmVerhShagY);
            }
            // Bottom z-running bars sit StepUp plus half a diameter above the bottom face, with
            // the same x and z offsets as the top ones. With the example box, 30 mm cover and 16
            // mm bars: y = 0.75 + 0.03 + 0.008 = 0.788.
            Vector3 v_start1_rebarVert = new Vector3(scaleBbxBeam - BbxBeam / 2 + 0.05f, scaleBbyBeam - BbyBeam / 2 + StepUp + ArmNizInc / 2, scaleBbzBeam - BbzBeam / 2 - 0.05f);
            Vector3 v_start2_rebarVert = new Vector3(scaleBbxBeam - BbxBeam / 2 + 0.05f, scaleBbyBeam - BbyBeam / 2 + StepUp + ArmNizInc / 2, scaleBbzBeam + BbzBeam / 2 + 0.05f);
            // Advances by ArmNizhShagX, the bottom spacing, so the top and bottom bar counts and
            // positions can differ.
            for (int qVN_count = 0; qVN_count < qN; qVN_count++)
            {
                List<float> messages_underreb_z_1 = new List<float>();

                Ray messageUnderRab_Forwd = new Ray(v_start1_rebarVert, Vector3.forward);

                LayerMask LayerMaskLocal = LayerMask.GetMask(new string[] { "Beamctr" });
                if (Physics.Raycast(messageUnderRab_Forwd, out Raycast, 1000f, LayerMaskLocal))
                {
                    messages_underreb_z_1.Add(Raycast.point.z);
                    Vector3 keeprebarVert_start1 = new Vector3(Raycast.point.x, Raycast.point.y, Raycast.point.z + 0.05f);
                    for (int qVN_count2 = 0; qVN_count2 < 10000; qVN_count2++)
                    {
                        Ray messageUnderRab_Forwd_2 = new Ray(keeprebarVert_start1, Vector3.forward);
                        if (Physics.Raycast(messageUnderRab_Forwd_2, out Raycast, 1000f, LayerMaskLocal))
                        {
                            messages_underreb_z_1.Add(Raycast.point.z);
                            keeprebarVert_start1 = new Vector3(Raycast.point.x, Raycast.point.y, Raycast.point.z + 0.05f);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                Ray messageUnderRab_Back = new Ray(v_start2_rebarVert, Vector3.back);
                if (Physics.Raycast(messageUnderRab_Back, out Raycast, 1000f, LayerMaskLocal))
                {
                    messages_underreb_z_1.Add(Raycast.point.z);
                    Vector3 keeprebarVert_start2 = new Vector3(Raycast.point.x, Raycast.point.y, Raycast.point.z - 0.05f);
                    for (int qVN_count2 = 0; qVN_count2 < 10000; qVN_count2++)
                    {
                        Ray messageUnderRab_Back_2 = new Ray(keeprebarVert_start2, Vector3.back);
                        if (Physics.Raycast(messageUnderRab_Back_2, out Raycast, 1000f, LayerMaskLocal))
                        {
                            messages_underreb_z_1.Add(Raycast.point.z);
                            keeprebarVert_start2 = new Vector3(Raycast.point.x, Raycast.point.y, Raycast.point.z - 0.05f);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                // Sorts and pairs the hits in the same way as for the top layers.
                var messages_underreb_z_1Order = messages_underreb_z_1.OrderBy(a => a);
                List<float> listzmes1 = messages_underreb_z_1Order.ToList<float>();
                if (listzmes1.Count > 1)
                {
                    int CountMod_v1 = 0;
                    for (int underrebarVert_count = 0; underrebarVert_count < messages_underreb_z_1Order.Count() / 2; underrebarVert_count++)
                    {
                        float midpoint_a = (listzmes1[CountMod_v1] + listzmes1[CountMod_v1 + 1]) / 2;
                        float output_mod = Math.Abs(listzmes1[CountMod_v1] - listzmes1[CountMod_v1 + 1]) - StepVert * 2;
                        int mod2 = 1;
                        GameObject tier = GameObject.CreatePrimitive(PrimitiveType.Cube);
                        tier.name = "Proceduralemf";
                        // Reuses the row's x and height, with the span midpoint as z.
                        tier.transform.position = new Vector3(v_start1_rebarVert.x, v_start1_rebarVert.y, midpoint_a);
                        tier.transform.localScale = new Vector3(ArmNizInc, output_mod / mod2, ArmNizInc);
                        tier.transform.rotation = Quaternion.Euler(0, 90, 90);
                        tier.GetComponent<Renderer>().material = RebarMat;
                        result2.Add(tier);
                        CountMod_v1 += 2;
                    }

                }
                // Moves to the next bottom bar position along x.
                v_start1_rebarVert = new Vector3(v_start1_rebarVert.x + ArmNizhShagX, v_start1_rebarVert.y, v_start1_rebarVert.z);
                v_start2_rebarVert = new Vector3(v_start2_rebarVert.x + ArmNizhShagX, v_start2_rebarVert.y, v_start2_rebarVert.z);
            }
            // The x-running bottom bars rest on the z-running ones. Their centre is ArmNizInc/2 +
            // ArmNizUglIncT/2 above the lower layer's centre, which is 0.013 m with 16 mm and 10
            // mm bars.
            Vector3 v_start1_rebarVertt = new Vector3(scaleBbxBeam - BbxBeam / 2, scaleBbyBeam - BbyBeam / 2 + StepUp + ArmNizUglIncT / 2 + ArmNizInc, scaleBbzBeam - BbzBeam / 2);
            Vector3 v_start2_rebarVertt = new Vector3(scaleBbxBeam + BbxBeam / 2, scaleBbyBeam - BbyBeam / 2 + StepUp + ArmNizUglIncT / 2 + ArmNizInc, scaleBbzBeam - BbzBeam / 2);
            // Makes one row per ArmNizhShagYT along z, starting at the front face.
            for (int Vert_mod_count = 0; Vert_mod_count < qTN; Vert_mod_count++)
            {
                List<float> messages_underReb_v1_x1 = new List<float>();

                Ray messageunderReb_right = new Ray(v_start1_rebarVertt, Vector3.right);

                LayerMask LayerMaskLocal = LayerMask.GetMask(new string[] { "Beamctr" });
                if (Physics.Raycast(messageunderReb_right, out Raycast, 1000f, LayerMaskLocal))
                {
                    messages_underReb_v1_x1.Add(Raycast.point.x);
                    Vector3 keeprabarVertt_start1 = new Vector3(Raycast.point.x + 0.05f, Raycast.point.y, Raycast.point.z);

                    for (int Vert_mod_count2 = 0; Vert_mod_count2 < 10000; Vert_mod_count2++)
                    {
                        Ray messageunderReb_right_2 = new Ray(keeprabarVertt_start1, Vector3.right);

                        if (Physics.Raycast(messageunderReb_right_2, out Raycast, 1000f, LayerMaskLocal))
                        {
                            messages_underReb_v1_x1.Add(Raycast.point.x);
                            keeprabarVertt_start1 = new Vector3(Raycast.point.x + 0.05f, Raycast.point.y, Raycast.point.z);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                Ray messageunderReb_left = new Ray(v_start2_rebarVertt, Vector3.left);
                if (Physics.Raycast(messageunderReb_left, out Raycast, 1000f, LayerMaskLocal))
                {
                    messages_underReb_v1_x1.Add(Raycast.point.x);
                    Vector3 keeprabarVertt_start2 = new Vector3(Raycast.point.x - 0.05f, Raycast.point.y, Raycast.point.z);
                    for (int Vert_mod_count2 = 0; Vert_mod_count2 < 10000; Vert_mod_count2++)
                    {

                        Ray messageunderReb_left_2 = new Ray(keeprabarVertt_start2, Vector3.left);

                        if (Physics.Raycast(messageunderReb_left_2, out Raycast, 1000f, LayerMaskLocal))
                        {
                            messages_underReb_v1_x1.Add(Raycast.point.x);
                            keeprabarVertt_start2 = new Vector3(Raycast.point.x - 0.05f, Raycast.point.y, Raycast.point.z);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                // Pairs the x hits of this row into spans.
                var messages_underReb_v1_x1_Order = messages_underReb_v1_x1.OrderBy(a => a);
                List<float> listx1mes1 = messages_underReb_v1_x1_Order.ToList<float>();
                if (listx1mes1.Count > 1)
                {
                    int CountMod_v1 = 0;
                    for (int underRebars_v2_x1_count = 0; underRebars_v2_x1_count < messages_underReb_v1_x1_Order.Count() / 2; underRebars_v2_x1_count++)
                    {
                        // Here the length is computed before the midpoint. The order does not
                        // change either value.
                        float output_mod = Math.Abs(listx1mes1[CountMod_v1] - listx1mes1[CountMod_v1 + 1]) - StepVert * 2;
                        float midpoint_a = (listx1mes1[CountMod_v1] + listx1mes1[CountMod_v1 + 1]) / 2;
                        int mod2 = 1;

                        GameObject tier = GameObject.CreatePrimitive(PrimitiveType.Cube);
                        tier.name = "Proceduralemf";
                        // Places the bar at the midpoint of its span, at the row's height and z.
                        tier.transform.position = new Vector3(midpoint_a, v_start1_rebarVertt.y, v_start1_rebarVertt.z);
                        tier.transform.localScale = new Vector3(ArmNizUglIncT, output_mod / mod2, ArmNizUglIncT);
                        tier.transform.rotation = Quaternion.Euler(0, 0, 90);
                        tier.GetComponent<Renderer>().material = RebarMat;
                        result2.Add(tier);
                        CountMod_v1 += 2;
                    }

                }
                // Both origins move back together so that the two sweeps stay on the same row.
                v_start1_rebarVertt = new Vector3(v_start1_rebarVertt.x, v_start1_rebarVertt.y, v_start1_rebarVertt.z + ArmNizhShagYT);
                v_start2_rebarVertt = new Vector3(v_start2_rebarVertt.x, v_start2_rebarVertt.y, v_start2_rebarVertt.z + ArmNizhShagYT);
            }
        }
        // Holds one CombineInstance per temporary cube, filled in the same order as result2.
        var combine_mesh = new CombineInstance[result2.Count];

        // Entry 1, pure red, colours the cube bars below.
        List<Color> inList = new List<Color>();
        inList.Add(new Color(0.3f, 0.3f, 0.9f));
        inList.Add(new Color(1, 0, 0));

        // Colours each temporary mesh before the merge, because CombineMeshes copies vertex
        // colours along with the positions.
        for (int i = 0; i < result2.Count; i++)
        {
            MeshFilter meshFilter = result2[i].GetComponent<MeshFilter>();
            Matrix4x4 InvImageMatx = result2[i].transform.localToWorldMatrix;
            // Makes one colour per vertex, since Mesh.colors must match the vertex count. Reading
            // meshFilter.mesh hands back a per-object copy, so the shared built-in cube mesh is
            // not recoloured.
            Color[] colors = new Color[meshFilter.mesh.vertices.Length];
            for (int v = 0; v < meshFilter.mesh.vertices.Length; v++)
            {
                // Cylinders made by CreateArmCylinder carry this name and get a random grey per
                // vertex, with each channel in 0.3–0.4.
                if (result2[i].name == "temp_arm")
                {
                    colors[v] = new Color(Random.Range(0.3f, 0.4f), Random.Range(0.3f, 0.4f), Random.Range(0.3f, 0.4f));
                }
                // The cubes built above carry this name, so every vertex of every bar is red.
                if (result2[i].name == "Proceduralemf")
                {
                    colors[v] = inList[1];
                }
            }
            // The merge takes each part in world space through its localToWorldMatrix. The merged
            // vertices therefore land where the cubes were for as long as the merged object sits
            // at the origin.
            combine_mesh[i].mesh = meshFilter.mesh;
            combine_mesh[i].transform = meshFilter.transform.localToWorldMatrix;
            // Writes the colours onto the mesh the CombineInstance refers to, so they are carried
            // into the merge.
            combine_mesh[i].mesh.colors = colors;
        }
        // Bar take-off: one [diameter, length] pair per bar, plus a flat list of diameters that is
        // used for grouping.
        List<List<float>> listofguidDemetr = new List<List<float>>();
        List<float> demset = new List<float>();
        for (int i = 0; i < result2.Count; i++)
        {
            // A bar whose mesh lookup throws is left out of the totals instead of stopping the
            // build.
            try
            {
                int mod = 1;
                // Meshes whose name starts with "Cylinder" count their y scale twice, because
                // Unity's built-in cylinder is 2 units tall at scale 1.
                if (result2[i].GetComponent<MeshFilter>().sharedMesh.name.Length > 7 && result2[i].GetComponent<MeshFilter>().sharedMesh.name.Substring(0, 8) == "Cylinder")
                {
                    mod = 2;

                }
                // Cube meshes are 1 unit tall, so their y scale is already the length. This
                // includes the "Cube Instance" copy made when .mesh was read.
                if (result2[i].GetComponent<MeshFilter>().sharedMesh.name.Length > 3 && result2[i].GetComponent<MeshFilter>().sharedMesh.name.Substring(0, 4) == "Cube")
                {
                    mod = 1;
                }
                // localScale.x holds the diameter and localScale.y the length in metres.
                float d_x = result2[i].transform.localScale.x;
                float d_y = result2[i].transform.localScale.y;
                float d_z = result2[i].transform.localScale.z;

                List<float> levalguids = new List<float>();
                levalguids.Add(d_x);
                // A 3.94 m cube bar adds 3.94; a cylinder with a y scale of 1.5 would add 3.
                levalguids.Add(d_y * mod);

                listofguidDemetr.Add(levalguids);
                demset.Add(d_x);
            }
            catch
            {
            }
        }
        // Keeps the distinct diameters. They are compared by exact float equality, so two
        // dropdowns that both read "12" group together.
        var set_d = demset.Distinct();
        var _query = set_d.ToList();
        List<float> _query3 = set_d.ToList();
        string d3 = "fghdfgh";

        // For each diameter, sums the lengths of the bars that have it. Each pass replaces d3, so
        // the name kept is the one built on the last pass.
        foreach (var i in _query3)
        {
            List<float> listing = new List<float>();
            foreach (var j in listofguidDemetr)
            {
                if (i == j[0])
                {
                    listing.Add(j[1]);
                }
            }
            // With diameter 0.012 and three 3.94 m bars, the text is the diameter, the literal
            // label, about 11.82 and "m". Number formatting follows the current culture.
            d3 = i.ToString() + " Сетка Wire_" + listing.Sum().ToString() + "m";
        }
        // The merged cage object. Its name is the take-off text, or the initial literal when no
        // bars were made.
        GameObject gObject = new GameObject(d3);
        gObject.AddComponent<MeshRenderer>().material = CombineMat;
        Renderer rendererr = gObject.GetComponent<Renderer>();
        MeshFilter filter = gObject.AddComponent(typeof(MeshFilter)) as MeshFilter;
        // A fresh mesh receives the merge.
        filter.mesh = new Mesh();
        // 32-bit indices let the merged mesh go past 65,535 vertices. Each cube has 24 vertices,
        // so more than 2,730 bars would overflow 16-bit indices.
        IndexFormat indexFmt = IndexFormat.UInt32;
        filter.mesh.indexFormat = indexFmt;
        // Merges every part into one submesh and bakes in each part's transform.
        gObject.GetComponent<MeshFilter>().mesh.CombineMeshes(combine_mesh);
        // Turns the one-bit mask of the "Rebarlayer" layer back into its index; for example, a
        // mask of 256 gives log2 = 8.
        gObject.layer = (int)Mathf.Log(LayerMask.GetMask(new string[] { "Rebarlayer" }), 2);
        // Added after the mesh exists, so the box collider sizes itself to the merged bounds.
        gObject.AddComponent<BoxCollider>();
        // A new object starts at the origin, and setting y to 0 keeps it there. The merged
        // vertices therefore keep the cubes' world positions.
        gObject.transform.position = new Vector3(gObject.transform.position.x, +0, gObject.transform.position.z);
        // worldPositionStays set to true keeps the cage where it is while attaching it to the
        // beam.
        gObject.transform.SetParent(gameobjectBeam.transform, true);

        // Destroy takes effect at the end of the frame. The merged mesh already holds its own copy
        // of the geometry.
        foreach (GameObject trash in result2)
            UnityEngine.Object.Destroy(trash);
    }
    /// <summary>
    /// Takes the same steps as BuildCageLayoutA on the "Beamctr" layer, but places the bar groups
    /// outside the box: the first pair of groups below the bottom face and the second pair above
    /// the top face. Cylinders get a different random colour range, the merged object is moved to y
    /// = -15.002, and a null gameobjectBeam throws at SetParent.
    /// </summary>
    public void BuildCageLayoutB(float scaleBbxBeam, float scaleBbyBeam, float scaleBbzBeam, float BbxBeam, float BbyBeam, float BbzBeam, float StepDown, float StepUp, float StepVert, float ArmVerUglInc, float ArmVerhShagX, int qV, float ArmVerUglIncT, float ArmVerhShagY, int qVV, float ArmNizInc, float ArmNizhShagX, int qN, float ArmNizUglIncT, float ArmNizhShagYT, int qTN, UnityEngine.UI.Toggle isOnCombineMeshVertical, UnityEngine.UI.Toggle isOnCombineMeshLong, UnityEngine.UI.Toggle isOnCombineMeshUp, UnityEngine.UI.Toggle isOnCombineMeshDown, UnityEngine.UI.Toggle isOnCombineMesh, UnityEngine.Material CombineMat, UnityEngine.GameObject gameobjectBeam)
    {
        
        List<GameObject> result2 = new List<GameObject>();
        if (isOnCombineMeshLong.isOn)
        {
            // These origins are measured from the bottom face: y = centre - height/2 - StepDown -
            // d/2. With the earlier box, that is 1 - 0.25 - 0.04 - 0.006 = 0.704, below the box.
            Vector3 v1_start1_rebarVerh = new Vector3(scaleBbxBeam - BbxBeam / 2 + 0.05f, scaleBbyBeam - BbyBeam / 2 - StepDown - ArmVerUglInc / 2, scaleBbzBeam - BbzBeam / 2 - 0.05f);
            Vector3 v1_start2_rebarVerh = new Vector3(scaleBbxBeam - BbxBeam / 2 + 0.05f, scaleBbyBeam - BbyBeam / 2 - StepDown - ArmVerUglInc / 2, scaleBbzBeam + BbzBeam / 2 + 0.05f);
            // Makes one pass per bar across the width, using the same forward and backward surface
            // walks as the other builders.
            for (int qV_count = 0; qV_count < qV; qV_count++)
            {
                List<float> messages_v1_z = new List<float>();
                Ray messagever_up = new Ray(v1_start1_rebarVerh, Vector3.forward);

                LayerMask LayerMaskLocal = LayerMask.GetMask(new string[] { "Beamctr" });
                if (Physics.Raycast(messagever_up, out Raycast, 1000f, LayerMaskLocal))
                {

                    messages_v1_z.Add(Raycast.point.z);
                    Vector3 v2_start2_rebarVerh = new Vector3(Raycast.point.x, Raycast.point.y, Raycast.point.z + 0.05f);
                    for (int qV_count2 = 0; qV_count2 < 10000; qV_count2++)
                    {
                        Ray messagever_up2 = new Ray(v2_start2_rebarVerh, Vector3.forward);

                        if (Physics.Raycast(messagever_up2, out Raycast, 1000f, LayerMaskLocal))
                        {
                            messages_v1_z.Add(Raycast.point.z);
                            v2_start2_rebarVerh = new Vector3(Raycast.point.x, Raycast.point.y, Raycast.point.z + 0.05f);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                Ray messagever_up1 = new Ray(v1_start2_rebarVerh, Vector3.back);
                if (Physics.Raycast(messagever_up1, out Raycast, 1000f, LayerMaskLocal))
                {
                    messages_v1_z.Add(Raycast.point.z);
                    Vector3 v2_start1_rebarVerh = new Vector3(Raycast.point.x, Raycast.point.y, Raycast.point.z - 0.05f);
                    for (int qV_count2 = 0; qV_count2 < 10000; qV_count2++)
                    {
                        Ray messagever_up2 = new Ray(v2_start1_rebarVerh, Vector3.back);

                        if (Physics.Raycast(messagever_up2, out Raycast, 1000f, LayerMaskLocal))
                        {
                            messages_v1_z.Add(Raycast.point.z);
                            v2_start1_rebarVerh = new Vector3(Raycast.point.x, Raycast.point.y, Raycast.point.z - 0.05f);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                var e_v2 = messages_v1_z.OrderBy(a => a);
                List<float> d_v2 = e_v2.ToList<float>();
                if (d_v2.Count > 1)
                {
                    int CountMod_v1 = 0;
                    // Pairs the sorted z hits into spans and makes one bar per pair at this
                    // height.
                    for (int d_v2_count = 0; d_v2_count < e_v2.Count() / 2; d_v2_count++)
                    {
                        float midpoint_a = (d_v2[CountMod_v1] + d_v2[CountMod_v1 + 1]) / 2;
                        float output_mod = Math.Abs(d_v2[CountMod_v1] - d_v2[CountMod_v1 + 1]) - StepVert * 2;
                        int mod2 = 1;
                        GameObject tier = GameObject.CreatePrimitive(PrimitiveType.Cube);
                        tier.name = "Proceduralemf";
                        tier.transform.position = new Vector3(v1_start1_rebarVerh.x, v1_start1_rebarVerh.y, midpoint_a);
                        tier.transform.localScale = new Vector3(ArmVerUglInc, output_mod / mod2, ArmVerUglInc);

                        tier.transform.rotation = Quaternion.Euler(0, 90, 90);
                        tier.GetComponent<Renderer>().material = RebarMat;
                        result2.Add(tier);
                        CountMod_v1 += 2;
                    }

                }
                v1_start1_rebarVerh = new Vector3(v1_start1_rebarVerh.x + ArmVerhShagX, v1_start1_rebarVerh.y, v1_start1_rebarVerh.z);
                v1_start2_rebarVerh = new Vector3(v1_start2_rebarVerh.x + ArmVerhShagX, v1_start2_rebarVerh.y, v1_start2_rebarVerh.z);
            }
            // The x-running rows sit a further ArmVerUglInc/2 + ArmVerUglIncT/2 lower, so they
            // touch the underside of the z-running layer.
            Vector3 v1_start1_rebarVerht = new Vector3(scaleBbxBeam - BbxBeam / 2, scaleBbyBeam - BbyBeam / 2 - StepDown - ArmVerUglIncT / 2 - ArmVerUglInc, scaleBbzBeam - BbzBeam / 2);
            Vector3 v1_start2_rebarVerht = new Vector3(scaleBbxBeam + BbxBeam / 2, scaleBbyBeam - BbyBeam / 2 - StepDown - ArmVerUglIncT / 2 - ArmVerUglInc, scaleBbzBeam - BbzBeam / 2);
            for (int Vert_mod_count = 0; Vert_mod_count < qVV; Vert_mod_count++)
            {
                List<float> messages_v1_x = new List<float>();

                Ray messageVerh_right = new Ray(v1_start1_rebarVerht, Vector3.right);

                LayerMask LayerMaskLocal = LayerMask.GetMask(new string[] { "Beamctr" });

                if (Physics.Raycast(messageVerh_right, out Raycast, 1000f, LayerMaskLocal))
                {
                    messages_v1_x.Add(Raycast.point.x);
                    Vector3 v2_start1_rebarVerht = new Vector3(Raycast.point.x + 0.05f, Raycast.point.y, Raycast.point.z);

                    for (int Vert_mod_count2 = 0; Vert_mod_count2 < 10000; Vert_mod_count2++)
                    {

                        Ray messageVerh_right2 = new Ray(v2_start1_rebarVerht, Vector3.right);

                        if (Physics.Raycast(messageVerh_right2, out Raycast, 1000f, LayerMaskLocal))
                        {
                            messages_v1_x.Add(Raycast.point.x);
                            v2_start1_rebarVerht = new Vector3(Raycast.point.x + 0.05f, Raycast.point.y, Raycast.point.z);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                Ray messageVerh_left = new Ray(v1_start2_rebarVerht, Vector3.left);
                if (Physics.Raycast(messageVerh_left, out Raycast, 1000f, LayerMaskLocal))
                {
                    messages_v1_x.Add(Raycast.point.x);
                    Vector3 v2_start2_rebarVerht = new Vector3(Raycast.point.x - 0.05f, Raycast.point.y, Raycast.point.z);
                    for (int Vert_mod_count2 = 0; Vert_mod_count2 < 10000; Vert_mod_count2++)
                    {

                        Ray messageVerh_right2 = new Ray(v2_start2_rebarVerht, Vector3.left);

                        if (Physics.Raycast(messageVerh_right2, out Raycast, 1000f, LayerMaskLocal))
                        {
                            messages_v1_x.Add(Raycast.point.x);
                            v2_start2_rebarVerht = new Vector3(Raycast.point.x - 0.05f, Raycast.point.y, Raycast.point.z);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                var e_v_x1 = messages_v1_x.OrderBy(a => a);
                List<float> d_v_x1 = e_v_x1.ToList<float>();
                if (d_v_x1.Count > 1)
                {
                    int CountMod_v1 = 0;
                    for (int d_v2_x1_count = 0; d_v2_x1_count < e_v_x1.Count() / 2; d_v2_x1_count++)
                    {
                        float midpoint_a = (d_v_x1[CountMod_v1] + d_v_x1[CountMod_v1 + 1]) / 2;
                        float output_mod = Math.Abs(d_v_x1[CountMod_v1] - d_v_x1[CountMod_v1 + 1]) - StepVert * 2;
                        int mod2 = 1;
                        GameObject tier = GameObject.CreatePrimitive(PrimitiveType.Cube);
                        tier.name = "Proceduralemf";
                        tier.transform.position = new Vector3(midpoint_a, v1_start1_rebarVerht.y, v1_start1_rebarVerht.z);
                        tier.transform.localScale = new Vector3(ArmVerUglIncT, output_mod / mod2, ArmVerUglIncT);
                        tier.transform.rotation = Quaternion.Euler(0, 0, 90);
                        tier.GetComponent<Renderer>().material = RebarMat;
                        result2.Add(tier);
                        CountMod_v1 += 2;
                    }

                }
                v1_start1_rebarVerht = new Vector3(v1_start1_rebarVerht.x, v1_start1_rebarVerht.y, v1_start1_rebarVerht.z + ArmVerhShagY);
                v1_start2_rebarVerht = new Vector3(v1_start2_rebarVerht.x, v1_start2_rebarVerht.y, v1_start2_rebarVerht.z + ArmVerhShagY);
            }
            // Second group: y = top face + StepUp - ArmNizInc/2. With 30 mm cover and 16 mm bars,
            // that is 1.25 + 0.03 - 0.008 = 1.272, above the box.
            Vector3 v_start1_rebarVert = new Vector3(scaleBbxBeam - BbxBeam / 2 + 0.05f, scaleBbyBeam + BbyBeam / 2 + StepUp - ArmNizInc / 2, scaleBbzBeam - BbzBeam / 2 - 0.05f);
            Vector3 v_start2_rebarVert = new Vector3(scaleBbxBeam - BbxBeam / 2 + 0.05f, scaleBbyBeam + BbyBeam / 2 + StepUp - ArmNizInc / 2, scaleBbzBeam + BbzBeam / 2 + 0.05f);
            for (int qVN_count = 0; qVN_count < qN; qVN_count++)
            {
                List<float> messages_underreb_z_1 = new List<float>();

                Ray messageUnderRab_Forwd = new Ray(v_start1_rebarVert, Vector3.forward);

                LayerMask LayerMaskLocal = LayerMask.GetMask(new string[] { "Beamctr" });
                if (Physics.Raycast(messageUnderRab_Forwd, out Raycast, 1000f, LayerMaskLocal))
                {
                    messages_underreb_z_1.Add(Raycast.point.z);
                    Vector3 keeprebarVert_start1 = new Vector3(Raycast.point.x, Raycast.point.y, Raycast.point.z + 0.05f);
                    for (int qVN_count2 = 0; qVN_count2 < 10000; qVN_count2++)
                    {

                        Ray messageUnderRab_Forwd_2 = new Ray(keeprebarVert_start1, Vector3.forward);
                        if (Physics.Raycast(messageUnderRab_Forwd_2, out Raycast, 1000f, LayerMaskLocal))
                        {
                            messages_underreb_z_1.Add(Raycast.point.z);
                            keeprebarVert_start1 = new Vector3(Raycast.point.x, Raycast.point.y, Raycast.point.z + 0.05f);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                Ray messageUnderRab_Back = new Ray(v_start2_rebarVert, Vector3.back);
                if (Physics.Raycast(messageUnderRab_Back, out Raycast, 1000f, LayerMaskLocal))
                {
                    messages_underreb_z_1.Add(Raycast.point.z);
                    Vector3 keeprebarVert_start2 = new Vector3(Raycast.point.x, Raycast.point.y, Raycast.point.z - 0.05f);
                    for (int qVN_count2 = 0; qVN_count2 < 10000; qVN_count2++)
                    {

                        Ray messageUnderRab_Back_2 = new Ray(keeprebarVert_start2, Vector3.back);
                        if (Physics.Raycast(messageUnderRab_Back_2, out Raycast, 1000f, LayerMaskLocal))
                        {
                            messages_underreb_z_1.Add(Raycast.point.z);
                            keeprebarVert_start2 = new Vector3(Raycast.point.x, Raycast.point.y, Raycast.point.z - 0.05f);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                var messages_underreb_z_1Order = messages_underreb_z_1.OrderBy(a => a);
                List<float> listzmes1 = messages_underreb_z_1Order.ToList<float>();
                if (listzmes1.Count > 1)
                {
                    int CountMod_v1 = 0;
                    for (int underrebarVert_count = 0; underrebarVert_count < messages_underreb_z_1Order.Count() / 2; underrebarVert_count++)
                    {
                        float midpoint_a = (listzmes1[CountMod_v1] + listzmes1[CountMod_v1 + 1]) / 2;
                        float output_mod = Math.Abs(listzmes1[CountMod_v1] - listzmes1[CountMod_v1 + 1]) - StepVert * 2;
                        int mod2 = 1;
                        GameObject tier = GameObject.CreatePrimitive(PrimitiveType.Cube);
                        tier.name = "Proceduralemf";
                        tier.transform.position = new Vector3(v_start1_rebarVert.x, v_start1_rebarVert.y, midpoint_a);
                        tier.transform.localScale = new Vector3(ArmNizInc, output_mod / mod2, ArmNizInc);
                        tier.transform.rotation = Quaternion.Euler(0, 90, 90);
                        tier.GetComponent<Renderer>().material = RebarMat;
                        result2.Add(tier);
                        CountMod_v1 += 2;
                    }

                }
                v_start1_rebarVert = new Vector3(v_start1_rebarVert.x + ArmNizhShagX, v_start1_rebarVert.y, v_start1_rebarVert.z);
                v_start2_rebarVert = new Vector3(v_start2_rebarVert.x + ArmNizhShagX, v_start2_rebarVert.y, v_start2_rebarVert.z);
            }
            // The x-running rows here sit ArmNizInc × 1.5 - ArmNizUglIncT/2 above the z-running
            // row's centre. With 16 mm and 10 mm bars, that is 0.024 - 0.005 = 0.019 m higher.
            Vector3 v_start1_rebarVertt = new Vector3(scaleBbxBeam - BbxBeam / 2, scaleBbyBeam + BbyBeam / 2 + StepUp - ArmNizUglIncT / 2 + ArmNizInc, scaleBbzBeam - BbzBeam / 2);
            Vector3 v_start2_rebarVertt = new Vector3(scaleBbxBeam + BbxBeam / 2, scaleBbyBeam + BbyBeam / 2 + StepUp - ArmNizUglIncT / 2 + ArmNizInc, scaleBbzBeam - BbzBeam / 2);
            for (int Vert_mod_count = 0; Vert_mod_count < qTN; Vert_mod_count++)
            {
                List<float> messages_underReb_v1_x1 = new List<float>();

                Ray messageunderReb_right = new Ray(v_start1_rebarVertt, Vector3.right);

                LayerMask LayerMaskLocal = LayerMask.GetMask(new string[] { "Beamctr" });
                if (Physics.Raycast(messageunderReb_right, out Raycast, 1000f, LayerMaskLocal))
                {
                    messages_underReb_v1_x1.Add(Raycast.point.x);
                    Vector3 keeprabarVertt_start1 = new Vector3(Raycast.point.x + 0.05f, Raycast.point.y, Raycast.point.z);

                    for (int Vert_mod_count2 = 0; Vert_mod_count2 < 10000; Vert_mod_count2++)
                    {
                        Ray messageunderReb_right_2 = new Ray(keeprabarVertt_start1, Vector3.right);

                        if (Physics.Raycast(messageunderReb_right_2, out Raycast, 1000f, LayerMaskLocal))
                        {
                            messages_underReb_v1_x1.Add(Raycast.point.x);
                            keeprabarVertt_start1 = new Vector3(Raycast.point.x + 0.05f, Raycast.point.y, Raycast.point.z);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                Ray messageunderReb_left = new Ray(v_start2_rebarVertt, Vector3.left);
                if (Physics.Raycast(messageunderReb_left, out Raycast, 1000f, LayerMaskLocal))
                {
                    messages_underReb_v1_x1.Add(Raycast.point.x);
                    Vector3 keeprabarVertt_start2 = new Vector3(Raycast.point.x - 0.05f, Raycast.point.y, Raycast.point.z);
                    for (int Vert_mod_count2 = 0; Vert_mod_count2 < 10000; Vert_mod_count2++)
                    {
                        Ray messageunderReb_left_2 = new Ray(keeprabarVertt_start2, Vector3.left);

                        if (Physics.Raycast(messageunderReb_left_2, out Raycast, 1000f, LayerMaskLocal))
                        {
                            messages_underReb_v1_x1.Add(Raycast.point.x);

                            keeprabarVertt_start2 = new Vector3(Raycast.point.x - 0.05f, Raycast.point.y, Raycast.point.z);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                var messages_underReb_v1_x1_Order = messages_underReb_v1_x1.OrderBy(a => a);
                List<float> listx1mes1 = messages_underReb_v1_x1_Order.ToList<float>();
                if (listx1mes1.Count > 1)
                {
                    int CountMod_v1 = 0;
                    for (int underRebars_v2_x1_count = 0; underRebars_v2_x1_count < messages_underReb_v1_x1_Order.Count() / 2; underRebars_v2_x1_count++)
                    {
                        float output_mod = Math.Abs(listx1mes1[CountMod_v1] - listx1mes1[CountMod_v1 + 1]) - StepVert * 2;
                        float midpoint_a = (listx1mes1[CountMod_v1] + listx1mes1[CountMod_v1 + 1]) / 2;
                        int mod2 = 1;

                        GameObject tier = GameObject.CreatePrimitive(PrimitiveType.Cube);
                        tier.name = "Proceduralemf";
                        tier.transform.position = new Vector3(midpoint_a, v_start1_rebarVertt.y, v_start1_rebarVertt.z);
                        tier.transform.localScale = new Vector3(ArmNizUglIncT, output_mod / mod2, ArmNizUglIncT);
                        tier.transform.rotation = Quaternion.Euler(0, 0, 90);
                        tier.GetComponent<Renderer>().material = RebarMat;
                        result2.Add(tier);
                        CountMod_v1 += 2;
                    }

                }
                v_start1_rebarVertt = new Vector3(v_start1_rebarVertt.x, v_start1_rebarVertt.y, v_start1_rebarVertt.z + ArmNizhShagYT);
                v_start2_rebarVertt = new Vector3(v_start2_rebarVertt.x, v_start2_rebarVertt.y, v_start2_rebarVertt.z + ArmNizhShagYT);
            }
        }
        var combine_mesh = new CombineInstance[result2.Count];

        List<Color> inList = new List<Color>();
        // Entry 1, red, colours the cube bars here too.
        inList.Add(new Color(0.9f, 0.6f, 0.05f));
        inList.Add(new Color(1, 0, 0));

        for (int i = 0; i < result2.Count; i++)
        {
            MeshFilter meshFilter = result2[i].GetComponent<MeshFilter>();
            Matrix4x4 InvImageMatx = result2[i].transform.localToWorldMatrix;
            Color[] colors = new Color[meshFilter.mesh.vertices.Length];
            for (int v = 0; v < meshFilter.mesh.vertices.Length; v++)
            {
                if (result2[i].name == "temp_arm")
                {
                    // Cylinders here get red and blue channels in 0.6–0.9 and green in 0.3–0.4.
                    colors[v] = new Color(Random.Range(0.6f, 0.9f), Random.Range(0.3f, 0.4f), Random.Range(0.6f, 0.9f));
                }
                if (result2[i].name == "Proceduralemf")
                {
                    colors[v] = inList[1];
                }
            }
            combine_mesh[i].mesh = meshFilter.mesh;
            combine_mesh[i].transform = meshFilter.transform.localToWorldMatrix;
            combine_mesh[i].mesh.colors = colors;
        }
        List<List<float>> listofguidDemetr = new List<List<float>>();
        List<float> demset = new List<float>();
        for (int i = 0; i < result2.Count; i++)
        {
            try
            {
                int mod = 1;
                if (result2[i].GetComponent<MeshFilter>().sharedMesh.name.Length > 7 && result2[i].GetComponent<MeshFilter>().sharedMesh.name.Substring(0, 8) == "Cylinder")
                {
                    mod = 2;

                }
                if (result2[i].GetComponent<MeshFilter>().sharedMesh.name.Length > 3 && result2[i].GetComponent<MeshFilter>().sharedMesh.name.Substring(0, 4) == "Cube")
                {
                    mod = 1;
                }
                float d_x = result2[i].transform.localScale.x;
                float d_y = result2[i].transform.localScale.y;
                float d_z = result2[i].transform.localScale.z;

                List<float> levalguids = new List<float>();
                levalguids.Add(d_x);
                levalguids.Add(d_y * mod);

                listofguidDemetr.Add(levalguids);
                demset.Add(d_x);
            }
            catch
            {
            }
        }
        var set_d = demset.Distinct();
        var _query = set_d.ToList();
        List<float> _query3 = set_d.ToList();
        string d3 = "fghdfgh";

        foreach (var i in _query3)
        {
            List<float> listing = new List<float>();
            foreach (var j in listofguidDemetr)
            {
                if (i == j[0])
                {
                    listing.Add(j[1]);
                }
            }
            d3 = i.ToString() + " Сетка Wire_" + listing.Sum().ToString() + "m";
        }
        GameObject gObject = new GameObject(d3);
        gObject.AddComponent<MeshRenderer>().material = CombineMat;
        Renderer rendererr = gObject.GetComponent<Renderer>();
        MeshFilter filter = gObject.AddComponent(typeof(MeshFilter)) as MeshFilter;
        filter.mesh = new Mesh();
        IndexFormat indexFmt = IndexFormat.UInt32;
        filter.mesh.indexFormat = indexFmt;
        gObject.GetComponent<MeshFilter>().mesh.CombineMeshes(combine_mesh);
        gObject.layer = (int)Mathf.Log(LayerMask.GetMask(new string[] { "Rebarlayer" }), 2);
        gObject.AddComponent<BoxCollider>();
        // The merged mesh is built in world coordinates, so placing its object at y = -15.002
        // shifts the whole cage down by that much before it is parented.
        gObject.transform.position = new Vector3(gObject.transform.position.x, -15.002f, gObject.transform.position.z);
        gObject.transform.SetParent(gameobjectBeam.transform, true);

        foreach (GameObject trash in result2)
            UnityEngine.Object.Destroy(trash);
    }
    public void BuildWideCage()
    {
        GameObject parent = GameObject.Find(name.GetComponent<TextMeshProUGUI>().text);

        var scaleBbxBeam = BoundBox.transform.position.x;
        var scaleBbyBeam = BoundBox.transform.position.y;
        var scaleBbzBeam = BoundBox.transform.position.z;

        var BbxBeam = BoundBox.transform.localScale.x;
        var BbyBeam = BoundBox.transform.localScale.y;
        var BbzBeam = BoundBox.transform.localScale.z;

        float StepDown = float.Parse(TopHeight.text) / 1000f;
        float StepUp = float.Parse(BottomHeight.text) / 1000f;
        float StepVert = float.Parse(Hbok.text) / 1000f;

        float ArmVerUglInc = float.Parse(ArmVerhDX.options[ArmVerhDX.value].text) / 1000f;

        float ArmVerhShagX = float.Parse(this.ArmVerhShagX.options[this.ArmVerhShagX.value].text) / 1000f;
        int qV = Convert.ToInt32(Math.Round(BbxBeam / ArmVerhShagX));

        float ArmVerUglIncT = float.Parse(ArmVerhDY.options[ArmVerhDY.value].text) / 1000f;

        float ArmVerhShagY = float.Parse(this.ArmVerhShagY.options[this.ArmVerhShagY.value].text) / 1000f;

        int qVV = Convert.ToInt32(Math.Round(BbzBeam / ArmVerhShagY));

        float ArmNizInc = float.Parse(BottomBarDiameterX.options[BottomBarDiameterX.value].text) / 1000f;

        float ArmNizhShagX = float.Parse(ArmNizShagX.options[ArmNizShagX.value].text) / 1000f;

        int qN = Convert.ToInt32(Math.Round(BbxBeam / ArmNizhShagX));

        float ArmNizUglIncT = float.Parse(BottomBarDiameterY.options[BottomBarDiameterY.value].text) / 1000f;

        float ArmNizhShagYT = float.Parse(ArmNizShagY.options[ArmNizShagY.value].text) / 1000f;

        int qTN = Convert.ToInt32(Math.Round(BbzBeam / ArmNizhShagYT));

        BuildCageCore(scaleBbxBeam, scaleBbyBeam, scaleBbzBeam, BbxBeam, BbyBeam, BbzBeam, StepDown, StepUp, StepVert, ArmVerUglInc, ArmVerhShagX, qV, ArmVerUglIncT, ArmVerhShagY, qVV, ArmNizInc, ArmNizhShagX, qN, ArmNizUglIncT, ArmNizhShagYT, qTN, ArmOptim, ArmToggle1, ArmToggle2, ArmToggle3, ArmToggle4, CombineMat, parent);
    }
    /// <summary>
    /// Matches BuildCageLayoutA in geometry and colours. Rays stop only on colliders in the
    /// "Beamgазель" layer, and the merged object ends up 15.002 above its built position.
    /// </summary>
    public void BuildCageLayoutC(float scaleBbxBeam, float scaleBbyBeam, float scaleBbzBeam, float BbxBeam, float BbyBeam, float BbzBeam, float StepDown, float StepUp, float StepVert, float ArmVerUglInc, float ArmVerhShagX, int qV, float ArmVerUglIncT, float ArmVerhShagY, int qVV, float ArmNizInc, float ArmNizhShagX, int qN, float ArmNizUglIncT, float ArmNizhShagYT, int qTN, UnityEngine.UI.Toggle isOnCombineMeshVertical, UnityEngine.UI.Toggle isOnCombineMeshLong, UnityEngine.UI.Toggle isOnCombineMeshUp, UnityEngine.UI.Toggle isOnCombineMeshDown, UnityEngine.UI.Toggle isOnCombineMesh, UnityEngine.Material CombineMat, UnityEngine.GameObject gameobjectBeam)
    {
        List<GameObject> result2 = new List<GameObject>();
        if (isOnCombineMeshLong.isOn)
        {
            Vector3 v1_start1_rebarVerh = new Vector3(scaleBbxBeam - BbxBeam / 2 + 0.05f, scaleBbyBeam + BbyBeam / 2 - StepDown - ArmVerUglInc / 2, scaleBbzBeam - BbzBeam / 2 - 0.05f);
            Vector3 v1_start2_rebarVerh = new Vector3(scaleBbxBeam - BbxBeam / 2 + 0.05f, scaleBbyBeam + BbyBeam / 2 - StepDown - ArmVerUglInc / 2, scaleBbzBeam + BbzBeam / 2 + 0.05f);
            for (int qV_count = 0; qV_count < qV; qV_count++)
            {
                List<float> messages_v1_z = new List<float>();
                Ray messagever_up = new Ray(v1_start1_rebarVerh, Vector3.forward);

                // Only this layer's colliders stop the rays. If no layer has this name, the mask
                // is 0, no cast hits, and no bars are made.
                LayerMask LayerMaskLocal = LayerMask.GetMask(new string[] { "Beamgазель" });
                if (Physics.Raycast(messagever_up, out Raycast, 1000f, LayerMaskLocal))
                {

                    messages_v1_z.Add(Raycast.point.z);
                    Vector3 v2_start2_rebarVerh = new Vector3(Raycast.point.x, Raycast.point.y, Raycast.point.z + 0.05f);
                    for (int qV_count2 = 0; qV_count2 < 10000; qV_count2++)
                    {
                        Ray messagever_up2 = new Ray(v2_start2_rebarVerh, Vector3.forward);

                        if (Physics.Raycast(messagever_up2, out Raycast, 1000f, LayerMaskLocal))
                        {
                            messages_v1_z.Add(Raycast.point.z);
                            v2_start2_rebarVerh = new Vector3(Raycast.point.x, Raycast.point.y, Raycast.point.z + 0.05f);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                Ray messagever_up1 = new Ray(v1_start2_rebarVerh, Vector3.back);
                if (Physics.Raycast(messagever_up1, out Raycast, 1000f, LayerMaskLocal))
                {
                    messages_v1_z.Add(Raycast.point.z);
                    Vector3 v2_start1_rebarVerh = new Vector3(Raycast.point.x, Raycast.point.y, Raycast.point.z - 0.05f);
                    for (int qV_count2 = 0; qV_count2 < 10000; qV_count2++)
                    {
                        Ray messagever_up2 = new Ray(v2_start1_rebarVerh, Vector3.back);

                        if (Physics.Raycast(messagever_up2, out Raycast, 1000f, LayerMaskLocal))
                        {
                            messages_v1_z.Add(Raycast.point.z);
                            v2_start1_rebarVerh = new Vector3(Raycast.point.x, Raycast.point.y, Raycast.point.z - 0.05f);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                var e_v2 = messages_v1_z.OrderBy(a => a);
                List<float> d_v2 = e_v2.ToList<float>();
                if (d_v2.Count > 1)
                {
                    int CountMod_v1 = 0;
                    for (int d_v2_count = 0; d_v2_count < e_v2.Count() / 2; d_v2_count++)
                    {
                        float midpoint_a = (d_v2[CountMod_v1] + d_v2[CountMod_v1 + 1]) / 2;
                        float output_mod = Math.Abs(d_v2[CountMod_v1] - d_v2[CountMod_v1 + 1]) - StepVert * 2;
                        int mod2 = 1;
                        GameObject tier = GameObject.CreatePrimitive(PrimitiveType.Cube);
                        tier.name = "Proceduralemf";
                        tier.transform.position = new Vector3(v1_start1_rebarVerh.x, v1_start1_rebarVerh.y, midpoint_a);
                        tier.transform.localScale = new Vector3(ArmVerUglInc, output_mod / mod2, ArmVerUglInc);

                        tier.transform.rotation = Quaternion.Euler(0, 90, 90);
                        tier.GetComponent<Renderer>().material = RebarMat;
                        result2.Add(tier);
                        CountMod_v1 += 2;
                    }

                }
                // Steps the origins along x so that the next z-running bar is traced one spacing
                // further across the width.
                v1_start1_rebarVerh = new Vector3(v1_start1_rebarVerh.x + ArmVerhShagX, v1_start1_rebarVerh.y, v1_start1_rebarVerh.z);
                v1_start2_rebarVerh = new Vector3(v1_start2_rebarVerh.x + ArmVerhShagX, v1_start2_rebarVerh.y, v1_start2_rebarVerh.z);
            }
            Vector3 v1_start1_rebarVerht = new Vector3(scaleBbxBeam - BbxBeam / 2, scaleBbyBeam + BbyBeam / 2 - StepDown - ArmVerUglIncT / 2 - ArmVerUglInc, scaleBbzBeam - BbzBeam / 2);
            Vector3 v1_start2_rebarVerht = new Vector3(scaleBbxBeam + BbxBeam / 2, scaleBbyBeam + BbyBeam / 2 - StepDown - ArmVerUglIncT / 2 - ArmVerUglInc, scaleBbzBeam - BbzBeam / 2);
            for (int Vert_mod_count = 0; Vert_mod_count < qVV; Vert_mod_count++)
            {
                List<float> messages_v1_x = new List<float>();

                Ray messageVerh_right = new Ray(v1_start1_rebarVerht, Vector3.right);

                LayerMask LayerMaskLocal = LayerMask.GetMask(new string[] { "Beamgазель" });

                if (Physics.Raycast(messageVerh_right, out Raycast, 1000f, LayerMaskLocal))
                {
                    messages_v1_x.Add(Raycast.point.x);
                    Vector3 v2_start1_rebarVerht = new Vector3(Raycast.point.x + 0.05f, Raycast.point.y, Raycast.point.z);

                    for (int Vert_mod_count2 = 0; Vert_mod_count2 < 10000; Vert_mod_count2++)
                    {

                        Ray messageVerh_right2 = new Ray(v2_start1_rebarVerht, Vector3.right);

                        if (Physics.Raycast(messageVerh_right2, out Raycast, 1000f, LayerMaskLocal))
                        {
                            messages_v1_x.Add(Raycast.point.x);
                            v2_start1_rebarVerht = new Vector3(Raycast.point.x + 0.05f, Raycast.point.y, Raycast.point.z);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                Ray messageVerh_left = new Ray(v1_start2_rebarVerht, Vector3.left);
                if (Physics.Raycast(messageVerh_left, out Raycast, 1000f, LayerMaskLocal))
                {
                    messages_v1_x.Add(Raycast.point.x);
                    Vector3 v2_start2_rebarVerht = new Vector3(Raycast.point.x - 0.05f, Raycast.point.y, Raycast.point.z);
                    for (int Vert_mod_count2 = 0; Vert_mod_count2 < 10000; Vert_mod_count2++)
                    {

                        Ray messageVerh_right2 = new Ray(v2_start2_rebarVerht, Vector3.left);

                        if (Physics.Raycast(messageVerh_right2, out Raycast, 1000f, LayerMaskLocal))
                        {
                            messages_v1_x.Add(Raycast.point.x);
                            v2_start2_rebarVerht = new Vector3(Raycast.point.x - 0.05f, Raycast.point.y, Raycast.point.z);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                var e_v_x1 = messages_v1_x.OrderBy(a => a);
                List<float> d_v_x1 = e_v_x1.ToList<float>();
                if (d_v_x1.Count > 1)
                {
                    int CountMod_v1 = 0;
                    for (int d_v2_x1_count = 0; d_v2_x1_count < e_v_x1.Count() / 2; d_v2_x1_count++)
                    {
                        float midpoint_a = (d_v_x1[CountMod_v1] + d_v_x1[CountMod_v1 + 1]) / 2;
                        float output_mod = Math.Abs(d_v_x1[CountMod_v1] - d_v_x1[CountMod_v1 + 1]) - StepVert * 2;
                        int mod2 = 1;
                        GameObject tier = GameObject.CreatePrimitive(PrimitiveType.Cube);
                        tier.name = "Proceduralemf";
                        tier.transform.position = new Vector3(midpoint_a, v1_start1_rebarVerht.y, v1_start1_rebarVerht.z);
                        tier.transform.localScale = new Vector3(ArmVerUglIncT, output_mod / mod2, ArmVerUglIncT);
                        tier.transform.rotation = Quaternion.Euler(0, 0, 90);
                        tier.GetComponent<Renderer>().material = RebarMat;
                        result2.Add(tier);
                        CountMod_v1 += 2;
                    }

                }
                v1_start1_rebarVerht = new Vector3(v1_start1_rebarVerht.x, v1_start1_rebarVerht.y, v1_start1_rebarVerht.z + ArmVerhShagY);
                v1_start2_rebarVerht = new Vector3(v1_start2_rebarVerht.x, v1_start2_rebarVerht.y, v1_start2_rebarVerht.z + ArmVerhShagY);
            }
            Vector3 v_start1_rebarVert = new Vector3(scaleBbxBeam - BbxBeam / 2 + 0.05f, scaleBbyBeam - BbyBeam / 2 + StepUp + ArmNizInc / 2, scaleBbzBeam - BbzBeam / 2 - 0.05f);
            Vector3 v_start2_rebarVert = new Vector3(scaleBbxBeam - BbxBeam / 2 + 0.05f, scaleBbyBeam - BbyBeam / 2 + StepUp + ArmNizInc / 2, scaleBbzBeam + BbzBeam / 2 + 0.05f);
            // Bottom z-running bars: same heights and offsets as in BuildCageLayoutA, traced
            // against this method's layer.
            for (int qVN_count = 0; qVN_count < qN; qVN_count++)
            {
                List<float> messages_underreb_z_1 = new List<float>();

                Ray messageUnderRab_Forwd = new Ray(v_start1_rebarVert, Vector3.forward);

                LayerMask LayerMaskLocal = LayerMask.GetMask(new string[] { "Beamgазель" });
                if (Physics.Raycast(messageUnderRab_Forwd, out Raycast, 1000f, LayerMaskLocal))
                {
                    messages_underreb_z_1.Add(Raycast.point.z);
                    Vector3 keeprebarVert_start1 = new Vector3(Raycast.point.x, Raycast.point.y, Raycast.point.z + 0.05f);
                    for (int qVN_count2 = 0; qVN_count2 < 10000; qVN_count2++)
                    {

                        Ray messageUnderRab_Forwd_2 = new Ray(keeprebarVert_start1, Vector3.forward);
                        if (Physics.Raycast(messageUnderRab_Forwd_2, out Raycast, 1000f, LayerMaskLocal))
                        {
                            messages_underreb_z_1.Add(Raycast.point.z);
                            keeprebarVert_start1 = new Vector3(Raycast.point.x, Raycast.point.y, Raycast.point.z + 0.05f);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                Ray messageUnderRab_Back = new Ray(v_start2_rebarVert, Vector3.back);
                if (Physics.Raycast(messageUnderRab_Back, out Raycast, 1000f, LayerMaskLocal))
                {
                    messages_underreb_z_1.Add(Raycast.point.z);
                    Vector3 keeprebarVert_start2 = new Vector3(Raycast.point.x, Raycast.point.y, Raycast.point.z - 0.05f);
                    for (int qVN_count2 = 0; qVN_count2 < 10000; qVN_count2++)
                    {

                        Ray messageUnderRab_Back_2 = new Ray(keeprebarVert_start2, Vector3.back);
                        if (Physics.Raycast(messageUnderRab_Back_2, out Raycast, 1000f, LayerMaskLocal))
                        {
                            messages_underreb_z_1.Add(Raycast.point.z);
                            keeprebarVert_start2 = new Vector3(Raycast.point.x, Raycast.point.y, Raycast.point.z - 0.05f);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                var messages_underreb_z_1Order = messages_underreb_z_1.OrderBy(a => a);
                List<float> listzmes1 = messages_underreb_z_1Order.ToList<float>();
                if (listzmes1.Count > 1)
                {
                    int CountMod_v1 = 0;
                    for (int underrebarVert_count = 0; underrebarVert_count < messages_underreb_z_1Order.Count() / 2; underrebarVert_count++)
                    {
                        float midpoint_a = (listzmes1[CountMod_v1] + listzmes1[CountMod_v1 + 1]) / 2;
                        float output_mod = Math.Abs(listzmes1[CountMod_v1] - listzmes1[CountMod_v1 + 1]) - StepVert * 2;
                        int mod2 = 1;
                        GameObject tier = GameObject.CreatePrimitive(PrimitiveType.Cube);
                        tier.name = "Proceduralemf";
                        tier.transform.position = new Vector3(v_start1_rebarVert.x, v_start1_rebarVert.y, midpoint_a);
                        tier.transform.localScale = new Vector3(ArmNizInc, output_mod / mod2, ArmNizInc);
                        tier.transform.rotation = Quaternion.Euler(0, 90, 90);
                        tier.GetComponent<Renderer>().material = RebarMat;
                        result2.Add(tier);
                        CountMod_v1 += 2;
                    }

                }
                v_start1_rebarVert = new Vector3(v_start1_rebarVert.x + ArmNizhShagX, v_start1_rebarVert.y, v_start1_rebarVert.z);
                v_start2_rebarVert = new Vector3(v_start2_rebarVert.x + ArmNizhShagX, v_start2_rebarVert.y, v_start2_rebarVert.z);
            }
            Vector3 v_start1_rebarVertt = new Vector3(scaleBbxBeam - BbxBeam / 2, scaleBbyBeam - BbyBeam / 2 + StepUp + ArmNizUglIncT / 2 + ArmNizInc, scaleBbzBeam - BbzBeam / 2);
            Vector3 v_start2_rebarVertt = new Vector3(scaleBbxBeam + BbxBeam / 2, scaleBbyBeam - BbyBeam / 2 + StepUp + ArmNizUglIncT / 2 + ArmNizInc, scaleBbzBeam - BbzBeam / 2);
            // Bottom x-running rows rest on the z-running bars below them, one row per
            // ArmNizhShagYT along z.
            for (int Vert_mod_count = 0; Vert_mod_count < qTN; Vert_mod_count++)
            {
                List<float> messages_underReb_v1_x1 = new List<float>();

                Ray messageunderReb_right = new Ray(v_start1_rebarVertt, Vector3.right);

                LayerMask LayerMaskLocal = LayerMask.GetMask(new string[] { "Beamgазель" });
                if (Physics.Raycast(messageunderReb_right, out Raycast, 1000f, LayerMaskLocal))
                {
                    messages_underReb_v1_x1.Add(Raycast.point.x);
                    Vector3 keeprabarVertt_start1 = new Vector3(Raycast.point.x + 0.05f, Raycast.point.y, Raycast.point.z);

                    for (int Vert_mod_count2 = 0; Vert_mod_count2 < 10000; Vert_mod_count2++)
                    {
                        Ray messageunderReb_right_2 = new Ray(keeprabarVertt_start1, Vector3.right);

                        if (Physics.Raycast(messageunderReb_right_2, out Raycast, 1000f, LayerMaskLocal))
                        {
                            messages_underReb_v1_x1.Add(Raycast.point.x);
                            keeprabarVertt_start1 = new Vector3(Raycast.point.x + 0.05f, Raycast.point.y, Raycast.point.z);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                Ray messageunderReb_left = new Ray(v_start2_rebarVertt, Vector3.left);
                if (Physics.Raycast(messageunderReb_left, out Raycast, 1000f, LayerMaskLocal))
                {
                    messages_underReb_v1_x1.Add(Raycast.point.x);
                    Vector3 keeprabarVertt_start2 = new Vector3(Raycast.point.x - 0.05f, Raycast.point.y, Raycast.point.z);
                    for (int Vert_mod_count2 = 0; Vert_mod_count2 < 10000; Vert_mod_count2++)
                    {
                        Ray messageunderReb_left_2 = new Ray(keeprabarVertt_start2, Vector3.left);

                        if (Physics.Raycast(messageunderReb_left_2, out Raycast, 1000f, LayerMaskLocal))
                        {
                            messages_underReb_v1_x1.Add(Raycast.point.x);

                            keeprabarVertt_start2 = new Vector3(Raycast.point.x - 0.05f, Raycast.point.y, Raycast.point.z);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                var messages_underReb_v1_x1_Order = messages_underReb_v1_x1.OrderBy(a => a);
                List<float> listx1mes1 = messages_underReb_v1_x1_Order.ToList<float>();
                if (listx1mes1.Count > 1)
                {
                    int CountMod_v1 = 0;
                    for (int underRebars_v2_x1_count = 0; underRebars_v2_x1_count < messages_underReb_v1_x1_Order.Count() / 2; underRebars_v2_x1_count++)
                    {
                        float output_mod = Math.Abs(listx1mes1[CountMod_v1] - listx1mes1[CountMod_v1 + 1]) - StepVert * 2;
                        float midpoint_a = (listx1mes1[CountMod_v1] + listx1mes1[CountMod_v1 + 1]) / 2;
                        int mod2 = 1;

                        GameObject tier = GameObject.CreatePrimitive(PrimitiveType.Cube);
                        tier.name = "Proceduralemf";
                        tier.transform.position = new Vector3(midpoint_a, v_start1_rebarVertt.y, v_start1_rebarVertt.z);
                        tier.transform.localScale = new Vector3(ArmNizUglIncT, output_mod / mod2, ArmNizUglIncT);
                        tier.transform.rotation = Quaternion.Euler(0, 0, 90);
                        tier.GetComponent<Renderer>().material = RebarMat;
                        result2.Add(tier);
                        CountMod_v1 += 2;
                    }

                }
                v_start1_rebarVertt = new Vector3(v_start1_rebarVertt.x, v_start1_rebarVertt.y, v_start1_rebarVertt.z + ArmNizhShagYT);
                v_start2_rebarVertt = new Vector3(v_start2_rebarVertt.x, v_start2_rebarVertt.y, v_start2_rebarVertt.z + ArmNizhShagYT);
            }
        }
        var combine_mesh = new CombineInstance[result2.Count];

        List<Color> inList = new List<Color>();
        inList.Add(new Color(0.3f, 0.3f, 0.9f));
        inList.Add(new Color(1, 0, 0));

        for (int i = 0; i < result2.Count; i++)
        {
            MeshFilter meshFilter = result2[i].GetComponent<MeshFilter>();
            Matrix4x4 InvImageMatx = result2[i].transform.localToWorldMatrix;
            Color[] colors = new Color[meshFilter.mesh.vertices.Length];
            for (int v = 0; v < meshFilter.mesh.vertices.Length; v++)
            {
                if (result2[i].name == "temp_arm")
                {
                    colors[v] = new Color(Random.Range(0.3f, 0.4f), Random.Range(0.3f, 0.4f), Random.Range(0.3f, 0.4f));
                }
                // Cube bars are painted red here as in the other builders.
                if (result2[i].name == "Proceduralemf")
                {
                    colors[v] = inList[1];
                }
            }
            combine_mesh[i].mesh = meshFilter.mesh;
            combine_mesh[i].transform = meshFilter.transform.localToWorldMatrix;
            combine_mesh[i].mesh.colors = colors;
        }
        List<List<float>> listofguidDemetr = new List<List<float>>();
        List<float> demset = new List<float>();
        for (int i = 0; i < result2.Count; i++)
        {
            try
            {
                int mod = 1;
                // The cylinder and cube length rules are the same as in the other builders, so the
                // take-off reads the same way.
                if (result2[i].GetComponent<MeshFilter>().sharedMesh.name.Length > 7 && result2[i].GetComponent<MeshFilter>().sharedMesh.name.Substring(0, 8) == "Cylinder")
                {
                    mod = 2;

                }
                if (result2[i].GetComponent<MeshFilter>().sharedMesh.name.Length > 3 && result2[i].GetComponent<MeshFilter>().sharedMesh.name.Substring(0, 4) == "Cube")
                {
                    mod = 1;
                }
                float d_x = result2[i].transform.localScale.x;
                float d_y = result2[i].transform.localScale.y;
                float d_z = result2[i].transform.localScale.z;

                List<float> levalguids = new List<float>();
                levalguids.Add(d_x);
                levalguids.Add(d_y * mod);

                listofguidDemetr.Add(levalguids);
                demset.Add(d_x);
            }
            catch
            {
            }
        }
        var set_d = demset.Distinct();
        var _query = set_d.ToList();
        List<float> _query3 = set_d.ToList();
        string d3 = "fghdfgh";

        foreach (var i in _query3)
        {
            List<float> listing = new List<float>();
            foreach (var j in listofguidDemetr)
            {
                if (i == j[0])
                {
                    listing.Add(j[1]);
                }
            }
            // The name is built from a diameter and its total length, rewritten on each pass.
            d3 = i.ToString() + " Сетка Wire_" + listing.Sum().ToString() + "m";
        }
        GameObject gObject = new GameObject(d3);
        gObject.AddComponent<MeshRenderer>().material = CombineMat;
        Renderer rendererr = gObject.GetComponent<Renderer>();
        MeshFilter filter = gObject.AddComponent(typeof(MeshFilter)) as MeshFilter;
        filter.mesh = new Mesh();
        IndexFormat indexFmt = IndexFormat.UInt32;
        filter.mesh.indexFormat = indexFmt;
        gObject.GetComponent<MeshFilter>().mesh.CombineMeshes(combine_mesh);
        // The layer index is looked up from the "Rebarlayer" mask, as in the first two layouts.
        gObject.layer = (int)Mathf.Log(LayerMask.GetMask(new string[] { "Rebarlayer" }), 2);
        gObject.AddComponent<BoxCollider>();
        // Lifts the whole cage 15.002 above where the cubes stood, because the vertices are
        // already in world space.
        gObject.transform.position = new Vector3(gObject.transform.position.x, +15.002f, gObject.transform.position.z);
        gObject.transform.SetParent(gameobjectBeam.transform, true);

        foreach (GameObject trash in result2)
            UnityEngine.Object.Destroy(trash);
    }
    /// <summary>
    /// Makes a procedural cylinder through PrimitiveFactory.dsg and sets its radius, height, side
    /// count, position and rotation through its Cylinder component. The "temp_arm" name is what the
    /// colouring loops match for cylinders.
    /// </summary>
    private GameObject CreateArmCylinder(float radius, float height, int sides, Vector3 position, Quaternion rotation)
    {
        GameObject temp = PrimitiveFactory.dsg(ProceduralPrimitiveType.Cylinder);

        temp.name = "temp_arm";
        temp.GetComponent<Cylinder>().radius = radius;
        temp.GetComponent<Cylinder>().height = height;
        temp.GetComponent<Cylinder>().sides = sides;
        // Goes through the component's transform, which is the same transform as temp's.
        temp.GetComponent<Cylinder>().transform.position = position;
        temp.GetComponent<Cylinder>().transform.rotation = rotation;

        return temp;
    }
    /// <summary>
    /// Reads the same inputs in the same way as BuildStandardCage and calls BuildCageCore with
    /// identical arguments.
    /// </summary>
    public void BuildTightCage()
    {
        GameObject parent = GameObject.Find(name.GetComponent<TextMeshProUGUI>().text);

        var scaleBbxBeam = BoundBox.transform.position.x;
        var scaleBbyBeam = BoundBox.transform.position.y;
        var scaleBbzBeam = BoundBox.transform.position.z;

        var BbxBeam = BoundBox.transform.localScale.x;
        var BbyBeam = BoundBox.transform.localScale.y;
        var BbzBeam = BoundBox.transform.localScale.z;

        float StepDown = float.Parse(TopHeight.text) / 1000f;
        float StepUp = float.Parse(BottomHeight.text) / 1000f;
        float StepVert = float.Parse(Hbok.text) / 1000f;

        float ArmVerUglInc = float.Parse(ArmVerhDX.options[ArmVerhDX.value].text) / 1000f;

        float ArmVerhShagX = float.Parse(this.ArmVerhShagX.options[this.ArmVerhShagX.value].text) / 1000f;
        int qV = Convert.ToInt32(Math.Round(BbxBeam / ArmVerhShagX));

        float ArmVerUglIncT = float.Parse(ArmVerhDY.options[ArmVerhDY.value].text) / 1000f;

        float ArmVerhShagY = float.Parse(this.ArmVerhShagY.options[this.ArmVerhShagY.value].text) / 1000f;

        int qVV = Convert.ToInt32(Math.Round(BbzBeam / ArmVerhShagY));

        float ArmNizInc = float.Parse(BottomBarDiameterX.options[BottomBarDiameterX.value].text) / 1000f;

        float ArmNizhShagX = float.Parse(ArmNizShagX.options[ArmNizShagX.value].text) / 1000f;

        int qN = Convert.ToInt32(Math.Round(BbxBeam / ArmNizhShagX));

        float ArmNizUglIncT = float.Parse(BottomBarDiameterY.options[BottomBarDiameterY.value].text) / 1000f;

        float ArmNizhShagYT = float.Parse(ArmNizShagY.options[ArmNizShagY.value].text) / 1000f;

        int qTN = Convert.ToInt32(Math.Round(BbzBeam / ArmNizhShagYT));

        BuildCageCore(scaleBbxBeam, scaleBbyBeam, scaleBbzBeam, BbxBeam, BbyBeam, BbzBeam, StepDown, StepUp, StepVert, ArmVerUglInc, ArmVerhShagX, qV, ArmVerUglIncT, ArmVerhShagY, qVV, ArmNizInc, ArmNizhShagX, qN, ArmNizUglIncT, ArmNizhShagYT, qTN, ArmOptim, ArmToggle1, ArmToggle2, ArmToggle3, ArmToggle4, CombineMat, parent);
    }
    /// <summary>
    /// Shared builder behind all five UI methods. Rays stop only on the "Beam" layer and bar
    /// placement matches BuildCageLayoutA. The merged object goes straight to layer 14, and it is
    /// parented only when a beam was found.
    /// </summary>
    public void BuildCageCore(float scaleBbxBeam, float scaleBbyBeam, float scaleBbzBeam, float BbxBeam, float BbyBeam, float BbzBeam, float StepDown, float StepUp, float StepVert, float ArmVerUglInc, float ArmVerhShagX, int qV, float ArmVerUglIncT, float ArmVerhShagY, int qVV, float ArmNizInc, float ArmNizhShagX, int qN, float ArmNizUglIncT, float ArmNizhShagYT, int qTN, UnityEngine.UI.Toggle isOnCombineMeshVertical, UnityEngine.UI.Toggle isOnCombineMeshLong, UnityEngine.UI.Toggle isOnCombineMeshUp, UnityEngine.UI.Toggle isOnCombineMeshDown, UnityEngine.UI.Toggle isOnCombineMesh, UnityEngine.Material CombineMat, UnityEngine.GameObject gameobjectBeam)
    {
        List<GameObject> result2 = new List<GameObject>();
        if (isOnCombineMeshLong.isOn)
        {
            // With centre (2, 0, 1), size (0.4, 0.6, 6), 50 mm cover and a 16 mm bar, the front
            // origin is x = 2 - 0.2 + 0.05 = 1.85, y = 0.3 - 0.05 - 0.008 = 0.242, z = 1 - 3 -
            // 0.05 = -2.05.
            Vector3 v1_start1_rebarVerh = new Vector3(scaleBbxBeam - BbxBeam / 2 + 0.05f, scaleBbyBeam + BbyBeam / 2 - StepDown - ArmVerUglInc / 2, scaleBbzBeam - BbzBeam / 2 - 0.05f);
            Vector3 v1_start2_rebarVerh = new Vector3(scaleBbxBeam - BbxBeam / 2 + 0.05f, scaleBbyBeam + BbyBeam / 2 - StepDown - ArmVerUglInc / 2, scaleBbzBeam + BbzBeam / 2 + 0.05f);
            for (int qV_count = 0; qV_count < qV; qV_count++)
            {
                List<float> messages_v1_z = new List<float>();
                Ray messagever_up = new Ray(v1_start1_rebarVerh, Vector3.forward);

                // Unlike the layout methods, this mask uses the "Beam" layer.
                LayerMask LayerMaskLocal = LayerMask.GetMask(new string[] { "Beam" });
                if (Physics.Raycast(messagever_up, out Raycast, 1000f, LayerMaskLocal))
                {

                    messages_v1_z.Add(Raycast.point.z);
                    Vector3 v2_start2_rebarVerh = new Vector3(Raycast.point.x, Raycast.point.y, Raycast.point.z + 0.05f);
                    // Walks along +z from just past each hit, gathering the entry surfaces met
                    // from the front.
                    for (int qV_count2 = 0; qV_count2 < 10000; qV_count2++)
                    {
                        Ray messagever_up2 = new Ray(v2_start2_rebarVerh, Vector3.forward);

                        if (Physics.Raycast(messagever_up2, out Raycast, 1000f, LayerMaskLocal))
                        {
                            messages_v1_z.Add(Raycast.point.z);
                            v2_start2_rebarVerh = new Vector3(Raycast.point.x, Raycast.point.y, Raycast.point.z + 0.05f);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                Ray messagever_up1 = new Ray(v1_start2_rebarVerh, Vector3.back);
                if (Physics.Raycast(messagever_up1, out Raycast, 1000f, LayerMaskLocal))
                {
                    messages_v1_z.Add(Raycast.point.z);
                    // The backward walk steps 0.05 m toward -z past each hit, mirroring the
                    // forward walk.
                    Vector3 v2_start1_rebarVerh = new Vector3(Raycast.point.x, Raycast.point.y, Raycast.point.z - 0.05f);
                    for (int qV_count2 = 0; qV_count2 < 10000; qV_count2++)
                    {
                        Ray messagever_up2 = new Ray(v2_start1_rebarVerh, Vector3.back);

                        if (Physics.Raycast(messagever_up2, out Raycast, 1000f, LayerMaskLocal))
                        {
                            messages_v1_z.Add(Raycast.point.z);
                            v2_start1_rebarVerh = new Vector3(Raycast.point.x, Raycast.point.y, Raycast.point.z - 0.05f);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                var e_v2 = messages_v1_z.OrderBy(a => a);
                List<float> d_v2 = e_v2.ToList<float>();
                // If the beam has several collider pieces along the line, sorted hits such as -2,
                // -0.5, 0.5, 2 pair into two spans and yield two bars.
                if (d_v2.Count > 1)
                {
                    int CountMod_v1 = 0;
                    for (int d_v2_count = 0; d_v2_count < e_v2.Count() / 2; d_v2_count++)
                    {
                        float midpoint_a = (d_v2[CountMod_v1] + d_v2[CountMod_v1 + 1]) / 2;
                        // With hits at 0.5 and 2 and a 25 mm trim: 1.5 - 0.05 = 1.45 m.
                        float output_mod = Math.Abs(d_v2[CountMod_v1] - d_v2[CountMod_v1 + 1]) - StepVert * 2;
                        int mod2 = 1;
                        GameObject tier = GameObject.CreatePrimitive(PrimitiveType.Cube);
                        tier.name = "Proceduralemf";
                        tier.transform.position = new Vector3(v1_start1_rebarVerh.x, v1_start1_rebarVerh.y, midpoint_a);
                        tier.transform.localScale = new Vector3(ArmVerUglInc, output_mod / mod2, ArmVerUglInc);

                        tier.transform.rotation = Quaternion.Euler(0, 90, 90);
                        tier.GetComponent<Renderer>().material = RebarMat;
                        result2.Add(tier);
                        CountMod_v1 += 2;
                    }

                }
                // With a 0.4 m width at 100 mm spacing, qV is 4 and the bars sit at x = 1.85,
                // 1.95, 2.05 and 2.15.
                v1_start1_rebarVerh = new Vector3(v1_start1_rebarVerh.x + ArmVerhShagX, v1_start1_rebarVerh.y, v1_start1_rebarVerh.z);
                v1_start2_rebarVerh = new Vector3(v1_start2_rebarVerh.x + ArmVerhShagX, v1_start2_rebarVerh.y, v1_start2_rebarVerh.z);
            }
            // In the 1359 example, with a 10 mm x-running bar: y = 0.3 - 0.05 - 0.005 - 0.016 =
            // 0.229, starting from x = 1.8 and 2.2 at z = -2.
            Vector3 v1_start1_rebarVerht = new Vector3(scaleBbxBeam - BbxBeam / 2, scaleBbyBeam + BbyBeam / 2 - StepDown - ArmVerUglIncT / 2 - ArmVerUglInc, scaleBbzBeam - BbzBeam / 2);
            Vector3 v1_start2_rebarVerht = new Vector3(scaleBbxBeam + BbxBeam / 2, scaleBbyBeam + BbyBeam / 2 - StepDown - ArmVerUglIncT / 2 - ArmVerUglInc, scaleBbzBeam - BbzBeam / 2);
            for (int Vert_mod_count = 0; Vert_mod_count < qVV; Vert_mod_count++)
            {
                List<float> messages_v1_x = new List<float>();

                Ray messageVerh_right = new Ray(v1_start1_rebarVerht, Vector3.right);

                LayerMask LayerMaskLocal = LayerMask.GetMask(new string[] { "Beam" });

                if (Physics.Raycast(messageVerh_right, out Raycast, 1000f, LayerMaskLocal))
                {
                    messages_v1_x.Add(Raycast.point.x);
                    Vector3 v2_start1_rebarVerht = new Vector3(Raycast.point.x + 0.05f, Raycast.point.y, Raycast.point.z);

                    for (int Vert_mod_count2 = 0; Vert_mod_count2 < 10000; Vert_mod_count2++)
                    {

                        Ray messageVerh_right2 = new Ray(v2_start1_rebarVerht, Vector3.right);

                        if (Physics.Raycast(messageVerh_right2, out Raycast, 1000f, LayerMaskLocal))
                        {
                            messages_v1_x.Add(Raycast.point.x);
                            v2_start1_rebarVerht = new Vector3(Raycast.point.x + 0.05f, Raycast.point.y, Raycast.point.z);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                Ray messageVerh_left = new Ray(v1_start2_rebarVerht, Vector3.left);
                if (Physics.Raycast(messageVerh_left, out Raycast, 1000f, LayerMaskLocal))
                {
                    messages_v1_x.Add(Raycast.point.x);
                    Vector3 v2_start2_rebarVerht = new Vector3(Raycast.point.x - 0.05f, Raycast.point.y, Raycast.point.z);
                    for (int Vert_mod_count2 = 0; Vert_mod_count2 < 10000; Vert_mod_count2++)
                    {

                        Ray messageVerh_right2 = new Ray(v2_start2_rebarVerht, Vector3.left);

                        if (Physics.Raycast(messageVerh_right2, out Raycast, 1000f, LayerMaskLocal))
                        {
                            messages_v1_x.Add(Raycast.point.x);
                            v2_start2_rebarVerht = new Vector3(Raycast.point.x - 0.05f, Raycast.point.y, Raycast.point.z);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                var e_v_x1 = messages_v1_x.OrderBy(a => a);
                List<float> d_v_x1 = e_v_x1.ToList<float>();
                // A row whose rays meet no collider leaves the list empty, and the row is skipped.
                if (d_v_x1.Count > 1)
                {
                    int CountMod_v1 = 0;
                    for (int d_v2_x1_count = 0; d_v2_x1_count < e_v_x1.Count() / 2; d_v2_x1_count++)
                    {
                        float midpoint_a = (d_v_x1[CountMod_v1] + d_v_x1[CountMod_v1 + 1]) / 2;
                        float output_mod = Math.Abs(d_v_x1[CountMod_v1] - d_v_x1[CountMod_v1 + 1]) - StepVert * 2;
                        int mod2 = 1;
                        GameObject tier = GameObject.CreatePrimitive(PrimitiveType.Cube);
                        tier.name = "Proceduralemf";
                        tier.transform.position = new Vector3(midpoint_a, v1_start1_rebarVerht.y, v1_start1_rebarVerht.z);
                        tier.transform.localScale = new Vector3(ArmVerUglIncT, output_mod / mod2, ArmVerUglIncT);
                        tier.transform.rotation = Quaternion.Euler(0, 0, 90);
                        tier.GetComponent<Renderer>().material = RebarMat;
                        result2.Add(tier);
                        CountMod_v1 += 2;
                    }

                }
                v1_start1_rebarVerht = new Vector3(v1_start1_rebarVerht.x, v1_start1_rebarVerht.y, v1_start1_rebarVerht.z + ArmVerhShagY);
                v1_start2_rebarVerht = new Vector3(v1_start2_rebarVerht.x, v1_start2_rebarVerht.y, v1_start2_rebarVerht.z + ArmVerhShagY);
            }
            // The bottom z-running layer, StepUp plus half of ArmNizInc above the bottom face;
            // with 40 mm cover and 20 mm bars: -0.3 + 0.04 + 0.01 = -0.25.
            Vector3 v_start1_rebarVert = new Vector3(scaleBbxBeam - BbxBeam / 2 + 0.05f, scaleBbyBeam - BbyBeam / 2 + StepUp + ArmNizInc / 2, scaleBbzBeam - BbzBeam / 2 - 0.05f);
            Vector3 v_start2_rebarVert = new Vector3(scaleBbxBeam - BbxBeam / 2 + 0.05f, scaleBbyBeam - BbyBeam / 2 + StepUp + ArmNizInc / 2, scaleBbzBeam + BbzBeam / 2 + 0.05f);
            for (int qVN_count = 0; qVN_count < qN; qVN_count++)
            {
                List<float> messages_underreb_z_1 = new List<float>();

                Ray messageUnderRab_Forwd = new Ray(v_start1_rebarVert, Vector3.forward);

                LayerMask LayerMaskLocal = LayerMask.GetMask(new string[] { "Beam" });
                if (Physics.Raycast(messageUnderRab_Forwd, out Raycast, 1000f, LayerMaskLocal))
                {
                    messages_underreb_z_1.Add(Raycast.point.z);
                    Vector3 keeprebarVert_start1 = new Vector3(Raycast.point.x, Raycast.point.y, Raycast.point.z + 0.05f);
                    for (int qVN_count2 = 0; qVN_count2 < 10000; qVN_count2++)
                    {

                        Ray messageUnderRab_Forwd_2 = new Ray(keeprebarVert_start1, Vector3.forward);
                        if (Physics.Raycast(messageUnderRab_Forwd_2, out Raycast, 1000f, LayerMaskLocal))
                        {
                            messages_underreb_z_1.Add(Raycast.point.z);
                            keeprebarVert_start1 = new Vector3(Raycast.point.x, Raycast.point.y, Raycast.point.z + 0.05f);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                Ray messageUnderRab_Back = new Ray(v_start2_rebarVert, Vector3.back);
                if (Physics.Raycast(messageUnderRab_Back, out Raycast, 1000f, LayerMaskLocal))
                {
                    messages_underreb_z_1.Add(Raycast.point.z);
                    Vector3 keeprebarVert_start2 = new Vector3(Raycast.point.x, Raycast.point.y, Raycast.point.z - 0.05f);
                    for (int qVN_count2 = 0; qVN_count2 < 10000; qVN_count2++)
                    {

                        Ray messageUnderRab_Back_2 = new Ray(keeprebarVert_start2, Vector3.back);
                        if (Physics.Raycast(messageUnderRab_Back_2, out Raycast, 1000f, LayerMaskLocal))
                        {
                            messages_underreb_z_1.Add(Raycast.point.z);
                            keeprebarVert_start2 = new Vector3(Raycast.point.x, Raycast.point.y, Raycast.point.z - 0.05f);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                var messages_underreb_z_1Order = messages_underreb_z_1.OrderBy(a => a);
                List<float> listzmes1 = messages_underreb_z_1Order.ToList<float>();
                if (listzmes1.Count > 1)
                {
                    int CountMod_v1 = 0;
                    for (int underrebarVert_count = 0; underrebarVert_count < messages_underreb_z_1Order.Count() / 2; underrebarVert_count++)
                    {
                        float midpoint_a = (listzmes1[CountMod_v1] + listzmes1[CountMod_v1 + 1]) / 2;
                        float output_mod = Math.Abs(listzmes1[CountMod_v1] - listzmes1[CountMod_v1 + 1]) - StepVert * 2;
                        int mod2 = 1;
                        GameObject tier = GameObject.CreatePrimitive(PrimitiveType.Cube);
                        tier.name = "Proceduralemf";
                        tier.transform.position = new Vector3(v_start1_rebarVert.x, v_start1_rebarVert.y, midpoint_a);
                        tier.transform.localScale = new Vector3(ArmNizInc, output_mod / mod2, ArmNizInc);
                        tier.transform.rotation = Quaternion.Euler(0, 90, 90);
                        tier.GetComponent<Renderer>().material = RebarMat;
                        result2.Add(tier);
                        CountMod_v1 += 2;
                    }

                }
                v_start1_rebarVert = new Vector3(v_start1_rebarVert.x + ArmNizhShagX, v_start1_rebarVert.y, v_start1_rebarVert.z);
                v_start2_rebarVert = new Vector3(v_start2_rebarVert.x + ArmNizhShagX, v_start2_rebarVert.y, v_start2_rebarVert.z);
            }
            // The bottom x-running layer sits on the z-running one; with 20 mm and 12 mm bars its
            // centre is 0.016 higher, at -0.234.
            Vector3 v_start1_rebarVertt = new Vector3(scaleBbxBeam - BbxBeam / 2, scaleBbyBeam - BbyBeam / 2 + StepUp + ArmNizUglIncT / 2 + ArmNizInc, scaleBbzBeam - BbzBeam / 2);
            Vector3 v_start2_rebarVertt = new Vector3(scaleBbxBeam + BbxBeam / 2, scaleBbyBeam - BbyBeam / 2 + StepUp + ArmNizUglIncT / 2 + ArmNizInc, scaleBbzBeam - BbzBeam / 2);
            for (int Vert_mod_count = 0; Vert_mod_count < qTN; Vert_mod_count++)
            {
                List<float> messages_underReb_v1_x1 = new List<float>();

                Ray messageunderReb_right = new Ray(v_start1_rebarVertt, Vector3.right);

                LayerMask LayerMaskLocal = LayerMask.GetMask(new string[] { "Beam" });
                if (Physics.Raycast(messageunderReb_right, out Raycast, 1000f, LayerMaskLocal))
                {
                    messages_underReb_v1_x1.Add(Raycast.point.x);
                    Vector3 keeprabarVertt_start1 = new Vector3(Raycast.point.x + 0.05f, Raycast.point.y, Raycast.point.z);

                    for (int Vert_mod_count2 = 0; Vert_mod_count2 < 10000; Vert_mod_count2++)
                    {
                        Ray messageunderReb_right_2 = new Ray(keeprabarVertt_start1, Vector3.right);

                        if (Physics.Raycast(messageunderReb_right_2, out Raycast, 1000f, LayerMaskLocal))
                        {
                            messages_underReb_v1_x1.Add(Raycast.point.x);
                            keeprabarVertt_start1 = new Vector3(Raycast.point.x + 0.05f, Raycast.point.y, Raycast.point.z);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                Ray messageunderReb_left = new Ray(v_start2_rebarVertt, Vector3.left);
                if (Physics.Raycast(messageunderReb_left, out Raycast, 1000f, LayerMaskLocal))
                {
                    messages_underReb_v1_x1.Add(Raycast.point.x);
                    Vector3 keeprabarVertt_start2 = new Vector3(Raycast.point.x - 0.05f, Raycast.point.y, Raycast.point.z);
                    for (int Vert_mod_count2 = 0; Vert_mod_count2 < 10000; Vert_mod_count2++)
                    {
                        Ray messageunderReb_left_2 = new Ray(keeprabarVertt_start2, Vector3.left);

                        if (Physics.Raycast(messageunderReb_left_2, out Raycast, 1000f, LayerMaskLocal))
                        {
                            messages_underReb_v1_x1.Add(Raycast.point.x);

                            keeprabarVertt_start2 = new Vector3(Raycast.point.x - 0.05f, Raycast.point.y, Raycast.point.z);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                var messages_underReb_v1_x1_Order = messages_underReb_v1_x1.OrderBy(a => a);
                List<float> listx1mes1 = messages_underReb_v1_x1_Order.ToList<float>();
                if (listx1mes1.Count > 1)
                {
                    int CountMod_v1 = 0;
                    for (int underRebars_v2_x1_count = 0; underRebars_v2_x1_count < messages_underReb_v1_x1_Order.Count() / 2; underRebars_v2_x1_count++)
                    {
                        float output_mod = Math.Abs(listx1mes1[CountMod_v1] - listx1mes1[CountMod_v1 + 1]) - StepVert * 2;
                        float midpoint_a = (listx1mes1[CountMod_v1] + listx1mes1[CountMod_v1 + 1]) / 2;
                        int mod2 = 1;

                        GameObject tier = GameObject.CreatePrimitive(PrimitiveType.Cube);
                        tier.name = "Proceduralemf";
                        tier.transform.position = new Vector3(midpoint_a, v_start1_rebarVertt.y, v_start1_rebarVertt.z);
                        tier.transform.localScale = new Vector3(ArmNizUglIncT, output_mod / mod2, ArmNizUglIncT);
                        tier.transform.rotation = Quaternion.Euler(0, 0, 90);
                        tier.GetComponent<Renderer>().material = RebarMat;
                        result2.Add(tier);
                        CountMod_v1 += 2;
                    }

                }
                v_start1_rebarVertt = new Vector3(v_start1_rebarVertt.x, v_start1_rebarVertt.y, v_start1_rebarVertt.z + ArmNizhShagYT);
                v_start2_rebarVertt = new Vector3(v_start2_rebarVertt.x, v_start2_rebarVertt.y, v_start2_rebarVertt.z + ArmNizhShagYT);
            }
        }
        var combine_mesh = new CombineInstance[result2.Count];

        List<Color> inList = new List<Color>();
        inList.Add(new Color(0.3f, 0.3f, 0.9f));
        inList.Add(new Color(1, 0, 0));

        // Paints every cube bar's vertices red before the merge.
        for (int i = 0; i < result2.Count; i++)
        {
            MeshFilter meshFilter = result2[i].GetComponent<MeshFilter>();
            Matrix4x4 InvImageMatx = result2[i].transform.localToWorldMatrix;
            Color[] colors = new Color[meshFilter.mesh.vertices.Length];
            for (int v = 0; v < meshFilter.mesh.vertices.Length; v++)
            {
                if (result2[i].name == "temp_arm")
                {
                    colors[v] = new Color(Random.Range(0.3f, 0.4f), Random.Range(0.3f, 0.4f), Random.Range(0.3f, 0.4f));
                }
                if (result2[i].name == "Proceduralemf")
                {
                    colors[v] = inList[1];
                }
            }
            combine_mesh[i].mesh = meshFilter.mesh;
            combine_mesh[i].transform = meshFilter.transform.localToWorldMatrix;
            combine_mesh[i].mesh.colors = colors;
        }
        List<List<float>> listofguidDemetr = new List<List<float>>();
        List<float> demset = new List<float>();
        // Builds the [diameter, length] take-off from the temporary bars before they are
        // destroyed.
        for (int i = 0; i < result2.Count; i++)
        {
            try
            {
                int mod = 1;
                if (result2[i].GetComponent<MeshFilter>().sharedMesh.name.Length > 7 && result2[i].GetComponent<MeshFilter>().sharedMesh.name.Substring(0, 8) == "Cylinder")
                {
                    mod = 2;

                }
                if (result2[i].GetComponent<MeshFilter>().sharedMesh.name.Length > 3 && result2[i].GetComponent<MeshFilter>().sharedMesh.name.Substring(0, 4) == "Cube")
                {
                    mod = 1;
                }
                float d_x = result2[i].transform.localScale.x;
                float d_y = result2[i].transform.localScale.y;
                float d_z = result2[i].transform.localScale.z;

                List<float> levalguids = new List<float>();
                levalguids.Add(d_x);
                levalguids.Add(d_y * mod);

                listofguidDemetr.Add(levalguids);
                demset.Add(d_x);
            }
            catch
            {
            }
        }
        // Groups the bars by exact diameter for the name text.
        var set_d = demset.Distinct();
        var _query = set_d.ToList();
        List<float> _query3 = set_d.ToList();
        string d3 = "fghdfgh";

        foreach (var i in _query3)
        {
            List<float> listing = new List<float>();
            foreach (var j in listofguidDemetr)
            {
                if (i == j[0])
                {
                    listing.Add(j[1]);
                }
            }
            d3 = i.ToString() + " Сетка Wire_" + listing.Sum().ToString() + "m";
        }
        GameObject gObject = new GameObject(d3);
        gObject.AddComponent<MeshRenderer>().material = CombineMat;
        Renderer rendererr = gObject.GetComponent<Renderer>();
        MeshFilter filter = gObject.AddComponent(typeof(MeshFilter)) as MeshFilter;
        filter.mesh = new Mesh();
        IndexFormat indexFmt = IndexFormat.UInt32;
        filter.mesh.indexFormat = indexFmt;
        // Bakes every bar into one world-space mesh.
        gObject.GetComponent<MeshFilter>().mesh.CombineMeshes(combine_mesh);
        // Sets layer index 14 directly instead of looking it up by name.
        gObject.layer = 14;
        gObject.AddComponent<BoxCollider>();
        // With y at 0 and the object at the origin, the merged vertices stay where the bars were
        // traced.
        gObject.transform.position = new Vector3(gObject.transform.position.x, +0.00f, gObject.transform.position.z);
        // Keeps world placement when parenting. Moving the beam afterwards carries the cage with
        // it. A beam that was not found leaves the cage at the scene root.
        if (gameobjectBeam != null)
            gObject.transform.SetParent(gameobjectBeam.transform, true);

        foreach (GameObject trash in result2)
            UnityEngine.Object.Destroy(trash);
    }
    /// <summary>
    /// Reads the same inputs in the same way as BuildStandardCage and calls BuildCageCore with
    /// identical arguments.
    /// </summary>
    public void BuildDenseCage()
    {
        GameObject parent = GameObject.Find(name.GetComponent<TextMeshProUGUI>().text);

        var scaleBbxBeam = BoundBox.transform.position.x;
        var scaleBbyBeam = BoundBox.transform.position.y;
        var scaleBbzBeam = BoundBox.transform.position.z;

        var BbxBeam = BoundBox.transform.localScale.x;
        var BbyBeam = BoundBox.transform.localScale.y;
        var BbzBeam = BoundBox.transform.localScale.z;

        float StepDown = float.Parse(TopHeight.text) / 1000f;
        float StepUp = float.Parse(BottomHeight.text) / 1000f;
        float StepVert = float.Parse(Hbok.text) / 1000f;

        float ArmVerUglInc = float.Parse(ArmVerhDX.options[ArmVerhDX.value].text) / 1000f;

        float ArmVerhShagX = float.Parse(this.ArmVerhShagX.options[this.ArmVerhShagX.value].text) / 1000f;
        int qV = Convert.ToInt32(Math.Round(BbxBeam / ArmVerhShagX));

        float ArmVerUglIncT = float.Parse(ArmVerhDY.options[ArmVerhDY.value].text) / 1000f;

        float ArmVerhShagY = float.Parse(this.ArmVerhShagY.options[this.ArmVerhShagY.value].text) / 1000f;

        int qVV = Convert.ToInt32(Math.Round(BbzBeam / ArmVerhShagY));

        float ArmNizInc = float.Parse(BottomBarDiameterX.options[BottomBarDiameterX.value].text) / 1000f;

        float ArmNizhShagX = float.Parse(ArmNizShagX.options[ArmNizShagX.value].text) / 1000f;

        int qN = Convert.ToInt32(Math.Round(BbxBeam / ArmNizhShagX));

        float ArmNizUglIncT = float.Parse(BottomBarDiameterY.options[BottomBarDiameterY.value].text) / 1000f;

        float ArmNizhShagYT = float.Parse(ArmNizShagY.options[ArmNizShagY.value].text) / 1000f;

        int qTN = Convert.ToInt32(Math.Round(BbzBeam / ArmNizhShagYT));

        BuildCageCore(scaleBbxBeam, scaleBbyBeam, scaleBbzBeam, BbxBeam, BbyBeam, BbzBeam, StepDown, StepUp, StepVert, ArmVerUglInc, ArmVerhShagX, qV, ArmVerUglIncT, ArmVerhShagY, qVV, ArmNizInc, ArmNizhShagX, qN, ArmNizUglIncT, ArmNizhShagYT, qTN, ArmOptim, ArmToggle1, ArmToggle2, ArmToggle3, ArmToggle4, CombineMat, parent);
    }
    /// <summary>
    /// Reads the same inputs in the same way as BuildStandardCage and calls BuildCageCore with
    /// identical arguments.
    /// </summary>
    public void BuildSparseCage()
    {
        GameObject parent = GameObject.Find(name.GetComponent<TextMeshProUGUI>().text);

        var scaleBbxBeam = BoundBox.transform.position.x;
        var scaleBbyBeam = BoundBox.transform.position.y;
        var scaleBbzBeam = BoundBox.transform.position.z;

        var BbxBeam = BoundBox.transform.localScale.x;
        var BbyBeam = BoundBox.transform.localScale.y;
        var BbzBeam = BoundBox.transform.localScale.z;

        float StepDown = float.Parse(TopHeight.text) / 1000f;
        float StepUp = float.Parse(BottomHeight.text) / 1000f;
        float StepVert = float.Parse(Hbok.text) / 1000f;

        float ArmVerUglInc = float.Parse(ArmVerhDX.options[ArmVerhDX.value].text) / 1000f;

        float ArmVerhShagX = float.Parse(this.ArmVerhShagX.options[this.ArmVerhShagX.value].text) / 1000f;
        int qV = Convert.ToInt32(Math.Round(BbxBeam / ArmVerhShagX));

        float ArmVerUglIncT = float.Parse(ArmVerhDY.options[ArmVerhDY.value].text) / 1000f;

        float ArmVerhShagY = float.Parse(this.ArmVerhShagY.options[this.ArmVerhShagY.value].text) / 1000f;

        int qVV = Convert.ToInt32(Math.Round(BbzBeam / ArmVerhShagY));

        float ArmNizInc = float.Parse(BottomBarDiameterX.options[BottomBarDiameterX.value].text) / 1000f;

        float ArmNizhShagX = float.Parse(ArmNizShagX.options[ArmNizShagX.value].text) / 1000f;

        int qN = Convert.ToInt32(Math.Round(BbxBeam / ArmNizhShagX));

        float ArmNizUglIncT = float.Parse(BottomBarDiameterY.options[BottomBarDiameterY.value].text) / 1000f;

        float ArmNizhShagYT = float.Parse(ArmNizShagY.options[ArmNizShagY.value].text) / 1000f;

        int qTN = Convert.ToInt32(Math.Round(BbzBeam / ArmNizhShagYT));

        BuildCageCore(scaleBbxBeam, scaleBbyBeam, scaleBbzBeam, BbxBeam, BbyBeam, BbzBeam, StepDown, StepUp, StepVert, ArmVerUglInc, ArmVerhShagX, qV, ArmVerUglIncT, ArmVerhShagY, qVV, ArmNizInc, ArmNizhShagX, qN, ArmNizUglIncT, ArmNizhShagYT, qTN, ArmOptim, ArmToggle1, ArmToggle2, ArmToggle3, ArmToggle4, CombineMat, parent);
    }
    /// <summary>
    /// Builds the same "temp_arm" cylinder as CreateArmCylinder from the same arguments.
    /// </summary>
    private GameObject CreateArmCylinderAlt(float radius, float height, int sides, Vector3 position, Quaternion rotation)
    {
        GameObject temp = PrimitiveFactory.dsg(ProceduralPrimitiveType.Cylinder);

        temp.name = "temp_arm";
        temp.GetComponent<Cylinder>().radius = radius;
        temp.GetComponent<Cylinder>().height = height;
        temp.GetComponent<Cylinder>().sides = sides;
        temp.GetComponent<Cylinder>().transform.position = position;
        temp.GetComponent<Cylinder>().transform.rotation = rotation;

        return temp;
    }
}
