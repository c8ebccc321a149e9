/*
 * Builds reinforced-concrete pylon models in the Unity scene from values typed into UI fields, and
 * can read them back, rebuild them, clear them and resize them in a batch. CreatePylon turns the
 * field values into temporary cube and bar primitives and merges them into one vertex-coloured
 * mesh under a named root object. It also writes the input values into the name of that root's
 * second child, which LoadParametersFromName and OptimizePylons split back into the same fields.
 * Pylons are found by checking whether the first 12 characters of a root name match
 * AppText.LabelStrings.ui(). The input fields and the namePylon label are shared state: a caller
 * fills the fields and sets namePylon before ApplyPylonParameters, which replaces the named pylon
 * with a fresh build.
 */
using System;
using System.Data;
using System.Linq;
using System.Globalization;
using UnityEngine.UI;
using Unity.Mathematics;
using System.Windows.Forms;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;



using UnityEngine;
using System.Drawing;
using Color = UnityEngine.Color;
using Rectangle = UnityEngine.Rect;


public partial class PylonDesigner : MonoBehaviour
{
    /// <summary>
    /// Sorts pylons into vertical columns. A pylon joins the first group whose stored X and Z lie
    /// within 0.01 of its own; otherwise it opens a new group. Here MinOffset holds X and MaxOffset
    /// holds Z. Each entry keeps the pylon's Y and the index FindNearestIndex returns for that Y in
    /// levels. Group keys are the first member's coordinates, so X values 0.00, 0.008 and 0.016
    /// land in two groups: 0.016 is 0.016 away from the key 0.00. An empty pylon list returns an
    /// empty list.
    /// </summary>
    private List<PylonGroup> GroupPylonsByPosition2(List<GameObject> pylons, List<float> levels)
    {
        List<PylonGroup> groups = new List<PylonGroup>();

        foreach (GameObject pylon in pylons)
        {
            float posX = pylon.transform.position.x;
            float posZ = pylon.transform.position.z;

            PylonGroup found = null;
            foreach (PylonGroup group in groups)
            {
                // Both axes must match within 0.01 scene units, and the comparison is against the
                // group's first pylon, never an average.
                if (Mathf.Abs(group.MinOffset - posX) <= 0.01f && Mathf.Abs(group.MaxOffset - posZ) <= 0.01f)
                {
                    found = group;
                    break;
                }
            }

            if (found == null)
            {
                found = new PylonGroup();
                found.MinOffset = posX;
                found.MaxOffset = posZ;
                groups.Add(found);
            }

            PylonEntry entry = new PylonEntry();
            entry.Pylon = pylon;
            entry.Offset = pylon.transform.position.y;
            entry.Index = FindNearestIndex(entry.Offset, levels);
            found.Records.Add(entry);
        }

        // Sorting by Y orders each column bottom-up, so index 0 is the lowest pylon.
        foreach (PylonGroup group in groups)
        {
            group.Records = group.Records.OrderBy(r => r.Offset).ToList();
        }

        return groups;
    }

    /// <summary>
    /// Builds a new pylon from the current field values at cursorPosition; no existing pylon is
    /// removed first.
    /// </summary>
    public void RebuildAtLastPosition()
    {
        CreatePylon(cursorPosition);
    }

    /// <summary>
    /// Maps the concrete class chosen in BetonKlass to a factor by comparing its trimmed option
    /// text with fourteen label strings. Every comparison runs, so if two labels were equal the
    /// later one would win. Text matching none of them returns 0.
    /// </summary>
    private float GetConcreteFactor()
    {
        float factor = 0f;
        string concreteClass = BetonKlass.options[BetonKlass.value].text.Trim();

        if (concreteClass == AppText.LabelStrings.fso()) { factor = 3.4f; }
        if (concreteClass == AppText.LabelStrings.fsp()) { factor = 2.8f; }
        if (concreteClass == AppText.LabelStrings.fsq()) { factor = 2.5f; }
        if (concreteClass == AppText.LabelStrings.fsr()) { factor = 2.3f; }
        if (concreteClass == AppText.LabelStrings.fss()) { factor = 2.1f; }
        if (concreteClass == AppText.LabelStrings.fst()) { factor = 1.9f; }
        if (concreteClass == AppText.LabelStrings.fsu()) { factor = 1.8f; }
        if (concreteClass == AppText.LabelStrings.fsv()) { factor = 1.6f; }
        if (concreteClass == AppText.LabelStrings.fsw()) { factor = 1.5f; }
        if (concreteClass == AppText.LabelStrings.fsx()) { factor = 1.4f; }
        if (concreteClass == AppText.LabelStrings.fsy()) { factor = 1.4f; }
        if (concreteClass == AppText.LabelStrings.fsz()) { factor = 1.4f; }
        if (concreteClass == AppText.LabelStrings.fta()) { factor = 1.4f; }
        if (concreteClass == AppText.LabelStrings.ftb()) { factor = 1.4f; }

        return factor;
    }

