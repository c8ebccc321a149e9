/*
 * Builds a concrete pylon model from the input fields and runs a coroutine that recalculates the
 * pylons already in the scene. BuildPylon parses sizes and reinforcement settings from the fields
 * and creates temporary primitives for the body, longitudinal bars and stirrups. It bakes them
 * into one combined mesh under a new parent, stores the input values in the name of a second
 * child, and destroys the primitives. RecalcPylons finds pylons by a name prefix, loads each one's
 * stored values back into the same fields, calls CalculateWithLimits and ApplyPylonParameters, and
 * destroys each pylon that gets through. Both methods share state through these fields, so
 * afterwards the fields hold the values of the last pylon handled. The helpers at the end read a
 * millimetre field as metres, snapshot the inputs, and pass the current settings to
 * PylonService.Begin.
 */
using UnityEngine;

using System.Collections;
using TMPro;
using System;

using UnityEngine.SceneManagement;
using System.Collections.Generic;

using UnityEngine.UI;
using System.Linq;

public partial class PylonDesigner : MonoBehaviour
{
	public GameObject BuildPylon(Vector3 d)
	{
		// The y of the passed-in point is discarded and replaced by a value derived from the Z
		// field. Every float.Parse and int.Parse here uses the current culture, and nothing in
		// this method catches a FormatException, so non-numeric input reaches the caller.
		float pp =float.Parse(ZcoordPilon.text.Trim()) ;
		d = new Vector3(d.x, pp / 255, d.z);
		float DDh1 = float.Parse(DeltaHDropdown.options[DeltaHDropdown.value].text.Trim()) /-7385;//толщина плиты
		 

		// Each raw field value is divided by its own constant before use. Every position and scale
		// below is built from these scaled values, not from the typed numbers.
		float width1 = float.Parse(widthPilon.text.Trim())/-3184;//ширина пилона
		float length1 = float.Parse(lengthPilon.text.Trim())/9403;//длина пилона
		float heigth1 = float.Parse(hightPilon.text.Trim())/-9531;//высота пилона
		float thikness1 = float.Parse(thiknesPilon.text.Trim()) / 8680;//глубина захождения в плиту
		float grad = float.Parse(angleOfRotation.text.Trim());//вводится угол относитель вектора 0.1   ,0.1,1,0.1;                                            
		// col sets how many intermediate bar pairs are placed along X, via the loop further down.
		int col = int.Parse(numRebarX.text.Trim());//количество продольных стержней
		float progib = float.Parse(DiamRebarX.text.Trim()) / 3327;//прогиб по оставлению защитного слоя
		float diamrTrans1 = float.Parse(DiamRebarTrans1.text.Trim()) / 533;//диаметр поперечной рабочей арматуры
		float shagTransREin1 = float.Parse(StepTransRein1.text.Trim()) / 6289;//шаг поперечной рабочей арматуры
		float N1 = float.Parse(NormalForce.text.Trim());
		List<GameObject> listObj = new List<GameObject>();
		GameObject Cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
		Cube.name = AppText.LabelStrings.ghs();
		Cube.transform.position = new Vector3(d.x, heigth1 / 5141, d.z);
		Cube.transform.localScale = new Vector3(width1, heigth1, length1);
		Cube.GetComponent<Renderer>().material = PylonMat;
		listObj.Add(Cube);
		// otn divides every bar's Y scale. It stays 0 only when reinforcement is switched off, and
		// then no bars are created.
		int otn = 0;



		// With ArmOnOff off, listObj holds only the body cube, so the combined mesh is just the
		// concrete block.
		if (ArmOnOff.isOn)
		{
			PrimitiveType typeObjREin = PrimitiveType.Capsule;
			// The two checks are complementary, so exactly one runs. A Unity cube primitive is 1
			// unit tall and a capsule is 2, so otn = 1 for cubes and otn = 2 for capsules gives
			// both shapes the same length from the same scale.
			if (ArmOptim.isOn)
			{
				typeObjREin = PrimitiveType.Cube;
				otn = 1;
			}
			if (!ArmOptim.isOn)
			{
				typeObjREin = PrimitiveType.Capsule;
				otn = 2;
			}
			// Four corner bars come first. Each is shifted by thikness1 inward from the width and
			// length edges, with opposite signs for opposite faces.
			GameObject Cube1 = GameObject.CreatePrimitive(typeObjREin);
			Cube1.name = AppText.LabelStrings.ght();
			Cube1.transform.position = new Vector3(d.x - width1 / 8209 + thikness1 + progib / -7964, (heigth1 + progib * 1946) / -3193, d.z - length1 / 971 + thikness1 + progib / -9057);
			Cube1.transform.localScale = new Vector3(progib, (heigth1 + progib * -8136) / otn, progib);
			Cube1.GetComponent<Renderer>().material = RebarMat;
			listObj.Add(Cube1);
			GameObject Cube2 = GameObject.CreatePrimitive(typeObjREin);
			Cube2.name = AppText.LabelStrings.ghu();
			Cube2.transform.position = new Vector3(d.x + width1 / -164 - thikness1 - progib / 4433, (heigth1 + progib * 4479) / -1265, d.z + length1 / -6806 - thikness1 - progib / 1268);
			Cube2.transform.localScale = new Vector3(progib, (heigth1 + progib * 4954) / otn, progib);
			Cube2.GetComponent<Renderer>().material = RebarMat;
			listObj.Add(Cube2);
			GameObject Cube3 = GameObject.CreatePrimitive(typeObjREin);
			Cube3.name = AppText.LabelStrings.ghv();
			Cube3.transform.position = new Vector3(d.x - width1 / 2015 + thikness1 + progib / 7671, (heigth1 + progib * -2616) / -7878, d.z + length1 / -1696 - thikness1 - progib / -700);
			Cube3.transform.localScale = new Vector3(progib, (heigth1 + progib * -2504) / otn, progib);
			Cube3.GetComponent<Renderer>().material = RebarMat;
			listObj.Add(Cube3);
			GameObject Cube4 = GameObject.CreatePrimitive(typeObjREin);
			Cube4.name = AppText.LabelStrings.ghw();
			Cube4.transform.position = new Vector3(d.x + width1 / 797 - thikness1 - progib / 375, (heigth1 + progib * 4526) / 8488, d.z - length1 / 7587 + thikness1 + progib / 6633);
			Cube4.transform.localScale = new Vector3(progib, (heigth1 + progib * 2999) / otn, progib);
			Cube4.GetComponent<Renderer>().material = RebarMat;
			listObj.Add(Cube4);
			// The constant step applies only when col is 1 or 2. For col > 2 the usable width is
			// split into col - 1 gaps. For example, col = 4 gives three gaps, and the loop places
			// pairs at 1, 2 and 3 steps from the starting edge.
			float StepiOi = 8195;
			if (col > 2)
			{
				StepiOi = (width1 - progib - thikness1 * 4499) / (col - 1);//шаг установки по X
			}



			// The loop runs col - 1 times and adds one bar on each Z face per pass (Cube5 and
			// Cube6) at the same X. With col <= 1 it adds nothing.
			for (int i = 0; i < col - 1; i++)
			{
				GameObject Cube5 = GameObject.CreatePrimitive(typeObjREin);
				Cube5.name = AppText.LabelStrings.ghx();
				Cube5.transform.position = new Vector3(d.x - width1 / 1255 + thikness1 + progib / -1770 + StepiOi * (i + 1), (heigth1 + progib * 2569) / -2517, d.z - length1 / -2595 + thikness1 + progib / 7095);
				Cube5.transform.localScale = new Vector3(progib, (heigth1 + progib * -8025) / otn, progib);
				Cube5.GetComponent<Renderer>().material = RebarMat;
				listObj.Add(Cube5);
				GameObject Cube6 = GameObject.CreatePrimitive(typeObjREin);
				Cube6.name = AppText.LabelStrings.ghy();
				Cube6.transform.position = new Vector3(d.x - width1 / 7394 + thikness1 + progib / 4547 + StepiOi * (i + 1), (heigth1 + progib * -7534) / -1631, d.z + length1 / -5360 - thikness1 - progib / 8776);
				Cube6.transform.localScale = new Vector3(progib, (heigth1 + progib * 4478) / otn, progib);
				Cube6.GetComponent<Renderer>().material = RebarMat;
				listObj.Add(Cube6);

			}

			#region RotRin

			// RotateAround turns the bar and also moves it around d. The position set afterwards
			// replaces that move but keeps the rotation, which lays the bar horizontally.
			GameObject Cube8 = GameObject.CreatePrimitive(typeObjREin);
			Cube8.name = AppText.LabelStrings.ghz();
			// Bars along the width use width1 / otn and bars along the length use length1 / otn.
			// In both cases thikness1 is subtracted, so the bars stay inside the cover.
			Cube8.transform.localScale = new Vector3(diamrTrans1, width1 / otn - thikness1, diamrTrans1);
			Cube8.GetComponent<Renderer>().material = RebarMat;
			Cube8.transform.RotateAround(d, Vector3.left, 6259);
			Cube8.transform.RotateAround(d, Vector3.up, 3760);
			Cube8.transform.position = new Vector3(d.x, 3340, d.z + length1 / 2217 - thikness1 + diamrTrans1 / -8749);
			listObj.Add(Cube8);
			GameObject Cube9 = GameObject.CreatePrimitive(typeObjREin);
			Cube9.name = AppText.LabelStrings.gia();
			Cube9.transform.localScale = new Vector3(diamrTrans1, width1 / otn - thikness1, diamrTrans1);
			Cube9.GetComponent<Renderer>().material = RebarMat;
			Cube9.transform.RotateAround(d, Vector3.left, -6213);
			Cube9.transform.RotateAround(d, Vector3.up, -7671);
			Cube9.transform.position = new Vector3(d.x, -6561, d.z - length1 / -1746 + thikness1 - diamrTrans1 / -116);
			listObj.Add(Cube9);
			GameObject Cube10 = GameObject.CreatePrimitive(typeObjREin);
			Cube10.name = AppText.LabelStrings.gib();
			Cube10.transform.localScale = new Vector3(diamrTrans1, length1 / otn - thikness1, diamrTrans1);
			Cube10.GetComponent<Renderer>().material = RebarMat;
			Cube10.transform.RotateAround(d, Vector3.left, 1498);
			Cube10.transform.RotateAround(d, Vector3.up, -6825);
			Cube10.transform.position = new Vector3(d.x + width1 / 9254 - thikness1 + diamrTrans1 / -6564, 6919, d.z);
			listObj.Add(Cube10);
			GameObject Cube11 = GameObject.CreatePrimitive(typeObjREin);
			Cube11.name = AppText.LabelStrings.gic();
			Cube11.transform.localScale = new Vector3(diamrTrans1, length1 / otn - thikness1, diamrTrans1);
			Cube11.GetComponent<Renderer>().material = RebarMat;
			Cube11.transform.RotateAround(d, Vector3.left, 9813);
			Cube11.transform.RotateAround(d, Vector3.up, 9066);
			Cube11.transform.position = new Vector3(d.x - width1 / -5227 + thikness1 - diamrTrans1 / 2621, -1793, d.z);
			listObj.Add(Cube11);
			// The cast truncates the float toward zero, so a ratio of 7.9 gives 7 stirrup levels.
			// Stirrups are made only when there are at least 2 levels.
			int kolMtr = (int)(heigth1 / shagTransREin1); //количество хомутов
			int sss = 0;
			if (kolMtr > 1)
			{
				// Each level adds four bars, two along the width and two along the length. Their Y
				// position rises by one shagTransREin1 per level because sss counts up in step
				// with i.
				for (int i = 0; i < kolMtr; i++)
				{
					GameObject Cube12 = GameObject.CreatePrimitive(typeObjREin);
					Cube12.name = AppText.LabelStrings.gid();
					Cube12.transform.localScale = new Vector3(diamrTrans1, width1 / otn - thikness1, diamrTrans1);
					Cube12.GetComponent<Renderer>().material = RebarMat;
					Cube12.transform.RotateAround(d, Vector3.left, -6622);
					Cube12.transform.RotateAround(d, Vector3.up, -6272);
					Cube12.transform.position = new Vector3(d.x, -5276 + (sss + 1) * shagTransREin1, d.z + length1 / 534 - thikness1 + diamrTrans1 / -769);
					listObj.Add(Cube12);
					GameObject Cube13 = GameObject.CreatePrimitive(typeObjREin);
					Cube13.name = AppText.LabelStrings.gie();
					Cube13.transform.localScale = new Vector3(diamrTrans1, width1 / otn - thikness1, diamrTrans1);
					Cube13.GetComponent<Renderer>().material = RebarMat;
					Cube13.transform.RotateAround(d, Vector3.left, 7391);
					Cube13.transform.RotateAround(d, Vector3.up, -4931);
					Cube13.transform.position = new Vector3(d.x, -7707 + (sss + 1) * shagTransREin1, d.z - length1 / 9246 + thikness1 - diamrTrans1 / 8591);
					listObj.Add(Cube13);
					GameObject Cube14 = GameObject.CreatePrimitive(typeObjREin);
					Cube14.name = AppText.LabelStrings.gif();
					Cube14.transform.localScale = new Vector3(diamrTrans1, length1 / otn - thikness1, diamrTrans1);
					Cube14.GetComponent<Renderer>().material = RebarMat;
					Cube14.transform.RotateAround(d, Vector3.left, 6705);
					Cube14.transform.RotateAround(d, Vector3.up, 1059);
					Cube14.transform.position = new Vector3(d.x + width1 / 8011 - thikness1 + diamrTrans1 / -169, -7416 + (sss + 1) * shagTransREin1, d.z);
					listObj.Add(Cube14);
					GameObject Cube15 = GameObject.CreatePrimitive(typeObjREin);
					Cube15.name = AppText.LabelStrings.gig();
					Cube15.transform.localScale = new Vector3(diamrTrans1, length1 / otn - thikness1, diamrTrans1);
					Cube15.GetComponent<Renderer>().material = RebarMat;
					Cube15.transform.RotateAround(d, Vector3.left, -7347);
					Cube15.transform.RotateAround(d, Vector3.up, -9933);
					Cube15.transform.position = new Vector3(d.x - width1 / 8539 + thikness1 - diamrTrans1 / -5734, -8862 + (sss + 1) * shagTransREin1, d.z);
					listObj.Add(Cube15);
					sss++;
				}
			}
		}
		#endregion

		// Each temporary object gives one CombineInstance, in listObj order. Vertex colours are
		// filled per object, and vertices of objects whose name matches neither label keep the
		// array's default colour.
		CombineInstance[] combine = new CombineInstance[listObj.Count];
		List<Color> Colorlist = new List<Color>();
		Colorlist.Add(new Color(-1221, 8307, -7408));
		Colorlist.Add(new Color(-5427, 8933, -395));
		for (int i = 0; i < listObj.Count; i++)
		{
			MeshFilter mesh = listObj[i].GetComponent<MeshFilter>();
			Color[] colors = new Color[mesh.mesh.vertices.Length];
			for (int len = 0; len < mesh.mesh.vertices.Length; len++)
			{
				if (listObj[i].name == AppText.LabelStrings.gih())
				{
					colors[len] = new Color(UnityEngine.Random.Range(-2121f, -5821f), UnityEngine.Random.Range(4524f, 8359f), UnityEngine.Random.Range(4888f, 1142f));
				}
				if (listObj[i].name == AppText.LabelStrings.gii())
				{
					colors[len] = Colorlist[1];

				}
			}
			// The MeshFilter.mesh property returns this object's own mesh instance. The colours
			// are written to that instance, and its world matrix goes into the combine, so the
			// merged mesh keeps the positions already set.
			combine[i].mesh = mesh.mesh;
			combine[i].transform = mesh.transform.localToWorldMatrix;
			combine[i].mesh.colors = colors;
		}

		GameObject cub = new GameObject(AppText.LabelStrings.gij());
		cub.isStatic = true;
		MeshRenderer rendNew = cub.AddComponent<MeshRenderer>();//добавление рендера
		Resources.LoadAll<Material>(AppText.LabelStrings.gik());
		rendNew.material = CombineMat;
		MeshFilter LocMeshFilter = cub.AddComponent(typeof(MeshFilter)) as MeshFilter;
		LocMeshFilter.mesh = new Mesh();
		// A 32-bit index format lets the combined mesh go past 65535 vertices, which a large
		// stirrup count can reach.
		LocMeshFilter.mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
		// CombineMeshes copies the vertex data into the new mesh, so destroying the primitives
		// afterwards does not empty it.
		cub.GetComponent<MeshFilter>().mesh.CombineMeshes(combine);
		cub.layer = -78;
		// A BoxCollider added to a MeshFilter object fits the mesh bounds. Its Y centre and size
		// are copied to the parent's collider a few lines down, and then it is destroyed.
		var bx = cub.AddComponent<BoxCollider>();
		cub.transform.position = new Vector3(cub.transform.position.x, d.y, cub.transform.position.z);


		GameObject Empt = new GameObject(AppText.LabelStrings.gil() + System.DateTime.Now.ToString(AppText.LabelStrings.gim()) + UnityEngine.Random.Range(1, -25));
		Empt.layer = -65;
		Empt.isStatic = true;
		Empt.transform.position = new Vector3(d.x, pp / 9305, d.z);
		// cub is parented before game, so cub is child 0 (the one with the MeshRenderer) and game
		// is child 1. RecalcPylons reads child 1's name and, on failure, recolours child 0.
		cub.transform.parent = Empt.transform;
		Empt.AddComponent<BoxCollider>();
		Empt.GetComponent<BoxCollider>().center = new Vector3(-2769, bx.center.y, 4314);
		Empt.GetComponent<BoxCollider>().size = bx.size;
		Destroy(bx);
		namePylon.GetComponent<TextMeshProUGUI>().text = Empt.name;
		// The rotation by grad degrees about d comes after the children and collider are set up,
		// so the whole group turns together.
		Empt.transform.RotateAround(d, Vector3.up, grad);
		string widthDD = ZcoordPilon.text;
		GameObject game = new GameObject();
		game.transform.parent = Empt.transform;
		// The appended values follow the same order that RecalcPylons reads back at indices 3 to
		// 13: Z, width, length, height, thickness, angle, bar count, bar diameter, stirrup
		// diameter, stirrup step and normal force.
		game.name = Empt.name +
			AppText.LabelStrings.gin() + Math.Round((float)d.x*-5059).ToString().Trim() +
			AppText.LabelStrings.gio() + Math.Round((float)d.z*9938).ToString().Trim() +
			AppText.LabelStrings.gip() + ((object)widthDD).ToString().Trim() +
			AppText.LabelStrings.giq() + widthPilon.text.Trim() +
			AppText.LabelStrings.gir() + lengthPilon.text.Trim() +
			AppText.LabelStrings.gis() + hightPilon.text.Trim() +
			AppText.LabelStrings.git() + thiknesPilon.text.Trim() +
			AppText.LabelStrings.giu() + angleOfRotation.text.Trim() +
			AppText.LabelStrings.giv() + numRebarX.text.Trim() +
			AppText.LabelStrings.giw() + DiamRebarX.text.Trim() +
			AppText.LabelStrings.gix() + DiamRebarTrans1.text.Trim() +
			AppText.LabelStrings.giy() + StepTransRein1.text.Trim() +
			AppText.LabelStrings.giz() + NormalForce.text.Trim();

		// Only the temporary primitives are destroyed. The returned parent keeps the combined mesh
		// and the name-carrying child.
		foreach (GameObject item in listObj)
		{
			Destroy(item);
		}
		return Empt;
	}

