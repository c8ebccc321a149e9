/*
 * Turns a box into a burst of physics fragments the first time anything collides with it. On that
 * first contact, Collapse packs the box's position, scale and subdivision count into a one-element
 * GPU buffer, runs the compute kernel once, and reads back subdivisions cubed fragment positions
 * and scales. Each result spawns a prefab copy whose Rigidbody gets a random impulse and spin and
 * which is destroyed after fragmentLifetime. A separate flash object is then spawned, and the box
 * destroys itself. The hasCollapsed flag stops further collisions from repeating this before the
 * deferred Destroy takes effect.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class DestructibleBox : MonoBehaviour
{
    public ComputeShader fragmentShader;
    public GameObject subBoxPrefab;
    /// <summary>
    /// Fragment count grows as the cube of this value: 5 gives 5 * 5 * 5 = 125 fragments, each its
    /// own GameObject.
    /// </summary>
    public int subdivisions = 5;
    public Vector3 boxScale = new Vector3(1f, 1f, 1f);

    [Tooltip("Force applied to fragments so they spread out.")]
    public float fragmentImpulse = 10f;
    [Tooltip("Angular force applied to fragments.")]
    public float fragmentTorque = 2f;
    [Tooltip("Time (seconds) before fragments are destroyed.")]
    public float fragmentLifetime = 5f;
    [Tooltip("Time (seconds) for the flash to fade out.")]
    public float flashDuration = 2f;
    
    public float flashIntensity = 8f;
    public float flashRange = 5f;
    public Color flashColor = Color.white;

    private bool hasCollapsed = false;

    private void Start()
    {
        // Collapse sends this same boxScale field to the shader, not the live transform scale, so
        // the two only agree while nothing else rescales the box.
        transform.localScale = boxScale;
    }

    private void CreateFlashEffect()
    {
        // Создаём уникальное имя с префиксом и GUID
        string uniqueName = "COLLAPSE_" + System.Guid.NewGuid().ToString();  
        // The flash lives on its own unparented GameObject, so it survives the Destroy(gameObject)
        // at the end of Collapse.
        GameObject flashObj = new GameObject(uniqueName);
        flashObj.transform.position = transform.position;
        // Добавляем компонент FlashOnDestroy и настраиваем параметры вспышки
        FlashOnDestroy fl = flashObj.AddComponent<FlashOnDestroy>();
        fl.fadeDuration = flashDuration;
        fl.startIntensity = flashIntensity;
        fl.startRange = flashRange;
        fl.startColor = flashColor;
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (!hasCollapsed)
        {
            hasCollapsed = true;
            Collapse();
        }
    }

    private void Collapse()
    {
        // Создаём буфер с данными бокса (позиция, размер, число разбиений)
        ComputeBuffer inputBuffer = new ComputeBuffer(1, sizeof(float) * 7);
        BoxInfo box = new BoxInfo();
        box.position = transform.position;
        box.scale = boxScale;
        box.subdivisions = subdivisions;
        inputBuffer.SetData(new BoxInfo[] { box });

        // Буфер для выходных данных: N = subdivisions^3 под-боксов
        int count = subdivisions * subdivisions * subdivisions;
        // A six-float stride matches OutBox, so element i reads back directly as outBoxes[i].
        ComputeBuffer outputBuffer = new ComputeBuffer(count, sizeof(float) * 6, ComputeBufferType.Structured);

        int kernel = fragmentShader.FindKernel("CSMain");
        fragmentShader.SetBuffer(kernel, "box", inputBuffer);
        fragmentShader.SetBuffer(kernel, "outputBuffer", outputBuffer);

        // Запускаем расчёт
        fragmentShader.Dispatch(kernel, 1, 1, 1);

        OutBox[] outBoxes = new OutBox[count];
        // GetData waits for the GPU results, which is why both buffers can be released straight
        // after it.
        outputBuffer.GetData(outBoxes);

        inputBuffer.Release();
        outputBuffer.Release();

        // Для каждого вычисленного фрагмента создаём объект с Rigidbody
        for (int i = 0; i < count; i++)
        {
            Vector3 pos = outBoxes[i].position;
            Vector3 scale = outBoxes[i].scale;
            pos.y += 0.01f;
            GameObject fragment = Instantiate(subBoxPrefab, pos, Quaternion.identity);
            fragment.transform.localScale = scale;

            Rigidbody rb = fragment.GetComponent<Rigidbody>();
            // The prefab may lack a Rigidbody, so one is added to give the impulse and torque
            // below a body to act on.
            if (rb == null)
            {
                rb = fragment.AddComponent<Rigidbody>();
            }
            rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            // Случайное направление разлёта
            Vector3 horizontalDir = Random.insideUnitSphere.normalized;
            rb.AddForce(horizontalDir * fragmentImpulse, ForceMode.Impulse);

            // Добавляем случайный Torque
            Vector3 randomDir = Random.insideUnitSphere.normalized;
            rb.AddTorque(randomDir * fragmentTorque, ForceMode.Impulse);

            // Удаляем объект через указанное время
            Destroy(fragment, fragmentLifetime);
        }

        // The flash is created before the box is destroyed, because it copies this object's
        // position.
        CreateFlashEffect();
        Destroy(gameObject);
    }

    // Структура, передаваемая в compute shader
    struct BoxInfo
    {
        /// <summary>
        /// Field order and types must match the shader's struct, since SetData copies the bytes in
        /// order.
        /// </summary>
        public Vector3 position;
        public Vector3 scale;
        public int subdivisions;
    }

    // Структура, возвращаемая из compute shader
    struct OutBox
    {
        public Vector3 position;
        public Vector3 scale;
    }
}
