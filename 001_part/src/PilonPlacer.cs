/*
 * Places and marks pile areas in a Unity scene for objects whose names start with given prefixes.
 * AreaPilon puts a scaled cylinder with a cube child at each matched object, and puts both on
 * layer 10. PlaceAnchors first removes its earlier sphere markers. It then casts eight horizontal
 * rays from each matched object and marks hits on a named layer and on layer 10, so it only finds
 * the areas that AreaPilon has already built. BuildMeshTriangles splits matched meshes into one
 * object per triangle, and the mouse handlers drag the attached object.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PilonPlacer : MonoBehaviour
{
    /// <summary>
    /// Holds the divisor text that AreaPilon reads, paired with the radius field below.
    /// </summary>
    public Text index2;
    public Material AnchorMat;
    public Material PilonArea;
    public Material Pilon;
    public Material AreaPilonPoint;

    public Vector3 spawnPoint;

    /// <summary>
    /// Each of these is overwritten by every object created, so after a loop it refers only to the
    /// last one.
    /// </summary>
    GameObject go;
    GameObject go3;

    public InputField radius;
    public Rigidbody myRigidbody;

    private Vector3 mOffset;
    private float mZCoord;


    public void LogFirstMessage()
    {
        Debug.Log(AppText.LabelStrings.efl());
    }

    public void AreaPilon()
    {
        // The index and the radius are parsed with the invariant culture, so a dot is the decimal
        // separator. Zero gives an infinite scale and non-numeric text throws.
        float index = float.Parse(index2.text, System.Globalization.CultureInfo.InvariantCulture);
        float radiusa = float.Parse(radius.text, System.Globalization.CultureInfo.InvariantCulture);



        // Only active objects are returned, sorted by instance ID, so repeated calls visit matches
        // in the same order.
        GameObject[] allObjects = FindObjectsByType<GameObject>(
            FindObjectsInactive.Exclude,
            FindObjectsSortMode.InstanceID);



        foreach (GameObject obj in allObjects)
        {
            // The length check keeps Substring(0, 11) from throwing on shorter names.
            if (obj.name.Length > 10)
            {
                if (obj.name.Substring(0, 11) == AppText.LabelStrings.efm())
                {
                    go = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
                    go.name = AppText.LabelStrings.efn();
                    go.transform.position = obj.transform.position;
                    // A Unity cylinder is 1 unit wide and 2 tall, so with radius 3 and index 2 the
                    // scale is 3, giving a 3-unit diameter and a height of 3.
                    go.transform.localScale = new Vector3((radiusa * 2) / index, 1.5f, (radiusa * 2) / index);



                    go.GetComponent<Renderer>().material = PilonArea;

                    // Layer 10 is the mask used by the second raycast pass in PlaceAnchors, which
                    // is how these areas get red markers.
                    go.layer = 10;

                    go3 = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    go3.name = AppText.LabelStrings.efo();
                    go3.transform.position = obj.transform.position;
                    go3.transform.localScale = new Vector3(0.5f, 4, 0.5f);
                    go3.GetComponent<Renderer>().material = Pilon;

                    Pilon.color = new Color(0, 0, 1, 0.5f);

                    go3.layer = 10;



                    // Assigning parent keeps the cube's world position, so it stays centred at the
                    // anchor object and moves with the cylinder afterwards.
                    go3.transform.parent = go.transform;


                }
            }

           
    
    }
    }

    /// <summary>
    /// Unity finds message methods by exact name, so this lowercase method runs only when something
    /// calls it.
    /// </summary>
    public void start()
    {
        Debug.Log(AppText.LabelStrings.efp());
    }

    //Create New Mesh to Scene
    public void BuildMeshTriangles()
    {
        //Find Mesh in Scene
        GameObject[] allObjects = FindObjectsByType<GameObject>(
        FindObjectsInactive.Exclude,
        FindObjectsSortMode.InstanceID);

        foreach (GameObject obj in allObjects)
        {
            

            //Create Empty GameObject For save
            if (obj.name.Length > 4)
            {
                // Substring(0, 5) is safe only because of the length check above.
                if (obj.name.Substring(0, 5) == AppText.LabelStrings.efq())
                {


                    Mesh mesh = obj.GetComponent<MeshFilter>().mesh;

                    // One new root per matched object groups all of its triangle objects.
                    GameObject emptyGO = new GameObject(AppText.LabelStrings.efr());

                    // Each step of three indices in triangles is one face, so a mesh with 12
                    // indices gives 4 child objects.
                    for (int i = 0; i < mesh.triangles.Length; i += 3)
                    {


                        // Vertex positions are copied in the source mesh's local coordinates. The
                        // new objects keep their default transform, so the source object's
                        // position, rotation and scale are not applied.
                        Vector3 v0 = mesh.vertices[mesh.triangles[i]];
                        Vector3 v1 = mesh.vertices[mesh.triangles[i + 1]];
                        Vector3 v2 = mesh.vertices[mesh.triangles[i + 2]];



                        Vector3[] vertices3 = new Vector3[3]
                        {
                                v0,
                                v1,
                                v2
                            };

                        // With only three vertices, each piece is a single face with indices 0, 1
                        // and 2.
                        int[] triangles3 = new int[]
                        {
                                0,
                                1,
                                2
                            };


                        Mesh mesh1 = new Mesh();
                        mesh1.vertices = vertices3;
                        mesh1.triangles = triangles3;

                        mesh1.RecalculateNormals();
                        mesh1.RecalculateBounds();





                        //Create GameObject mesh to scene
                        GameObject go2 = new GameObject(AppText.LabelStrings.h());


                        //add Mesh Renderer
                        MeshRenderer meshRenderer = go2.AddComponent<MeshRenderer>() as MeshRenderer;


                        //Setting Materials
                        Material[] materials = Resources.LoadAll<Material>(AppText.LabelStrings.bbc());
                        // This needs at least seven materials at that Resources path, or the index
                        // throws.
                        meshRenderer.material = materials[6];


                        //Add Mesh Collider for mesh
                        MeshCollider meshCollider2 = go2.AddComponent<MeshCollider>() as MeshCollider;
                        // The collider and the filter share the same single-triangle mesh.
                        meshCollider2.sharedMesh = mesh1;

                        //Set Color
                        go2.GetComponent<Renderer>().material.color = new Color(0f, 1, 0f, 1f);

                        //Add mesh Filter
                        MeshFilter mesh2 = go2.AddComponent(typeof(MeshFilter)) as MeshFilter;
                        mesh2.mesh = mesh1;

                        //Set mesh Layer for collider it stops colliding with mouse
                        go2.layer = 8;
                        //Set Parent
                        go2.transform.SetParent(emptyGO.transform);

                    }
                    
                }
            }
        }


        
    }

    public void LogSecondMessage()
    {
        Debug.Log(AppText.LabelStrings.efs());
    }


    public float accelerationSpeed = 2f;

    /// <summary>
    /// Clears old markers, then rebuilds them. A repeat call does not stack markers only if efu()
    /// matches the six-character prefix compared here.
    /// </summary>
    public void PlaceAnchors()
    {
        Debug.Log(AppText.LabelStrings.eft());
        //Clear
        GameObject[] allObjects = FindObjectsByType<GameObject>(
        FindObjectsInactive.Exclude,
        FindObjectsSortMode.InstanceID);

        foreach (GameObject obj in allObjects)
        {
            if (obj.name.Length > 5)
            {
                if (obj.name.Substring(0, 6) == AppText.LabelStrings.efu())
                {
                    // Destroying while looping is fine because allObjects is an array snapshot. A
                    // fresh search follows, so destroyed markers aren't hit by the rays.
                    DestroyImmediate(obj);
                }
            }
        }


        //Calculate Anchor points target = location of Lines on object

        GameObject[] allObjects2 = FindObjectsByType<GameObject>(
       FindObjectsInactive.Exclude,
       FindObjectsSortMode.InstanceID);

        foreach (GameObject obj2 in allObjects2)
        {
            if (obj2.name.Length > 10)
            {
                if (obj2.name.Substring(0, 11) == AppText.LabelStrings.efm())
                {


                    // The eight directions lie in the XZ plane, four along the axes and four
                    // diagonal, so the rays cover the compass around each object.
                    RaycastHit hit;
                    Vector3 vector3 = new Vector3(0, 0, 1);
                    Vector3 vector3F = new Vector3(1, 0, 1);
                    Vector3 vector3I = new Vector3(1, 0, 0);
                    Vector3 vector3D = new Vector3(1, 0, -1);
                    Vector3 vector3R = new Vector3(0, 0, -1);
                    Vector3 vector3B = new Vector3(-1, 0, -1);
                    Vector3 vector3Q = new Vector3(-1, 0, 0);
                    Vector3 vector3E = new Vector3(-1, 0, 1);

                    List<Vector3> vector3s = new List<Vector3>();
                  
                    vector3s.Add(vector3);
                    vector3s.Add(vector3F);
                    vector3s.Add(vector3I);
                    vector3s.Add(vector3D);
                    vector3s.Add(vector3R);
                    vector3s.Add(vector3B);
                    vector3s.Add(vector3Q);
                    vector3s.Add(vector3E);


                    // The green pass only sees colliders on the layer named by efv().
                    LayerMask mask = LayerMask.GetMask(AppText.LabelStrings.efv());
                    foreach (Vector3 vector in vector3s)
                    {
                        // Each ray marks only its first hit, so an object yields at most eight
                        // markers per pass.
                        if (Physics.Raycast(obj2.transform.position, vector, out hit, Mathf.Infinity, mask))
                        {
                            go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                            go.name = AppText.LabelStrings.efu();
                            // The hit point is dropped to y = 0, so markers sit on the ground
                            // plane whatever height was struck.
                            go.transform.position = new Vector3(hit.point.x, 0, hit.point.z);
                            go.transform.localScale = new Vector3(1, 1, 1);
                            go.GetComponent<Renderer>().material = AnchorMat;

                            AnchorMat.color = new Color(0, 1, 0, 1);
                        }
                    }



                    foreach (Vector3 vector2 in vector3s)
                    {
                        // A second pass marks hits on the pile areas (layer 10) with red markers.
                        if (Physics.Raycast(obj2.transform.position, vector2, out hit, Mathf.Infinity, 1 << 10))
                        {
                            go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                            go.name = AppText.LabelStrings.efu();
                            go.transform.position = new Vector3(hit.point.x, 0, hit.point.z);
                            go.transform.localScale = new Vector3(1, 1, 1);
                            go.GetComponent<Renderer>().material = AreaPilonPoint;

                            AreaPilonPoint.color = new Color(1, 0, 0, 1);
                        }
                    }



                }

            }
        }
    }

    public void LogThirdMessage()
    {
        Debug.Log(AppText.LabelStrings.efw());
    }

    /// <summary>
    /// Unity calls this each frame while the mouse is held on this object's collider.
    /// Input.mousePosition has z = 0, so the object is placed 40 units in front of the main camera
    /// under the cursor.
    /// </summary>
    private void OnMouseDrag()
    {
        //ScreenPosition of the object
        Vector3 screenPosition = new Vector3(Input.mousePosition.x, Input.mousePosition.y, Input.mousePosition.z + 40);
        //find the position
        Vector3 objectPosition = Camera.main.ScreenToWorldPoint(screenPosition);
        transform.position = objectPosition;
    }

    public void LogFourthMessage()
    {
        Debug.Log(AppText.LabelStrings.egd());
    }

    private Vector3 GetMouseAsWorldPoint()
    {
        //Pixel coordinates [current mouse positon]
        Vector3 mousePoint = Input.mousePosition;
        mousePoint.z = mZCoord;
        return Camera.main.WorldToScreenPoint(mousePoint);
    }

    /// <summary>
    /// The depth is stored before GetMouseAsWorldPoint runs, because that method reads mZCoord.
    /// </summary>
    private void OnMouseDown()
    {
        mZCoord = Camera.main.WorldToScreenPoint(
   gameObject.transform.position).z;

        // mOffset is set here and not read by any code shown.
        mOffset = gameObject.transform.position - GetMouseAsWorldPoint();
    }
}