    /// <summary>
    /// Refills the input fields from the name of the pylon's child at index 1, the parameter child
    /// CreatePylon attaches after the mesh object. Indices 3 to 13 follow the order in which
    /// CreatePylon appends values after the root name and the rounded X and Z, so the two methods
    /// must change together. A name with fewer than 14 parts throws ArgumentOutOfRangeException.
    /// </summary>
    private void LoadParametersFromName(GameObject pylon)
    {
        List<string> Massiv = pylon.transform.GetChild(1).name.Split(';').ToList();

        ZcoordPilon.text = Massiv[3];
        widthPilon.text = Massiv[4];
        lengthPilon.text = Massiv[5];
        hightPilon.text = Massiv[6];
        thiknesPilon.text = Massiv[7];
        angleOfRotation.text = Massiv[8];
        numRebarX.text = Massiv[9];
        DiamRebarX.text = Massiv[10];
        DiamRebarTrans1.text = Massiv[11];
        StepTransRein1.text = Massiv[12];
        NormalForce.text = Massiv[13];
    }

    /// <summary>
    /// Replaces the pylon whose root name equals the namePylon label with a new one. The new pylon
    /// is built from the current fields at the same X and Z; Y comes from ZcoordPilon inside
    /// CreatePylon. The scene array is taken before the loop, so the pylon created inside it is
    /// never revisited.
    /// </summary>
    public void ApplyPylonParameters()
    {
		Selection.ClearSelection();

        string nomMod = namePylon.GetComponent<TMPro.TextMeshProUGUI>().text;

        GameObject[] AlliObj = FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);

