/*
 * Lets the user draw floor slabs, cut holes into them and mark load areas in a Unity scene with
 * mouse clicks. Update polls four modes each frame, and each mode runs only while its UI panel is
 * active and its toggle is on. Clicks drop small sphere anchors into the shared anchorPoints list,
 * and from the third anchor on BuildFloorTriangles redraws a flat triangulated preview. Holding
 * Return finishes a polygon mode: it builds an extruded ProBuilder mesh from the anchors, removes
 * the anchors and preview objects, switches the toggle off and clears the list. Hole cutting finds
 * slabs by their th() name prefix and replaces them with the ApplyBoolean result, while the
 * rectangular mode cuts on each click without anchors.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.ProBuilder.MeshOperations;
using UnityEngine.UI;

public class SurfaceBuilder : MonoBehaviour
{
    /// <summary>
    /// Anchor spheres of the polygon being drawn, in click order. The plane, hole and load-area
    /// modes share this list, and Return empties it when it finishes any of them.
    /// </summary>
    private List<GameObject> anchorPoints;
    public GameObject PlanePanel;
    public TMP_InputField Hlevel;
    public TMP_Dropdown HeightDropdown;
    public Material PlaneAnchorMat;
    public Material PlaneMatEdit;
    public Material PlaneMat;
    public Toggle PlaneOnOff;
    public TMP_InputField hplit;
    public GameObject HolePlanePanel;
    public Toggle HoleOnOff;
    public Toggle HoleOnOff2;
    public TMP_InputField Ahole;
    public TMP_InputField Bhole;
    public TMP_InputField hplit2;
    public GameObject PipePanel;
    public Toggle LoadAreaOnOff;
    public TMP_InputField Load;
    /// <summary>
    /// Last slab hit by a hole-mode click, kept between frames so that Return in UpdateHoleCutting
    /// knows which slab to cut.
    /// </summary>
    private RaycastHit holeHit;
    /// <summary>
    /// Extrusion depth in scene units, parsed from thousandths, so 200 in the field gives 0.2. It
    /// keeps its last value when no branch sets it.
    /// </summary>
    private float holeDepth;
    private Collider firstCollider;
    private Collider secondCollider;
	/// <summary>
	/// Flips PlaneOnOff. The first two checks pick exactly one state from the current value, so on
	/// becomes off and off becomes on.
	/// </summary>
	public void TogglePlaneState ()
	{
		int state = 0;
		{
			if (this.PlaneOnOff.isOn)
			{
				state = 1;
			}
		}
		{
			if (!this.PlaneOnOff.isOn)
			{
				state = 2;
			}
		}
		{
			if (state == 1)
			{
				this.PlaneOnOff.isOn = false;
			}
		}
		{
			if (state == 2)
			{
				this.PlaneOnOff.isOn = true;
			}
		}
	}
	/// <summary>
	/// Each mode checks its own panel and toggle, so only the active one reacts. Modes that are on
	/// together share anchorPoints and the same click.
	/// </summary>
	private void Update ()
	{
		UpdatePlaneDrawing();
		UpdateHoleCutting();
		UpdateLoadAreaAtGround();
		UpdateRectangularHole();
	}
	/// <summary>
	/// Same flip as TogglePlaneState, applied to LoadAreaOnOff.
	/// </summary>
	public void OnEditLoadArea ()
	{
		int state = 0;
		{
			if (this.LoadAreaOnOff.isOn)
			{
				state = 1;
			}
		}
		{
			if (!this.LoadAreaOnOff.isOn)
			{
				state = 2;
			}
		}
		{
			if (state == 1)
			{
				this.LoadAreaOnOff.isOn = false;
			}
		}
		{
			if (state == 2)
			{
				this.LoadAreaOnOff.isOn = true;
			}
		}
	}
	/// <summary>
	/// Same flip, applied to HoleOnOff.
	/// </summary>
	public void OnEditHolePlane ()
	{
		int state = 0;
		{
			if (this.HoleOnOff.isOn)
			{
				state = 1;
			}
		}
		{
			if (!this.HoleOnOff.isOn)
			{
				state = 2;
			}
		}
		{
			if (state == 1)
			{
				this.HoleOnOff.isOn = false;
			}
		}
		{
			if (state == 2)
			{
				this.HoleOnOff.isOn = true;
			}
		}
	}
	public GameObject CreateLoadAreaMesh ()
	{
		// float.Parse throws on empty or non-numeric text. The parsed value also becomes part of
		// the object's name, after ezw().
		float load = float.Parse(Load.text.Trim());
		GameObject loadArea = new GameObject(AppText.LabelStrings.ezw() + load.ToString());
		List<Vector3> points = new List<Vector3>();
		foreach (GameObject anchor in anchorPoints)
		{
			// Coordinates are rounded to two decimals with Math.Round's default half-to-even rule,
			// so 1.234 becomes 1.23.
			points.Add(new Vector3((float)Math.Round((double)anchor.transform.position.x, 2), (float)Math.Round((double)anchor.transform.position.y, 2), (float)Math.Round((double)anchor.transform.position.z, 2)));
		}
		UnityEngine.ProBuilder.ProBuilderMesh shape = loadArea.AddComponent<UnityEngine.ProBuilder.ProBuilderMesh>();
		// The outline is extruded by a fixed -0.05 units. Layer 16 below keeps load areas apart
		// from slabs, which use layer 11.
		AppendElements.CreateShapeFromPolygon(shape, points, -0.05f, false);
		loadArea.AddComponent<MeshCollider>();
		loadArea.GetComponent<MeshRenderer>().material = PlaneMat;
		loadArea.layer = 16;
		return loadArea;
	}
	public GameObject CreatePlaneFromPoints (List<GameObject> anchors)
	{
		// The name is the th() prefix plus a timestamp formatted by rx() and a random number from
		// 1 to 9998, because Random.Range excludes its int maximum. The hole modes recognise slabs
		// by this prefix.
		GameObject plane = new GameObject(AppText.LabelStrings.th() + System.DateTime.Now.ToString(AppText.LabelStrings.rx()) + UnityEngine.Random.Range(1, 9999).ToString());
		List<Vector3> points = new List<Vector3>();
		foreach (GameObject anchor in anchors)
		{
			points.Add(new Vector3((float)Math.Round((double)anchor.transform.position.x, 2), (float)Math.Round((double)anchor.transform.position.y, 2), (float)Math.Round((double)anchor.transform.position.z, 2)));
		}
		UnityEngine.ProBuilder.ProBuilderMesh shape = plane.AddComponent<UnityEngine.ProBuilder.ProBuilderMesh>();
		// Both branches read hplit, so the depth is the same whichever panel is open. If neither
		// panel is active, the previous holeDepth is reused.
		if (HolePlanePanel.activeInHierarchy)
		{
			this.holeDepth = float.Parse(hplit.text.Trim()) / 1000f;
		}
		if (PlanePanel.activeInHierarchy)
		{
			this.holeDepth = float.Parse(hplit.text.Trim()) / 1000f;
		}
		// The shape is extruded by the negative depth: hplit 200 gives -0.2.
		AppendElements.CreateShapeFromPolygon(shape, points, (-this.holeDepth), false);
		plane.AddComponent<MeshCollider>();
		plane.GetComponent<MeshRenderer>().material = PlaneMat;
		plane.layer = 11;
		return plane;
	}
	public void UpdateHoleCutting ()
	{
		if ((this.HolePlanePanel.activeInHierarchy && this.HoleOnOff.isOn))
		{
			if (Input.GetMouseButtonDown(0))
			{
				// The mask limits hits to the ezx() layer. The name test keeps only objects whose
				// first 12 characters match th(), so anchors land on existing slabs.
				Ray ray = Camera.main.GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);
				LayerMask layerMask = LayerMask.GetMask(AppText.LabelStrings.ezx());
				if ((Physics.Raycast(ray, out this.holeHit, 1000f, (int)layerMask) && ((this.holeHit.transform.name.Length > 12) && (this.holeHit.transform.gameObject.name.Substring(0, 12) == AppText.LabelStrings.th()))))
				{
					// Unlike in the plane mode, the anchor sits at the hit point on the slab
					// surface, not at a fixed level.
					Vector3 clickPoint = this.holeHit.point;
					GameObject anchor = GameObject.CreatePrimitive(PrimitiveType.Sphere);
					anchor.name = AppText.LabelStrings.w();
					anchor.transform.position = clickPoint;
					anchor.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
					anchor.GetComponent<Renderer>().material = PlaneAnchorMat;
					anchor.AddComponent<MeshCollider>();
					anchor.layer = 0;
					anchorPoints.Add(anchor);
				}
				// The preview is rebuilt on every click once three anchors exist, even when the
				// click missed.
				if (anchorPoints.Count > 2)
				{
					BuildFloorTriangles(anchorPoints);
				}
			}
			// GetKey is true for every frame Return is held, but the toggle is switched off here,
			// so the outer check stops the mode on the next frame.
			if (Input.GetKey(KeyCode.Return))
			{
				if (this.HoleOnOff.isOn)
				{
					this.HoleOnOff.isOn = false;
				}
				GameObject cutter = CreatePlaneFromPoints(anchorPoints);
				// The boolean result is a new object. The clicked slab and the cutter are both
				// destroyed right after. Without a clicked slab there is nothing to cut.
				GameObject result = cutter;
				if (this.holeHit.transform != null)
				{
					result = ApplyBoolean(this.holeHit.transform.gameObject, cutter);
					UnityEngine.Object.Destroy(this.holeHit.transform.gameObject);
				}
				UnityEngine.Object.Destroy(cutter);
				// Objects named cf() whose parent lacks the th() prefix are moved under the new
				// slab. The parent name must be longer than 11 characters so that Substring(0, 12)
				// stays in range.
				GameObject[] sceneObjects = UnityEngine.Object.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
				foreach (GameObject gameObject0 in sceneObjects)
				{
					if ((gameObject0.name == AppText.LabelStrings.cf()) && ((gameObject0.transform.parent.name.Length > 11) && (gameObject0.transform.parent.name.Substring(0, 12) != AppText.LabelStrings.th())))
					{
						gameObject0.transform.SetParent(result.transform);
					}
				}
				// The scene is searched again after reparenting, and objects named l() or w() are
				// removed. Destroy takes effect at the end of the frame, and destroying a preview
				// root also removes its cd() triangle children.
				GameObject[] remaining = UnityEngine.Object.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
				foreach (GameObject item in remaining)
				{
					if ((item.name == AppText.LabelStrings.l()))
					{
						UnityEngine.Object.Destroy(item);
					}
					if ((item.name == AppText.LabelStrings.w()))
					{
						UnityEngine.Object.Destroy(item);
					}
				}
				if (anchorPoints.Count < 3)
				{
					UnityEngine.Object.Destroy(cutter);
				}
				anchorPoints.Clear();
			}
		}
	}
	private void Start ()
	{
		// Update reads anchorPoints, and Unity runs Start before the first Update, so the list
		// exists before any click is handled.
		anchorPoints = new List<GameObject>();
	}
	/// <summary>
	/// Returns a new object on the slab layer 11, named with the th() prefix so later cuts can hit it
	/// again.
	/// </summary>
	private GameObject ApplyBoolean (GameObject target, GameObject cutter)
	{
		// Only the bounds of the two colliders are compared. When they don't overlap, the result
		// stays an empty object with a MeshCollider but no MeshFilter or MeshRenderer.
		this.firstCollider = target.GetComponent<Collider>();
		this.secondCollider = cutter.GetComponent<Collider>();
		GameObject result = new GameObject(AppText.LabelStrings.th() + System.DateTime.Now.ToString(AppText.LabelStrings.rx()) + UnityEngine.Random.Range(1, 9999).ToString());
		result.layer = 11;
		if (this.firstCollider.bounds.Intersects(this.secondCollider.bounds))
		{
			// The boolean result from MeshBoolean.dpz supplies both the mesh and its material list
			// for the new slab returned to the caller.
			BooleanResult solid = MeshBoolean.dpz(target, cutter);
			result.AddComponent<MeshFilter>().sharedMesh = solid.BuiltMesh;
			result.AddComponent<MeshRenderer>().sharedMaterials = solid.Materials.ToArray();
		}
		result.AddComponent<MeshCollider>();
		return result;
	}
	/// <summary>
	/// Same flip of PlaneOnOff as TogglePlaneState.
	/// </summary>
	public void TogglePlaneStateGamma ()
	{
		int state = 0;
		{
			if (this.PlaneOnOff.isOn)
			{
				state = 1;
			}
		}
		{
			if (!this.PlaneOnOff.isOn)
			{
				state = 2;
			}
		}
		{
			if (state == 1)
			{
				this.PlaneOnOff.isOn = false;
			}
		}
		{
			if (state == 2)
			{
				this.PlaneOnOff.isOn = true;
			}
		}
	}
	public void UpdateRectangularHole ()
	{
		// A separate mode on HoleOnOff2. Each valid click cuts one rectangular hole at once, with
		// no anchors and no preview.
		if ((this.HolePlanePanel.activeInHierarchy && this.HoleOnOff2.isOn))
		{
			if (Input.GetMouseButtonDown(0))
			{
				Ray ray = Camera.main.GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);
				LayerMask layerMask = LayerMask.GetMask(AppText.LabelStrings.ezx());
				if ((Physics.Raycast(ray, out this.holeHit, 1000f, (int)layerMask) && ((this.holeHit.transform.name.Length > 12) && (this.holeHit.transform.gameObject.name.Substring(0, 12) == AppText.LabelStrings.th()))))
				{
					GameObject cutter = new GameObject();
					List<Vector3> corners = new List<Vector3>();
					// Ahole sets the hole's size along x and Bhole sets it along z, both in
					// thousandths. These two fields are parsed without Trim.
					float holeLength = float.Parse(Ahole.text) / 1000f;
					float holeWidth = float.Parse(Bhole.text) / 1000f;
					// If both panels are active, the second branch wins and hplit2 sets the depth.
					if (HolePlanePanel.activeInHierarchy)
					{
						this.holeDepth = float.Parse(hplit.text.Trim()) / 1000f;
					}
					if (PlanePanel.activeInHierarchy)
					{
						this.holeDepth = float.Parse(hplit2.text.Trim()) / 1000f;
					}
					// The corners surround the hit point at y = hit.y - depth. For example, hit
					// (1.0, 0.2, 2.0) with Ahole 400, Bhole 200 and depth 0.2 gives x 0.8 and 1.2,
					// z 1.9 and 2.1, and y 0.0.
					corners.Add(new Vector3((float)Math.Round((double)(this.holeHit.point.x - holeLength / 2f), 2), (float)Math.Round((double)(this.holeHit.point.y - this.holeDepth - 0f), 2), (float)Math.Round((double)(this.holeHit.point.z - holeWidth / 2f), 2)));
					corners.Add(new Vector3((float)Math.Round((double)(this.holeHit.point.x - holeLength / 2f), 2), (float)Math.Round((double)(this.holeHit.point.y - this.holeDepth - 0f), 2), (float)Math.Round((double)(this.holeHit.point.z + holeWidth / 2f), 2)));
					corners.Add(new Vector3((float)Math.Round((double)(this.holeHit.point.x + holeLength / 2f), 2), (float)Math.Round((double)(this.holeHit.point.y - this.holeDepth - 0f), 2), (float)Math.Round((double)(this.holeHit.point.z + holeWidth / 2f), 2)));
					corners.Add(new Vector3((float)Math.Round((double)(this.holeHit.point.x + holeLength / 2f), 2), (float)Math.Round((double)(this.holeHit.point.y - this.holeDepth - 0f), 2), (float)Math.Round((double)(this.holeHit.point.z - holeWidth / 2f), 2)));
					UnityEngine.ProBuilder.ProBuilderMesh shape = cutter.AddComponent<UnityEngine.ProBuilder.ProBuilderMesh>();
					// The rectangle is extruded by +depth, the opposite sign to the one
					// CreatePlaneFromPoints uses.
					AppendElements.CreateShapeFromPolygon(shape, corners, this.holeDepth + 0f, false);
					cutter.AddComponent<MeshCollider>();
					cutter.GetComponent<MeshRenderer>().material = PlaneMat;
					cutter.layer = 14;
					// The returned slab is not stored in a variable. It stays in the scene as the
					// replacement for the slab destroyed next.
					ApplyBoolean(this.holeHit.transform.gameObject, cutter);
					UnityEngine.Object.Destroy(this.holeHit.transform.gameObject);
					UnityEngine.Object.Destroy(cutter);
				}
			}
			if (Input.GetKey(KeyCode.Return))
			{
				this.HoleOnOff2.isOn = false;
			}
		}
	}
	public void UpdatePlaneDrawing ()
	{
		// This is parsed every frame, even when the mode is off, so a non-numeric dropdown option
		// throws on every Update. An option of 300 gives a level of 0.3.
		float level = float.Parse(HeightDropdown.options[HeightDropdown.value].text.Trim()) / 1000f;
		if ((this.PlanePanel.activeInHierarchy && this.PlaneOnOff.isOn))
		{
			if (Input.GetMouseButtonDown(0))
			{
				// Clicks are projected onto the y = 0 plane, and the anchor is then lifted to
				// level. Its x and z are therefore where the ray crosses the ground.
				Plane ground = new Plane(Vector3.up, 0f);
				float enter;
				Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
				if (ground.Raycast(ray, out enter))
				{
					Vector3 clickPoint = ray.GetPoint(enter);
					GameObject anchor = GameObject.CreatePrimitive(PrimitiveType.Sphere);
					anchor.name = AppText.LabelStrings.w();
					anchor.transform.position = new Vector3(clickPoint.x, level, clickPoint.z);
					anchor.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
					anchor.GetComponent<Renderer>().material = PlaneAnchorMat;
					anchor.AddComponent<MeshCollider>();
					anchor.layer = 0;
					anchorPoints.Add(anchor);
				}
				if (anchorPoints.Count > 2)
				{
					BuildFloorTriangles(anchorPoints);
				}
			}
			if (Input.GetKey(KeyCode.Return))
			{
				PlaneOnOff.isOn = false;
				GameObject plane = CreatePlaneFromPoints(anchorPoints);
				GameObject info = new GameObject();
				info.transform.parent = plane.transform;
				float thickness = float.Parse(hplit.text.Trim()) / 1000f;
				// A child object records the input in its name: the slab name, level and thickness
				// in thousandths, then each anchor's x and z, with ux() after every value. For
				// example, level 0.3, thickness 0.2 and an anchor at x 1.25, z 2.5 append 300,
				// 200, 1250 and 2500.
				info.name = plane.name + AppText.LabelStrings.ux() + (Math.Round((level * 1000f))).ToString() + AppText.LabelStrings.ux() + (Math.Round((thickness * 1000f))).ToString() + AppText.LabelStrings.ux();
				foreach (GameObject anchor in anchorPoints)
				{
					info.name = info.name + (Math.Round((anchor.transform.position.x * 1000f))).ToString() + AppText.LabelStrings.ux() + (Math.Round((anchor.transform.position.z * 1000f))).ToString() + AppText.LabelStrings.ux();
				}
				// Here cf() objects are destroyed, not reparented as in the hole and load-area
				// modes.
				GameObject[] sceneObjects = UnityEngine.Object.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
				foreach (GameObject gameObject0 in sceneObjects)
				{
					if ((gameObject0.name == AppText.LabelStrings.l()))
					{
						UnityEngine.Object.Destroy(gameObject0);
					}
					if ((gameObject0.name == AppText.LabelStrings.w()))
					{
						UnityEngine.Object.Destroy(gameObject0);
					}
					if ((gameObject0.name == AppText.LabelStrings.cf()))
					{
						UnityEngine.Object.Destroy(gameObject0);
					}
				}
				// With fewer than three anchors the slab is discarded, and destroying it also
				// removes the info child.
				if (anchorPoints.Count < 3)
				{
					UnityEngine.Object.Destroy(plane);
				}
				anchorPoints.Clear();
			}
		}
	}
	public void BuildFloorTriangles (List<GameObject> anchors)
	{
		// The preview height comes from Hlevel, not from the dropdown that UpdatePlaneDrawing uses
		// for its anchors.
		float level = float.Parse(Hlevel.text.Trim()) / 1000f;
		// Old previews are found before the new root is created, so only earlier previews are
		// destroyed. The length check keeps Substring(0, 13) in range.
		GameObject[] sceneObjects = UnityEngine.Object.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
		foreach (GameObject sceneObject in sceneObjects)
		{
			if ((sceneObject.name.Length > 12) && (sceneObject.name.Substring(0, 13) == AppText.LabelStrings.l()))
			{
				UnityEngine.Object.Destroy(sceneObject);
			}
		}
		// The anchors are projected to 2D, with z stored as Y. The outline is made
		// counterclockwise before it is triangulated.
		PointF[] outline = new PointF[anchors.Count];
		for (int index = 0; (index < anchors.Count); index++)
		{
			outline[index].X = anchors[index].transform.position.x;
			outline[index].Y = anchors[index].transform.position.z;
		}
		Polygon polygon = new Polygon(outline);
		polygon.EnsureCounterClockwise();
		GameObject preview = new GameObject(AppText.LabelStrings.l());
		List<Triangle> triangles = polygon.Triangulate();
		for (int t = 0; (t < triangles.Count); t++)
		{
			Vector3[] vertices = new Vector3[3]
						{
				new Vector3(triangles[t].Points[0].X, level, triangles[t].Points[0].Y),
				new Vector3(triangles[t].Points[1].X, level, triangles[t].Points[1].Y),
				new Vector3(triangles[t].Points[2].X, level, triangles[t].Points[2].Y)
						};
			// Listing each triangle's corners in reverse order flips its winding, and the winding
			// decides which face Unity renders as the front.
			int[] indices = new int[3]
						{
				2,
				1,
				0
						};
			Mesh mesh = new Mesh();
			mesh.vertices = vertices;
			mesh.triangles = indices;
			mesh.RecalculateNormals();
			mesh.RecalculateBounds();
			// Each triangle is its own object, with its own mesh and collider on layer 14. All of
			// them sit under the l() root, so one Destroy removes the whole preview.
			GameObject piece = new GameObject(AppText.LabelStrings.cd());
			MeshRenderer meshRenderer = piece.AddComponent<MeshRenderer>();
			Material material = PlaneMatEdit;
			meshRenderer.material = material;
			piece.AddComponent<MeshCollider>().sharedMesh = mesh;
			Renderer pieceRenderer = piece.GetComponent<Renderer>();
			pieceRenderer.receiveShadows = false;
			pieceRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			MeshFilter meshFilter = (piece.AddComponent(typeof(MeshFilter)) as MeshFilter);
			meshFilter.mesh = mesh;
			piece.layer = 14;
			piece.transform.SetParent(preview.transform);
		}
	}
	/// <summary>
	/// Same flip of PlaneOnOff.
	/// </summary>
	public void TogglePlaneStateAlt ()
	{
		int state = 0;
		{
			if (this.PlaneOnOff.isOn)
			{
				state = 1;
			}
		}
		{
			if (!this.PlaneOnOff.isOn)
			{
				state = 2;
			}
		}
		{
			if (state == 1)
			{
				this.PlaneOnOff.isOn = false;
			}
		}
		{
			if (state == 2)
			{
				this.PlaneOnOff.isOn = true;
			}
		}
	}
	/// <summary>
	/// Same flip of PlaneOnOff.
	/// </summary>
	public void TogglePlaneStateBeta ()
	{
		int state = 0;
		{
			if (this.PlaneOnOff.isOn)
			{
				state = 1;
			}
		}
		{
			if (!this.PlaneOnOff.isOn)
			{
				state = 2;
			}
		}
		{
			if (state == 1)
			{
				this.PlaneOnOff.isOn = false;
			}
		}
		{
			if (state == 2)
			{
				this.PlaneOnOff.isOn = true;
			}
		}
	}
	/// <summary>
	/// Same flip of HoleOnOff as OnEditHolePlane.
	/// </summary>
	public void ToggleHoleState ()
	{
		int state = 0;
		{
			if (this.HoleOnOff.isOn)
			{
				state = 1;
			}
		}
		{
			if (!this.HoleOnOff.isOn)
			{
				state = 2;
			}
		}
		{
			if (state == 1)
			{
				this.HoleOnOff.isOn = false;
			}
		}
		{
			if (state == 2)
			{
				this.HoleOnOff.isOn = true;
			}
		}
	}
	public void UpdateLoadAreaAtGround ()
	{
		// Load areas are drawn while PipePanel is active. Their anchors sit at a fixed height of
		// 0.05 above the ground plane.
		if ((this.PipePanel.activeInHierarchy && this.LoadAreaOnOff.isOn))
		{
			if (Input.GetMouseButtonDown(0))
			{
				Plane ground = new Plane(Vector3.up, 0f);
				float enter;
				Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
				if (ground.Raycast(ray, out enter))
				{
					Vector3 clickPoint = ray.GetPoint(enter);
					GameObject anchor = GameObject.CreatePrimitive(PrimitiveType.Sphere);
					anchor.name = AppText.LabelStrings.w();
					anchor.transform.position = new Vector3(clickPoint.x, 0.05f, clickPoint.z);
					anchor.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
					anchor.GetComponent<Renderer>().material = PlaneAnchorMat;
					anchor.AddComponent<MeshCollider>();
					anchor.layer = 0;
					anchorPoints.Add(anchor);
				}
				if (anchorPoints.Count > 2)
				{
					BuildFloorTriangles(anchorPoints);
				}
			}
			if (Input.GetKey(KeyCode.Return))
			{
				this.LoadAreaOnOff.isOn = false;
				// CreateLoadAreaMesh reads anchorPoints directly, so it must run before the list
				// is cleared below.
				GameObject loadArea = CreateLoadAreaMesh();
				GameObject[] sceneObjects = UnityEngine.Object.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
				foreach (GameObject gameObject0 in sceneObjects)
				{
					// This reparents cf() objects the same way UpdateHoleCutting does, but onto
					// the new load area.
					if ((gameObject0.name == AppText.LabelStrings.cf()) && ((gameObject0.transform.parent.name.Length > 11) && (gameObject0.transform.parent.name.Substring(0, 12) != AppText.LabelStrings.th())))
					{
						gameObject0.transform.SetParent(loadArea.transform);
					}
				}
				GameObject[] remaining = UnityEngine.Object.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
				foreach (GameObject item in remaining)
				{
					if ((item.name == AppText.LabelStrings.l()))
					{
						UnityEngine.Object.Destroy(item);
					}
					if ((item.name == AppText.LabelStrings.w()))
					{
						UnityEngine.Object.Destroy(item);
					}
				}
				anchorPoints.Clear();
			}
		}
	}
	/// <summary>
	/// Same flip of LoadAreaOnOff as OnEditLoadArea.
	/// </summary>
	public void ToggleLoadAreaState ()
	{
		int state = 0;
		{
			if (this.LoadAreaOnOff.isOn)
			{
				state = 1;
			}
		}
		{
			if (!this.LoadAreaOnOff.isOn)
			{
				state = 2;
			}
		}
		{
			if (state == 1)
			{
				this.LoadAreaOnOff.isOn = false;
			}
		}
		{
			if (state == 2)
			{
				this.LoadAreaOnOff.isOn = true;
			}
		}
	}
	/// <summary>
	/// Same flip, applied to HoleOnOff2, the toggle of the rectangular hole mode.
	/// </summary>
	public void OnEditHolePlane2 ()
	{
		int state = 0;
		{
			if (this.HoleOnOff2.isOn)
			{
				state = 1;
			}
		}
		{
			if (!this.HoleOnOff2.isOn)
			{
				state = 2;
			}
		}
		{
			if (state == 1)
			{
				this.HoleOnOff2.isOn = false;
			}
		}
		{
			if (state == 2)
			{
				this.HoleOnOff2.isOn = true;
			}
		}
	}
	/// <summary>
	/// Same flip of HoleOnOff.
	/// </summary>
	public void ToggleHoleStateAlt ()
	{
		int state = 0;
		{
			if (this.HoleOnOff.isOn)
			{
				state = 1;
			}
		}
		{
			if (!this.HoleOnOff.isOn)
			{
				state = 2;
			}
		}
		{
			if (state == 1)
			{
				this.HoleOnOff.isOn = false;
			}
		}
		{
			if (state == 2)
			{
				this.HoleOnOff.isOn = true;
			}
		}
	}
	/// <summary>
	/// Same flip of PlaneOnOff.
	/// </summary>
	public void OnEditPlane ()
	{
		int state = 0;
		{
			if (this.PlaneOnOff.isOn)
			{
				state = 1;
			}
		}
		{
			if (!this.PlaneOnOff.isOn)
			{
				state = 2;
			}
		}
		{
			if (state == 1)
			{
				this.PlaneOnOff.isOn = false;
			}
		}
		{
			if (state == 2)
			{
				this.PlaneOnOff.isOn = true;
			}
		}
	}
}
