/*
 * Animates a menu backdrop built from the children of ParentObj: blocks are picked at random,
 * given mat1, and eased backwards along z by a random distance between RandomA and RandomB. Start
 * does one selection, and FixedUpdate repeats it every physics step for blocks whose z exceeds
 * 6.9. Movement runs in coroutines, with duplicator and move as the shared hand-off.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

public class NewMainMenu : MonoBehaviour
{
    private List<GameObject> blocks = new List<GameObject>();
    private GameObject duplicator;
    private Vector3 move;
    public GameObject ParentObj;
    public float RandomA = 0.5f, RandomB = 0.5f;
    public Material mat1;
    private float deltaTime = 1.5f;
    private float test = 0.0f;
    private void Start()
    {
        foreach (Transform childTransform in ParentObj.transform)
        {
            blocks.Add(childTransform.gameObject);
        }

        // The integer Random.Range excludes its upper bound, so the index stays inside the list;
        // ParentObj needs at least one child, or indexing throws.
        duplicator = blocks[Random.Range(0, blocks.Count)];
        duplicator.GetComponent<Renderer>().material = mat1;
        move = new Vector3(duplicator.transform.position.x, duplicator.transform.position.y, duplicator.transform.position.z - Random.Range(RandomA, RandomB));
    }
    private void FixedUpdate()
    {
        if (Time.time > test)
        {
            test += deltaTime;
        }
        duplicator = blocks[Random.Range(0, blocks.Count)];
        if (duplicator.transform.position.z > 6.9f)
        {
            duplicator.GetComponent<Renderer>().material = mat1;
            move = new Vector3(duplicator.transform.position.x, duplicator.transform.position.y, duplicator.transform.position.z - Random.Range(RandomA, RandomB));

            // Invoking the delegate runs dup synchronously on the main thread, twice, so two
            // coroutines move the same block toward the same point.
            for (int i = 0; i < 2; i++)
            {
                ThreadStart ts = new ThreadStart(dup);
                ts.Invoke();
            }
        }
    }
    void dup()
    {
        StartCoroutine(delay(duplicator, move));
    }
    /// <summary>
    /// Lerp clamps its factor at 1, so once timeToLerp reaches one second the block sits exactly on
    /// destination and the loop ends; before that, each frame covers a growing fraction of the
    /// remaining gap.
    /// </summary>
    IEnumerator delay(GameObject target, Vector3 destination)
    {
        float timeToLerp = 0;
        while (true)
        {
            timeToLerp += Time.deltaTime;
            target.transform.position = Vector3.Lerp(target.transform.position, destination, timeToLerp);
            if (target.transform.position == destination)
            {
                break;
            }
            yield return null;
        }
    }
}
