/*
 * Breaks this object into a grid of small physics cubes that fill its renderer's world bounds, and
 * pushes each cube away from a hit point. The grid cells are filled either by a CPU loop or by a
 * compute shader whose buffer is read back into the same array. The object is then destroyed, and
 * each cell spawns a prefab that gets the cell's impulse and a randomized lifetime.
 */
using UnityEngine;

public class ShatterableRenderer : MonoBehaviour
{
    [Tooltip("Prefab of the small cubes (each should have Rigidbody + Collider + ParticleCube script).")]
    public GameObject particleCubePrefab;

    [Tooltip("Size of each subdivided cube (in meters).")]
    public float cubeSize = 0.1f;

    [Tooltip("Force (impulse) applied to each small cube away from the hit point.")]
    public float impulseStrength = 5f;

    [Tooltip("Base lifetime for the small cubes.")]
    public float baseLifetime = 5f;

    [Tooltip("Random +/- variation around the baseLifetime.")]
    public float lifetimeVariation = 1f;

    [Tooltip("Compute shader for calculating sub-cube positions/impulses. Optional.")]
    public ComputeShader subdivideShader;

    public void ShatterFromHitCentered(Vector3 hitPoint)
    {
        Renderer targetRenderer = GetComponent<Renderer>();
        if (targetRenderer == null)
        {
            Debug.LogWarning("[CubeSubdivider] " + gameObject.name + " has no Renderer. Can't subdivide using mesh bounds.");
            return;
        }
        Bounds bounds = targetRenderer.bounds;
        Vector3 boundsMin = bounds.min;
        Vector3 boundsMax = bounds.max;
        Vector3 size = bounds.size;
        // Counts round up, so the grid can overhang the bounds. For example, a size of 0.25 with
        // cubeSize 0.1 gives 3 cubes on that axis.
        int countX = Mathf.CeilToInt(size.x / cubeSize);
        int countY = Mathf.CeilToInt(size.y / cubeSize);
        int countZ = Mathf.CeilToInt(size.z / cubeSize);
        int total = countX * countY * countZ;
        if (particleCubePrefab == null)
        {
            Debug.LogError("[CubeSubdivider] No particleCubePrefab assigned!");
            return;
        }
        // Each entry pairs a spawn position with an impulse. The prefab check comes first, so
        // nothing is allocated without a prefab.
        CubeData[] cubes = new CubeData[total];
        if (subdivideShader == null)
        {
            int index = 0;
            for (int ix = 0; ix < countX; ix++)
            {
                for (int iy = 0; iy < countY; iy++)
                {
                    for (int iz = 0; iz < countZ; iz++)
                    {
                        // Gives the centre of the cell. For example, with boundsMin.x 0, ix 2 and
                        // cubeSize 0.1, x is 0.25.
                        Vector3 position = boundsMin + new Vector3(ix + 0.5f, iy + 0.5f, iz + 0.5f) * cubeSize;
                        Vector3 direction;
                        Vector3 offset = position - hitPoint;
                        // Unity normalizes a zero vector to zero, so a cell centred exactly on the
                        // hit point gets no push.
                        direction = offset.normalized;
                        // The z index varies fastest and x slowest in this layout.
                        cubes[index] = new CubeData
                        {
                            position = position,
                            impulse = direction * impulseStrength
                        };
                        index++;
                    }
                }
            }
        }
        else if (total > 0)
        {
            // This branch only runs for a positive total, because Unity rejects a zero-count
            // ComputeBuffer. The 24-byte stride holds six floats per entry.
            ComputeBuffer buffer = new ComputeBuffer(total, 24);
            subdivideShader.SetVector("_BoundsMin", boundsMin);
            subdivideShader.SetVector("_BoundsMax", boundsMax);
            subdivideShader.SetFloat("_CubeSize", cubeSize);
            subdivideShader.SetVector("_HitPosition", hitPoint);
            subdivideShader.SetFloat("_ImpulseStrength", impulseStrength);
            subdivideShader.SetInt("_CountX", countX);
            subdivideShader.SetInt("_CountY", countY);
            subdivideShader.SetInt("_CountZ", countZ);
            subdivideShader.SetBuffer(0, "_Output", buffer);
            // Rounds up to whole groups of 8. For example, countX 10 gives 2 groups, which is 16
            // slots along x.
            int groupsX = Mathf.CeilToInt(countX / (float)8);
            int groupsY = Mathf.CeilToInt(countY / (float)8);
            int groupsZ = Mathf.CeilToInt(countZ / (float)8);
            subdivideShader.Dispatch(0, groupsX, groupsY, groupsZ);
            // Blocks until the GPU results are copied into cubes.
            buffer.GetData(cubes);
            buffer.Release();
        }
        // Destroy is deferred to the end of the frame, so the loop below still runs.
        Destroy(gameObject);
        for (int i = 0; i < cubes.Length; i++)
        {
            CubeData cube = cubes[i];
            GameObject spawned = Instantiate(particleCubePrefab, cube.position, Quaternion.identity);
            Rigidbody body = spawned.GetComponent<Rigidbody>();
            if (body != null)
            {
                body.AddForce(cube.impulse, ForceMode.Impulse);
            }
            TimedDestroyer destroyer = spawned.GetComponent<TimedDestroyer>();
            if (destroyer != null)
            {
                // For example, a base of 5 with a variation of 1 gives a lifetime between 4 and 6,
                // which is then clamped to at least 0.1.
                float lifetime = baseLifetime + Random.Range(-lifetimeVariation, lifetimeVariation);
                if (lifetime < 0.1f)
                {
                    lifetime = 0.1f;
                }
                destroyer.DestroyAfterMinimumDelay(lifetime);
            }
        }
    }
}
