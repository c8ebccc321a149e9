/*
 * Lets the user draw flat wall strips on the ground by clicking two points while a toggle is on
 * and its panel is active in the hierarchy. Each frame Update runs PlaceWallTypeA, which raycasts
 * the mouse onto the y = 0 plane and records clicks in wallPoints. With one point stored, it shows
 * a short-lived preview cube and a length readout. With two points, it builds the permanent cube,
 * two end labels and a named empty object, all under WallContainer, then clears the points and
 * switches the toggle off. Pressing Return also ends the drawing session.
 */
using TMPro;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WallDrawer : MonoBehaviour
{
    public Material lineMat;
    /// <summary>
    /// Clicked points, with y replaced by the wall height; holds 0 to 2 entries and is emptied
    /// after each wall or on Return.
    /// </summary>
    List<Vector3> wallPoints;
    public GameObject OsiPanel;
    public Toggle OsiOnOff;
    public Material WallMat;
    public Material WallMatTime;
    public TMP_Dropdown HeightDropdown;
    public TMP_InputField LabelInput;
    public GameObject WallContainer;


    public GameObject UItext;
    void Start()
    {
        wallPoints = new List<Vector3>();

        UItext.GetComponent<TextMeshProUGUI>().text = "0";
    }
    void Update()
    {
        PlaceWallTypeA();
    }

    /// <summary>
    /// Flips OsiOnOff: bal becomes 1 when it was on and 2 when it was off, so each call inverts the
    /// toggle once. ToggleEditMode does the same.
    /// </summary>
    public void OnEditWall()
    {
        int bal = 0;

        if (OsiOnOff.isOn)
        {
            bal = 1;
        }

        if (!OsiOnOff.isOn)
        {
            bal = 2;
        }


        if (bal == 1)
        {

            OsiOnOff.isOn = false;

        }

        if (bal == 2)
        {
            OsiOnOff.isOn = true;
        }
    }

    public void PlaceWallTypeA()
    {
        if (OsiPanel.activeInHierarchy && (OsiOnOff.isOn == true))
        {
            Plane plane = new Plane(Vector3.up, 0);
            float dist;
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

            float wallhigh;
            // The selected option's text is divided by 1000, so "2400" gives a height of 2.4.
            wallhigh = float.Parse(HeightDropdown.options[HeightDropdown.value].text.Trim()) / 1000;
            float wallthick;
            wallthick = 0.01f;


            float line_widthHeight = 0.01f;

            //wall
            if (Input.GetMouseButtonDown(0))
            {
                // The click is handled before the preview checks, so the second click builds the
                // wall in that same frame.
                if (plane.Raycast(ray, out dist))
                {
                    Vector3 point = ray.GetPoint(dist);
                    wallPoints.Add(new Vector3(point.x, wallhigh, point.z));

                }
            }
            //프리뷰

            if (plane.Raycast(ray, out dist))
            {
                Vector3 hitPoint = ray.GetPoint(dist);
                if (wallPoints.Count == 1)
                {
                    Vector3 p1 = wallPoints[0];
                    // p2 takes the hit point's y plus wallhigh, matching p1's stored height, so
                    // the distance is horizontal. With p1 (0, 2.4, 0) and hit (3, 0, 4), the
                    // distance is 5 and the label reads "5000".
                    Vector3 p2 = new Vector3(ray.GetPoint(dist).x, ray.GetPoint(dist).y + wallhigh, ray.GetPoint(dist).z);

                    float distanceMain = Vector3.Distance(p1, p2);
                    Vector3 pos = Vector3.Lerp(p1, p2, 0.5f);
                    UItext.GetComponent<TextMeshProUGUI>().text = ((int)(distanceMain * 1000)).ToString();
                    UItext.transform.position = Input.mousePosition;

                    // A new preview cube is created every frame and destroyed after 0.03 s, so
                    // only the current mouse position stays visible.
                    GameObject preview = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    preview.name = "Preview";
                    preview.transform.position = new Vector3(pos.x, wallhigh + line_widthHeight / 2, pos.z);
                    preview.transform.localScale = new Vector3(distanceMain, line_widthHeight, wallthick);

                    preview.GetComponent<Renderer>().material = WallMatTime;
                    preview.GetComponent<Renderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                    preview.layer = 9;

                    Vector3 relativePos = p2 - p1;
                    // Rotating Vector3.left onto the segment direction lines the cube's X axis,
                    // which carries the length, up with the segment.
                    Vector3 rot = Quaternion.FromToRotation(Vector3.left, relativePos).eulerAngles;
                    preview.transform.rotation = Quaternion.Euler(new Vector3(rot.x, rot.y, rot.z));
                    Destroy(preview, 0.03f);


                }




                if (wallPoints.Count == 2)
                {
                    UItext.GetComponent<TextMeshProUGUI>().text = "0";

                    Vector3 p1 = wallPoints[0];

                    // In the frame of the second click, this hit point equals wallPoints[1].
                    Vector3 p2 = new Vector3(ray.GetPoint(dist).x, ray.GetPoint(dist).y + wallhigh, ray.GetPoint(dist).z);

                    float distanceMain = Vector3.Distance(p1, p2);

                    //m 기준 중심
                    Vector3 pos = Vector3.Lerp(p1, p2, 0.5f);



                    ///벽생성

                    GameObject WALL = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    WALL.name = "WALLLLLLL";
                    WALL.transform.position = new Vector3(pos.x, wallhigh + line_widthHeight / 2, pos.z);
                    // The X scale is the full segment length, matching the preview.
                    WALL.transform.localScale = new Vector3(distanceMain, line_widthHeight, wallthick);

                    WALL.GetComponent<Renderer>().material = WallMat;
                    WALL.GetComponent<Renderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                    WALL.layer = 9;


                    Vector3 relativePos = p2 - p1;
                    Vector3 rot = Quaternion.FromToRotation(Vector3.left, relativePos).eulerAngles;
                    WALL.transform.rotation = Quaternion.Euler(new Vector3(rot.x, rot.y, rot.z));




                    ///부모 설정
                    GameObject WALLparent = new GameObject();




                    WALLparent.transform.parent = WallContainer.transform;

                    // The name encodes both endpoints as x_y_z_x_y_z. The wall cube itself is
                    // parented to WallContainer, not to this object.
                    WALLparent.name = wallPoints[0].x + "_" + wallPoints[0].y + "_" + wallPoints[0].z + "_" + ray.GetPoint(dist).x + "_" + (ray.GetPoint(dist).y + wallhigh) + "_" + ray.GetPoint(dist).z;
                    WALL.transform.parent = WallContainer.transform;

                    ///치수 생성


                    string arg1X = LabelInput.text.Trim();

                    // A Lerp factor of 1 gives p2 and 0 gives p1, so the same label text is placed
                    // at both wall ends.
                    Vector3 pos1 = Vector3.Lerp(p1, p2, 1f);
                    CreateWallLabel("1" + (int)0 + "Label2", arg1X, pos1, 0.06f, new Color(0.0F, 0.0F, 0f), -0.36f, 0f).transform.parent = WallContainer.transform;
                    Vector3 pos2 = Vector3.Lerp(p1, p2, 0f);
                    CreateWallLabel("1" + (int)0 + "Label2", arg1X, pos2, 0.06f, new Color(0.0F, 0.0F, 0f), -0.36f, 0f).transform.parent = WallContainer.transform;


                    // Switching the toggle off makes PlaceWallTypeA do nothing until the toggle is
                    // turned on again.
                    OsiOnOff.isOn = false;
                    wallPoints.Clear();

                    Resources.UnloadUnusedAssets();
                }
            }



            // GetKey is true on every frame the key is held, so holding Return keeps resetting the
            // readout and the points.
            if (Input.GetKey(KeyCode.Return))
            {
                UItext.GetComponent<TextMeshProUGUI>().text = "0";
                OsiOnOff.isOn = false;
                wallPoints.Clear();
                Resources.UnloadUnusedAssets();
            }
        }
    }



    public void ToggleEditMode()
    {
        int bal = 0;

        if (OsiOnOff.isOn)
        {
            bal = 1;
        }

        if (!OsiOnOff.isOn)
        {
            bal = 2;
        }


        if (bal == 1)
        {

            OsiOnOff.isOn = false;
        }

        if (bal == 2)
        {
            OsiOnOff.isOn = true;
        }
    }


    public void ClearScreen()
    {

        // Clears both the depth and color buffers of the active render target to transparent
        // black.
        GL.Clear(true, true, Color.clear);
    }



    public void DrawAxisLines()
    {
        // Draws one immediate-mode line from the origin to (10, 0, 4) in lineMat's color.
        GL.Begin(GL.LINES);
        lineMat.SetPass(0);
        GL.Color(lineMat.color);
        GL.Vertex3(0f, 0f, 0f);
        GL.Vertex3(10f, 0f, 4f);
        GL.End();
    }
    /// <summary>
    /// Unity calls this while drawing gizmos, so the line appears in the Scene view.
    /// </summary>
    void OnDrawGizmos()
    {
        DrawAxisLines();
    }



    /// <summary>
    /// Makes a flat 3D text label: 90 degrees about X lays it face-up, `angle` turns it about Y,
    /// and `height` shifts it along Z from pos.
    /// </summary>
    public GameObject CreateWallLabel(string name, string text, Vector3 pos, float size, Color color, float height, float angle)
    {

        var gameObject = new GameObject(name)
        {
            transform =
            {
                localScale = new Vector3(size, size, size),
                eulerAngles = new Vector3(90, angle, 0),
                position = new Vector3(pos.x, pos.y, pos.z + height)
            }
        };
        gameObject.AddComponent<TextMesh>();
        // Font size 100 together with the small `size` scale gives sharp text at a small world
        // size.
        gameObject.GetComponent<TextMesh>().fontSize = 100;
        gameObject.GetComponent<TextMesh>().anchor = TextAnchor.LowerCenter;
        gameObject.GetComponent<TextMesh>().color = color;
        gameObject.GetComponent<TextMesh>().text = text.ToString();
        gameObject.GetComponent<TextMesh>().fontStyle = FontStyle.Bold;
        return gameObject;
    }
}
