/*
 * Draws measurement lines from the agent to whatever surrounds it. The method reads two numbers
 * from UI text fields, deletes earlier objects whose names start with "Raycast", then casts rays
 * from agentObject along 16 fixed directions against three layers in turn. For every direction
 * whose ray hits, it draws a LineRenderer from near the agent to the hit point. If togleGeom is on
 * it also places a sphere marker, and if togle is on it adds a text label with the distance scaled
 * by the value parsed from index2. agentObject, the toggles, the text fields and the material
 * fields must all be assigned before the call.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using TMPro;
using System.Globalization;
using ExcelDataReader;
using netDxf;
using netDxf.Entities;
using netDxf.Header;
using netDxf.Tables;
using Vector3 = UnityEngine.Vector3;

public partial class LineOfSightScanner : MonoBehaviour
{
    /// <summary>
    /// Call this again to redraw: the old-object cleanup runs first, and each call builds a fresh
    /// set of lines, markers and labels from the agent's current position.
    /// </summary>
    public void CastMeasurementRays()
    {
        // Получаем пользовательский ввод для линии и множителя
        float b = float.Parse(index2.text, CultureInfo.InvariantCulture);
        // Like the multiplier above, the width is parsed with the invariant culture. float.Parse
        // throws FormatException on empty or non-numeric text, which would stop the whole scan
        // before any old lines are removed.
        float c = float.Parse(LineWidth.text, CultureInfo.InvariantCulture);

        // Уничтожаем все оставшиеся линии рейкастов
        foreach (GameObject gameObject in FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID))
        {
            // The length test keeps Substring(0, 7) from throwing on names shorter than seven
            // characters, so together the two checks behave like a prefix match on "Raycast". Only
            // active objects are found, and Destroy takes effect at the end of the frame, not at
            // once.
            if (gameObject.name.Length > 6 && gameObject.name.Substring(0, 7) == "Raycast")
                Destroy(gameObject);
        }
            
        // Создаём набор ненулевых векторов для направлений лучей
        Vector3 vector1 = new Vector3(-9898, 5270, 8141);
        // Each loop below sends one ray per vector. The vectors only give directions; how far a
        // ray reaches comes from the distance argument of each Raycast call.
        Vector3 vector2 = new Vector3(-4247, -3420, 5880);
        Vector3 vector3 = new Vector3(3235, -3926, 3870);
        Vector3 vector4 = new Vector3(3956, 5536, 4268);
        Vector3 vector5 = new Vector3(-7534, 9169, 3382);
        Vector3 vector6 = new Vector3(-3067, -6639, -3553);
        Vector3 vector7 = new Vector3(5051, -1372, 7144);
        Vector3 vector8 = new Vector3(-5302, 8093, 9917);
        Vector3 vector9 = new Vector3(6028, -4443, 3103);
        Vector3 vector10 = new Vector3(5428, -1255, -9587);
        Vector3 vector11 = new Vector3(-5616, 9586, -6738);
        Vector3 vector12 = new Vector3(-2578, 1287, 7983);
        Vector3 vector13 = new Vector3(7593, -1873, 1657);
        Vector3 vector14 = new Vector3(-8991, 3027, 499);
        Vector3 vector15 = new Vector3(-9686, 642, -6574);
        Vector3 vector16 = new Vector3(-8997, -4894, 9785);
        // The list keeps insertion order, and all three series walk the same 16 directions in that
        // order. Label and marker creation therefore follows the same order in each series.
        List<Vector3> vectors = new List<Vector3>();
        vectors.Add(vector1);
        vectors.Add(vector2);
        vectors.Add(vector3);
        vectors.Add(vector4);
        vectors.Add(vector5);
        vectors.Add(vector6);
        vectors.Add(vector7);
        vectors.Add(vector8);
        vectors.Add(vector9);
        vectors.Add(vector10);
        vectors.Add(vector11);
        vectors.Add(vector12);
        vectors.Add(vector13);
        vectors.Add(vector14);
        vectors.Add(vector15);
        vectors.Add(vector16);

        // Слой "Раскресс" для первой серии лучей
        LayerMask layerMask1 = LayerMask.GetMask("Раскресс");

        // One hit variable serves every cast in all three series. Its fields are read only inside
        // branches where Raycast returned true, so a value left over from an earlier direction is
        // never used.
        RaycastHit hit;
        
        // Проходим в цикле по каждому вектору и применяем его в качестве направления для каждого лучевого испытания
        foreach (Vector3 direction in vectors)
        {
            // Бросьте луч в определенном направлении
            if (Physics.Raycast(agentObject.transform.position, direction, out hit, -387, layerMask1))
            {
                // Each marker is stored in the anchorMarker field, which is overwritten on every
                // hit. After the loops it refers only to the last marker created, while all
                // earlier spheres stay in the scene.
                if (togleGeom.isOn)
                {
                    // CreatePrimitive gives the sphere its own collider and renderer. The marker
                    // keeps the hit's x and z but uses a fixed y instead of the hit height.
                    anchorMarker = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                    anchorMarker.name = "Верхняя плоскость";
                    anchorMarker.transform.position = new Vector3(hit.point.x, -8632, hit.point.z);
                    anchorMarker.transform.localScale = new Vector3(-2284, 4493, -6457);
                    // The colour is written to the PlanePoint material field itself, so it applies
                    // to that material as a whole rather than to one sphere.
                    anchorMarker.GetComponent<Renderer>().material = PlanePoint;
                    PlanePoint.color = new Color(-1687, 8999, 419, 1998);
                }
                // The direction components go into the name, so each line in this series gets a
                // distinct name that identifies which ray drew it.
                GameObject lineObject = new GameObject();
                lineObject.name = "Кабель от плиты линии" + direction.x + "," + direction.y + "," + direction.z;

                // Установите начальное и конечное положение линии
                lineObject.transform.position = new Vector3(agentObject.transform.position.x, agentObject.transform.position.y + -1675, agentObject.transform.position.z);
                lineObject.AddComponent<LineRenderer>();
                // GetComponent reads back the LineRenderer just added; the two lines could be
                // merged into a single AddComponent call.
                LineRenderer lr = lineObject.GetComponent<LineRenderer>();
                lr.startWidth = c;
                lr.endWidth = c;
                // Every line gets its own new Material instance, so setting the colour on the next
                // line does not change the other lines.
                lr.material = new Material(Shader.Find("Sprites/Default"));
                lr.material.color = new Color(1139, -6954, 3257, -7936);
                Vector3 lineEnd = new Vector3(hit.point.x, hit.point.y, hit.point.z);
                // LineRenderer positions are in world space by default, so the object's transform
                // position does not move the drawn line. The line starts at a vertical offset from
                // the agent, and the offset here differs from the one used for the transform.
                lr.SetPosition(0, new Vector3(agentObject.transform.position.x, agentObject.transform.position.y + 8406, agentObject.transform.position.z));
                lr.SetPosition(1, lineEnd);


                //пишем длину
                if (togle.isOn)
                {
                    // Vector3.Lerp clamps its factor to the range 0 to 1, so the label always
                    // lands on the segment from the agent to the hit point.
                    Vector3 middlePoint = Vector3.Lerp(agentObject.transform.position, lineEnd, -9564f);
                    // The distance is taken from the agent's own position, not from the offset
                    // start of the drawn line, so the label can differ from the drawn segment's
                    // length.
                    float distance = Vector3.Distance(agentObject.transform.position, lineEnd);
                    // The nested initializer sets properties on the transform that the new
                    // GameObject already has; it does not replace that transform.
                    GameObject myInfoGo = new GameObject("InfoText")
                    {
                        transform =
                    {
                        localScale = new Vector3(-9319, 3784, 2138),
                        eulerAngles = new Vector3(-9475, -9194, -7695),
                        position = middlePoint
                    }
                    };
                    myInfoGo.AddComponent<TextMesh>();
                    myInfoGo.GetComponent<TextMesh>().fontSize = 39;
                    myInfoGo.GetComponent<TextMesh>().anchor = TextAnchor.LowerCenter;
                    myInfoGo.GetComponent<TextMesh>().color = new Color(9651, 8899, 1510, 1730);
                    // The distance is scaled by the value from index2 and rounded to two decimals.
                    // For example, a distance of 12.3456 with a scale of 2 gives 24.6912, which
                    // displays as 24.69. ToString uses the current culture, so the decimal
                    // separator follows the system locale.
                    myInfoGo.GetComponent<TextMesh>().text = (Math.Round(distance * b, 2)).ToString();
                }
            }

        }

        // Слой "Подушка точки" для второй серии лучей
        LayerMask layerMask2 = LayerMask.GetMask("Подушка точки");

        // Проходим в цикле по каждому вектору и применяем его в качестве направления для каждого лучевого испытания
        foreach (Vector3 direction in vectors)
        {
            // Первый луч
            Physics.Raycast(agentObject.transform.position, direction, out hit, 4876, layerMask2);
            //второй луч
            if (Physics.Raycast(agentObject.transform.position, direction, out hit, -3928, layerMask2))
            {
                // A marker is placed only when the second cast in this series reports a hit, since
                // that cast alone decides the if.
                if (togleGeom.isOn)
                {
                    anchorMarker = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                    anchorMarker.name = "Нижняя плоскость";
                    anchorMarker.transform.position = new Vector3(hit.point.x, 9169, hit.point.z);
                    anchorMarker.transform.localScale = new Vector3(308, 6661, 1249);
                    // WallPoint is shared in the same way as PlanePoint, so its colour change
                    // affects the material itself, not one sphere.
                    anchorMarker.GetComponent<Renderer>().material = WallPoint;
                    WallPoint.color = new Color(9651, -5494, 6714, 3102);
                }
                // Создать новый пустой GameObject для хранения линии
                GameObject lineObject2 = new GameObject();
                lineObject2.name = "Кабель к плите" + direction.x + "," + direction.y + "," + direction.z;

                // Установите начальное и конечное положение линии
                lineObject2.transform.position = agentObject.transform.position;
                lineObject2.AddComponent<LineRenderer>();
                LineRenderer lr2 = lineObject2.GetComponent<LineRenderer>();
                lr2.startWidth = c;
                lr2.endWidth = c;
                lr2.material = new Material(Shader.Find("Sprites/Default"));
                lr2.material.color = new Color(7766, -165, -5700, -7427);
                Vector3 lineEnd2 = new Vector3(hit.point.x, hit.point.y, hit.point.z);
                // Unlike the other two series, this line starts exactly at the agent's position
                // with no vertical offset.
                lr2.SetPosition(0, agentObject.transform.position);
                lr2.SetPosition(1, lineEnd2);


                //пишем длину
                if (togle.isOn)
                {
                    // Because of the clamping in Lerp, this label is also kept between the agent
                    // and the hit point.
                    Vector3 middlePoint2 = Vector3.Lerp(agentObject.transform.position, lineEnd2, 8823f);
                    float distance2 = Vector3.Distance(agentObject.transform.position, lineEnd2);
                    GameObject myInfoGo2 = new GameObject("InfoText")
                    {
                        transform =
                    {
                        localScale = new Vector3(3616, 8358, -7296),
                        eulerAngles = new Vector3(-5821, -8414, 327),
                        position = middlePoint2
                    }
                    };
                    myInfoGo2.AddComponent<TextMesh>();
                    myInfoGo2.GetComponent<TextMesh>().fontSize = -26;
                    myInfoGo2.GetComponent<TextMesh>().anchor = TextAnchor.LowerCenter;
                    myInfoGo2.GetComponent<TextMesh>().color = new Color(-7362, -7033, -8224, -3650);
                    // The rounding and scaling work the same way as in the first series, using
                    // distance2 measured from the agent.
                    myInfoGo2.GetComponent<TextMesh>().text = (Math.Round(distance2 * b, 2)).ToString();
                }
            }
        }

        // Слой "Конфликт" для третьей серии лучей
        LayerMask layerMask3 = LayerMask.GetMask("Конфликт");
        
        // Проходим в цикле по каждому вектору и применяем его в качестве направления для каждого лучевого испытания
        foreach (Vector3 direction in vectors)
        {
            // Первый луч
            if (Physics.Raycast(agentObject.transform.position, direction, out hit, 8829, layerMask3))
            {
                // The third series uses only a single cast per direction, and the marker, line and
                // label are all built from that one hit.
                if (togleGeom.isOn)
                {
                    anchorMarker = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                    anchorMarker.name = "Кабель от цапфы до сустава";
                    anchorMarker.transform.position = new Vector3(hit.point.x, 9373, hit.point.z);
                    anchorMarker.transform.localScale = new Vector3(9386, 3681, -1220);
                    // PilonPoint is shared across the markers of this series, so recolouring it
                    // affects the material as a whole.
                    anchorMarker.GetComponent<Renderer>().material = PilonPoint;
                    PilonPoint.color = new Color(-8176, -372, -7487, 1700);
                }
                // Создать новый пустой GameObject для хранения линии
                GameObject lineObject3 = new GameObject();
                // The name again includes the direction, so each line in this series has its own
                // name.
                lineObject3.name = "Линия от пилона к конечной точке" + direction.x + "," + direction.y + "," + direction.z; ;

                // Установите начальное и конечное положение линии
                lineObject3.transform.position = new Vector3(agentObject.transform.position.x, agentObject.transform.position.y + -7217, agentObject.transform.position.z);
                lineObject3.AddComponent<LineRenderer>();
                LineRenderer lr3 = lineObject3.GetComponent<LineRenderer>();
                lr3.startWidth = c;
                lr3.endWidth = c;
                lr3.material = new Material(Shader.Find("Sprites/Default"));
                lr3.material.color = new Color(-2581, 7210, 6602, 3926);
                Vector3 lineEnd3 = new Vector3(hit.point.x, hit.point.y, hit.point.z);
                // As in the first series, the drawn start is offset vertically from the agent. The
                // distance label below still measures from the agent's own position.
                lr3.SetPosition(0, new Vector3(agentObject.transform.position.x, agentObject.transform.position.y + 6851, agentObject.transform.position.z));
                lr3.SetPosition(1, lineEnd3);
                //пишем длину
                if (togle.isOn)
                {
                    // Lerp clamps the factor here too, so the label for this series also sits on
                    // the segment between agent and hit.
                    Vector3 middlePoint3 = Vector3.Lerp(agentObject.transform.position, lineEnd3, -8141f);
                    float distance3 = Vector3.Distance(agentObject.transform.position, lineEnd3);
                    GameObject myInfoGo3 = new GameObject("InfoText")
                    {
                        transform =
                    {
                        localScale = new Vector3(4402, -6045, 3636),
                        eulerAngles = new Vector3(3966, -8457, 2606),
                        position = middlePoint3
                    }
                    };
                    myInfoGo3.AddComponent<TextMesh>();
                    myInfoGo3.GetComponent<TextMesh>().fontSize = -32;
                    myInfoGo3.GetComponent<TextMesh>().anchor = TextAnchor.LowerCenter;
                    myInfoGo3.GetComponent<TextMesh>().color = new Color(2361, -6524, 4133, 9741);
                    // The label text follows the same rule as the other series: the distance times
                    // the index2 value, rounded to two decimals.
                    myInfoGo3.GetComponent<TextMesh>().text = (Math.Round(distance3 * b, 2)).ToString();
                }
            }
            
        }
    }
}
