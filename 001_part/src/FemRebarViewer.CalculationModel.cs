/*
 * Builds the finite-element model of a slab and waits for the solve to finish before showing its
 * result. RunCalculationRoutine first turns every support group into hidden bars, then yields into
 * MeshBuildRoutine. That routine covers the BoundBox footprint with square cells, each split into
 * two triangles, and drops the cells that lie outside the outline from ParseCurvePoints. Both
 * AddSupports and MeshBuildRoutine derive their grid from the BoundBox edges and the FEMsize step,
 * so each bar sits on a mesh corner. RunSequenceStep polls SolverFon and switches to the result
 * view once it is off.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class FemRebarViewer : MonoBehaviour
{
	/// <summary>
	/// Lays the first column of cells just left of the box, one cell per row, then clones that
	/// column across in x.
	/// </summary>
	private IEnumerator MeshBuildRoutine()
	{
		// The dropdown holds millimetres, so "500" gives a 0.5 m cell.
		float Unit2 = float.Parse(FEMsize.options[FEMsize.value].text.Trim()) / 1000f;
		float x = BoundBox.transform.position.x;
		float y = BoundBox.transform.position.y;
		float z = BoundBox.transform.position.z;
		float x2 = BoundBox.transform.localScale.x;
		float y2 = BoundBox.transform.localScale.y;
		float z2 = BoundBox.transform.localScale.z;
		// Right, left, front and back edges of the box, plus the top face, which becomes the mesh
		// height.
		float num = x + x2 / 2f;
		float num2 = x - x2 / 2f;
		float num3 = z + z2 / 2f;
		float num4 = z - z2 / 2f;
		float num5 = y + y2 / 2f;
		// Rows along z and columns along x, truncated and padded by two. A 6.2 m box width with a
		// 0.5 m step gives (int)12.4 + 2 = 14 clone columns.
		int num6 = (int)((num3 - num4) / Unit2) + 2;
		int num7 = (int)((num - num2) / Unit2) + 2;
		GameObject Part = new GameObject(AppText.LabelStrings.uq());
		GameObject[] array;
		for (int i = 0; i < num6; i++)
		{
			// Upper-left triangle of the cell in row i, spanning x from left−step to left and z
			// from back−step+i·step to back+i·step.
			Vector3[] vertices = new Vector3[3]
			{
				new Vector3(num2 - Unit2, num5, num4 - Unit2 + Unit2 * (float)i),
				new Vector3(num2 - Unit2, num5, num4 + Unit2 * (float)i),
				new Vector3(num2, num5, num4 + Unit2 * (float)i)
			};
			int[] triangles = new int[3] { 0, 1, 2 };
			Mesh mesh = new Mesh();
			mesh.vertices = vertices;
			mesh.triangles = triangles;
			mesh.RecalculateNormals();
			mesh.RecalculateBounds();
			GameObject gameObject = new GameObject(AppText.LabelStrings.ur());
			_ = gameObject.isStatic;
			gameObject.AddComponent<MeshRenderer>().material = Resources.LoadAll<Material>(AppText.LabelStrings.us())[0];
			gameObject.AddComponent<MeshCollider>().sharedMesh = mesh;
			// A random grey between 0.4 and 0.5 sets neighbouring cells slightly apart.
			gameObject.GetComponent<Renderer>().material.color = new Color(UnityEngine.Random.Range(0.4f, 0.5f), UnityEngine.Random.Range(0.4f, 0.5f), UnityEngine.Random.Range(0.4f, 0.5f));
			(gameObject.AddComponent(typeof(MeshFilter)) as MeshFilter).mesh = mesh;
			gameObject.layer = 12;
			gameObject.transform.SetParent(Part.transform);
		}
		for (int j = 0; j < num6; j++)
		{
			Vector3[] vertices2 = new Vector3[3]
			{
				new Vector3(num2 - Unit2, num5, num4 - Unit2 + Unit2 * (float)j),
				new Vector3(num2, num5, num4 - Unit2 + Unit2 * (float)j),
				new Vector3(num2, num5, num4 + Unit2 * (float)j)
			};
			// Lower-right triangle of the same cell; the reversed index order keeps its normal on
			// the same side as the first triangle's.
			int[] triangles2 = new int[3] { 0, 2, 1 };
			Mesh mesh2 = new Mesh();
			mesh2.vertices = vertices2;
			mesh2.triangles = triangles2;
			mesh2.RecalculateNormals();
			mesh2.RecalculateBounds();
			GameObject gameObject2 = new GameObject(AppText.LabelStrings.ur());
			_ = gameObject2.isStatic;
			gameObject2.AddComponent<MeshRenderer>().material = Resources.LoadAll<Material>(AppText.LabelStrings.us())[0];
			gameObject2.AddComponent<MeshCollider>().sharedMesh = mesh2;
			gameObject2.GetComponent<Renderer>().material.color = new Color(UnityEngine.Random.Range(0.4f, 0.5f), UnityEngine.Random.Range(0.4f, 0.5f), UnityEngine.Random.Range(0.4f, 0.5f));
			(gameObject2.AddComponent(typeof(MeshFilter)) as MeshFilter).mesh = mesh2;
			gameObject2.layer = 12;
			gameObject2.transform.SetParent(Part.transform);
		}
		List<GameObject> list = new List<GameObject>();
		// The list is filled before any cloning, so the clones made below are not cloned again.
		array = FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
		foreach (GameObject gameObject3 in array)
		{
			if (gameObject3.name.StartsWith(AppText.LabelStrings.ur()))
			{
				list.Add(gameObject3);
			}
		}
		foreach (GameObject item in list)
		{
			for (int l = 0; l < num7; l++)
			{
				// Column l sits (l+1)·step to the right of the first column, so clones fill x from
				// left up to left+num7·step.
				GameObject gameObject4 = UnityEngine.Object.Instantiate(item, new Vector3(item.transform.position.x + Unit2 * (float)l + Unit2, 0f, item.transform.position.z), Quaternion.identity);
				gameObject4.GetComponent<Renderer>().material.color = new Color(UnityEngine.Random.Range(0.4f, 0.5f), UnityEngine.Random.Range(0.4f, 0.5f), UnityEngine.Random.Range(0.4f, 0.5f));
				// Instantiate appends "(Clone)" to the name, so the name is reset to keep the
				// prefix check below matching.
				gameObject4.name = AppText.LabelStrings.ur();
				gameObject4.transform.SetParent(Part.transform);
			}
		}
		List<Vector2> list2 = ParseCurvePoints();
		array = FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
		foreach (GameObject gameObject5 in array)
		{
			if (gameObject5.name.Length > 6 && gameObject5.name.Substring(0, 7) == AppText.LabelStrings.ur())
			{
				Vector3[] array2 = new Vector3[3];
				MeshFilter component = gameObject5.GetComponent<MeshFilter>();
				Matrix4x4 localToWorldMatrix = gameObject5.transform.localToWorldMatrix;
				for (int l = 0; l < component.mesh.vertices.Length; l++)
				{
					array2[l] = localToWorldMatrix.MultiplyPoint3x4(component.mesh.vertices[l]);
				}
				// A cell is kept if any of its three world-space corners, taken in x and z, lies
				// inside the outline.
				if (!IsPointInsidePolygon(list2, new Vector2(array2[0].x, array2[0].z)) && !IsPointInsidePolygon(list2, new Vector2(array2[1].x, array2[1].z)) && !IsPointInsidePolygon(list2, new Vector2(array2[2].x, array2[2].z)))
				{
					// Destroy takes effect at the end of the frame.
					UnityEngine.Object.Destroy(gameObject5);
				}
			}
		}
		LoadRangeSlider.SetWarningLevels(0f, 0.05f);
		yield return new WaitForSeconds(0.1f);
	}

	// Clears the progress and the timer of the last run.
	private IEnumerator CreateStatusRoutine()
	{
		LoadRangeSlider.SetWarningLevels(0f, 0f);
		Timer.text = "0";
		yield break;
	}

	// The calculation model: the supports under the slab, then its mesh. Every pylon (uj) and wall
	// (uh) of the groups found becomes bars at the mesh nodes along its axis, each named after its
	// group, so that the solve can sum the group's force and write it back; localScale holds the
	// thickness, the height and the length each bar stands for.
	private IEnumerator RunCalculationRoutine()
	{
		float step = float.Parse(FEMsize.options[FEMsize.value].text.Trim()) / 1000f;
		GameObject pylons = new GameObject(AppText.LabelStrings.uj());
		GameObject walls = new GameObject(AppText.LabelStrings.uh());
		foreach (GameObject group in multiChildGroups)
		{
			// "name;x;z;y;width;length;height;cover;angle;..." in millimetres and degrees.
			List<float> f = group.transform.GetChild(1).name.Split(';').Skip(1).Take(8).Select(float.Parse).ToList();
			Vector3 centre = new Vector3(f[0], 0f, f[1]) / 1000f;
			// The half axis runs along the longer side and is rotated by the angle. A width of
			// 1200, a length of 300 and an angle of 90° give (0,0,−0.6) m.
			Vector3 half = Quaternion.Euler(0f, f[7], 0f) * (f[3] >= f[4] ? new Vector3(f[3], 0f, 0f) : new Vector3(0f, 0f, f[4])) / 2000f;
			AddSupports(pylons, group.name, centre - half, centre + half, f[5] / 1000f, Mathf.Min(f[3], f[4]) / 1000f, step);
		}
		foreach (GameObject group in singleChildGroups)
		{
			// "name;level;thickness;height;x start;z start;x end;z end;..." in millimetres.
			List<float> f = group.transform.GetChild(0).name.Split(';').Skip(1).Take(7).Select(float.Parse).ToList();
			// Walls pass their height and thickness straight through; the bar line runs from the
			// start point to the end point.
			AddSupports(walls, group.name, new Vector3(f[3], 0f, f[4]) / 1000f, new Vector3(f[5], 0f, f[6]) / 1000f, f[2] / 1000f, f[1] / 1000f, step);
		}
		// The supports exist before the mesh is built, because MeshBuildRoutine only lays out
		// cells and does not depend on them.
		yield return MeshBuildRoutine();
	}

	// One bar at each mesh node nearest to the line a-b (the nodes MeshBuildRoutine lays out from
	// BoundBox at the given step).
	private void AddSupports(GameObject parent, string group, Vector3 a, Vector3 b, float height, float thickness, float step)
	{
		// Grid origin one step outside the box's left and back edges, which is where the first
		// cell corner lies.
		float left = BoundBox.transform.position.x - BoundBox.transform.localScale.x / 2f - step;
		float back = BoundBox.transform.position.z - BoundBox.transform.localScale.z / 2f - step;
		HashSet<Vector2> nodes = new HashSet<Vector2>();
		// Sampling at half a step or finer means no node along the line is skipped. A 1.2 m line
		// with a 0.5 m step gives ceil(4.8) = 5 segments.
		int count = Mathf.CeilToInt(Vector3.Distance(a, b) / step * 2f);
		for (int i = 0; i <= count; i++)
		{
			// A zero-length line gives one bar at a and avoids dividing by zero.
			Vector3 p = count == 0 ? a : Vector3.Lerp(a, b, i / (float)count);
			// Rounding snaps each sample to the nearest node index in x and z.
			Vector2 node = new Vector2(Mathf.Round((p.x - left) / step), Mathf.Round((p.z - back) / step));
			// Neighbouring samples often round to the same node; the set keeps one bar per node.
			if (!nodes.Add(node)) continue;
			GameObject bar = new GameObject(group);
			bar.transform.position = new Vector3(left + node.x * step, 0f, back + node.y * step);
			// Each bar stands for one step of the support's length.
			bar.transform.localScale = new Vector3(thickness, height, step);
			bar.transform.SetParent(parent.transform);
			// Inactive: the solve reads them through their parent, and no search for the groups by
			// name meets them.
			bar.SetActive(false);
		}
	}

	// Once the solve is over (its backdrop off), shows the result map picked in Diagramma with its
	// legend.
	private IEnumerator RunSequenceStep()
	{
		// Checks once per frame until the backdrop is hidden.
		while (SolverFon.activeSelf)
		{
			yield return null;
		}
		PereklychenieIpyr();
	}
}
