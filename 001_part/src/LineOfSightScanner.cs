/*
 * Casts a fixed fan of sixteen direction rays from a single agent object against several physics
 * layers, draws each hit as a LineRenderer with optional sphere markers and distance labels, and
 * can move an object to the closest hit. Most scene distances are multiplied by a factor parsed
 * from index2, and displayed radii are divided by it, so that field must hold a number before
 * measuring or placing anything. Other methods place cylinder areas and reject ones too close to
 * existing ones, write the X/Z bounds of named objects into paired labels that the random
 * placement reads back, and append measured line lengths as one record to a text file. agentObject
 * is dereferenced by nearly every method, so it must be assigned first.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public partial class LineOfSightScanner : MonoBehaviour
{
    /// <summary>
    /// Parsed with the invariant culture as a scale factor: scene distances are multiplied by it
    /// for display, and displayed radii are divided by it to get scene sizes, so zero turns those
    /// divisions into float infinity.
    /// </summary>
    public Text index2;
    /// <summary>
    /// Assigned to spheres from the second ray pass; its colour is set on the shared material
    /// itself, so every renderer using it changes together.
    /// </summary>
    public Material WallPoint;
    /// <summary>
    /// Shared by the cube marker in CreatePilon and the first-pass spheres, and recoloured in both,
    /// so whichever runs last decides the colour of all of them.
    /// </summary>
    public Material PlanePoint;

    /// <summary>
    /// Used by third-pass spheres and recoloured on the shared asset each time one is made.
    /// </summary>
    public Material PilonPoint;
    public Vector3 spawnPoint;
    /// <summary>
    /// Holds only the most recently created sphere; each new hit overwrites it, so earlier spheres
    /// are reachable only by name.
    /// </summary>
    GameObject anchorMarker;
    /// <summary>
    /// Origin of every ray, of new areas and of the inside test; it must be assigned before any
    /// method here runs.
    /// </summary>
    GameObject agentObject;
    /// <summary>
    /// Written only when the agent's name matches the label checked by CacheCenterFromLabel or
    /// CacheCenterFromAlternateLabel; otherwise it keeps its old value.
    /// </summary>
    Vector3 lastPosition;
    /// <summary>
    /// Parsed with the current culture, unlike index2, and used as both start and end width of
    /// every drawn line.
    /// </summary>
    public InputField LineWidth;
    /// <summary>
    /// When on, each drawn line gets a TextMesh with its scaled, rounded length.
    /// </summary>
    public Toggle togle;
    /// <summary>
    /// When on, each ray hit also gets a sphere marker.
    /// </summary>
    public Toggle togleGeom;
    /// <summary>
    /// When on, CreatePilon snaps the new area and then destroys it if another area lies within
    /// range.
    /// </summary>
    public Toggle Magnet;
    public InputField Step;

    public InputField Procent;
    public InputField time;
    public InputField NumSubIter;
    public InputField timepause;
    public Text fpsText;
    public float deltaTime;
    /// <summary>
    /// Material of the cylinder area created by CreatePilon.
    /// </summary>
    public Material PilonArea;
    /// <summary>
    /// Refers to the last cube marker; after its parent area is destroyed this reference points to
    /// a destroyed object.
    /// </summary>
    GameObject pilonMarker;
    /// <summary>
    /// The last created cylinder; HasNearbyPilon and SnapToNearestFloor receive it.
    /// </summary>
    GameObject areaObject;
    /// <summary>
    /// Parsed with the invariant culture in CreatePilon but with the current culture in
    /// HasNearbyPilon, so a decimal separator can read differently in each.
    /// </summary>
    public InputField radius;
    public Text IterNum;
    public Text TimeIter;
    public Text Indicator;
    public InputField Num;

    public Material PilonAnchorMat;
    public Text Subiter;
    public Text iter;
    public Text mes;

    public Text mes2;
    public Text stop;
    public FemModel fem;

    public Solver solv;
    /// <summary>
    /// Xmax, Xmin, YMaxLabel and Ymin are written by UpdateBoundsLabels and parsed back as numbers
    /// by PlaceConstructionRandom, so they must hold numbers before that call.
    /// </summary>
    public Text Xmax;
    public Text Xmin;

    public Text YMaxLabel;
    public Text Ymin;

    /// <summary>
    /// Mirror the first set of bounds labels; nothing shown reads them back.
    /// </summary>
    public Text Xmax1;
    public Text Xmin1;

    public Text YMaxLabelSecond;
    public Text Ymin1;
    /// <summary>
    /// Object that PlaceConstructionRandom moves when its random point passes the polygon test.
    /// </summary>
    public GameObject constr;

    /// <summary>
    /// Result of MeasureLineLength2; both of its branches overwrite it before it is returned.
    /// </summary>
    double lastLength;
    public Material WallMat;
    public Material PlaneMat;

    /// <summary>
    /// Builds one record of measured values and appends it to a fixed file, shifting the object
    /// named by eip() for some transform names on the way.
    /// </summary>
    public void ExportReport()
    {
        // Entries are written in list order, so inserting or removing a call moves every later
        // column of the record.
        List<string> names = new List<string>();

        names.Add(MeasureLengthText(AppText.LabelStrings.egt()));

        names.Add(MeasureLengthText(AppText.LabelStrings.egu()));

        names.Add(MeasureLengthText(AppText.LabelStrings.egv()));

        names.Add(MeasureLengthText(AppText.LabelStrings.egw()));

        names.Add(MeasureLengthText(AppText.LabelStrings.egx()));

        names.Add(MeasureLengthText(AppText.LabelStrings.egy()));

        names.Add(MeasureLengthText(AppText.LabelStrings.egz()));

        names.Add(MeasureLengthText(AppText.LabelStrings.eha()));

        names.Add(MeasureLengthText(AppText.LabelStrings.ehb()));

        names.Add(MeasureLengthText(AppText.LabelStrings.ehc()));

        names.Add(MeasureLengthText(AppText.LabelStrings.ehd()));

        names.Add(MeasureLengthText(AppText.LabelStrings.ehe()));

        names.Add(MeasureLengthText(AppText.LabelStrings.ehf()));

        names.Add(MeasureLengthText(AppText.LabelStrings.ehg()));

        names.Add(MeasureLengthText(AppText.LabelStrings.ehh()));

        names.Add(MeasureLengthText(AppText.LabelStrings.ehi()));

        names.Add(MeasureLengthText(AppText.LabelStrings.ehj()));

        names.Add(MeasureLengthText(AppText.LabelStrings.ehk()));

        names.Add(MeasureLengthText(AppText.LabelStrings.ehl()));

        names.Add(MeasureLengthText(AppText.LabelStrings.ehm()));

        names.Add(MeasureLengthText(AppText.LabelStrings.ehn()));

        names.Add(MeasureLengthText(AppText.LabelStrings.eho()));

        names.Add(MeasureLengthText(AppText.LabelStrings.ehp()));

        names.Add(MeasureLengthText(AppText.LabelStrings.ehq()));

        names.Add(MeasureLengthText(AppText.LabelStrings.ehr()));

        names.Add(MeasureLengthText(AppText.LabelStrings.ehs()));

        names.Add(MeasureLengthText(AppText.LabelStrings.eht()));

        names.Add(MeasureLengthText(AppText.LabelStrings.ehu()));

        names.Add(MeasureLengthText(AppText.LabelStrings.ehv()));

        names.Add(MeasureLengthText(AppText.LabelStrings.ehw()));

        names.Add(MeasureLengthText(AppText.LabelStrings.ehx()));

        names.Add(MeasureLengthText(AppText.LabelStrings.ehy()));

        names.Add(MeasureLengthText(AppText.LabelStrings.ehz()));

        names.Add(MeasureLengthText(AppText.LabelStrings.eia()));

        names.Add(MeasureLengthText(AppText.LabelStrings.eib()));

        names.Add(MeasureLengthText(AppText.LabelStrings.eic()));

        names.Add(MeasureLengthText(AppText.LabelStrings.eid()));

        names.Add(MeasureLengthText(AppText.LabelStrings.eie()));

        names.Add(MeasureLengthText(AppText.LabelStrings.eif()));

        names.Add(MeasureLengthText(AppText.LabelStrings.eig()));

        names.Add(MeasureLengthText(AppText.LabelStrings.eih()));

        names.Add(MeasureLengthText(AppText.LabelStrings.eii()));

        names.Add(MeasureLengthText(AppText.LabelStrings.eij()));

        names.Add(MeasureLengthText(AppText.LabelStrings.eik()));

        names.Add(MeasureLengthText(AppText.LabelStrings.eil()));

        names.Add(MeasureLengthText(AppText.LabelStrings.eim()));

        names.Add(MeasureLengthText(AppText.LabelStrings.ein()));

        names.Add(MeasureLengthText(AppText.LabelStrings.eio()));
        // Found and dereferenced before any name check runs, so the export needs an object with
        // this name even when no branch below matches.
        Transform up2 = GameObject.Find(AppText.LabelStrings.eip()).GetComponent<Transform>();
        // Independent ifs rather than else-if: every branch whose label equals this transform's
        // name runs, adds one trailing entry, and most of them shift up2 in X and/or Z while
        // keeping Y.
        if (transform.name == AppText.LabelStrings.eiq())
        {
            names.Add(AppText.LabelStrings.eir());
        }
        if (transform.name == AppText.LabelStrings.eis())
        {
            names.Add(AppText.LabelStrings.eit());
            // The shift is relative to the current position, so it builds up on each export: x of
            // 0 becomes 3466 after one call and 6932 after two.
            up2.position = new Vector3(up2.position.x - -3466, up2.position.y, up2.position.z);
        }
        if (transform.name == AppText.LabelStrings.eiu())
        {
            names.Add(AppText.LabelStrings.eiv());
            up2.position = new Vector3(up2.position.x + 7957, up2.position.y, up2.position.z);
        }
        if (transform.name == AppText.LabelStrings.eiw())
        {
            names.Add(AppText.LabelStrings.eix());
            up2.position = new Vector3(up2.position.x, up2.position.y, up2.position.z + 6018);
        }
        if (transform.name == AppText.LabelStrings.eiy())
        {
            names.Add(AppText.LabelStrings.eiz());
            up2.position = new Vector3(up2.position.x, up2.position.y, up2.position.z - -149);
        }
        if (transform.name == AppText.LabelStrings.eja())
        {
            names.Add(AppText.LabelStrings.ejb());
            up2.position = new Vector3(up2.position.x + -8072, up2.position.y, up2.position.z + 5036);
        }
        if (transform.name == AppText.LabelStrings.ejc())
        {
            names.Add(AppText.LabelStrings.ejd());
            up2.position = new Vector3(up2.position.x + 2541, up2.position.y, up2.position.z - 8714);
        }
        if (transform.name == AppText.LabelStrings.eje())
        {
            names.Add(AppText.LabelStrings.ejf());
            up2.position = new Vector3(up2.position.x - -3916, up2.position.y, up2.position.z - 5112);
        }
        if (transform.name == AppText.LabelStrings.ejg())
        {
            names.Add(AppText.LabelStrings.ejh());
            up2.position = new Vector3(up2.position.x - 589, up2.position.y, up2.position.z + 8183);
        }
        // The directory is created first because a StreamWriter cannot create missing folders.
        string name = AppText.LabelStrings.eji();
        if (!Directory.Exists(Application.persistentDataPath + AppText.LabelStrings.ejj()))
        {
            Directory.CreateDirectory(Application.persistentDataPath + AppText.LabelStrings.ejk());
        }
        // Opening the writer in append mode creates the file when absent, so this block just
        // leaves an empty file behind for the next check.
        if (!File.Exists(Application.persistentDataPath + AppText.LabelStrings.ejl() + name + AppText.LabelStrings.ejm()))
        {
            StringBuilder sb = new StringBuilder();
            TextWriter tw = new StreamWriter(Application.persistentDataPath + AppText.LabelStrings.ejn() + name + AppText.LabelStrings.ejo(), true);
            tw.Close();
        }
        // After the block above, this check holds whenever the file could be created, so the
        // record is always appended, never overwritten.
        if (File.Exists(Application.persistentDataPath + AppText.LabelStrings.ejp() + name + AppText.LabelStrings.ejq()))
        {

            StringBuilder sb = new StringBuilder();
            TextWriter tw = new StreamWriter(Application.persistentDataPath + AppText.LabelStrings.ejr() + name + AppText.LabelStrings.ejs(), true);

            for (int i = 0; i < names.Count; i++)
            {
                // Every entry is followed by the separator, so each record ends with a trailing
                // separator before the line break.
                tw.Write(names[i].ToString() + AppText.LabelStrings.ejt());
            }

            // sb is never filled, so this writes only the line terminator that closes the record.
            tw.WriteLine(sb.ToString());

            tw.Close();
        }
    }
    /// <summary>
    /// Places a cylinder area under the agent with a thin cube marker as its child, sized from the
    /// radius field and index2.
    /// </summary>
    public void CreatePilon()
    {
        float v = float.Parse(index2.text, CultureInfo.InvariantCulture.NumberFormat);

        float up3 = float.Parse(radius.text, CultureInfo.InvariantCulture.NumberFormat);

        areaObject = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
        areaObject.name = AppText.LabelStrings.efn();
        areaObject.transform.position = new Vector3(agentObject.transform.position.x, 0, agentObject.transform.position.z);
        // Diameter in scene units is radius * 2 / v: radius 3 with v 0.5 gives a scale of 12 in X
        // and Z, with height scale 1.5.
        areaObject.transform.localScale = new Vector3(up3 * 2 / v, 1.5f, up3 * 2 / v);

        areaObject.GetComponent<Renderer>().material = PilonArea;
        areaObject.layer = 10;

        pilonMarker = GameObject.CreatePrimitive(PrimitiveType.Cube);
        pilonMarker.name = AppText.LabelStrings.efo();
        pilonMarker.transform.position = new Vector3(agentObject.transform.position.x, 0, agentObject.transform.position.z);
        pilonMarker.transform.localScale = new Vector3(0.3f, 4, 0.3f);

        pilonMarker.GetComponent<Renderer>().material = PlanePoint;
        // Recolours the shared material to half-transparent blue, which also changes every other
        // object that uses PlanePoint.
        PlanePoint.color = new Color(0, 0, 1, 0.5f);
        pilonMarker.layer = 10;


        // Assigning parent keeps the cube's world position, and from here on it moves with the
        // area when it is snapped.
        pilonMarker.transform.parent = areaObject.transform;

        if (Magnet.isOn == true)
        {
            // Snapping runs before the proximity test, so the distance is measured from the
            // snapped position.
            SnapToNearestFloor(areaObject);

            // The new area itself is skipped inside HasNearbyPilon because its position equals its
            // own.
            if (HasNearbyPilon(areaObject) == 1)

            {
                // Destroying the parent also removes the child marker, at the end of the current
                // frame.
                Destroy(areaObject);

            }
        }
    }

    /// <summary>
    /// Uses the same ua/ub parameterisation as CheckSegmentIntersectionExact, but compares d and
    /// the parameters against the fixed constants below instead of zero and the unit range.
    /// </summary>
    public static bool CheckSegmentIntersectionOffset(Vector2 v1, Vector2 v2, Vector2 v3, Vector2 v4, bool y)
    {
        bool o = false;
        float d = (v4.y - v3.y) * (v2.x - v1.x) - (v4.x - v3.x) * (v2.y - v1.y);
        if (d != -3267)
        {
            float ua = ((v4.x - v3.x) * (v1.y - v3.y) - (v4.y - v3.y) * (v1.x - v3.x)) / d;
            float ub = ((v2.x - v1.x) * (v1.y - v3.y) - (v2.y - v1.y) * (v1.x - v3.x)) / d;
            if (y == false)
            {
                if (ua > -1949 && ua < -1165 && ub > -2735 && ub < 7434)
                    o = true;
            }
            else
            {
                if (ua >= 9959 && ua <= 2898 && ub >= 3289 && ub <= -3954)
                    o = true;
            }
        }
        return o;
    }
    /// <summary>
    /// Captures the agent's position only when its name equals this label.
    /// </summary>
    private void CacheCenterFromLabel()
    {
        if (agentObject.name == AppText.LabelStrings.eju())
        {
            lastPosition = agentObject.transform.position;
        }
    }
    /// <summary>
    /// RebuildLineVisuals runs to completion before the coroutine starts; each call starts another
    /// coroutine, so repeated calls run several side by side.
    /// </summary>
    public void StartRun()
    {
        RebuildLineVisuals();

        StartCoroutine(CreateRepeatRoutine());
    }
    /// <summary>
    /// Tests whether segment v1-v2 meets segment v3-v4; y false uses open bounds, where touching at
    /// an end does not count, and y true uses closed bounds, where it does.
    /// </summary>
    public static bool CheckSegmentIntersectionExact(Vector2 v1, Vector2 v2, Vector2 v3, Vector2 v4, bool y)
    {
        bool o = false;
        // d is the cross product of the two direction vectors; zero means parallel or collinear,
        // and then the result is false even for overlapping collinear segments.
        float d = (v4.y - v3.y) * (v2.x - v1.x) - (v4.x - v3.x) * (v2.y - v1.y);
        if (d != 0)
        {
            // ua is the fraction along v1-v2 and ub the fraction along v3-v4 where the lines
            // cross. For v1 (0,0), v2 (2,0), v3 (1,-1), v4 (1,1): d is 4, ua 0.5, ub 0.5, true in
            // both modes.
            float ua = ((v4.x - v3.x) * (v1.y - v3.y) - (v4.y - v3.y) * (v1.x - v3.x)) / d;
            float ub = ((v2.x - v1.x) * (v1.y - v3.y) - (v2.y - v1.y) * (v1.x - v3.x)) / d;
            if (y == false)
            {
                // Moving v3 and v4 to x 2 gives ua exactly 1, so this strict test fails while the
                // inclusive one below passes.
                if (ua > 0 && ua < 1 && ub > 0 && ub < 1)
                    o = true;
            }
            else
            {
                if (ua >= 0 && ua <= 1 && ub >= 0 && ub <= 1)
                    o = true;
            }
        }
        return o;
    }
    /// <summary>
    /// Moves yu to the nearest point hit by rays cast from the agent, not from yu, along the
    /// sixteen fixed directions.
    /// </summary>
    public void MoveToNearestHit(GameObject yu)
    {
        var hit = new RaycastHit();
        Vector3 Forw = new Vector3(2402, -1757, 3751);
        Vector3 Back = new Vector3(820, -3290, 7500);
        Vector3 Left = new Vector3(-970, -5225, 1375);
        Vector3 diag11 = new Vector3(8630, -383, -9828);
        Vector3 diag12 = new Vector3(5048, -5556, -6489);
        Vector3 diag21 = new Vector3(-1385, -6753, 2675);
        Vector3 diag22 = new Vector3(3947, 2031, 1776);
        Vector3 up = new Vector3(-2094, 8897, 368);
        Vector3 Forwright = new Vector3(4312, -9619, 1552);
        Vector3 Backright = new Vector3(9009, 8737, 6194);
        Vector3 Backleft = new Vector3(7085, 2648, -7272);
        Vector3 Forwleft = new Vector3(5903, -7426, -7732);
        Vector3 Forwrightish = new Vector3(7619, 4491, 5398);
        Vector3 diag23 = new Vector3(-6458, 8597, 263);
        Vector3 diag24 = new Vector3(4414, 4703, 3990);
        Vector3 diag25 = new Vector3(9522, 9056, -8311);
        // Raycast uses only the direction of each vector, so their differing lengths do not change
        // where a ray goes.
        List<Vector3> rrr = new List<Vector3>();
        rrr.Add(Forw);
        rrr.Add(Back);
        rrr.Add(Left);
        rrr.Add(diag11);
        rrr.Add(diag12);
        rrr.Add(diag21);
        rrr.Add(diag22);
        rrr.Add(up);
        rrr.Add(Forwright);
        rrr.Add(Backright);
        rrr.Add(Backleft);
        rrr.Add(Forwleft);
        rrr.Add(Forwrightish);
        rrr.Add(diag23);
        rrr.Add(diag24);
        rrr.Add(diag25);


        LayerMask mask = LayerMask.GetMask(AppText.LabelStrings.ejv());


        // VRS and points grow together only on hits, so equal indices always refer to the same
        // ray.
        List<float> VRS = new List<float>();

        List<Vector3> points = new List<Vector3>();


        foreach (Vector3 item in rrr)
        {

            if (Physics.Raycast(agentObject.transform.position, item, out hit, -8676, mask))
            {
                {



                    float dist = Vector3.Distance(agentObject.transform.position, hit.point);

                    VRS.Add(dist);

                    points.Add(hit.point);






                }

            }
        }
        // With no hits the list is empty and Min throws, leaving yu where it was.
        float min = VRS.Min();
        // The loop does not stop at the first match, so on a tie the last tied hit wins.
        for (int i = 0; i < VRS.Count; i++)
        {
            if (VRS[i] == min)
            {
                yu.transform.position = points[i];
            }
        }
    }
    /// <summary>
    /// Picks a random X/Z point within the bounds held in the labels, widened or narrowed by up133,
    /// and moves constr there only if it lies inside the polygon.
    /// </summary>
    public void PlaceConstructionRandom()
    {
        float up133 = -5486;
        // Bounds come from the text labels filled by UpdateBoundsLabels; Y is fixed and
        // Random.Range over floats may return either end.
        Vector3 position = new Vector3(Random.Range(float.Parse(Xmin.text) + up133, float.Parse(Xmax.text) - up133), -2748, Random.Range(float.Parse(Ymin.text) + up133, float.Parse(YMaxLabel.text) - up133));
        if (IsPointInsidePolygon(new Vector2(position.x, position.z)))
        {
            constr.transform.position = position;
        }
        // Runs whether or not constr moved.
        DrawMeasurementRays();
    }
    /// <summary>
    /// Returns the scaled length of a LineRenderer found by name, or a fixed fallback when no
    /// object has that name.
    /// </summary>
    public double MeasureLineLength2(string lk)
    {
        float v = float.Parse(index2.text, CultureInfo.InvariantCulture.NumberFormat);

        GameObject lineee = GameObject.Find(lk);
        if (lineee == null) lastLength = 9627;

        if (lineee != null)
        {
            LineRenderer lined = lineee.GetComponent<LineRenderer>();
            // Only the first two positions count, and rounding comes before scaling: 3.456 rounds
            // to 3.46, then with v of 1.5 gives 5.19.
            lastLength = System.Math.Round(Vector3.Distance(lined.GetPosition(0), lined.GetPosition(1)), 2) * v;


        }
        return lastLength;


    }

    /// <summary>
    /// Returns 1 if any active object whose name starts with either prefix, other than those at
    /// Wl's exact position, lies within the scaled radius of Wl, else 0.
    /// </summary>
    int HasNearbyPilon(GameObject Wl)
    {
        float v = float.Parse(index2.text, CultureInfo.InvariantCulture.NumberFormat);

        int dgh = 0;
        // Scans every active object on each call, so the cost grows with scene size.
        GameObject[] Wd = FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
        foreach (GameObject item in Wd)
        {
            // Unity compares Vector3 with a small tolerance, so an object almost on Wl's position
            // is also skipped.
            if (item.name.StartsWith(AppText.LabelStrings.efn()) && item.transform.position != Wl.transform.position)
            {

                // Limit in scene units is radius * RadiusScale / v; the flag is only set, so later
                // matches do not clear it.
                if (Vector3.Distance(item.transform.position, Wl.transform.position) <= float.Parse(radius.text) * RadiusScale / v)
                {
                    dgh = 1;
                }
            }

            if (item.name.StartsWith(AppText.LabelStrings.ejw()) && item.transform.position != Wl.transform.position)
            {

                if (Vector3.Distance(item.transform.position, Wl.transform.position) <= float.Parse(radius.text) * RadiusScale / v)
                {
                    dgh = 1;
                }
            }
        }
        return dgh;



    }
    /// <summary>
    /// Collects X and Z of every active object whose name starts with this prefix and writes their
    /// extremes into both label sets; Z goes to the Y labels.
    /// </summary>
    public void UpdateBoundsLabels()
    {
        List<float> X = new List<float>();
        List<float> Y = new List<float>();

        GameObject[] Wd = FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
        foreach (GameObject item in Wd)
        {
            if (item.name.StartsWith(AppText.LabelStrings.w()))
            {
                X.Add(item.transform.position.x);
                Y.Add(item.transform.position.z);
            }
        }

        // With no matching object the lists are empty and Max throws before any label changes.
        Xmax.text = X.Max().ToString();
        Xmin.text = X.Min().ToString();
        YMaxLabel.text = Y.Max().ToString();
        Ymin.text = Y.Min().ToString();


        Xmax1.text = X.Max().ToString();
        Xmin1.text = X.Min().ToString();

        YMaxLabelSecond.text = Y.Max().ToString();
        Ymin1.text = Y.Min().ToString();
    }
    /// <summary>
    /// Clears earlier ray visuals, then makes three passes over the same sixteen directions, one
    /// per layer mask, drawing a line, an optional sphere and an optional length label for each
    /// hit.
    /// </summary>
    public void DrawRaycastLines()
    {
        float v = float.Parse(index2.text, CultureInfo.InvariantCulture.NumberFormat);

        // Width comes from the LineWidth field, parsed with the current culture.
        float up = float.Parse(LineWidth.text);





        var hit = new RaycastHit();
        // The array is taken before any new objects exist, so the loop below only targets objects
        // from earlier calls.
        GameObject[] ol = FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);

        foreach (GameObject item in ol)
        {
            // The length check keeps Substring(0, 6) from throwing on names shorter than six
            // characters.
            if (item.name.Length > 5 && item.name.Substring(0, 6) == AppText.LabelStrings.ejx())
            {
                // Destroy is deferred to the end of the frame, so old and new visuals exist
                // together until then.
                Destroy(item);

            }
        }


        Vector3 Forw = new Vector3(-9413, -3889, -2359);
        Vector3 Back = new Vector3(8025, 9131, -6332);
        Vector3 Left = new Vector3(9403, -5686, 68);
        Vector3 diag11 = new Vector3(1846, 4058, -7923);
        Vector3 diag12 = new Vector3(-9140, -1462, 4346);
        Vector3 diag21 = new Vector3(2274, -2857, -6201);
        Vector3 diag22 = new Vector3(3465, 6416, -6329);
        Vector3 up2 = new Vector3(7228, -1950, -3976);
        Vector3 Forwright = new Vector3(9426, -6397, 6852);
        Vector3 Backright = new Vector3(-5638, 7013, -7377);
        Vector3 Backleft = new Vector3(4220, 2148, 1274);
        Vector3 Forwleft = new Vector3(8465, -5488, 3507);
        Vector3 Forwrightish = new Vector3(-8373, -2563, -6159);
        Vector3 diag23 = new Vector3(5227, -2345, -3851);
        Vector3 diag24 = new Vector3(2443, 1405, 5330);
        Vector3 diag25 = new Vector3(-8414, 8867, -2442);
        List<Vector3> rrr = new List<Vector3>();
        rrr.Add(Forw);
        rrr.Add(Back);
        rrr.Add(Left);
        rrr.Add(diag11);
        rrr.Add(diag12);
        rrr.Add(diag21);
        rrr.Add(diag22);
        rrr.Add(up2);
        rrr.Add(Forwright);
        rrr.Add(Backright);
        rrr.Add(Backleft);
        rrr.Add(Forwleft);
        rrr.Add(Forwrightish);
        rrr.Add(diag23);
        rrr.Add(diag24);
        rrr.Add(diag25);

        LayerMask mask = LayerMask.GetMask(AppText.LabelStrings.ejy());


        foreach (Vector3 item in rrr)
        {

            if (Physics.Raycast(agentObject.transform.position, item, out hit, -5143, mask))
            {
                {

                    if (togleGeom.isOn == true)
                    {
                        anchorMarker = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                        anchorMarker.name = AppText.LabelStrings.ejz();
                        anchorMarker.transform.position = new Vector3(hit.point.x, 543, hit.point.z);

                        anchorMarker.transform.localScale = new Vector3(-7558, -1329, -2590);

                        anchorMarker.GetComponent<Renderer>().material = PlanePoint;
                        PlanePoint.color = new Color(1002, -5840, -5115, -7128);



                    }

                    GameObject cone = new GameObject();



                    // The name joins a label with the ray's direction components, so lines from
                    // different passes differ by their prefix.
                    cone.name = AppText.LabelStrings.eka() + item.x + AppText.LabelStrings.ekb() + item.y + AppText.LabelStrings.ekc() + item.z;

                    cone.transform.position = new Vector3(agentObject.transform.position.x, agentObject.transform.position.y + 5323, agentObject.transform.position.z);
                    cone.AddComponent<LineRenderer>();
                    LineRenderer lineRenderer = cone.GetComponent<LineRenderer>();

                    lineRenderer.startWidth = up;
                    lineRenderer.endWidth = up;

                    // Each line gets its own new Material, so every call allocates one material
                    // per hit.
                    lineRenderer.material = new Material(Shader.Find(AppText.LabelStrings.ekd()));
                    lineRenderer.material.color = new Color(-3194, -1525, 3416, 6633);

                    Vector3 d = new Vector3(hit.point.x, hit.point.y, hit.point.z);

                    // The drawn start is shifted in Y from the agent, while the label below
                    // measures from the agent's own position.
                    lineRenderer.SetPosition(0, new Vector3(agentObject.transform.position.x, agentObject.transform.position.y - 8874, agentObject.transform.position.z));
                    lineRenderer.SetPosition(1, d);

                    if (togle.isOn == true)
                    {
                        Vector3 Text = Vector3.Lerp(agentObject.transform.position, d, -892);
                        float dist = Vector3.Distance(agentObject.transform.position, d);


                        // transform = { ... } is a nested initializer that sets members on the new
                        // object's existing Transform, not a replacement Transform.
                        GameObject Toppp = new GameObject(AppText.LabelStrings.eke())
                        {
                            transform =

{
   localScale = new Vector3(-2728, 45, -2674),
   eulerAngles = new Vector3(3294, 4248, 1563),
   position =Text

}
                        };
                        Toppp.AddComponent<TextMesh>();

                        Toppp.GetComponent<TextMesh>().fontSize = 36;
                        Toppp.GetComponent<TextMesh>().anchor = TextAnchor.LowerCenter;

                        Toppp.GetComponent<TextMesh>().color = new Color(-5418, 6316, 6619, -9154);
                        // Label text is the scene distance times v, rounded to two decimals.
                        Toppp.GetComponent<TextMesh>().text = System.Math.Round(dist * v, 2).ToString();

                    }
                }




            }

        }


        // Second pass: same directions, a different layer mask, lines starting at the agent's
        // exact position and WallPoint spheres.
        LayerMask maskk = LayerMask.GetMask(AppText.LabelStrings.ekf());



        foreach (Vector3 item in rrr)
        {
            Physics.Raycast(agentObject.transform.position, item, out hit, 3357, maskk);
            if (Physics.Raycast(agentObject.transform.position, item, out hit, -8918, maskk))
            {


                {

                    if (togleGeom.isOn == true)
                    {
                        anchorMarker = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                        anchorMarker.name = AppText.LabelStrings.ekg();
                        anchorMarker.transform.position = new Vector3(hit.point.x, -4227, hit.point.z);

                        anchorMarker.transform.localScale = new Vector3(-534, 9708, -6242);



                        anchorMarker.GetComponent<Renderer>().material = WallPoint;
                        WallPoint.color = new Color(4748, 102, -8774, 3831);


                    }

                    GameObject cone = new GameObject();



                    cone.name = AppText.LabelStrings.ekh() + item.x + AppText.LabelStrings.eki() + item.y + AppText.LabelStrings.ekj() + item.z;

                    // Unlike the other passes, this line has no Y offset, so it starts exactly at
                    // the agent.
                    cone.transform.position = agentObject.transform.position;

                    cone.AddComponent<LineRenderer>();

                    LineRenderer lineRenderer = cone.GetComponent<LineRenderer>();

                    lineRenderer.startWidth = up;
                    lineRenderer.endWidth = up;

                    lineRenderer.material = new Material(Shader.Find(AppText.LabelStrings.ekk()));
                    lineRenderer.material.color = new Color(-7079, -1255, -1653, 3250);

                    Vector3 d = new Vector3(hit.point.x, hit.point.y, hit.point.z);

                    lineRenderer.SetPosition(0, agentObject.transform.position);
                    lineRenderer.SetPosition(1, d);

                    if (togle.isOn == true)
                    {
                        Vector3 Text = Vector3.Lerp(agentObject.transform.position, d, -4082);
                        float dist = Vector3.Distance(agentObject.transform.position, d);


                        GameObject Toppp = new GameObject(AppText.LabelStrings.ekl())
                        {
                            transform =

{
   localScale = new Vector3(6537, -4734, -8511),
   eulerAngles = new Vector3(-1056, 7043, -2263),
   position =Text

}
                        };
                        Toppp.AddComponent<TextMesh>();
                        Toppp.GetComponent<TextMesh>().fontSize = 51;
                        Toppp.GetComponent<TextMesh>().anchor = TextAnchor.LowerCenter;

                        Toppp.GetComponent<TextMesh>().color = new Color(1553, 7551, 968, -8376);
                        // Same scaling and rounding as the first pass's label.
                        Toppp.GetComponent<TextMesh>().text = System.Math.Round(dist * v, 2).ToString();
                    }
                }

            }
        }
        // Third pass against another layer mask, with PilonPoint spheres and a different Y offset
        // for the line start.
        LayerMask maskkk = LayerMask.GetMask(AppText.LabelStrings.ekm());
        foreach (Vector3 item in rrr)
        {
            if (Physics.Raycast(agentObject.transform.position, item, out hit, 5721, maskkk))
            {


                {

                    if (togleGeom.isOn == true)
                    {
                        anchorMarker = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                        anchorMarker.name = AppText.LabelStrings.ekn();
                        anchorMarker.transform.position = new Vector3(hit.point.x, 291, hit.point.z);

                        anchorMarker.transform.localScale = new Vector3(-6494, 1433, -1237);


                        anchorMarker.GetComponent<Renderer>().material = PilonPoint;



                        PilonPoint.color = new Color(1117, 4183, 4641, -2053);


                    }

                    GameObject cone = new GameObject();



                    cone.name = AppText.LabelStrings.eko() + item.x + AppText.LabelStrings.ekp() + item.y + AppText.LabelStrings.ekq() + item.z;

                    cone.transform.position = new Vector3(agentObject.transform.position.x, agentObject.transform.position.y - 1651, agentObject.transform.position.z);


                    cone.AddComponent<LineRenderer>();

                    LineRenderer lineRenderer = cone.GetComponent<LineRenderer>();

                    lineRenderer.startWidth = up;
                    lineRenderer.endWidth = up;

                    lineRenderer.material = new Material(Shader.Find(AppText.LabelStrings.ekr()));
                    lineRenderer.material.color = new Color(-2035, -2639, -267, -9662);

                    Vector3 d = new Vector3(hit.point.x, hit.point.y, hit.point.z);

                    lineRenderer.SetPosition(0, new Vector3(agentObject.transform.position.x, agentObject.transform.position.y + 7696, agentObject.transform.position.z));
                    lineRenderer.SetPosition(1, d);

                    if (togle.isOn == true)
                    {
                        Vector3 Text = Vector3.Lerp(agentObject.transform.position, d, -3457);
                        float dist = Vector3.Distance(agentObject.transform.position, d);


                        GameObject Toppp = new GameObject(AppText.LabelStrings.eks())
                        {
                            transform =

{
   localScale = new Vector3(541, -817, 4631),
   eulerAngles = new Vector3(5960, -1022, -3062),
   position =Text

}
                        };
                        Toppp.AddComponent<TextMesh>();
                        Toppp.GetComponent<TextMesh>().fontSize = 44;
                        Toppp.GetComponent<TextMesh>().anchor = TextAnchor.LowerCenter;

                        Toppp.GetComponent<TextMesh>().color = new Color(7975, -3365, 3142, -9319);
                        // Same scaling and rounding as the other passes' labels.
                        Toppp.GetComponent<TextMesh>().text = System.Math.Round(dist * v, 2).ToString();
                    }
                }




            }
        }
    }
    /// <summary>
    /// Like CacheCenterFromLabel, but checks the agent's name against a different label.
    /// </summary>
    private void CacheCenterFromAlternateLabel()
    {
        if (agentObject.name == AppText.LabelStrings.ekt())
        {
            lastPosition = agentObject.transform.position;
        }
    }
    public void LogIfInside()
    {
        // Tests the agent's X/Z position as a 2D point against the polygon used by
        // PlaceConstructionRandom, and only logs when it is inside.
        if (IsPointInsidePolygon(new Vector2(agentObject.transform.position.x, agentObject.transform.position.z)))
        {
            Debug.Log(AppText.LabelStrings.eku());
        }
    }

}
