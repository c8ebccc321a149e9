using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public partial class PylonDesigner : MonoBehaviour
{
    // Column inputs in millimetres, except the angle (degrees), the bar count a face, the forces
    // (t) and the moment (t·m).
    public TMP_InputField ZcoordPilon, widthPilon, lengthPilon, hightPilon, thiknesPilon, angleOfRotation;
    public TMP_InputField numRebarX, DiamRebarX, DiamRebarTrans1, StepTransRein1;
    public TMP_InputField NormalForce, ShearForce, Moment, Excentrisitet;
    // Design settings: iteration counts, reinforcement percentage limits, the minimum clear bar
    // spacing, the floors, the slab and the candidate lists (comma-separated, in metres).
    public TMP_InputField NumPylonIter, NumSubPylonIter, MinProcArm, MaxProcArm, MinShagArm;
    public TMP_InputField NumLevel, PlateH, inputHList, inputDarm, PylonSectionRecalcFloorsV3;
    // Array copy: step (mm) and count per axis.
    public TMP_InputField stepX, stepY, stepZ, numX, numY, numZ;
    public TMP_Dropdown DeltaHDropdown, BetonKlass, BetonKlassProdav, ArmKlass, KarkasiProdav;
    public Toggle ArmOnOff, ArmOptim, BetonOptimOnOff;
    public Material PylonMat, RebarMat, CombineMat, NoOptimalMat;
    public GameObject namePylon, NameModel, InfoPanel, SolverFon;
    public Button ClearButton;
    public SelectionManager2 Selection;
    public RangeSlider ProgressSlider;
    public PylonScheduleWindow PylonDesignTableWindow;
    // Language of the messages: 0 Russian, 1 English.
    public int buttonMode;
    // Coordinate tolerance (m) for floors and plan positions in the report and for the floor index.
    public float SnapTolerance = PylonReport.DefaultTolerance;

    Vector3 cursorPosition;
    RaycastHit lastHit;

    /// <summary>
    /// The batch recalculation of every pylon, with each result added to the report; with
    /// useSelection the pylons are narrowed to the selected ones.
    /// </summary>
    public IEnumerator RecalcRoutine(bool useSelection)
    {
        return new RecalcRoutineState(0) { Owner = this, UseDelay = useSelection };
    }

    /// <summary>
    /// The pylon recalculation that CityWallBuilder waits for after its own calculation.
    /// </summary>
    public IEnumerator cex()
    {
        return RecalcPylons();
    }

    /// <summary>
    /// Design tensile strength of the slab concrete (punching), in t/m², from BetonKlassProdav. A
    /// class matching none of the grades returns 0, which switches the punching check off.
    /// </summary>
    float GetSlabTensileStrength()
    {
        float rbt = 0f;
        string valueStr = BetonKlassProdav.options[BetonKlassProdav.value].text.Trim();
        string[] grades =
        {
            AppText.LabelStrings.ConcreteGrade_B15(), AppText.LabelStrings.ConcreteGrade_B20(), AppText.LabelStrings.ConcreteGrade_B25(),
            AppText.LabelStrings.ConcreteGrade_B27d5(), AppText.LabelStrings.ConcreteGrade_B30(), AppText.LabelStrings.ConcreteGrade_B35(),
            AppText.LabelStrings.ConcreteGrade_B40(), AppText.LabelStrings.ConcreteGrade_B45(), AppText.LabelStrings.ConcreteGrade_B50(),
            AppText.LabelStrings.ConcreteGrade_B55(), AppText.LabelStrings.ConcreteGrade_B60(), AppText.LabelStrings.ConcreteGrade_B65(),
            AppText.LabelStrings.ConcreteGrade_B70(), AppText.LabelStrings.ConcreteGrade_B75()
        };
        float[] values = { 75f, 90f, 105f, 110f, 115f, 130f, 140f, 150f, 160f, 170f, 180f, 185f, 190f, 195f };
        for (int i = 0; i < grades.Length; i++)
        {
            if (valueStr == grades[i])
            {
                rbt = values[i];
            }
        }
        return rbt;
    }

    /// <summary>
    /// An array copy of a pylon is rebuilt as a pylon of its own at the target: its record is read
    /// into the fields, the base level follows the target height, and the plain copy is kept in
    /// spawnedClones for removal at the end of the run. Other objects keep their copies.
    /// </summary>
    void ApplyClonePlacement(GameObject clone, Vector3 source, Vector3 target)
    {
        if (clone.name.Length <= 12 || clone.name.Substring(0, 12) != AppText.LabelStrings.ui() || clone.transform.childCount < 2)
        {
            return;
        }
        ReadPylonNameIntoFields(clone);
        ZcoordPilon.text = Math.Round(target.y * 1000f).ToString();
        CreatePylon(target);
        spawnedClones.Add(clone);
    }

    private sealed partial class RecalcRoutineState
    {
        public PylonDesigner Owner;
        // Narrows the pylons to the selected ones.
        public bool UseDelay;
        private int hki;
        private object hkj;
        private float hkl;
        private float hkm;
        private int hkn;
        private int hko;
        private int hkp;
        private List<GameObject>.Enumerator hkq;

        public RecalcRoutineState(int state)
        {
            hki = state;
        }
    }
}
