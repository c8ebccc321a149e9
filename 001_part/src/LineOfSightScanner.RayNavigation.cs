/*
 * Drives an agent from ray measurements and draws those measurements in the scene. calculateNN2
 * reads 48 named ray lengths and hands them to Classify. When the returned score reaches the
 * threshold in Procent, it moves the agent one Step along x or z or posts a stop message.
 * IsPointInsidePolygon tests a ground-plane point against the outline formed by the active
 * boundary-point objects, using an even-odd crossing count. MoveAgent rebuilds the line visuals
 * before starting a repeat coroutine, and DrawMeasurementRays clears earlier line-tagged objects,
 * then casts 16 horizontal rays from agentObject against the plane, wall and pilon layers in turn.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public partial class LineOfSightScanner : MonoBehaviour
{
	/// <summary>
	/// Reads the 48 lengths in a fixed order, ray1 to ray48, and Classify takes them by position,
	/// so the name getters and the argument order must stay matched. The returned list is read as
	/// list[0] for a direction code and list[1] for a score compared with Procent.
	/// </summary>
	public void calculateNN2()
	{
		double ray1 = MeasureLength(AppText.LabelStrings.GetRayName1());
		double ray2 = MeasureLength(AppText.LabelStrings.GetRayName2());
		double ray3 = MeasureLength(AppText.LabelStrings.GetRayName3());
		double ray4 = MeasureLength(AppText.LabelStrings.GetRayName4());
		double ray5 = MeasureLength(AppText.LabelStrings.GetRayName5());
		double ray6 = MeasureLength(AppText.LabelStrings.GetRayName6());
		double ray7 = MeasureLength(AppText.LabelStrings.GetRayName7());
		double ray8 = MeasureLength(AppText.LabelStrings.GetRayName8());
		double ray9 = MeasureLength(AppText.LabelStrings.GetRayName9());
		double ray10 = MeasureLength(AppText.LabelStrings.GetRayName10());
		double ray11 = MeasureLength(AppText.LabelStrings.GetRayName11());
		double ray12 = MeasureLength(AppText.LabelStrings.GetRayName12());
		double ray13 = MeasureLength(AppText.LabelStrings.GetRayName13());
		double ray14 = MeasureLength(AppText.LabelStrings.GetRayName14());
		double ray15 = MeasureLength(AppText.LabelStrings.GetRayName15());
		double ray16 = MeasureLength(AppText.LabelStrings.GetRayName16());
		double ray17 = MeasureLength(AppText.LabelStrings.GetRayName17());
		double ray18 = MeasureLength(AppText.LabelStrings.GetRayName18());
		double ray19 = MeasureLength(AppText.LabelStrings.GetRayName19());
		double ray20 = MeasureLength(AppText.LabelStrings.GetRayName20());
		double ray21 = MeasureLength(AppText.LabelStrings.GetRayName21());
		double ray22 = MeasureLength(AppText.LabelStrings.GetRayName22());
		double ray23 = MeasureLength(AppText.LabelStrings.GetRayName23());
		double ray24 = MeasureLength(AppText.LabelStrings.GetRayName24());
		double ray25 = MeasureLength(AppText.LabelStrings.GetRayName25());
		double ray26 = MeasureLength(AppText.LabelStrings.GetRayName26());
		double ray27 = MeasureLength(AppText.LabelStrings.GetRayName27());
		double ray28 = MeasureLength(AppText.LabelStrings.GetRayName28());
		double ray29 = MeasureLength(AppText.LabelStrings.GetRayName29());
		double ray30 = MeasureLength(AppText.LabelStrings.GetRayName30());
		double ray31 = MeasureLength(AppText.LabelStrings.GetRayName31());
		double ray32 = MeasureLength(AppText.LabelStrings.GetRayName32());
		double ray33 = MeasureLength(AppText.LabelStrings.GetRayName33());
		double ray34 = MeasureLength(AppText.LabelStrings.GetRayName34());
		double ray35 = MeasureLength(AppText.LabelStrings.GetRayName35());
		double ray36 = MeasureLength(AppText.LabelStrings.GetRayName36());
		double ray37 = MeasureLength(AppText.LabelStrings.GetRayName37());
		double ray38 = MeasureLength(AppText.LabelStrings.GetRayName38());
		double ray39 = MeasureLength(AppText.LabelStrings.GetRayName39());
		double ray40 = MeasureLength(AppText.LabelStrings.GetRayName40());
		double ray41 = MeasureLength(AppText.LabelStrings.GetRayName41());
		double ray42 = MeasureLength(AppText.LabelStrings.GetRayName42());
		double ray43 = MeasureLength(AppText.LabelStrings.GetRayName43());
		double ray44 = MeasureLength(AppText.LabelStrings.GetRayName44());
		double ray45 = MeasureLength(AppText.LabelStrings.GetRayName45());
		double ray46 = MeasureLength(AppText.LabelStrings.GetRayName46());
		double ray47 = MeasureLength(AppText.LabelStrings.GetRayName47());
		double ray48 = MeasureLength(AppText.LabelStrings.GetRayName48());
		// Classify must return at least two entries. list[0] also indexes DirectionLabels() below
		// whatever the threshold outcome, so it must lie inside that array.
		List<int> list = Classify(ray1, ray2, ray3, ray4, ray5, ray6, ray7, ray8, ray9, ray10, ray11, ray12, ray13, ray14, ray15, ray16, ray17, ray18, ray19, ray20, ray21, ray22, ray23, ray24, ray25, ray26, ray27, ray28, ray29, ray30, ray31, ray32, ray33, ray34, ray35, ray36, ray37, ray38, ray39, ray40, ray41, ray42, ray43, ray44, ray45, ray46, ray47, ray48);
		// GameObject.Find only sees active objects. If none carries the agent name, GetComponent
		// is called on null and throws before anything moves.
		Transform agent = GameObject.Find(AppText.LabelStrings.GetAgent()).GetComponent<Transform>();
		// Step and Procent are parsed with the current culture, unlike the invariant parsing in
		// DrawMeasurementRays, so the decimal separator they accept depends on the locale.
		// Non-numeric text throws FormatException.
		float step = float.Parse(Step.text);
		// Movement only happens when the score reaches the threshold. With Procent at 70, a score
		// of 70 acts and 69 leaves the agent in place.
		if (list[1] >= int.Parse(Procent.text))
		{
			// Code 0 never moves the agent; it only writes the stop message.
			if (list[0] == 0)
			{
				stop.text = AppText.LabelStrings.GetStopMessage();
			}
			// Codes 1 and 2 move along x by minus or plus one step, and codes 3 and 4 move along z
			// by plus or minus; y never changes. For example, with Step 0.5 and code 3, an agent
			// at z = 2 ends at z = 2.5.
			if (list[0] == 1)
			{
				agent.position = new Vector3(agent.position.x - step, agent.position.y, agent.position.z);
			}
			if (list[0] == 2)
			{
				agent.position = new Vector3(agent.position.x + step, agent.position.y, agent.position.z);
			}
			if (list[0] == 3)
			{
				agent.position = new Vector3(agent.position.x, agent.position.y, agent.position.z + step);
			}
			if (list[0] == 4)
			{
				agent.position = new Vector3(agent.position.x, agent.position.y, agent.position.z - step);
			}
		}
		// Runs on every call, even below the threshold, so the message reports the direction and
		// score Classify chose whether or not the agent moved.
		StartCoroutine(MessageRoutine(DirectionLabels()[list[0]], list[1].ToString()));
	}

	/// <summary>
	/// Expects point as (world x, world z), the plane the corners are projected into below.
	/// </summary>
	public bool IsPointInsidePolygon(Vector2 point)
	{
		List<Vector2> corners = new List<Vector2>();
		// Only active objects count, sorted by instance ID. That order decides which corners are
		// joined by edges, so boundary objects consecutive in that order must be neighbours on the
		// outline.
		GameObject[] array = UnityEngine.Object.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
		foreach (GameObject gameObject in array)
		{
			if (gameObject.name == AppText.LabelStrings.GetBoundaryPointName())
			{
				corners.Add(new Vector2(gameObject.transform.position.x, gameObject.transform.position.z));
			}
		}
		// With no active boundary object, corners is empty and corners[0] throws
		// ArgumentOutOfRangeException.
		Vector2 rightmost = corners[0];
		for (int i = 1; i < corners.Count; i++)
		{
			if (corners[i].x > rightmost.x)
			{
				rightmost = corners[i];
			}
		}
		// The test segment runs from point to a spot 10 units right of the rightmost corner, which
		// reaches past every edge for points left of that spot. For example, a rightmost corner at
		// (4, 1) gives an end at (14, 1).
		Vector2 outside = rightmost + new Vector2(10f, 0f);
		Vector2 rayStart = point;
		Vector2 rayEnd = outside;
		int crossings = 0;
		for (int j = 0; j < corners.Count; j++)
		{
			Vector2 edgeStart = corners[j];
			// WrapIndex supplies the index after j for corners.Count corners, pairing each corner
			// with the next to form an edge.
			int nextIndex = WrapIndex(j + 1, corners.Count);
			Vector2 edgeEnd = corners[nextIndex];
			if (CheckSegmentIntersectionExact(rayStart, rayEnd, edgeStart, edgeEnd, true))
			{
				crossings++;
			}
		}
		bool result = true;
		// Even-odd rule: an odd count means inside. One crossing returns true, while two, as when
		// the segment enters and leaves the outline, return false, as does zero.
		if (crossings == 0 || crossings % 2 == 0)
		{
			result = false;
		}
		return result;
	}

	/// <summary>
	/// The coroutine runs on this component, so it ends if the component is destroyed or its
	/// GameObject is deactivated.
	/// </summary>
	public void MoveAgent()
	{
		RebuildLineVisuals();
		StartCoroutine(CreateRepeatRoutine());
	}

	/// <summary>
	/// Each call replaces the previous drawing. Old line-tagged objects are queued for removal,
	/// then three passes over the same 16 directions draw hits on the plane, wall and pilon layers.
	/// </summary>
	public void DrawMeasurementRays()
	{
		// index2 and the line width are parsed with the invariant culture, so they must use '.' as
		// the decimal separator. Every label shows the world distance times this scale, rounded to
		// 2 places. For example, a distance of 3.5 with a scale of 2 shows 7.
		float scale = float.Parse(index2.text, CultureInfo.InvariantCulture);
		float lineWidth = float.Parse(LineWidth.text, CultureInfo.InvariantCulture);
		RaycastHit hitInfo = default(RaycastHit);
		GameObject[] array = UnityEngine.Object.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
		foreach (GameObject gameObject in array)
		{
			// The Length check keeps Substring(0, 6) from throwing on names shorter than six
			// characters. The comparison can only match when GetLine() is itself six characters
			// long.
			if (gameObject.name.Length > 5 && gameObject.name.Substring(0, 6) == AppText.LabelStrings.GetLine())
			{
				// Destroy is deferred to the end of the frame, so the old objects still exist
				// while this call creates the new ones.
				UnityEngine.Object.Destroy(gameObject);
			}
		}
		// Eight directions along the axes and diagonals plus eight between them, all horizontal (y
		// = 0). The diagonal vectors are not unit length, but drawn lengths come from the hit
		// points, so distances are unaffected.
		Vector3 forward = new Vector3(0f, 0f, 1f);
		Vector3 forwardRight = new Vector3(1f, 0f, 1f);
		Vector3 right = new Vector3(1f, 0f, 0f);
		Vector3 backRight = new Vector3(1f, 0f, -1f);
		Vector3 back = new Vector3(0f, 0f, -1f);
		Vector3 backLeft = new Vector3(-1f, 0f, -1f);
		Vector3 left = new Vector3(-1f, 0f, 0f);
		Vector3 forwardLeft = new Vector3(-1f, 0f, 1f);
		Vector3 forwardHalfRight = new Vector3(0.5f, 0f, 1f);
		Vector3 rightHalfForward = new Vector3(1f, 0f, 0.5f);
		Vector3 rightHalfBack = new Vector3(1f, 0f, -0.5f);
		Vector3 backHalfRight = new Vector3(0.5f, 0f, -1f);
		Vector3 backHalfLeft = new Vector3(-0.5f, 0f, -1f);
		Vector3 leftHalfBack = new Vector3(-1f, 0f, -0.5f);
		Vector3 leftHalfForward = new Vector3(-1f, 0f, 0.5f);
		Vector3 forwardHalfLeft = new Vector3(-0.5f, 0f, 1f);
		List<Vector3> list = new List<Vector3>();
		list.Add(forward);
		list.Add(forwardRight);
		list.Add(right);
		list.Add(backRight);
		list.Add(back);
		list.Add(backLeft);
		list.Add(left);
		list.Add(forwardLeft);
		list.Add(forwardHalfRight);
		list.Add(rightHalfForward);
		list.Add(rightHalfBack);
		list.Add(backHalfRight);
		list.Add(backHalfLeft);
		list.Add(leftHalfBack);
		list.Add(leftHalfForward);
		list.Add(forwardHalfLeft);
		// Each pass uses a mask for one layer, so a ray reports the nearest hit on that layer and
		// passes through objects on the other two.
		LayerMask mask = LayerMask.GetMask(AppText.LabelStrings.GetPlaneLayer());
		foreach (Vector3 item in list)
		{
			// Directions with no hit on this layer draw nothing, not even a marker.
			if (!Physics.Raycast(agentObject.transform.position, item, out hitInfo, float.PositiveInfinity, mask))
			{
				continue;
			}
			if (togleGeom.isOn)
			{
				// The markers and labels carry the line tag so the clearing loop above removes
				// them on the next call. The ray objects take their names from a prefix per layer,
				// which starts with the tag too, plus the direction, so that loop removes them as well.
				anchorMarker = GameObject.CreatePrimitive(PrimitiveType.Sphere);
				anchorMarker.name = AppText.LabelStrings.GetLine();
				// The marker is flattened to y = 0 beneath the hit point rather than placed at it.
				anchorMarker.transform.position = new Vector3(hitInfo.point.x, 0f, hitInfo.point.z);
				anchorMarker.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
				anchorMarker.GetComponent<Renderer>().material = PlanePoint;
				// PlanePoint is shared by every plane marker, so setting its colour recolours them
				// all. The same holds for WallPoint and PilonPoint below.
				PlanePoint.color = new Color(0f, 0f, 1f, 0.5f);
			}
			GameObject planeRay = new GameObject();
			planeRay.name = AppText.LabelStrings.GetPlaneRayPrefix() + item.x + AppText.LabelStrings.GetSeparator() + item.y + AppText.LabelStrings.GetSeparator() + item.z;
			// Plane and pilon lines start 0.2 above the agent, while wall lines start at the agent
			// itself.
			planeRay.transform.position = new Vector3(agentObject.transform.position.x, agentObject.transform.position.y + 0.2f, agentObject.transform.position.z);
			planeRay.AddComponent<LineRenderer>();
			LineRenderer planeLine = planeRay.GetComponent<LineRenderer>();
			planeLine.startWidth = lineWidth;
			planeLine.endWidth = lineWidth;
			planeLine.material = new Material(Shader.Find(AppText.LabelStrings.GetShaderName()));
			planeLine.material.color = new Color(0f, 0f, 1f, 0.4f);
			Vector3 planeHit = new Vector3(hitInfo.point.x, hitInfo.point.y, hitInfo.point.z);
			planeLine.SetPosition(0, new Vector3(agentObject.transform.position.x, agentObject.transform.position.y + 0.2f, agentObject.transform.position.z));
			planeLine.SetPosition(1, planeHit);
			// When togle is off, the line stays but its label is skipped. togleGeom and togle act
			// independently.
			if (!togle.isOn)
			{
				continue;
			}
			// The label sits halfway between the agent and the hit. The distance is measured from
			// the agent's own position, not from the raised line start.
			Vector3 planeLabelPosition = Vector3.Lerp(agentObject.transform.position, planeHit, 0.5f);
			float planeDistance = Vector3.Distance(agentObject.transform.position, planeHit);
			// The 90 degree turn about x lays the text flat in the ground plane, and the small
			// scale offsets the large font size.
			GameObject planeLabel = new GameObject(AppText.LabelStrings.GetLine())
			{
				transform =
				{
					localScale = new Vector3(0.05f, 0.05f, 0.05f),
					eulerAngles = new Vector3(90f, 0f, 0f),
					position = planeLabelPosition
				}
			};
			planeLabel.AddComponent<TextMesh>();
			planeLabel.GetComponent<TextMesh>().fontSize = 70;
			planeLabel.GetComponent<TextMesh>().anchor = TextAnchor.LowerCenter;
			planeLabel.GetComponent<TextMesh>().color = new Color(0f, 0f, 1f, 5f);
			// Math.Round defaults to banker's rounding and ToString uses the current culture. A
			// value exactly midway, such as 2.125, shows as 2.12, and the decimal separator
			// follows the locale.
			planeLabel.GetComponent<TextMesh>().text = Math.Round((double)(planeDistance * scale), 2).ToString();
		}
		LayerMask mask2 = LayerMask.GetMask(AppText.LabelStrings.GetWallLayer());
		foreach (Vector3 item2 in list)
		{
			if (!Physics.Raycast(agentObject.transform.position, item2, out hitInfo, float.PositiveInfinity, mask2))
			{
				continue;
			}
			if (togleGeom.isOn)
			{
				anchorMarker = GameObject.CreatePrimitive(PrimitiveType.Sphere);
				anchorMarker.name = AppText.LabelStrings.GetLine();
				anchorMarker.transform.position = new Vector3(hitInfo.point.x, 0f, hitInfo.point.z);
				anchorMarker.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
				anchorMarker.GetComponent<Renderer>().material = WallPoint;
				WallPoint.color = new Color(0f, 1f, 0f, 1f);
			}
			GameObject wallRay = new GameObject();
			wallRay.name = AppText.LabelStrings.GetWallRayPrefix() + item2.x + AppText.LabelStrings.GetSeparator() + item2.y + AppText.LabelStrings.GetSeparator() + item2.z;
			// Unlike the other two layers, the wall line starts at the unraised agent position, so
			// its start matches the point its distance is measured from.
			wallRay.transform.position = agentObject.transform.position;
			wallRay.AddComponent<LineRenderer>();
			LineRenderer wallLine = wallRay.GetComponent<LineRenderer>();
			wallLine.startWidth = lineWidth;
			wallLine.endWidth = lineWidth;
			wallLine.material = new Material(Shader.Find(AppText.LabelStrings.GetShaderName()));
			wallLine.material.color = new Color(0f, 1f, 0f, 0.7f);
			Vector3 wallHit = new Vector3(hitInfo.point.x, hitInfo.point.y, hitInfo.point.z);
			wallLine.SetPosition(0, agentObject.transform.position);
			wallLine.SetPosition(1, wallHit);
			if (!togle.isOn)
			{
				continue;
			}
			Vector3 wallLabelPosition = Vector3.Lerp(agentObject.transform.position, wallHit, 0.5f);
			float wallDistance = Vector3.Distance(agentObject.transform.position, wallHit);
			GameObject wallLabel = new GameObject(AppText.LabelStrings.GetLine())
			{
				transform =
				{
					localScale = new Vector3(0.05f, 0.05f, 0.05f),
					eulerAngles = new Vector3(90f, 0f, 0f),
					position = wallLabelPosition
				}
			};
			wallLabel.AddComponent<TextMesh>();
			wallLabel.GetComponent<TextMesh>().fontSize = 70;
			wallLabel.GetComponent<TextMesh>().anchor = TextAnchor.LowerCenter;
			wallLabel.GetComponent<TextMesh>().color = new Color(0f, 1f, 0f, 1f);
			wallLabel.GetComponent<TextMesh>().text = Math.Round((double)(wallDistance * scale), 2).ToString();
		}
		// The pilon pass repeats the plane pass with its own mask, prefix and red colours,
		// including the raised line start.
		LayerMask mask3 = LayerMask.GetMask(AppText.LabelStrings.GetPilonLayer());
		foreach (Vector3 item3 in list)
		{
			if (!Physics.Raycast(agentObject.transform.position, item3, out hitInfo, float.PositiveInfinity, mask3))
			{
				continue;
			}
			if (togleGeom.isOn)
			{
				anchorMarker = GameObject.CreatePrimitive(PrimitiveType.Sphere);
				anchorMarker.name = AppText.LabelStrings.GetLine();
				anchorMarker.transform.position = new Vector3(hitInfo.point.x, 0f, hitInfo.point.z);
				anchorMarker.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
				anchorMarker.GetComponent<Renderer>().material = PilonPoint;
				PilonPoint.color = new Color(1f, 0f, 0f, 1f);
			}
			GameObject pilonRay = new GameObject();
			pilonRay.name = AppText.LabelStrings.GetPilonRayPrefix() + item3.x + AppText.LabelStrings.GetSeparator() + item3.y + AppText.LabelStrings.GetSeparator() + item3.z;
			pilonRay.transform.position = new Vector3(agentObject.transform.position.x, agentObject.transform.position.y + 0.2f, agentObject.transform.position.z);
			pilonRay.AddComponent<LineRenderer>();
			LineRenderer pilonLine = pilonRay.GetComponent<LineRenderer>();
			pilonLine.startWidth = lineWidth;
			pilonLine.endWidth = lineWidth;
			pilonLine.material = new Material(Shader.Find(AppText.LabelStrings.GetShaderName()));
			pilonLine.material.color = new Color(1f, 0f, 0f, 0.7f);
			Vector3 pilonHit = new Vector3(hitInfo.point.x, hitInfo.point.y, hitInfo.point.z);
			pilonLine.SetPosition(0, new Vector3(agentObject.transform.position.x, agentObject.transform.position.y + 0.2f, agentObject.transform.position.z));
			pilonLine.SetPosition(1, pilonHit);
			if (!togle.isOn)
			{
				continue;
			}
			Vector3 pilonLabelPosition = Vector3.Lerp(agentObject.transform.position, pilonHit, 0.5f);
			float pilonDistance = Vector3.Distance(agentObject.transform.position, pilonHit);
			GameObject pilonLabel = new GameObject(AppText.LabelStrings.GetLine())
			{
				transform =
				{
					localScale = new Vector3(0.05f, 0.05f, 0.05f),
					eulerAngles = new Vector3(90f, 0f, 0f),
					position = pilonLabelPosition
				}
			};
			pilonLabel.AddComponent<TextMesh>();
			pilonLabel.GetComponent<TextMesh>().fontSize = 70;
			pilonLabel.GetComponent<TextMesh>().anchor = TextAnchor.LowerCenter;
			pilonLabel.GetComponent<TextMesh>().color = new Color(1f, 0f, 0f, 1f);
			pilonLabel.GetComponent<TextMesh>().text = Math.Round((double)(pilonDistance * scale), 2).ToString();
		}
	}
}
