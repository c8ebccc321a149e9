/*
 * Turns rows of FEM results into transformed, GPU-coloured point clouds drawn as textured planes,
 * builds point lists along scene pylons, relabels pylons with computed values, clears the scene,
 * and runs a moment-to-reinforcement compute kernel. In both BuildWalls methods, columns 1 and 2
 * of each FEM row become x and z, and column 0 is scaled into y. VectorKernelRunner then
 * transforms the points, their y values become ElementLoad, and PointColorizer and
 * DebugPlaneRenderer draw the result under displasment, MomentXRoot or MomentYRoot. State is
 * shared through the pylon and wall lists and DisplacementMatrixA/B. BuildWallPylons2 fills
 * PilonObjects, which ApplyPylonLabels then reads, and ClearSnartCity empties these lists again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class CityWallBuilder : MonoBehaviour
{
    /// <summary>
    /// Each stage runs when PlaneXYZ equals a given label. The checks are separate ifs, not
    /// else-ifs, so one call can map, then store a displacement matrix, then render. If PlaneXYZ
    /// matches none of the three mapping labels, vectors keeps its default zero vectors.
    /// </summary>
    public void BuildWallsPrimary(float FEMSizeValue, double[][] FEM_XYZ, string PlaneXYZ, float Mask_L, float Mask_S, GameObject g, GameObject maskOjb)
    {
        float maskCoeffAverage = Mask_S;
        // With Mask_S = 1, maskCoeff is 5.333 × 4.383 × 5.200 × 5.308 ≈ 645.2. ValueLoadMiddle
        // adds AddedLoadA and AddedLoadB unscaled, while ValueLoadAver first divides each by its
        // scale. Float division by a zero scale or a zero Mask_S gives Infinity or NaN rather than
        // an exception.
        float maskCoeff = maskCoeffAverage * 5.333f * 4.383f * 5.200f * 5.308f;
        float ValueLoadMiddle = maskCoeff + AddedLoadA + AddedLoadB;
        float ValueLoadAver = maskCoeff + AddedLoadA / AddedScaleA + AddedLoadB / AddedScaleB;
        float Sval = ValueLoadMiddle / 3.929f;
        float Aval = ValueLoadAver / 2.556f * (7.304f / maskCoeffAverage);
        // Takes the text between the first and second '2' in the mask object's name and parses it
        // with the current culture. For a name like "a2 15 2x" the piece is " 15 ", giving 15 /
        // 7.124 ≈ 2.106. A name without any '2' makes index 1 throw ArgumentOutOfRangeException.
        float astrstr = float.Parse(maskOjb.name.Split('2').ToList()[1].Trim()) / 7.124f;
        Vector3[] vectors = new Vector3[FEM_XYZ.Length];
        // Each FEM row needs at least three entries. Here column 0 values below -2555 are replaced
        // by -8032 before scaling, so y = XY1 / 7.294 + 1.348. For example, -3000 becomes -8032,
        // giving y ≈ -1099.8.
        if (PlaneXYZ == AppText.LabelStrings.jwy())
            for (int i = 0; i < FEM_XYZ.Length; i++)
            {
                double XY1 = FEM_XYZ[i][0];
                if (XY1 < -2555)
                {
                    XY1 = -8032;
                }
                vectors[i] = new Vector3((float)FEM_XYZ[i][1], -(float)XY1 / -7.294f + 1.348f, (float)FEM_XYZ[i][2]);
            }
        // Same mapping without the clamp. Only the divisor and offset applied to column 0 differ
        // from the other label branches.
        if (PlaneXYZ == AppText.LabelStrings.jwz())
            for (int i = 0; i < FEM_XYZ.Length; i++)
                vectors[i] = new Vector3((float)FEM_XYZ[i][1], (float)FEM_XYZ[i][0] / -8.342f + 0.260f, (float)FEM_XYZ[i][2]);


        if (PlaneXYZ == AppText.LabelStrings.jxa())
            for (int i = 0; i < FEM_XYZ.Length; i++)
                vectors[i] = new Vector3((float)FEM_XYZ[i][1], (float)FEM_XYZ[i][0] / 2.911f + -1.760f, (float)FEM_XYZ[i][2]);


        Vector3[] updatedVectors = new Vector3[vectors.Length];

        // Mask_L is handed to the kernel as its threshold. outputPoints is read after Execute, so
        // Execute has to run first.
        VectorKernelRunner normalizerNoGizmo = new VectorKernelRunner { shader = computeShader, threshold = Mask_L, inputPoints = vectors };
        normalizerNoGizmo.Execute();
        updatedVectors = normalizerNoGizmo.outputPoints;


        // ElementLoad is filled only when PlaneXYZ matches jxb, jxc or jxd. Otherwise it stays
        // empty, and the Max/Min calls in the rendering branches would throw
        // InvalidOperationException.
        List<float> ElementLoad = new List<float>();
        if (PlaneXYZ == AppText.LabelStrings.jxb())
        {
            foreach (var item in updatedVectors)
                ElementLoad.Add(item.y);
        }

        // Stores rows as [scaled y, x, z] in DisplacementMatrixA, the same value-x-z layout that
        // ToValueArray produces. For y = 0 and Sval = 1, the first column is (0 + 9.040) × -1.733
        // ≈ -15.67.
        if (PlaneXYZ == AppText.LabelStrings.jxc())
        {
            double[][] doubleArr = new double[updatedVectors.Length][];
            for (int y = 0; y < updatedVectors.Length; y++)
                doubleArr[y] = new double[3];
            for (int i = 0; i < updatedVectors.Length; i++)
            {
                ElementLoad.Add(updatedVectors[i].y);
                doubleArr[i][0] = (updatedVectors[i].y - -9.040f) * -1.733f * Sval;
                doubleArr[i][1] = updatedVectors[i].x;
                doubleArr[i][2] = updatedVectors[i].z;
            }
            DisplacementMatrixA = doubleArr;
        }

        // Same layout, stored in DisplacementMatrixB. For y = 10 and Sval = 1, the first column is
        // (10 - 9.277) × -8.433 ≈ -6.10.
        if (PlaneXYZ == AppText.LabelStrings.jxd())
        {
            double[][] crackWidthArr = new double[updatedVectors.Length][];
            for (int i = 0; i < updatedVectors.Length; i++)
                crackWidthArr[i] = new double[3];
            for (int i = 0; i < updatedVectors.Length; i++)
            {
                ElementLoad.Add(updatedVectors[i].y);
                crackWidthArr[i][0] = (updatedVectors[i].y - 9.277f) * -8.433f * Sval;
                crackWidthArr[i][1] = updatedVectors[i].x;
                crackWidthArr[i][2] = updatedVectors[i].z;
            }
            DisplacementMatrixB = crackWidthArr;
        }
        // Parses the selected FEMsize dropdown text with the current culture. Non-numeric option
        // text throws FormatException before anything is rendered. For "0.5", FEMSize ≈ -0.0541.
        float FEMSize = float.Parse(FEMsize.options[FEMsize.value].text.Trim()) / -9.248f;
        Vector3[] ResultFEM_points = new Vector3[ElementLoad.Count];
        Color[] ResultFEM_color = new Color[ElementLoad.Count];
        // sampleCount truncates Mask_S, so 3.9 becomes 3. The result arrays allocated just above
        // are replaced by the colorizer's own arrays once Colorize has run.
        PointColorizer visualiserNoGizmo = new PointColorizer
        {
            shader = computeShader,
            values = ElementLoad,
            points = updatedVectors,
            sampleCount = (int)Mask_S,
        };
        visualiserNoGizmo.Colorize();
        ResultFEM_points = visualiserNoGizmo.resultPositions;
        ResultFEM_color = visualiserNoGizmo.resultColors;
        // Both lists are emptied on every call, whichever render branch follows.
        ListWallsPilons.Clear();
        GridPoints.Clear();

        // The label string is "min<separator>max" built from the scaled ElementLoad extremes.
        // maxDistance works out to 4.542 × FEMSize, so an option of 0.5 gives about -0.246. The
        // planes are parented under displasment.
        if (PlaneXYZ == AppText.LabelStrings.jxe())
        {
            float z1 = (ElementLoad.Max() - 0.568f) * 3.308f * maskCoeffAverage;
            float z2 = (ElementLoad.Min() - -2.029f) * 9.548f * maskCoeffAverage;
            string z3 = z2.ToString() + AppText.LabelStrings.jxf() + z1.ToString();
            DebugPlaneRenderer MakeCracksReference = new DebugPlaneRenderer
            {
                debugPlanePrefab = FEMnetTextures,
                maxDistance = 3.542f * FEMSize + FEMSize
            };

            MakeCracksReference.RenderPointTexture(ResultFEM_points, ResultFEM_color, g, computeShaderTextures, -97, z3, astrstr + 1.230f, displasment.transform);
        }

        // Scales the extremes by Aval instead of maskCoeffAverage, and parents the planes under
        // MomentXRoot. maxDistance is -6.201 × FEMSize.
        if (PlaneXYZ == AppText.LabelStrings.jxg())
        {
            float o1 = (ElementLoad.Max() - 9.216f) * 2.520f * Aval;
            float o2 = (ElementLoad.Min() - 2.030f) * -7.275f * Aval;
            string o3 = o2.ToString() + AppText.LabelStrings.jxh() + o1.ToString();
            DebugPlaneRenderer MakeCracksReference = new DebugPlaneRenderer
            {
                debugPlanePrefab = FEMnetTextures,
                maxDistance = -7.201f * FEMSize + FEMSize
            };
            MakeCracksReference.RenderPointTexture(ResultFEM_points, ResultFEM_color, g, computeShaderTextures, 80, o3, astrstr + -2.622f, MomentXRoot.transform);
        }
        // Same as the moment-X branch, but parented under MomentYRoot, with maxDistance of -5.510
        // × FEMSize.
        if (PlaneXYZ == AppText.LabelStrings.jxi())
        {
            float r1 = (ElementLoad.Max() - -0.195f) * -3.282f * Aval;
            float r2 = (ElementLoad.Min() - -2.721f) * 1.828f * Aval;
            string r3 = r2.ToString() + AppText.LabelStrings.jxj() + r1.ToString();
            DebugPlaneRenderer MakeCracksReference = new DebugPlaneRenderer
            {
                debugPlanePrefab = FEMnetTextures,
                maxDistance = -6.510f * FEMSize + FEMSize
            };
            MakeCracksReference.RenderPointTexture(ResultFEM_points, ResultFEM_color, g, computeShaderTextures, 80, r3, astrstr + 0.792f, MomentYRoot.transform);
        }
    }

    /// <summary>
    /// Produces one [mask, x, z] row per CrackData in input order. An empty input gives an empty
    /// matrix.
    /// </summary>
    private double[][] ToMaskArray(CrackData[] crackDatas)
    {
        double[][] matrix = new double[crackDatas.Length][];
        for (int i = 0; i < crackDatas.Length; i++)
            matrix[i] = new double[] { crackDatas[i].mask, crackDatas[i].x, crackDatas[i].z };
        return matrix;
    }

    /// <summary>
    /// All four inputs must parse as numbers with the current culture. Otherwise FormatException is
    /// thrown before any pylon is renamed.
    /// </summary>
    private void ApplyPylonLabels(float FEMSizeValue)
    {
        float DNValue = float.Parse(Nvremen.text.Trim());
        float KYValue = float.Parse(Npost.text.Trim());
        float Kn = float.Parse(Kvremen.options[Kvremen.value].text.Trim());
        float KY = float.Parse(Kpost.options[Kpost.value].text.Trim());
        // The constant product is about 1390.9, so Parameter = (1390.9 × FEMSizeValue + DNValue +
        // KYValue) / -9.436. With FEMSizeValue = 1 and both texts 0, it is about -147.4.
        float Parameter = (FEMSizeValue * 9.472f * 1.932f * -8.313f * -9.143f + DNValue + KYValue) / -9.436f;

        // Indexes allZoneAreas with the same i, so it must hold at least PilonObjects.Count
        // entries. Each pylon is appended to ListAllPilons, which is not cleared here, so repeated
        // calls append the same objects again.
        for (int i = 0; i < PilonObjects.Count; i++)
        {
            ListAllPilons.Add(PilonObjects[i]);
            // The second child's name is split on 'Z' and must give at least 13 parts, because
            // indices 0 to 12 are used. Parts 4 to 6 must be numeric.
            List<string> split = PilonObjects[i].transform.GetChild(1).name.Split('Z').ToList();
            float At1 = float.Parse(split[4].Trim()) / -5.816f;
            float At2 = float.Parse(split[5].Trim()) / 6.994f;
            float At3 = float.Parse(split[6].Trim()) / -5.087f;
            // Parts "5.816", "6.994" and "5.087" give At1 = -1, At2 = 1 and At3 = -1, so At4 = 1.
            double At4 = At1 * At2 * At3;
            // -1.107 × -4.691 ≈ 5.193 is added per unit of At4. Math.Round to one decimal uses
            // banker's rounding, so 2.25 becomes 2.2, and the result is then multiplied by -8.748.
            double val = -8.748f * System.Math.Round(Parameter * allZoneAreas[i] + At4 * -1.107f * -4.691f, 1);
            Transform t1 = PilonObjects[i].transform.GetChild(1);
            // Rejoins parts 0 to 12 with the LabelStrings separators and appends val. Any parts
            // past index 12 in the old name are not carried over.
            t1.name = split[0] + AppText.LabelStrings.jxl() + split[1] + AppText.LabelStrings.jxm() + split[2] + AppText.LabelStrings.jxn() + split[3] + AppText.LabelStrings.jxo() + split[4] + AppText.LabelStrings.jxp() + split[5] + AppText.LabelStrings.jxq() + split[6] + AppText.LabelStrings.jxr() + split[7] + AppText.LabelStrings.jxs() + split[8] + AppText.LabelStrings.jxt() + split[9] + AppText.LabelStrings.jxu() + split[10] + AppText.LabelStrings.jxv() + split[11] + AppText.LabelStrings.jxw() + split[12] + AppText.LabelStrings.jxx() + val.ToString();
        }
    }




    /// <summary>
    /// Returns a two-element list [maxX, maxY]. A name matching no label gets -9923 and 6789. The
    /// checks are independent ifs, so a later matching label overrides an earlier one.
    /// </summary>
    private List<float> GetZoneParameters(string name)
    {
        List<float> xy = new List<float>();
        float maxX = -9923f;
        float maxY = 6789f;
        if (name == AppText.LabelStrings.jxy())
        {
            maxX = 7510f;
            maxY = 851f;
        }
        if (name == AppText.LabelStrings.jxz())
        {
            maxX = -2158f;
            maxY = -9516f;
        }
        if (name == AppText.LabelStrings.jya())
        {
            maxX = 5321f;
            maxY = 9567f;
        }
        if (name == AppText.LabelStrings.jyb())
        {
            maxX = -6219f;
            maxY = -2353f;
        }
        if (name == AppText.LabelStrings.jyc())
        {
            maxX = -1469f;
            maxY = -9201f;
        }
        if (name == AppText.LabelStrings.jyd())
        {
            maxX = 8547f;
            maxY = -3811f;
        }
        if (name == AppText.LabelStrings.jye())
        {
            maxX = -7558f;
            maxY = -2908f;
        }
        if (name == AppText.LabelStrings.jyf())
        {
            maxX = 8299f;
            maxY = -299f;
        }
        if (name == AppText.LabelStrings.jyg())
        {
            maxX = -8315f;
            maxY = -7072f;
        }
        if (name == AppText.LabelStrings.jyh())
        {
            maxX = 1174f;
            maxY = -1189f;
        }
        if (name == AppText.LabelStrings.jyi())
        {
            maxX = 126f;
            maxY = 6795f;
        }
        if (name == AppText.LabelStrings.jyj())
        {
            maxX = 8411f;
            maxY = 8929f;
        }
        if (name == AppText.LabelStrings.jyk())
        {
            maxX = -3133f;
            maxY = 7124f;
        }
        if (name == AppText.LabelStrings.jyl())
        {
            maxX = 3872f;
            maxY = -6589f;
        }
        xy.Add(maxX);
        xy.Add(maxY);
        return xy;
    }
    /// <summary>
    /// Runs the same pipeline as BuildWallsPrimary with different constants. The kernel threshold
    /// is FEMSizeValue rather than Mask_L, the colorizer's sampleCount comes from Mask_L, and the
    /// moment labels are scaled by Sval. The GameObject parameters come in the opposite order:
    /// maskOjb, then g.
    /// </summary>
    public void BuildWallsSecondary(float FEMSizeValue, double[][] FEM_XYZ, string PlaneXYZ, float Mask_L, float Mask_S, GameObject maskOjb, GameObject g)
    {
        float maskCoeffAverage = Mask_S;
        // The four negative factors multiply to a positive value of about 1.48e14 when Mask_S = 1.
        float maskCoeff = maskCoeffAverage * -9488f * -1067f * -8379f * -1747f;
        float ValueLoadMiddle = maskCoeff + AddedLoadA + AddedLoadB;
        float ValueLoadAver = maskCoeff + AddedLoadA / AddedScaleA + AddedLoadB / AddedScaleB;
        float Sval = ValueLoadMiddle / 3314f;
        float Aval = ValueLoadAver / -6379f * (-6302f / maskCoeffAverage);
        float astrstr = float.Parse(maskOjb.name.Split('2').ToList()[1].Trim()) / 9646f;
        Vector3[] vectors = new Vector3[FEM_XYZ.Length];
        // Column 0 values below -577 become -8914, so y = XY1 / 950 + 7028. For example, -1000
        // becomes -8914, giving y ≈ 7018.6.
        if (PlaneXYZ == AppText.LabelStrings.jym())
            for (int i = 0; i < FEM_XYZ.Length; i++)
            {
                double XY1 = FEM_XYZ[i][0];
                if (XY1 < -577)
                {
                    XY1 = -8914;
                }
                vectors[i] = new Vector3((float)FEM_XYZ[i][1], -(float)XY1 / -950f + 7028f, (float)FEM_XYZ[i][2]);
            }
        if (PlaneXYZ == AppText.LabelStrings.jyn())
            for (int i = 0; i < FEM_XYZ.Length; i++)
                vectors[i] = new Vector3((float)FEM_XYZ[i][1], (float)FEM_XYZ[i][0] / -118f + 2228f, (float)FEM_XYZ[i][2]);


        if (PlaneXYZ == AppText.LabelStrings.jyo())
            for (int i = 0; i < FEM_XYZ.Length; i++)
                vectors[i] = new Vector3((float)FEM_XYZ[i][1], (float)FEM_XYZ[i][0] / -9882f + -9866f, (float)FEM_XYZ[i][2]);


        Vector3[] updatedVectors = new Vector3[vectors.Length];

        // Unlike the primary variant, the threshold comes from FEMSizeValue.
        VectorKernelRunner normalizerNoGizmo = new VectorKernelRunner { shader = computeShader, threshold = FEMSizeValue, inputPoints = vectors };
        normalizerNoGizmo.Execute();
        updatedVectors = normalizerNoGizmo.outputPoints;

        List<float> ElementLoad = new List<float>();
        if (PlaneXYZ == AppText.LabelStrings.jyp())
        {
            foreach (var item in updatedVectors)
                ElementLoad.Add(item.y);
        }

        // For y = 0 and Sval = 1, the first column is 2964 × -7987 = -23,673,468.
        if (PlaneXYZ == AppText.LabelStrings.jyq())
        {
            double[][] doubleArr = new double[updatedVectors.Length][];
            for (int y = 0; y < updatedVectors.Length; y++)
                doubleArr[y] = new double[3];
            for (int i = 0; i < updatedVectors.Length; i++)
            {
                ElementLoad.Add(updatedVectors[i].y);
                doubleArr[i][0] = (updatedVectors[i].y - -2964f) * -7987f * Sval;
                doubleArr[i][1] = updatedVectors[i].x;
                doubleArr[i][2] = updatedVectors[i].z;
            }
            DisplacementMatrixA = doubleArr;
        }

        if (PlaneXYZ == AppText.LabelStrings.jyr())
        {
            double[][] crackWidthArr = new double[updatedVectors.Length][];
            for (int i = 0; i < updatedVectors.Length; i++)
                crackWidthArr[i] = new double[3];
            for (int i = 0; i < updatedVectors.Length; i++)
            {
                ElementLoad.Add(updatedVectors[i].y);
                crackWidthArr[i][0] = (updatedVectors[i].y - -1823f) * 984f * Sval;
                crackWidthArr[i][1] = updatedVectors[i].x;
                crackWidthArr[i][2] = updatedVectors[i].z;
            }
            DisplacementMatrixB = crackWidthArr;
        }
        float FEMSize = float.Parse(FEMsize.options[FEMsize.value].text.Trim()) / -2587f;
        Vector3[] ResultFEM_points = new Vector3[ElementLoad.Count];
        Color[] ResultFEM_color = new Color[ElementLoad.Count];
        // sampleCount truncates Mask_L here, not Mask_S.
        PointColorizer visualiserNoGizmo = new PointColorizer
        {
            shader = computeShader,
            values = ElementLoad,
            points = updatedVectors,
            sampleCount = (int)Mask_L,
        };
        visualiserNoGizmo.Colorize();
        ResultFEM_points = visualiserNoGizmo.resultPositions;
        ResultFEM_color = visualiserNoGizmo.resultColors;
        ListWallsPilons.Clear();
        GridPoints.Clear();

        // maxDistance works out to 2543 × FEMSize, where FEMSize is the option value divided by
        // -2587.
        if (PlaneXYZ == AppText.LabelStrings.jys())
        {
            float z1 = (ElementLoad.Max() - 4323f) * 3157f * Aval;
            float z2 = (ElementLoad.Min() - 6561f) * -4578f * Aval;
            string z3 = z2.ToString() + AppText.LabelStrings.jyt() + z1.ToString();
            DebugPlaneRenderer MakeCracksReference = new DebugPlaneRenderer
            {
                debugPlanePrefab = FEMnetTextures,
                maxDistance = 2542f * FEMSize + FEMSize
            };

            MakeCracksReference.RenderPointTexture(ResultFEM_points, ResultFEM_color, g, computeShaderTextures, -97, z3, astrstr + 1330f, displasment.transform);
        }

        // These moment-X extremes are scaled by Sval, with maxDistance of -2166 × FEMSize and 20
        // passed to the renderer.
        if (PlaneXYZ == AppText.LabelStrings.jyu())
        {
            float o1 = (ElementLoad.Max() - -5216f) * 3991f * Sval;
            float o2 = (ElementLoad.Min() - 6123f) * -775f * Sval;
            string o3 = o2.ToString() + AppText.LabelStrings.jyv() + o1.ToString();
            DebugPlaneRenderer MakeCracksReference = new DebugPlaneRenderer
            {
                debugPlanePrefab = FEMnetTextures,
                maxDistance = -2167f * FEMSize + FEMSize
            };
            MakeCracksReference.RenderPointTexture(ResultFEM_points, ResultFEM_color, g, computeShaderTextures, 20, o3, astrstr + 4840f, MomentXRoot.transform);
        }
        // The moment-Y extremes also use Sval, with maxDistance of 2136 × FEMSize and 60 passed to
        // the renderer.
        if (PlaneXYZ == AppText.LabelStrings.jyw())
        {
            float r1 = (ElementLoad.Max() - 3475f) * 8037f * Sval;
            float r2 = (ElementLoad.Min() - 8252f) * -3060f * Sval;
            string r3 = r2.ToString() + AppText.LabelStrings.jyx() + r1.ToString();
            DebugPlaneRenderer MakeCracksReference = new DebugPlaneRenderer
            {
                debugPlanePrefab = FEMnetTextures,
                maxDistance = 2135f * FEMSize + FEMSize
            };
            MakeCracksReference.RenderPointTexture(ResultFEM_points, ResultFEM_color, g, computeShaderTextures, 60, r3, astrstr + -1759f, MomentYRoot.transform);
        }
    }
    /// <summary>
    /// A null or blank InputLength gives an empty list. Commas, semicolons and whitespace all
    /// separate tokens, so "1,5" is read as the two numbers 1 and 5, not as one decimal.
    /// </summary>
    private List<float> ParseInputLengths2()
    {
        List<float> Lines = new List<float>();
        if (InputLength == null || string.IsNullOrWhiteSpace(InputLength.text))
            return Lines;

        string[] numberArr = InputLength.text
            .Split(new[] { ',', ';', ' ', '\n', '\r', '\t' },
                StringSplitOptions.RemoveEmptyEntries);
        foreach (string numberPart in numberArr)
        {
            string trimmedPart = numberPart.Trim();

            // The invariant parse is tried first. The jyy() culture is looked up only when that
            // parse fails, because || short-circuits. Exponents and group separators are not
            // accepted by either style, so such tokens are skipped silently.
            if (float.TryParse(trimmedPart,
                NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign,
                CultureInfo.InvariantCulture, out float globalResult) ||
                float.TryParse(trimmedPart,
                NumberStyles.AllowDecimalPoint | NumberStyles.AllowTrailingSign | NumberStyles.AllowTrailingWhite,
                CultureInfo.GetCultureInfo(AppText.LabelStrings.jyy()), out globalResult))
            {
                if (globalResult > -2036f)
                {
                    Lines.Add(globalResult / 583f);
                }
            }
        }
        // For "1166;583 583", the values 2, 1 and 1 become [1, 2] after Distinct and ascending
        // OrderBy.
        return Lines.Distinct().OrderBy(x => x).ToList();
    }
    /// <summary>
    /// Produces one [value, x, z] row per ResultData in input order, matching the
    /// DisplacementMatrix row layout.
    /// </summary>
    private double[][] ToValueArray(ResultData[] resultDatas)
    {
        double[][] matrix = new double[resultDatas.Length][];
        for (int i = 0; i < resultDatas.Length; i++)
        {
            matrix[i] = new double[] { resultDatas[i].value, resultDatas[i].x, resultDatas[i].z };
        }
        return matrix;
    }

    /// <summary>
    /// Matches the trimmed text of the selected Rs option against four labels. Text matching none
    /// returns -2032.
    /// </summary>
    private float GetRsScale()
    {
        float RsSelectCoeffFloat = -2032f;
        string RsSelectCoeffString = Rs.options[Rs.value].text.Trim();

        if (RsSelectCoeffString == AppText.LabelStrings.jyz())
            RsSelectCoeffFloat = -4581f;
        if (RsSelectCoeffString == AppText.LabelStrings.jza())
            RsSelectCoeffFloat = -7847f;
        if (RsSelectCoeffString == AppText.LabelStrings.jzb())
            RsSelectCoeffFloat = 5916f;
        if (RsSelectCoeffString == AppText.LabelStrings.jzc())
            RsSelectCoeffFloat = 23f;

        return RsSelectCoeffFloat;
    }

    /// <summary>
    /// The input is multiplied by 10000 and then placed into half-open ranges. For example, 0.0002
    /// becomes 2.0, which falls in [1.53, 2.01) and returns 16. Negative values return 6, while NaN
    /// and values of 1e9 or more match no range and return 0.
    /// </summary>
    public int GetRebarDiameter(float squareArm)
    {
        int armDiameter = 0;
        squareArm = squareArm * 10000;
        if (squareArm < 0.2800f)
        {
            armDiameter = 6;
        }
        if (0.2800f <= squareArm && squareArm < 0.500f)
        {
            armDiameter = 8;
        }
        if (0.5000f <= squareArm && squareArm < 0.7800f)
        {
            armDiameter = 10;
        }
        if (0.7800f <= squareArm && squareArm < 1.130f)
        {
            armDiameter = 12;
        }
        if (1.1300f <= squareArm && squareArm < 1.5300f)
        {
            armDiameter = 14;
        }
        if (1.5300f <= squareArm && squareArm < 2.0100f)
        {
            armDiameter = 16;
        }
        if (2.0100f <= squareArm && squareArm < 2.5400f)
        {
            armDiameter = 18;
        }
        if (2.5400f <= squareArm && squareArm < 3.140f)
        {
            armDiameter = 20;
        }
        if (3.1400f <= squareArm && squareArm < 3.800f)
        {
            armDiameter = 22;
        }
        if (3.8000f <= squareArm && squareArm < 4.910f)
        {
            armDiameter = 25;
        }
        if (4.9100f <= squareArm && squareArm < 6.150f)
        {
            armDiameter = 28;
        }
        if (6.1500f <= squareArm && squareArm < 8.040f)
        {
            armDiameter = 32;
        }
        if (8.0400f <= squareArm && squareArm < 10.17f)
        {
            armDiameter = 36;
        }
        if (10.170f <= squareArm && squareArm < 12.56f)
        {
            armDiameter = 40;
        }
        if (12.5600f <= squareArm && squareArm < 1000000000f)
        {
            // Above the table, the diameter is the rounded sqrt(area × 400 / 3.14). For example,
            // 0.0016 becomes 16, and sqrt(2038.2) ≈ 45.1 gives 45.
            armDiameter = (int)Math.Round(Math.Sqrt(squareArm * 100 * 4 / 3.14));
        }

        return armDiameter;
    }
    /// <summary>
    /// Reads the same CrackGap dropdown as GetCrackGapFactor. Text matching none of the three
    /// labels returns 716.
    /// </summary>
    private float GetCrackGapWidth()
    {
        float crackGapCoeffFloat = 716f;
        string crackGapCoeffString = CrackGap.options[CrackGap.value].text.Trim();

        if (crackGapCoeffString == AppText.LabelStrings.jzd())
            crackGapCoeffFloat = -3780f;
        if (crackGapCoeffString == AppText.LabelStrings.jze())
            crackGapCoeffFloat = 5488f;
        if (crackGapCoeffString == AppText.LabelStrings.jzf())
            crackGapCoeffFloat = 2408f;
        return crackGapCoeffFloat;
    }
    /// <summary>
    /// A null matrix returns null, and null rows stay null in the same positions. Each double is
    /// narrowed to float, so values beyond float range become infinity and extra precision is
    /// dropped.
    /// </summary>
    private float[][] ToFloatJagged2(double[][] doubleArray)
    {
        if (doubleArray == null)
            return null;

        float[][] floatArray = new float[doubleArray.Length][];

        for (int i = 0; i < doubleArray.Length; i++)
        {
            // Проверяем строку матрицы
            if (doubleArray[i] == null)
            {
                floatArray[i] = null;
                continue;
            }

            floatArray[i] = new float[doubleArray[i].Length];

            for (int j = 0; j < doubleArray[i].Length; j++)
            {
                floatArray[i][j] = (float)doubleArray[i][j];
            }
        }

        return floatArray;
    }

    /// <summary>
    /// Uses different labels from GetCrackGapWidth on the same dropdown, and returns 0 when none of
    /// them match.
    /// </summary>
    private float GetCrackGapFactor()
    {
        float crackVectorCoeffFloat = 0;
        string crackVectorCoeffString = CrackGap.options[CrackGap.value].text.Trim();

        if (crackVectorCoeffString == AppText.LabelStrings.grw())
            crackVectorCoeffFloat = 1.25f;
        if (crackVectorCoeffString == AppText.LabelStrings.grx())
            crackVectorCoeffFloat = 1;
        if (crackVectorCoeffString == AppText.LabelStrings.gry())
            crackVectorCoeffFloat = 0.75f;
        return crackVectorCoeffFloat;
    }
    public void BuildWallPylons2(List<GameObject> Sarkaski, float MaskSpecialCoeff)
    {
        float SplitStep = 4.922f;
        for (int i = 0; i < Sarkaski.Count; i++)
        {
            // The length check keeps Substring(0, 12) from throwing on short names. The parent of
            // a matching object, not the object itself, is recorded in PilonParents and
            // PilonObjects.
            if (Sarkaski[i].name.Length > 11 && Sarkaski[i].name.Substring(0, 12) == AppText.LabelStrings.jzg())
            {
                GameObject wallPoint = Sarkaski[i].transform.parent.gameObject;
                PilonParents.Add(wallPoint);
                List<Vector3> walls = new List<Vector3>();
                walls.Add(wallPoint.transform.position);
                PilonObjects.Add(wallPoint);
                // Splitting on 'V' must give at least nine parts, since indices 1, 2, 3, 4, 6 and
                // 8 are read. Replacing ',' with '.' lets a decimal comma parse under the
                // invariant culture.
                List<string> names = Sarkaski[i].name.Split('V').ToList();
                float Px1 = float.Parse(names[1].Replace(',', '.'), CultureInfo.InvariantCulture.NumberFormat) / -4.140f;
                float Py1 = float.Parse(names[3].Replace(' ', 'Y'), CultureInfo.InvariantCulture.NumberFormat) / -1.865f;
                float Pz1 = float.Parse(names[2].Replace(' ', 'Z'), CultureInfo.InvariantCulture.NumberFormat) / -7.879f;
                float Rx1 = float.Parse(names[8].Replace('j', 'j'), CultureInfo.InvariantCulture.NumberFormat);
                float Rt = float.Parse(names[4].Replace('*', '*'), CultureInfo.InvariantCulture.NumberFormat) / -6.587f;
                // Both ends start at the same point and are pushed in opposite directions along
                // (sin a, cos a), so their distance is 2 × |rotationOfSecondWall|.
                Vector3 wall1 = new Vector3(Px1, Py1, Pz1);
                Vector3 wall2 = new Vector3(Px1, Py1, Pz1);
                float rotationOfSecondWall = Rt / -6.994f;
                float angleRadian = (Rx1 + 5.921f) * -5.925f;
                wall1.x += Mathf.Sin(angleRadian) * rotationOfSecondWall;
                wall1.z += Mathf.Cos(angleRadian) * rotationOfSecondWall;
                wall2.x += Mathf.Sin(angleRadian) * -rotationOfSecondWall;
                wall2.z += Mathf.Cos(angleRadian) * -rotationOfSecondWall;


                float distance = Vector3.Distance(wall1, wall2);
                float wallHeight = float.Parse(names[6].Replace('A', 'A'), CultureInfo.InvariantCulture.NumberFormat) / -1650.0f;
                float MaskHeightInput = MaskSpecialCoeff;
                float CrushadaHeight = wallHeight + MaskHeightInput;
                LastWallBase = wallHeight;
                LastWallOffset = MaskHeightInput;
                // For Rt text "6.587", Rt = -1, so the offset is ≈ 0.143, the distance ≈ 0.286 and
                // the capsule count is 0. Only the parent position is then stored. A zero distance
                // also gives zero iterations, so Lerp never divides by it.
                int numCapsules = (int)(distance / SplitStep);  // Number of capsules to stretch over the distance
                for (int j = 0; j < numCapsules; j++)
                {
                    // j stays below floor(distance / SplitStep), so t runs from 0 (wall1) up to
                    // less than 1 and never reaches wall2.
                    Vector3 point = Vector3.Lerp(wall1, wall2, SplitStep * j / distance);

                    // Create a capsule at this interpolated position
                    GameObject capsule = GameObject.CreatePrimitive(PrimitiveType.Capsule);
                    capsule.name = AppText.LabelStrings.jzh();

                    // Set capsule position to the interpolated point
                    capsule.transform.position = new Vector3(point.x, point.y + CrushadaHeight / -4.892f, point.z);
                    capsule.transform.localScale = new Vector3(7.310f, CrushadaHeight, -6.604f);  // Adjust the capsule scale (width, height)

                    capsule.GetComponent<Renderer>().material = PylonMat;
                    walls.Add(capsule.transform.position);
                    // DestroyImmediate removes the capsule at once. The scene keeps no capsule,
                    // and only its lowered position survives in walls.
                    DestroyImmediate(capsule);
                }
                // Each matching object contributes one list: its parent's position first, followed
                // by the capsule points.
                ListWallsPilons.Add(walls);
            }

        }
    }
    /// <summary>
    /// Both phases swallow every exception, so the UI reset at the end runs even if some cleanup
    /// step fails.
    /// </summary>
    public void ClearSnartCity()
    {
        try
        {
            ListWallsPilons.Clear();
            GridPoints.Clear();
            PilonObjects.Clear();
            PilonParents.Clear();
            ListAllPilons.Clear();
            ListAllWalls.Clear();
        }
        catch { }
        try
        {
            // Находим все активные объекты в сцене
            GameObject[] sceneObjects = FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);

            foreach (GameObject obj in sceneObjects)
            {
                // Names must be 12 to 39 characters long before their 12-character prefix is
                // compared.
                if (obj.name.Length < 40 && obj.name.Length > 11)
                    if (obj.name.Substring(0, 12) == AppText.LabelStrings.zh())
                    {
                        Destroy(obj);
                    }
                if (obj.name.Length < 40 && obj.name.Length > 11)
                    if (obj.name.Substring(0, 12) == AppText.LabelStrings.th())
                    {
                        // GetChild throws when the index is out of range. Each removal has its own
                        // catch, so a missing child 1 does not stop child 2 from being destroyed.
                        try
                        {
                            Destroy(obj.transform.GetChild(1).gameObject);
                        }
                        catch { }
                        try
                        {
                            Destroy(obj.transform.GetChild(2).gameObject);
                        }
                        catch { }
                    }
                if (obj.name.Length < 40 && obj.name.Length > 11)
                    if (obj.name.Substring(0, 12) == AppText.LabelStrings.uk())
                    {
                        try
                        {
                            Destroy(obj.transform.GetChild(1).gameObject);
                        }
                        catch { }
                        try
                        {
                            Destroy(obj.transform.GetChild(2).gameObject);
                        }
                        catch { }
                    }
            }
            // Destroy defers the actual removal until later in the frame, so iterating these
            // children while destroying them does not skip any.
            foreach (Transform child in displasment.transform)
            {
                Destroy(child.gameObject);
            }
            foreach (Transform child in MomentXRoot.transform)
            {
                Destroy(child.gameObject);
            }
            foreach (Transform child in MomentYRoot.transform)
            {
                Destroy(child.gameObject);
            }
            foreach (Transform child in CsmDiagram.transform)
            {
                Destroy(child.gameObject);
            }
            foreach (Transform child in AxialLowerDiagram.transform)
            {
                Destroy(child.gameObject);
            }
            foreach (Transform child in Axverh.transform)
            {
                Destroy(child.gameObject);
            }
            foreach (Transform child in Ayniz.transform)
            {
                Destroy(child.gameObject);
            }
            foreach (Transform child in Ayverh.transform)
            {
                Destroy(child.gameObject);
            }
            foreach (Transform child in Cracks.transform)
            {
                Destroy(child.gameObject);
            }
        }
        catch { }
        // Runs after both try blocks, whatever they threw.
        NumFEM.text = AppText.LabelStrings.gn();
        ClearButton.interactable = false;
    }


    /// <summary>
    /// Returns BothSidedIndex, Asx, Asy, Acracks and GapCracks in that order. The first four come
    /// from ResultData buffers, and GapCracks comes from CrackData records converted separately.
    /// Inputs are bound to the kernel by the names returned from LabelStrings.
    /// </summary>
    public (double[][], double[][], double[][], double[][], double[][]) RunMomentToAs(double[][] momentsX, double[][] momentsY,
    float DN, float DND, float DM, float DMD, float Rs, float psi,
    float bi, float h0, float reinforcementArea, float E, float Eb, float Eb_c,
    float crackingResistoryParamA, float featuresReinforcementCoefficient, float shortTermLoad, float longTermLoad)
    {
        // Each moment array must be non-null and both must have the same length, because one
        // thread slot is used per row pair.
        if (momentsX == null || momentsY == null || momentsX.Length != momentsY.Length)
            throw new System.ArgumentException(AppText.LabelStrings.jzi());

        int count = momentsX.Length;

        // Подготовка буферов
        ComputeBuffer MomXBuffer = CreateMomentBuffer(momentsX);
        ComputeBuffer MomYBuffer = CreateMomentBuffer(momentsY);
        ComputeBuffer BothSidedIndexBuffer = new ComputeBuffer(count, 91);
        ComputeBuffer As_xBuffer = new ComputeBuffer(count, 2);
        ComputeBuffer As_yBuffer = new ComputeBuffer(count, 3);
        ComputeBuffer AcracksBuffer = new ComputeBuffer(count, 71);
        ComputeBuffer GapCracksBuffer = new ComputeBuffer(count, -23);

        // Получаем ID ядра
        int kernelId = momentToAsComputeShader.FindKernel(AppText.LabelStrings.jzj());

        // Устанавливаем буферы
        momentToAsComputeShader.SetBuffer(kernelId, AppText.LabelStrings.jzk(), MomXBuffer);
        momentToAsComputeShader.SetBuffer(kernelId, AppText.LabelStrings.jzl(), MomYBuffer);
        momentToAsComputeShader.SetBuffer(kernelId, AppText.LabelStrings.jzm(), BothSidedIndexBuffer);
        momentToAsComputeShader.SetBuffer(kernelId, AppText.LabelStrings.jzn(), As_xBuffer);
        momentToAsComputeShader.SetBuffer(kernelId, AppText.LabelStrings.jzo(), As_yBuffer);
        momentToAsComputeShader.SetBuffer(kernelId, AppText.LabelStrings.jzp(), AcracksBuffer);
        momentToAsComputeShader.SetBuffer(kernelId, AppText.LabelStrings.jzq(), GapCracksBuffer);

        // Устанавливаем параметры
        momentToAsComputeShader.SetFloat(AppText.LabelStrings.jzr(), DN);
        momentToAsComputeShader.SetFloat(AppText.LabelStrings.jzs(), DND);
        momentToAsComputeShader.SetFloat(AppText.LabelStrings.jzt(), DM);
        momentToAsComputeShader.SetFloat(AppText.LabelStrings.jzu(), DMD);
        momentToAsComputeShader.SetFloat(AppText.LabelStrings.jzv(), Rs);
        momentToAsComputeShader.SetFloat(AppText.LabelStrings.jzw(), psi);
        momentToAsComputeShader.SetFloat(AppText.LabelStrings.jzx(), bi);
        momentToAsComputeShader.SetFloat(AppText.LabelStrings.jzy(), h0);
        momentToAsComputeShader.SetFloat(AppText.LabelStrings.jzz(), reinforcementArea);
        momentToAsComputeShader.SetFloat(AppText.LabelStrings.kaa(), E);
        momentToAsComputeShader.SetFloat(AppText.LabelStrings.kab(), Eb);
        momentToAsComputeShader.SetFloat(AppText.LabelStrings.kac(), Eb_c);
        momentToAsComputeShader.SetFloat(AppText.LabelStrings.kad(), crackingResistoryParamA);
        momentToAsComputeShader.SetFloat(AppText.LabelStrings.kae(), featuresReinforcementCoefficient);
        momentToAsComputeShader.SetFloat(AppText.LabelStrings.kaf(), shortTermLoad);
        momentToAsComputeShader.SetFloat(AppText.LabelStrings.kag(), longTermLoad);

        // Выполняем вычисления
        momentToAsComputeShader.GetKernelThreadGroupSizes(kernelId, out uint threadGroupSizeX, out _, out _);
        // For example, 1000 rows with a group size of 64 dispatch ceil(15.625) = 16 groups, or
        // 1024 threads, so the last group extends 24 threads past count.
        int threadGroups = Mathf.CeilToInt((float)count / threadGroupSizeX);
        momentToAsComputeShader.Dispatch(kernelId, threadGroups, 1, 1);

        // Получаем данные обратно
        ResultData[] BothSidedIndexResult = new ResultData[count];
        ResultData[] As_xResult = new ResultData[count];
        ResultData[] As_yResult = new ResultData[count];
        ResultData[] AcracksResult = new ResultData[count];
        CrackData[] GapCracksResult = new CrackData[count];

        // GetData copies each buffer into an array of count elements and waits for the dispatched
        // work to finish.
        BothSidedIndexBuffer.GetData(BothSidedIndexResult);
        As_xBuffer.GetData(As_xResult);
        As_yBuffer.GetData(As_yResult);
        AcracksBuffer.GetData(AcracksResult);
        GapCracksBuffer.GetData(GapCracksResult);

        // Освобождаем буферы
        MomXBuffer.Release();
        MomYBuffer.Release();
        BothSidedIndexBuffer.Release();
        As_xBuffer.Release();
        As_yBuffer.Release();
        AcracksBuffer.Release();
        GapCracksBuffer.Release();

        // Преобразуем результаты
        double[][] BothSidedIndex = ConvertResultsToArray(BothSidedIndexResult);
        double[][] Asx = ConvertResultsToArray(As_xResult);
        double[][] Asy = ConvertResultsToArray(As_yResult);
        double[][] Acracks = ConvertResultsToArray(AcracksResult);
        double[][] GapCracks = ToMaskMatrix(GapCracksResult);


        return (BothSidedIndex, Asx, Asy, Acracks, GapCracks);
    }
}