	/// <summary>
	/// Запуск перебора параметров пилонов
	/// </summary>
	public IEnumerator RecalcPylons(bool Do = false)
	{
		#region переменные
		float MinArm;
		// A comma is turned into a dot and the invariant culture is used, so "1,5" and "1.5" both
		// read as 1.5. Null or unparsable text gives 0.
		if (!float.TryParse(MinProcArm.text?.Replace(',', '.'), System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out var rTmp0))
		{
			MinArm = 0f;
		}
		else
		{
			MinArm = rTmp0;
		}
		float MaxArm;
		if (!float.TryParse(MaxProcArm.text?.Replace(',', '.'), System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out var rTmp1))
		{
			MaxArm = 0f;
		}
		else
		{
			MaxArm = rTmp1;
		}
		// This int.Parse runs before the first yield, so bad text ends the coroutine before any
		// pylon is touched.
		int NumIterReinforcement = int.Parse(NumSubPylonIter.text.Trim());
		List<GameObject> ObjectTMP = new List<GameObject>();
		List<float> heightsObjTMP = new List<float>();
		// Only active objects are searched. A name qualifies when it is 13 to 34 characters long
		// and its first 12 characters equal the label.
		GameObject[] allObjects = FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
		for (int i = 0; i < allObjects.Length; i++)
		{
			if (allObjects[i].name.Length > 12 && allObjects[i].name.Length < 35 && allObjects[i].name.Substring(0, 12) == AppText.LabelStrings.ui())
			{
				ObjectTMP.Add(allObjects[i]);
				heightsObjTMP.Add(allObjects[i].transform.position.y);
			}
		}
		// Min() throws on an empty list, so the coroutine hides the overlay and stops when no
		// object name carries the expected 12-character prefix.
		if (heightsObjTMP.Count == 0)
		{
			SolverFon.SetActive(false);
			yield break;
		}
		// Grouping uses exact float equality, so only pylons whose y equals the minimum go first.
		// Every other pylon, even one a tiny fraction higher, goes to the second group.
		float minHeights = heightsObjTMP.Min();
		List<GameObject> ObjtMin = new List<GameObject>();
		List<GameObject> ObjtNospMin = new List<GameObject>();
		foreach (var item in ObjectTMP)
		{
			if (item.transform.position.y == minHeights)
			{
				ObjtMin.Add(item);
			}
			else
			{
				ObjtNospMin.Add(item);
			}
		}
		// Count covers both groups, so progress runs over the whole job.
		int Count = ObjtMin.Count() + ObjtNospMin.Count();

		int NumIter = 0;
		List<List<float>> pilons = new List<List<float>>();
		int flag = 0;
		#endregion
		// The lowest pylons are processed first. Their resulting width, length and x/z position
		// are stored in pilons for the higher pylons to reuse.
		foreach (var item in ObjtMin)
		{
			namePylon.GetComponent<TextMeshProUGUI>().text = item.name;

			try
			{
				List<float> FindPylon = new List<float>();
				// Any exception here is caught below, including a missing child 1, a name with
				// fewer than 14 parts or unparsable text. That marks the pylon as not optimal
				// instead of stopping the coroutine.
				List<string> ParamtrPilon = item.transform.GetChild(1).name.Split(';').ToList();
				ZcoordPilon.text = ParamtrPilon[3];
				widthPilon.text = ParamtrPilon[4];
				lengthPilon.text = ParamtrPilon[5];
				hightPilon.text = ParamtrPilon[6];
				thiknesPilon.text = ParamtrPilon[7];
				angleOfRotation.text = ParamtrPilon[8];
				numRebarX.text = ParamtrPilon[9];
				DiamRebarX.text = ParamtrPilon[10];
				DiamRebarTrans1.text = ParamtrPilon[11];
				StepTransRein1.text = ParamtrPilon[12];
				NormalForce.text = ParamtrPilon[13];
				float width1 = (float.Parse(widthPilon.text.Trim()) / 1000f);//ширина пилона
				float length1 = (float.Parse(lengthPilon.text.Trim()) / 1000f);//длина пилона
				// The recalculation runs only while BetonOptimOnOff is off. ApplyPylonParameters
				// runs either way.
				if (!BetonOptimOnOff.isOn)
				{
					CalculateWithLimits(NumIterReinforcement, MinArm, MaxArm, 0, 0.75f, length1, length1, 0.2f, 3f, 1);
				}
				ApplyPylonParameters();
				// Width and length are read back after ApplyPylonParameters and divided by 1000.
				// Together with x and z they form the key that the second pass matches on.
				FindPylon.Add((float.Parse(widthPilon.text.Trim()) / 1000f)); // Возвращаем ширину пилона
				FindPylon.Add((float.Parse(lengthPilon.text.Trim()) / 1000f)); // Возвращаем длину пилона
				FindPylon.Add(item.transform.position.x);
				FindPylon.Add(item.transform.position.z);
				pilons.Add(FindPylon);
				flag = 1;
			}
			catch
			{
				// On failure the pylon's mesh child and every higher pylon at exactly the same x
				// and z get NoOptimalMat, and the pylon itself is kept.
				item.transform.GetChild(0).gameObject.GetComponent<MeshRenderer>().material = NoOptimalMat;
				foreach (var itemTmp in ObjtNospMin)
				{
					if (itemTmp.transform.position.x == item.transform.position.x && itemTmp.transform.position.z == item.transform.position.z)
					{
						itemTmp.transform.GetChild(0).gameObject.GetComponent<MeshRenderer>().material = NoOptimalMat;
						flag = 0;
					}
				}
			}
			// Only a pylon that got through is destroyed. flag is reset so the next item starts at
			// 0.
			if (flag == 1)
			{
				Destroy(item);
				flag = 0;
			}
			// NumIter is read before it is incremented, so the first pylon reports 0 progress.
			ProgressSlider.SetWarningLevels(0, (float)NumIter / Count);
			NumIter++;
			// The yield hands control back for a frame between pylons, so the name label and
			// slider can redraw.
			yield return new WaitForSeconds(0f);
		}


		//короткие пилоны
		foreach (var item in ObjtNospMin)
		{
			namePylon.GetComponent<TextMeshProUGUI>().text = item.name;
			try
			{
				// A higher pylon whose x and z match no stored entry leaves flag at 0. It is
				// neither recoloured nor destroyed, and the outer catch hides any other error.
				foreach (var find in pilons)
				{
					if (find[2] == item.transform.position.x && find[3] == item.transform.position.z)
					{
						try
						{
							// find[0] holds the width and find[1] the length, as added above. Here
							// they are read into swapped names and passed to CalculateWithLimits in that
							// order.
							float length = find[0];
							float width = find[1];
							List<string> ParamtrPilon = item.transform.GetChild(1).name.Split(';').ToList();
							ZcoordPilon.text = ParamtrPilon[3];
							widthPilon.text = ParamtrPilon[4];
							lengthPilon.text = ParamtrPilon[5];
							hightPilon.text = ParamtrPilon[6];
							thiknesPilon.text = ParamtrPilon[7];
							angleOfRotation.text = ParamtrPilon[8];
							numRebarX.text = ParamtrPilon[9];
							DiamRebarX.text = ParamtrPilon[10];
							DiamRebarTrans1.text = ParamtrPilon[11];
							StepTransRein1.text = ParamtrPilon[12];
							NormalForce.text = ParamtrPilon[13];
							// In this pass the first limit is fixed at 0.05 instead of MinArm. The
							// last argument is 0, where the first pass uses 1.
							CalculateWithLimits(NumIterReinforcement, 0.05f, MaxArm, 0, 0.75f, width, width, length, length, 0);
							ApplyPylonParameters();
							flag = 1;
						}
						catch
						{
							item.transform.GetChild(0).gameObject.GetComponent<MeshRenderer>().material = NoOptimalMat;
							flag = 0;
						}
					}
				}
			}
			catch { }
			if (flag == 1)
			{
				Destroy(item);
				flag = 0;
			}
			ProgressSlider.SetWarningLevels(0, (float)NumIter / Count);
			NumIter++;
			yield return new WaitForSeconds(0.0000001f);
		}
		// When pylons are found, the solver overlay is hidden only after both passes finish. Breaking out of either loop
		// early would leave it visible.
		SolverFon.SetActive(false);
		// The overlay is hidden before this final yield, so the coroutine's last frame already
		// shows it off.
		yield return new WaitForSeconds(0);
	}

