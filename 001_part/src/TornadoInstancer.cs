/*
 * Draws many copies of one mesh swirling as a tornado, using GPU instancing rather than
 * GameObjects. Start places each instance at a random point in a band that widens or narrows from
 * the base radius to the top radius. For each instance it stores a rest position, a target and a
 * random phase in parallel lists indexed by instance. Each frame, Update computes a new spiral
 * target per instance from time and phase, eases the drawn position toward it, and then
 * DrawBatches submits the matrices. Instances are grouped in batches of 1023, the per-call limit
 * of Graphics.DrawMeshInstanced.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class TornadoInstancer : MonoBehaviour
{
    public int instance;
    public Vector3 maxPos;
    public Mesh objMesh;
    public Material objMat;
    public float positionChangeSpeed = 0.1f;

    public float radiusOfTornadoBase;
    public float radiusOfTornadoTop;
    public float heightOfTornado;
    public float tornadoSpeed;

    public float axisWaveAmplitude = 1f; // 軸の振幅
    public float axisWaveFrequency = 1f; // 軸の波の周波数    



    /// <summary>
    /// Instance i lives at batches[i / 1023][i % 1023], matching the order Start fills them in; for
    /// example, i = 1500 is slot 477 of batch 1.
    /// </summary>
    private List<List<InstanceTransform>> batches = new List<List<InstanceTransform>>();

    private List<Vector3> basePositions = new List<Vector3>();
    private List<float> phaseOffsets = new List<float>();
    private List<Vector3> targetPositions = new List<Vector3>();

	public void Start()
    {
        var cnt = 0;
        var tempList = new List<InstanceTransform>();
        for (int i = 0; i < instance; i++)
        {
            AddRandomInstance(tempList, i);
            cnt++;
            // After 1023 instances, the full batch is stored and a new one is started. When
            // instance is a multiple of 1023, the final batch added below is empty.
            if (cnt >= 1023)
            {
                batches.Add(tempList);
                tempList = CreateBatch();
                cnt = 0;
            }

        }

        batches.Add(tempList);
    }

    public void Update()
    {
        float t = Time.time * tornadoSpeed;

        for (int i = 0; i < basePositions.Count; i++)
        {
            float currentHeight = basePositions[i].y;

            // The rest height never changes; the target height swings up to 1 unit above and below
            // it, following the instance's phase.
            float newHeight = currentHeight + Mathf.Sin(t + phaseOffsets[i]) * 1.0f;

            // The radius moves from the base value to the top value with height (Lerp clamps the
            // fraction to 0..1) and gets a fresh random factor every frame, so targets jitter.
            float r = Mathf.Lerp(radiusOfTornadoBase, radiusOfTornadoTop, newHeight / heightOfTornado) * UnityEngine.Random.Range(0.8f, 1.2f);
            // The angle uses the rest height, so higher instances lead by up to one full turn,
            // which forms a spiral.
            float newAngle = t + phaseOffsets[i] + currentHeight / (heightOfTornado) * 2.0f * Mathf.PI;

            // These sine and cosine offsets swing the tornado's axis around a circle of radius
            // axisWaveAmplitude.
            float newAxisOffsetX = Mathf.Sin((newHeight + t) * axisWaveFrequency) * axisWaveAmplitude;
            float newAxisOffsetZ = Mathf.Cos((newHeight + t) * axisWaveFrequency) * axisWaveAmplitude;

            float newX = r * Mathf.Cos(newAngle) + newAxisOffsetX + UnityEngine.Random.Range(-r * 0.5f, r * 0.5f);
            float newZ = r * Mathf.Sin(newAngle) + newAxisOffsetZ + UnityEngine.Random.Range(-r * 0.5f, r * 0.5f);

            float newY = newHeight;
            Vector3 newPosition = new Vector3(newX, newY, newZ);

            targetPositions[i] = newPosition;
        }

        for (int i = 0; i < basePositions.Count; i++)
        {
            // Each frame covers only positionChangeSpeed * deltaTime of the remaining gap; with
            // 0.1 at 60 fps that is about 0.0017, so motion is heavily smoothed.
            batches[i / 1023][i % 1023].Position = Vector3.Lerp(batches[i / 1023][i % 1023].Position, targetPositions[i], positionChangeSpeed * Time.deltaTime);
        }

        DrawBatches();
    }


    private void DrawBatches()
    {
        foreach (List<InstanceTransform> batch in batches)
        {
            // Matrices are rebuilt from position, rotation and scale into a new list for every
            // batch on every frame.
            Graphics.DrawMeshInstanced(objMesh, 0, objMat, batch.Select(item => item.Matrix).ToList());
        }
    }

    private List<InstanceTransform> CreateBatch()
    {
        return new List<InstanceTransform>();
    }

    private void AddRandomInstance(List<InstanceTransform> batch, int index)
    {
        float c = UnityEngine.Random.Range(0f, heightOfTornado);
        float d = Mathf.Lerp(radiusOfTornadoBase, radiusOfTornadoTop, c / heightOfTornado) * UnityEngine.Random.Range(0.5f, 1.5f);

        float e = UnityEngine.Random.Range(0f, 2f * Mathf.PI);
        float f = d * Mathf.Cos(e) + UnityEngine.Random.Range(-d * 0.5f, d * 0.5f);
        float g = d * Mathf.Sin(e) + UnityEngine.Random.Range(-d * 0.5f, d * 0.5f);
        // The starting height is jittered by up to 1 unit, so some instances begin slightly below
        // 0 or above the top.
        float h = c + UnityEngine.Random.Range(-1f, 1f);

        Vector3 j = new Vector3(f, h, g);

        basePositions.Add(j);
        targetPositions.Add(j);
        phaseOffsets.Add(UnityEngine.Random.Range(0f, 2f * Mathf.PI));

        // Scale and rotation are fixed here; the integer overload of Random.Range gives whole
        // degrees from 0 to 89 on each axis.
        batch.Add(new InstanceTransform(j, new Vector3(0.008f, 0.008f, 0.008f), Quaternion.Euler(UnityEngine.Random.Range(0, 90), UnityEngine.Random.Range(0, 90), UnityEngine.Random.Range(0, 90))));
    }
}
