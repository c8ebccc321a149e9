/*
 * At startup, picks a root object and a list of joint objects by name prefix, then for each
 * ordered pair of joints lying strictly between 1 and 2 units apart creates a cylinder at their
 * midpoint and a separate object with a two-point LineRenderer, parenting both under the root.
 * Both loops run over the same list, so each qualifying pair is visited in both orders and yields
 * two cylinders and two lines.
 */
using UnityEngine;
using System.Collections.Generic;

public class ConnectorLineBuilder : MonoBehaviour
{
    GameObject connectorRoot;
    public Material lineMaterial;
    Vector3 startPoint;
    Vector3 endPoint;
    
    void Start()
    {
        // When several active objects match, the last one found is kept; if none matches,
        // connectorRoot stays unassigned. The Length check keeps Substring from reading past short
        // names.
        foreach(GameObject go in GameObject.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID)){
        if(go.name.Length > 9 && go.name.Substring(0, 10) == AppText.LabelStrings.clq()){
        connectorRoot = go;
        }
        }
        List<GameObject> joints = new List<GameObject>();
        foreach(GameObject go in GameObject.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID)){
        if(go.name.Length > 5 && go.name.Substring(0, 6) == AppText.LabelStrings.clr()){
        joints.Add(go);
        }
        }
        foreach(GameObject jthis in joints){
        foreach(GameObject jother in joints){
        startPoint = jthis.transform.position;
        endPoint = jother.transform.position;
        double ANGL = 0;
        double ROT = 0;

        float distance = Vector3.Distance(startPoint,endPoint);
        // The lower bound also drops a joint paired with itself (distance 0); joints at (0,0,0)
        // and (1.5,0,0) pass, while a distance of exactly 1 or 2 does not.
        if(distance > 1.0000f && distance < 2.000f){
        Vector3 middle = Vector3.Lerp(startPoint, endPoint, 0.5f);
        // angl
        if(startPoint.y > endPoint.y){
        Vector3 A = new Vector3(0,startPoint.y,startPoint.z);
        Vector3 B = new Vector3(0,endPoint.y,endPoint.z);
        Vector3 C = new Vector3(0,endPoint.y,startPoint.z);
        ANGL = ComputeTriangleAngle(A,B,C);
        }
        if(!(startPoint.y > endPoint.y)){
        Vector3 A = new Vector3(0,startPoint.y,startPoint.z);
        Vector3 B = new Vector3(0,endPoint.y,endPoint.z);
        Vector3 C = new Vector3(0,endPoint.y,startPoint.z);
        ANGL = 90 - ComputeTriangleAngle(A,B,C);
        }
        if(startPoint.x > endPoint.x){
        Vector3 A = new Vector3(startPoint.x,0,startPoint.z);
        Vector3 B = new Vector3(endPoint.x,0,endPoint.z);
        Vector3 C = new Vector3(endPoint.x,0,startPoint.z);
        ROT = ComputeTriangleAngle(A,B,C);
        }
        if(!(startPoint.x > endPoint.x)){
        Vector3 A = new Vector3(startPoint.x,0,startPoint.z);
        Vector3 B = new Vector3(endPoint.x,0,endPoint.z);
        Vector3 C = new Vector3(endPoint.x,0,startPoint.z);
        ROT = 90 - ComputeTriangleAngle(A,B,C);
        }
        if(startPoint.z > endPoint.z){
        Vector3 A = new Vector3(startPoint.x,0,startPoint.z);
        Vector3 B = new Vector3(endPoint.x,0,endPoint.z);
        Vector3 C = new Vector3(endPoint.x,0,startPoint.z);
        double ANGLt = ComputeTriangleAngle(A,B,C);
        }
        if(!(startPoint.z > endPoint.z)){
        Vector3 A = new Vector3(startPoint.x,0,startPoint.z);
        Vector3 B = new Vector3(endPoint.x,0,endPoint.z);
        Vector3 C = new Vector3(endPoint.x,0,startPoint.z);
        double ANGLt = ComputeTriangleAngle(A,B,C);
        }
        Debug.Log(ANGL);
        Debug.Log(middle);
        GameObject cylinder = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
		cylinder.transform.SetParent(connectorRoot.transform);
		cylinder.transform.position = middle;
		// Unity's cylinder primitive is 2 units tall, so a Y scale of distance/2 makes it span the
		// joints exactly: distance 1.5 gives scale 0.75.
		cylinder.transform.localScale = new Vector3(0.05f, distance / 2, 0.05f);
        // The cylinder's long axis (Y) is turned onto the line between the joints.
        cylinder.transform.rotation = Quaternion.FromToRotation(Vector3.up, endPoint - startPoint);
        cylinder.GetComponent<MeshRenderer>().material = lineMaterial;
            GameObject joint = new GameObject
        {
          name = AppText.LabelStrings.cls(),
            transform = {position = startPoint}
        };
        joint.AddComponent<LineRenderer>();
LineRenderer lr = joint.GetComponent<LineRenderer>();
lr.startWidth = 0.009f;
lr.endWidth = 0.009f;
lr.material = new Material(Shader.Find(AppText.LabelStrings.x()));
lr.material.color = new Color(0.08f, 0.26f, 0.32f, 1f); // RGBA  

// A new LineRenderer holds two positions by default, so indices 0 and 1 are the segment's ends.
lr.SetPosition(0, startPoint);
lr.SetPosition(1, endPoint);
joint.transform.SetParent(connectorRoot.transform);
        }
        }
        }
    }
        /// <summary>
        /// Law of cosines for the angle at v2: numer is the negated usual numerator, so Acos gives
        /// 180 minus that angle and the subtraction restores it in degrees. For v1=(0,0,0),
        /// v2=(1,0,1), v3=(1,0,0): frac≈−0.707, Acos=135, result 45. If v2 coincides with v1 or v3,
        /// frac is 0/0 and the result is NaN.
        /// </summary>
        public static double ComputeTriangleAngle(Vector3 v1, Vector3 v2, Vector3 v3)
    {
        //Calculations for triangle's side lengths
        double a = Vector3.Distance(v1, v2);
        double b = Vector3.Distance(v2, v3);
        double c = Vector3.Distance(v1, v3);
        double numer = (System.Math.Pow(c, 2) - System.Math.Pow(a, 2) - System.Math.Pow(b, 2));
        double denom = 2 * a * b;
        double frac = numer / denom;
        double angleA = 180 - System.Math.Acos(frac) * 180 / System.Math.PI;


        return angleA;
    }
}