		foreach (GameObject obj in AlliObj){
            // A length above 12 keeps Substring(0, 12) in range. The prefix test picks pylon
            // roots, and the exact name test picks the one to replace.
            if (obj.name.Length > 12)
            {
                if (obj.name.Substring(0, 12) == AppText.LabelStrings.ui())
                {
					if (obj.name == nomMod ){
						
                    Vector3 positions = obj.transform.position;

					GameObject NewObj = CreatePylon(positions);

                    // Removal is delayed by 0.1 s, so the old and new pylons exist together
                    // briefly. A caller reading the old object's transform right after this call,
                    // as OptimizePylons does, still finds it.
                    Destroy(obj, 0.1f);
                    
					// The new root becomes the selection; CreatePylon has already written its name
					// into namePylon.
					Selection.AddObjectToSelection(NewObj);
					}
                }    
            }
            
		}   
    }

    /// <summary>
    /// Parses every input field, builds temporary primitives for the concrete block and the bars,
    /// merges them into one mesh and returns the new root object. Sizes arrive in millimetres and
    /// are divided by 1000 into scene units; the rotation angle stays in degrees. float.Parse and
    /// int.Parse use the current culture and throw FormatException on empty or malformed text. All
    /// parsing happens before anything is created.
    /// </summary>
    public GameObject CreatePylon(Vector3 kordePilon)
    {
        float Zc = float.Parse(ZcoordPilon.text.Trim());

        // Only X and Z of the argument are kept; the height above ground always comes from
        // ZcoordPilon, e.g. 1500 gives Y = 1.5.
        kordePilon = new Vector3(kordePilon.x, Zc / 1000, kordePilon.z);

        float DDh1 = float.Parse(DeltaHDropdown.options[DeltaHDropdown.value].text.Trim());

        float widthPil = float.Parse(widthPilon.text.Trim()) / 1000;
        float lengthPil = float.Parse(lengthPilon.text.Trim()) / 1000;
        float hightPil = float.Parse(hightPilon.text.Trim()) / 1000;
        float thiknesPil = float.Parse(thiknesPilon.text.Trim()) / 1000;
        float angleRotPil = float.Parse(angleOfRotation.text.Trim());
        int numRebarX1 = int.Parse(numRebarX.text.Trim());
        float DiamRebarX1 = float.Parse(DiamRebarX.text.Trim()) / 1000;

        float DiamRebarTr1 = float.Parse(DiamRebarTrans1.text.Trim()) / 1000;
        float StepTransRein11 = float.Parse(StepTransRein1.text.Trim()) / 1000;

        float Nfrac = float.Parse(NormalForce.text.Trim());


        // Every primitive added here is merged and then destroyed, so anything that must remain in
        // the scene has to be created outside this list.
        List<GameObject> ConcArm = new List<GameObject>(); // Список объектов бетона и арматуры
        
        GameObject cube2 = GameObject.CreatePrimitive(PrimitiveType.Cube);
        cube2.name = AppText.LabelStrings.fcg();
        // The block is built with its base at Y = 0; the whole merged mesh is lifted to Zc/1000
        // afterwards.
        cube2.transform.position = new Vector3(kordePilon.x, hightPil / 2, kordePilon.z);
        cube2.transform.localScale = new Vector3(widthPil, hightPil, lengthPil);
        cube2.GetComponent<Renderer>().material = PylonMat;

        ConcArm.Add(cube2);


        // Divisor for the Y scale of bars. Unity's cube primitive is 1 unit tall and its cylinder
        // 2 units, so 1 for cubes and 2 for cylinders turns a scale into a length. It stays 0 when
        // bars are off, but then no bar is built.
        int xxx = 0;

		if (ArmOnOff.isOn)
        {
			// ArmOptim swaps cylinders for cubes, which have fewer vertices per bar in the merged
			// mesh.
			PrimitiveType CylOrCube = PrimitiveType.Cylinder;
            if (ArmOptim.isOn)
            {
                CylOrCube = PrimitiveType.Cube;
                xxx = 1;
            }
            if (!ArmOptim.isOn)
            {
                CylOrCube = PrimitiveType.Cylinder;
                xxx = 2;
            }

            GameObject rebar1 = GameObject.CreatePrimitive(CylOrCube);   // - - - - - - - Создание арматуры
            rebar1.name = AppText.LabelStrings.fch();
            // Corner bars sit one cover thickness plus half a diameter in from each face. Each bar
            // is the block height plus 40 diameters long and is centred at half that, so it runs
            // from Y = 0 to above the top. For example, height 3000 and diameter 20 give a 3.8 m
            // bar ending 0.8 m above the concrete.
            rebar1.transform.position = new Vector3(kordePilon.x - widthPil / 2 + thiknesPil + DiamRebarX1 / 2, (hightPil + DiamRebarX1 * 40) / 2, kordePilon.z - lengthPil / 2 + thiknesPil + DiamRebarX1 / 2);
            rebar1.transform.localScale = new Vector3(DiamRebarX1, (hightPil + DiamRebarX1 * 40) / xxx, DiamRebarX1);
            rebar1.GetComponent<Renderer>().material = RebarMat;
            ConcArm.Add(rebar1);

            GameObject rebar2 = GameObject.CreatePrimitive(CylOrCube);
            rebar2.name = AppText.LabelStrings.fch();
            rebar2.transform.position = new Vector3(kordePilon.x + widthPil / 2 - thiknesPil - DiamRebarX1 / 2, (hightPil + DiamRebarX1 * 40) / 2, kordePilon.z + lengthPil / 2 - thiknesPil - DiamRebarX1 / 2);
            rebar2.transform.localScale = new Vector3(DiamRebarX1, (hightPil + DiamRebarX1 * 40) / xxx, DiamRebarX1);
            rebar2.GetComponent<Renderer>().material = RebarMat;
            ConcArm.Add(rebar2);

            GameObject rebar3 = GameObject.CreatePrimitive(CylOrCube);
            rebar3.name = AppText.LabelStrings.fch();
            rebar3.transform.position = new Vector3(kordePilon.x - widthPil / 2 + thiknesPil + DiamRebarX1 / 2, (hightPil + DiamRebarX1 * 40) / 2, kordePilon.z + lengthPil / 2 - thiknesPil - DiamRebarX1 / 2);
            rebar3.transform.localScale = new Vector3(DiamRebarX1, (hightPil + DiamRebarX1 * 40) / xxx, DiamRebarX1);
            rebar3.GetComponent<Renderer>().material = RebarMat;
            ConcArm.Add(rebar3);

            GameObject rebar4 = GameObject.CreatePrimitive(CylOrCube);
            rebar4.name = AppText.LabelStrings.fch();
            rebar4.transform.position = new Vector3(kordePilon.x + widthPil / 2 - thiknesPil - DiamRebarX1 / 2, (hightPil + DiamRebarX1 * 40) / 2, kordePilon.z - lengthPil / 2 + thiknesPil + DiamRebarX1 / 2);
            rebar4.transform.localScale = new Vector3(DiamRebarX1, (hightPil + DiamRebarX1 * 40) / xxx, DiamRebarX1);
            rebar4.GetComponent<Renderer>().material = RebarMat;
            ConcArm.Add(rebar4);

            // The spacing splits the distance between the two corner bar centres, width - 2*cover
            // - diameter, into numRebar - 1 gaps. For example, width 400, cover 30, diameter 20
            // and four bars give (0.4 - 0.02 - 0.06) / 3 ≈ 0.107 m.
            float stepRebX = 0;
            if (numRebarX1 > 2)
            {
                stepRebX = (widthPil - DiamRebarX1 - thiknesPil * 2) / (numRebarX1 - 1);
            }

            // Adds numRebar - 2 intermediate bars on each of the two faces normal to Z, one pair
            // per step; with two or fewer bars the loop does not run. For two or more bars the
            // total is 4 + 2*(numRebar - 2), e.g. 8 for four.
            for (int i = 0; i < numRebarX1 - 2; i++)
            {
                GameObject rebarx = GameObject.CreatePrimitive(CylOrCube);
                rebarx.name = AppText.LabelStrings.fch();
                rebarx.transform.position = new Vector3(kordePilon.x - widthPil / 2 + thiknesPil + DiamRebarX1 / 2 + (stepRebX) * (i + 1), (hightPil + DiamRebarX1 * 40) / 2, kordePilon.z - lengthPil / 2 + thiknesPil + DiamRebarX1 / 2);
                rebarx.transform.localScale = new Vector3(DiamRebarX1, (hightPil + DiamRebarX1 * 40) / xxx, DiamRebarX1);
                rebarx.GetComponent<Renderer>().material = RebarMat;
                ConcArm.Add(rebarx);

                GameObject rebary = GameObject.CreatePrimitive(CylOrCube);
                rebary.name = AppText.LabelStrings.fch();
                rebary.transform.position = new Vector3(kordePilon.x - widthPil / 2 + thiknesPil + DiamRebarX1 / 2 + (stepRebX) * (i + 1), (hightPil + DiamRebarX1 * 40) / 2, kordePilon.z + lengthPil / 2 - thiknesPil - DiamRebarX1 / 2);
                rebary.transform.localScale = new Vector3(DiamRebarX1, (hightPil + DiamRebarX1 * 40) / xxx, DiamRebarX1);
                rebary.GetComponent<Renderer>().material = RebarMat;
                ConcArm.Add(rebary);

            }


            // Base ring of four ties at Y = 0.05. Each primitive is tipped 90 degrees about the X
            // axis and then turned about Y: 90 degrees for ties along X, 0 for ties along Z.
            // RotateAround also moves the object, but the position is overwritten just after, so
            // only the orientation counts.
            GameObject rebarTr1 = GameObject.CreatePrimitive(CylOrCube);    // - - - - - - - Создание арматуры
            rebarTr1.name = AppText.LabelStrings.fch();
            rebarTr1.transform.localScale = new Vector3(DiamRebarTr1, (widthPil / xxx) - thiknesPil, DiamRebarTr1);
            rebarTr1.GetComponent<Renderer>().material = RebarMat;
            rebarTr1.transform.RotateAround(kordePilon, Vector3.left, 90);
            rebarTr1.transform.RotateAround(kordePilon, Vector3.up, 90);
            rebarTr1.transform.position = new Vector3(kordePilon.x, 0.05f, kordePilon.z + lengthPil / 2 - thiknesPil + DiamRebarTr1 / 2);
            ConcArm.Add(rebarTr1);

            GameObject rebarTr2 = GameObject.CreatePrimitive(CylOrCube);    // - - - - - - - Создание арматуры
            rebarTr2.name = AppText.LabelStrings.fch();
            rebarTr2.transform.localScale = new Vector3(DiamRebarTr1, (widthPil / xxx) - thiknesPil, DiamRebarTr1);
            rebarTr2.GetComponent<Renderer>().material = RebarMat;
            rebarTr2.transform.RotateAround(kordePilon, Vector3.left, 90);
            rebarTr2.transform.RotateAround(kordePilon, Vector3.up, 90);
            rebarTr2.transform.position = new Vector3(kordePilon.x, 0.05f, kordePilon.z - lengthPil / 2 + thiknesPil - DiamRebarTr1 / 2);
            ConcArm.Add(rebarTr2);

            GameObject rebarTr3 = GameObject.CreatePrimitive(CylOrCube);
            rebarTr3.name = AppText.LabelStrings.fch();
            rebarTr3.transform.localScale = new Vector3(DiamRebarTr1, (lengthPil / xxx) - thiknesPil, DiamRebarTr1);
            rebarTr3.GetComponent<Renderer>().material = RebarMat;
            rebarTr3.transform.RotateAround(kordePilon, Vector3.left, 90);
            rebarTr3.transform.RotateAround(kordePilon, Vector3.up, 0);
            rebarTr3.transform.position = new Vector3(kordePilon.x + widthPil / 2 - thiknesPil + DiamRebarTr1 / 2, 0.05f, kordePilon.z);
            ConcArm.Add(rebarTr3);

            GameObject rebarTr4 = GameObject.CreatePrimitive(CylOrCube);
            rebarTr4.name = AppText.LabelStrings.fch();
            rebarTr4.transform.localScale = new Vector3(DiamRebarTr1, (lengthPil / xxx) - thiknesPil, DiamRebarTr1);
            rebarTr4.GetComponent<Renderer>().material = RebarMat;
            rebarTr4.transform.RotateAround(kordePilon, Vector3.left, 90);
            rebarTr4.transform.RotateAround(kordePilon, Vector3.up, 0);
            rebarTr4.transform.position = new Vector3(kordePilon.x - widthPil / 2 + thiknesPil - DiamRebarTr1 / 2, 0.05f, kordePilon.z);
            ConcArm.Add(rebarTr4);



            // The number of extra tie levels is the block height divided by the tie step,
            // truncated. Height 3000 and step 200 give 15 levels at 0.25, 0.45 … 3.05 m. When this
            // is 0 or 1, only the base ring at 0.05 is built.
            int StepTransRein1_int = (int)(hightPil / StepTransRein11);
            int StepTransRein1_int2 = 0;
            if (StepTransRein1_int > 1)
			{
                for (int i = 0; i < StepTransRein1_int; i++)    // - - - - - - - - - - - - - - - - Горизонтальная поперечна арматура
                {
                    GameObject rebarTrr2 = GameObject.CreatePrimitive(CylOrCube);    // - - - - - - - Создание арматуры
                    rebarTrr2.name = AppText.LabelStrings.fch();
                    rebarTrr2.transform.localScale = new Vector3(DiamRebarTr1, (widthPil / xxx) - thiknesPil, DiamRebarTr1);
                    rebarTrr2.GetComponent<Renderer>().material = RebarMat;
                    rebarTrr2.transform.RotateAround(kordePilon, Vector3.left, 90);
                    rebarTrr2.transform.RotateAround(kordePilon, Vector3.up, 90);
                    rebarTrr2.transform.position = new Vector3(kordePilon.x, 0.05f + (StepTransRein1_int2 + 1) * StepTransRein11, kordePilon.z + lengthPil / 2 - thiknesPil + DiamRebarTr1 / 2);
                    ConcArm.Add(rebarTrr2);

                    GameObject rebarTrr3 = GameObject.CreatePrimitive(CylOrCube);    // - - - - - - - Создание арматуры
                    rebarTrr3.name = AppText.LabelStrings.fch();
                    rebarTrr3.transform.localScale = new Vector3(DiamRebarTr1, (widthPil / xxx) - thiknesPil, DiamRebarTr1);
                    rebarTrr3.GetComponent<Renderer>().material = RebarMat;
                    rebarTrr3.transform.RotateAround(kordePilon, Vector3.left, 90);
                    rebarTrr3.transform.RotateAround(kordePilon, Vector3.up, 90);
                    rebarTrr3.transform.position = new Vector3(kordePilon.x, 0.05f + (StepTransRein1_int2 + 1) * StepTransRein11, kordePilon.z - lengthPil / 2 + thiknesPil - DiamRebarTr1 / 2);
                    ConcArm.Add(rebarTrr3);

                    GameObject rebarTrr4 = GameObject.CreatePrimitive(CylOrCube);
                    rebarTrr4.name = AppText.LabelStrings.fch();
                    rebarTrr4.transform.localScale = new Vector3(DiamRebarTr1, (lengthPil / xxx) - thiknesPil, DiamRebarTr1);
                    rebarTrr4.GetComponent<Renderer>().material = RebarMat;
                    rebarTrr4.transform.RotateAround(kordePilon, Vector3.left, 90);
                    rebarTrr4.transform.RotateAround(kordePilon, Vector3.up, 0);
                    rebarTrr4.transform.position = new Vector3(kordePilon.x + widthPil / 2 - thiknesPil + DiamRebarTr1 / 2, 0.05f + (StepTransRein1_int2 + 1) * StepTransRein11, kordePilon.z);
                    ConcArm.Add(rebarTrr4);

                    GameObject rebarTrr5 = GameObject.CreatePrimitive(CylOrCube);
                    rebarTrr5.name = AppText.LabelStrings.fch();
                    rebarTrr5.transform.localScale = new Vector3(DiamRebarTr1, (lengthPil / xxx) - thiknesPil, DiamRebarTr1);
                    rebarTrr5.GetComponent<Renderer>().material = RebarMat;
                    rebarTrr5.transform.RotateAround(kordePilon, Vector3.left, 90);
                    rebarTrr5.transform.RotateAround(kordePilon, Vector3.up, 0);
                    rebarTrr5.transform.position = new Vector3(kordePilon.x - widthPil / 2 + thiknesPil - DiamRebarTr1 / 2, 0.05f + (StepTransRein1_int2 + 1) * StepTransRein11, kordePilon.z);
                    ConcArm.Add(rebarTrr5);

                    // StepTransRein1_int2 advances together with i and supplies the (k+1)
                    // multiplier for each level's height.
                    StepTransRein1_int2++;
                }
                
			}
            

        }

       
        // One combine entry per temporary primitive, concrete block first and bars after, in
        // ConcArm order.
        CombineInstance[] combine = new CombineInstance[ConcArm.Count];

        List<Color> colors = new List<Color>();
        colors.Add(new Color(0.3f, 0.3f, 0.9f));
        colors.Add(new Color(1f, 0f, 0f));

        for (int i = 0; i < ConcArm.Count; i++)
        {
            MeshFilter meshFilter = ConcArm[i].GetComponent<MeshFilter>();

            // Per-vertex colours mark the parts in the merged mesh: concrete vertices get a random
            // grey between 0.3 and 0.4 on each channel, and bar vertices get red.
            Color[] colors32 = new Color[meshFilter.mesh.vertices.Length];
            for (int j = 0; j < meshFilter.mesh.vertices.Length; j++)
            {
                if (ConcArm[i].name == AppText.LabelStrings.fcg()) { colors32[j] = new Color(UnityEngine.Random.Range(0.3f, 0.4f), UnityEngine.Random.Range(0.3f, 0.4f), UnityEngine.Random.Range(0.3f, 0.4f)); }
                if (ConcArm[i].name == AppText.LabelStrings.fch()) { colors32[j] = colors[1]; }
            }


            // Reading MeshFilter.mesh gives each primitive its own mesh instance, and its colours
            // must be set before CombineMeshes copies the data. localToWorldMatrix bakes each
            // part's world position into the vertices, which works because the target object is at
            // the origin at merge time.
            combine[i].mesh = meshFilter.mesh;
            combine[i].transform = meshFilter.transform.localToWorldMatrix;
            combine[i].mesh.colors = colors32;

        }



        GameObject target = new GameObject(AppText.LabelStrings.fvv());
        target.isStatic = true;
        var meshRenderer = target.AddComponent<MeshRenderer>();
        var materials = Resources.LoadAll<Material>(AppText.LabelStrings.bbc());
        meshRenderer.material = CombineMat;


        var objMeshFilter = target.AddComponent(typeof(MeshFilter)) as MeshFilter;
        objMeshFilter.mesh = new Mesh();
        // 32-bit indices let the merged mesh exceed 65,535 vertices, which many cylinder bars and
        // tie levels can reach.
        objMeshFilter.mesh.indexFormat = IndexFormat.UInt32;
        target.GetComponent<MeshFilter>().mesh.CombineMeshes(combine);

        target.layer = 14;
        // Adding a BoxCollider after the mesh is set sizes it to the mesh bounds. It only measures
        // them: the values are copied to the root and this collider is destroyed below.
        var objBoxCollider = target.AddComponent<BoxCollider>();
        // Lifts the merged mesh to Zc/1000; the vertices already carry world X and Z, so only Y
        // moves.
        target.transform.position = new Vector3(target.transform.position.x, kordePilon.y, target.transform.position.z);

        // The ui() prefix is how the other methods here recognise pylons. Random.Range with int
        // bounds excludes 9999, so the numeric suffix runs from 1 to 9998.
        GameObject NameObj = new GameObject(AppText.LabelStrings.ui() + System.DateTime.Now.ToString(AppText.LabelStrings.rx()) + UnityEngine.Random.Range(1, 9999).ToString());
        NameObj.layer = 14;
        NameObj.isStatic = true;
        NameObj.transform.position = new Vector3(kordePilon.x, Zc / 1000, kordePilon.z);

        // Assigning the parent keeps the world position, so the mesh stays where it was placed.
        target.transform.parent = NameObj.transform;

        NameObj.AddComponent<BoxCollider>();
        // The root's collider is centred on its own X and Z, which match the mesh's column, and
        // takes the measured vertical centre and size. This gives the root a collider covering the
        // whole mesh.
        NameObj.GetComponent<BoxCollider>().center = new Vector3(0f, objBoxCollider.center.y, 0f);
        NameObj.GetComponent<BoxCollider>().size = objBoxCollider.size;

        Destroy(objBoxCollider);

        
        // Publishing the new name here lets ApplyPylonParameters find this pylon on the next edit.
        namePylon.GetComponent<TMPro.TextMeshProUGUI>().text = NameObj.name;
        // The root sits at kordePilon, so rotating about that point turns the pylon in place, mesh
        // child included.
        NameObj.transform.RotateAround(kordePilon, Vector3.up, angleRotPil);
        string Zc1 = ZcoordPilon.text;

        // Creating empty child
        // Создаем пустой дочерний
        GameObject child = new GameObject();
        // Parented after the mesh, this child is at index 1, which LoadParametersFromName and
        // OptimizePylons read; the mesh child is at index 0.
        child.transform.parent = NameObj.transform;
        // Stores the raw field texts, plus X and Z rounded to whole millimetres, joined by the
        // ux() separator. The readers split on ';' and expect at least 14 parts in this order.
        child.name = NameObj.name + AppText.LabelStrings.ux() + Math.Round(kordePilon.x * 1000).ToString().Trim() + AppText.LabelStrings.ux() + Math.Round(kordePilon.z * 1000).ToString().Trim() + AppText.LabelStrings.ux() + Zc1.ToString().Trim() + AppText.LabelStrings.ux() + widthPilon.text.Trim() + AppText.LabelStrings.ux() + lengthPilon.text.Trim() + AppText.LabelStrings.ux() + hightPilon.text.Trim() + AppText.LabelStrings.ux() + thiknesPilon.text.Trim() + AppText.LabelStrings.ux() + angleOfRotation.text.Trim() + AppText.LabelStrings.ux() + numRebarX.text.Trim() + AppText.LabelStrings.ux() + DiamRebarX.text.Trim() + AppText.LabelStrings.ux() + DiamRebarTrans1.text.Trim() + AppText.LabelStrings.ux() + StepTransRein1.text.Trim() + AppText.LabelStrings.ux() + NormalForce.text.Trim();

		// The temporary primitives are no longer needed once merged; Destroy takes effect at the
		// end of the frame.
		foreach (GameObject obj in ConcArm)
		{
		    Destroy(obj);
		}


        return NameObj;
     

    }
    
	/// <summary>
	/// Clears the scene only while ClearButton is not interactable. It destroys objects whose first
	/// 12 characters match ui(), th(), uk() or ffk() and resets NameModel. Otherwise it shows one
	/// of two messages on InfoPanel, chosen by buttonMode; any other mode shows nothing.
	/// </summary>
	public void OnClearClicked () {
			if (!ClearButton.IsInteractable())
			{
			GameObject[] AlliObj = FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
				foreach (GameObject obj in AlliObj){
					// These checks keep Substring(0, 12) in range: the name must have at least 12
					// characters.
					if (obj.name.Length > 12)
					{
						if (obj.name.Substring(0, 12) == AppText.LabelStrings.ui()) { Destroy(obj); }
					}
					if (obj.name.Length > 11)
					{
						if (obj.name.Substring(0, 12) == AppText.LabelStrings.th()) { Destroy(obj); }
					}
					if (obj.name.Length > 11)
					{
						if (obj.name.Substring(0, 12) == AppText.LabelStrings.uk()) { Destroy(obj); }
					}
					if (obj.name.Length > 11)
					{
						if (obj.name.Substring(0, 12) == AppText.LabelStrings.ffk()) { Destroy(obj); }
					}
					 
				}
				
					NameModel.GetComponent<TMPro.TextMeshProUGUI>().text = AppText.LabelStrings.fwa();
			}
			else
				
			{
				InfoPanelAnimator text = new InfoPanelAnimator();

				if (buttonMode == 0)
					StartCoroutine(text.ShowMessage(InfoPanel, AppText.LabelStrings.fwb(), 97));
				if (buttonMode == 1)
					StartCoroutine(text.ShowMessage(InfoPanel, AppText.LabelStrings.fwc(), 1938));
				
			}
    }

    /// <summary>
    /// Gives the pylon's child at index 0, the merged mesh from CreatePylon, the NoOptimalMat
    /// material. A null argument or a pylon with no children does nothing, and an exception from a
    /// missing renderer is swallowed.
    /// </summary>
    void MarkAsNotOptimal(GameObject parentObject)
    {
        if (parentObject == null)
			return;
        
        try{
			
            if (parentObject.transform.childCount > 0)
            {
                Transform secondChildTransform = parentObject.transform.GetChild(0);
                GameObject secondChildGameObject = secondChildTransform.gameObject;
                
                MeshRenderer childRenderer = secondChildGameObject.GetComponent<MeshRenderer>();
                    childRenderer.material = NoOptimalMat;
                    

            }
        } catch (Exception)
        {
        }


        
    }

    /// <summary>
    /// Resizes every pylon in the scene. Pylons at the lowest Y are run through CalculateWithLimits
    /// and rebuilt first, and their new width, length and X, Z are recorded. Each higher pylon at
    /// exactly the same X and Z is then run with those dimensions and rebuilt. Each run reads and
    /// writes the shared input fields and the namePylon label, so the steps inside each loop must
    /// keep their order.
    /// </summary>
    public void OptimizePylons()
    {
		string minProcArm = Convert.ToString(MinProcArm.text);
		string maxProcArm = Convert.ToString(MaxProcArm.text);
		float minArmin;
		float maxArmax;

		// Commas are replaced so '1,5' and '1.5' both parse under the invariant culture.
		// NumberStyles.Currency also accepts signs, thousands separators and currency symbols.
		// Unparsable text falls back to the fixed bounds below.
		if (float.TryParse(minProcArm.Replace(',', '.'), NumberStyles.Currency, CultureInfo.InvariantCulture, out float parsedMin))
		{
			minArmin = parsedMin;
		}
		else
			minArmin = -4326f;

		if (float.TryParse(maxProcArm.Replace(',', '.'), NumberStyles.Currency, CultureInfo.InvariantCulture, out float parsedMax)) {
			maxArmax = parsedMax;
		}
		else
			maxArmax = 8035f;

		List<GameObject> Pilons = new List<GameObject>();
		List<float> Armirovania = new List<float>();
    
        GameObject[] AlliObj = FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        
        foreach (GameObject obj in AlliObj)
		{
            // Roots are names of 13 to 41 characters that start with the ui() prefix; the upper
            // limit leaves out longer names sharing the prefix.
            if (obj.name.Length > 12 && obj.name.Length < 23 + 1 + 1 + 1 + 1 + 1 + 14)
            {
                if (obj.name.Substring(0, 12) == AppText.LabelStrings.ui())
                {
                    Pilons.Add(obj);
                    Armirovania.Add(obj.transform.position.y);
                }    
            }
            
		}

        // Min throws InvalidOperationException when no pylon is found, so the method fails on an
        // empty scene.
        var minYZero = Armirovania.Min();
        var MinYZeroObj = new List<GameObject>();
        var MinYZeroObjNot = new List<GameObject>();
        
        foreach (GameObject obj in Pilons)
        {
            // Exact float equality: only pylons at precisely the lowest Y count as the bottom
            // level, and all others are treated as stacked above.
            if (obj.transform.position.y == minYZero)
            {
                MinYZeroObj.Add(obj);
            } else
			{
                MinYZeroObjNot.Add(obj);
			}
        }
        
        var ListPointYArmirovania = new List<List<float>>();

            foreach (GameObject obj in MinYZeroObj) {
            
            // ApplyPylonParameters replaces whichever pylon namePylon names, so this must be set
            // before the rebuild.
            namePylon.GetComponent<TMPro.TextMeshProUGUI>().text = obj.name;
                
                
                try
                {
                    
                    
                    var pata = new List<float>();

                    // Same parsing as LoadParametersFromName: child 1 holds the parameter name,
                    // and parts 3 to 13 refill the fields.
                    List<string> Massiv = (((obj.transform.GetChild(1).name).Split(';')).ToList());

                    ZcoordPilon.text = Massiv[3];
                    widthPilon.text = Massiv[4];
                    lengthPilon.text = Massiv[5];
                    hightPilon.text = Massiv[6];
                    thiknesPilon.text = Massiv[7];
                    angleOfRotation.text = Massiv[8];
                    numRebarX.text = Massiv[9];
                    DiamRebarX.text = Massiv[10];
                    DiamRebarTrans1.text = Massiv[11];
                    StepTransRein1.text = Massiv[12];
                    NormalForce.text = Massiv[13];





                    // Current width and length in metres. Length goes into the first pair of
                    // limits below and width into the second.
                    float rebarTrans = float.Parse(widthPilon.text.Trim()) / 1000;
                    float rebarTrans1 = float.Parse(lengthPilon.text.Trim()) / 1000;

                if (BetonOptimOnOff.isOn)
                {
                    

                    // With BetonOptimOnOff on, the lower bound passed is 0 instead of the parsed
                    // minimum; the other arguments are the same in both branches.
                    CalculateWithLimits(int.Parse(NumSubPylonIter.text.Trim()), 0f, maxArmax, 0f, 0.75f, rebarTrans1, rebarTrans1, rebarTrans, rebarTrans, 1);

                }
                else
                {
                    
                    CalculateWithLimits(int.Parse(NumSubPylonIter.text.Trim()), minArmin, maxArmax, 0f, 0.75f, rebarTrans1, rebarTrans1, rebarTrans, rebarTrans, 1);

                }



                    // Rebuilds from whatever the fields hold after the call. obj itself is
                    // destroyed 0.1 s later, so its transform is still readable below.
                    ApplyPylonParameters();
                    
                    // Record layout: [0] width and [1] length in metres, read from the fields
                    // after the rebuild, then [2] X and [3] Z of the bottom pylon. The second loop
                    // depends on this order.
                    pata.Add(float.Parse(widthPilon.text.Trim()) / 1000);
			        pata.Add(float.Parse(lengthPilon.text.Trim()) / 1000);
			        pata.Add(obj.transform.position.x);
			        pata.Add(obj.transform.position.z);
                    
                    
                    
                    ListPointYArmirovania.Add(pata);




                }
                catch 
                {
                    // Any failure above marks this bottom pylon's mesh child and every stacked
                    // pylon at exactly the same X and Z. No record is added for this pylon, so the
                    // second loop finds none from it.
                    obj.transform.GetChild(0).gameObject.GetComponent<MeshRenderer>().material = NoOptimalMat;
                    
                        foreach (GameObject NotOptimPilon in MinYZeroObjNot)
                        {
                            if (NotOptimPilon.transform.position.x == obj.transform.position.x && NotOptimPilon.transform.position.z == obj.transform.position.z)
                            {
                                
                                NotOptimPilon.transform.GetChild(0).gameObject.GetComponent<MeshRenderer>().material = NoOptimalMat;
                            }
                        }
                
                }

                
        }

            // Matching uses exact X and Z, unlike the 0.01 tolerance in GroupPylonsByPosition2, so
            // a stacked pylon offset by any amount gets no record.
            foreach (GameObject Pilon_NotOpt in MinYZeroObjNot)
            {
                
                // Set before loading so the rebuild below targets this stacked pylon.
                namePylon.GetComponent<TMPro.TextMeshProUGUI>().text = Pilon_NotOpt.name;
                    foreach (List<float> ListPointArmirovania in ListPointYArmirovania)
                    {
                        
                        if (ListPointArmirovania[2] == Pilon_NotOpt.transform.position.x && ListPointArmirovania[3] == Pilon_NotOpt.transform.position.z )
                        {
                            
                            try
                            {
                                // minPilonWidth1 holds the bottom pylon's width and maxPilonWidth1
                                // its length, as recorded above.
                                float minPilonWidth1 = ListPointArmirovania[0];
                                float maxPilonWidth1 = ListPointArmirovania[1];

                                List<string> Massiv = (((Pilon_NotOpt.transform.GetChild(1).name).Split(';')).ToList());

                                ZcoordPilon.text = Massiv[3];
                                widthPilon.text = Massiv[4];
                                lengthPilon.text = Massiv[5];
                                hightPilon.text = Massiv[6];
                                thiknesPilon.text = Massiv[7];
                                angleOfRotation.text = Massiv[8];
                                numRebarX.text = Massiv[9];
                                DiamRebarX.text = Massiv[10];
                                DiamRebarTrans1.text = Massiv[11];
                                StepTransRein1.text = Massiv[12];
                                NormalForce.text = Massiv[13];
                                
                                // Passes the bottom pylon's length as both values of the first
                                // pair and its width as both values of the second, with a lower
                                // bound of 0 and flag 0.
                                CalculateWithLimits(int.Parse(NumSubPylonIter.text.Trim()), 0f, maxArmax, 0f, 0.75f, maxPilonWidth1, maxPilonWidth1, minPilonWidth1, minPilonWidth1, 0);

                                
                                ApplyPylonParameters();

                                    
                            }
                            catch 
                            {
                                
                                // A failure here marks only this pylon's mesh child; the loop then
                                // continues with the next record.
                                Pilon_NotOpt.transform.GetChild(0).gameObject.GetComponent<MeshRenderer>().material = NoOptimalMat;

                                
                            }

                            
                        }
                    }

            }
    }
}