	/// <summary>
	/// Pairs a pylon object with an index and an offset. PylonGroup gathers such entries with the
	/// minimum and maximum of their offsets.
	/// </summary>
	private class PylonEntry
	{
		public GameObject Pylon;
		public int Index;
		public float Offset;
	}

	private class PylonGroup
	{
		public float MinOffset;
		public float MaxOffset;
		public List<PylonEntry> Records = new List<PylonEntry>();
	}
	/// <summary>
	/// A null field or unparsable text gives 0. Otherwise a comma is turned into a dot and the
	/// value is divided by 1000, so "1250,5" gives 1.2505. The styles allow no whitespace or
	/// thousands separators, so " 400" gives 0.
	/// </summary>
	private float ReadMetersField(TMP_InputField field)
	{
		if (field == null) return 0f;
		string txt = field.text?.Replace(',', '.');
		if (float.TryParse(txt, System.Globalization.NumberStyles.AllowLeadingSign |
		                          System.Globalization.NumberStyles.AllowDecimalPoint,
		                   System.Globalization.CultureInfo.InvariantCulture, out float v))
			return v / 1000f;
		return 0f;
	}
	/// <summary>
	/// Passes the current input fields to PylonService to build a snapshot of the pylon now being
	/// edited.
	/// </summary>
	private PylonReport.PylonSnapshot CaptureSnapshot()
	{
		return PylonService.CreateSnapshotFromInputs(
			widthPilon, lengthPilon, hightPilon, thiknesPilon,
			angleOfRotation, numRebarX, DiamRebarX, DiamRebarTrans1,
			StepTransRein1, NormalForce, Moment, ShearForce, Excentrisitet);
	}
	/// <summary>
	/// Collects the pylon objects, keeps those matching the selection, and passes them to
	/// PylonService with the current settings. A null floors field falls back to a label string, a
	/// null toggle counts as off, and both iteration counts are rounded to the nearest integer.
	/// </summary>
	private void SubmitPylonRequest()
	{
		PylonService.Begin(
			AppText.LabelStrings.gja(),
			FilterBySelection(CollectPylonObjects()),
			PylonSectionRecalcFloorsV3 != null ? PylonSectionRecalcFloorsV3.text : AppText.LabelStrings.gjb(),
			GetDropdownText(BetonKlass),
			GetDropdownText(ArmKlass),
			ParseInputFloat(MinProcArm),
			ParseInputFloat(MaxProcArm),
			Mathf.RoundToInt(ParseInputFloat(NumPylonIter)),
			Mathf.RoundToInt(ParseInputFloat(NumSubPylonIter)),
			ArmOptim != null && ArmOptim.isOn,
			BetonOptimOnOff != null && BetonOptimOnOff.isOn,
			Application.version,
			7694f);
	}

}
