using System.Linq;
using UnityEngine;
using TMPro;

/// <summary>
/// Flies the camera in two phases started by StartOrbit: Update first blends from the current pose
/// to the orbit's starting pose, then OrbitUpdate circles the model until the time runs out. The
/// two flags below select the phase, and only one is true at a time.
/// </summary>
public class CameraOrbit : MonoBehaviour
{
    [Tooltip("Если true – ищем все объекты, чье имя начинается на 'CombinePlane' и берем их MeshCollider.bounds\nЕсли false – парсим дочерний объект (child(0)) и читаем координаты из его имени.")]
    public bool useMeshColliderBounds = true;

    [Tooltip("Число полных оборотов камеры вокруг модели")]
    public float revolutionsCount = 1.0f;

    [Tooltip("Сколько секунд уходит на один полный оборот")]
    public float secondsPerRevolution = 10f;

    [Tooltip("Минимальный угол возвышения (градусы)")]
    public float minElevationAngle = 30f;

    [Tooltip("Максимальный угол возвышения (градусы)")]
    public float maxElevationAngle = 40f;

    [Tooltip("Насколько 'дышит' радиус во время облёта (доля от основного)")]
    public float radiusVariation = 0.2f;

    [Tooltip("Скорость колебаний радиуса")]
    public float radiusOscillationSpeed = 1f;

    [Tooltip("Если Bounding Box нулевой или не найден, камера будет вращаться вокруг (0,0,0) с этим радиусом")]
    public float fallbackRadius = 10f;

    [Tooltip("Умножаем радиус, чтобы камера не была слишком близко (1.2 = на 20% дальше)")]
    public float cameraDistanceFactor = 1.2f;

    [Tooltip("За сколько секунд камера переедет из текущей позиции к стартовой позиции облёта")]
    public float transitionDuration = 2f;

    [Tooltip("Включить случайное смещение угла и дистанции?")]
    public bool useRandomization = false;

    [Tooltip("Максимальное отклонение угла возвышения от среднего (в градусах)")]
    public float randomElevationRange = 5f;

    [Tooltip("Максимальное отклонение радиуса (в долях)")]
    public float randomRadiusFactorRange = 0.2f;

    [Tooltip("Если включено, пользовательское движение мыши во время облёта отменит анимацию.")]
    public bool cancelOnMouseMove = false;

    // --- Внутренние поля для определения габаритов ---
    private Bounds _modelBounds;       // Рассчитанный AABB
    private Vector3 _modelCenter;      // Центр AABB
    /// <summary>
    /// The random radius factor is already multiplied in, so OrbitUpdate must not apply
    /// _randomExtraRadius again.
    /// </summary>
    private float _finalRadius;        // Итоговый радиус облёта

    // --- Текущее случайное смещение ---
    private float _randomExtraElevation = 0f;  // случайное смещение зенита (в градусах)
    private float _randomExtraRadius = 1f;     // случайный множитель к радиусу

    // --- Состояния анимации ---
    private bool _isTransitioningToOrbit = false; // Камера плавно едет к стартовой позиции
    private bool _isOrbitingInProgress = false;   // Орбитальный облёт идёт

    // --- Переход ---
    private float _transitionStartTime = 0f;      // Время начала перехода
    private Vector3 _transitionStartPos;          // Стартовая позиция камеры
    private Quaternion _transitionStartRot;       // Стартовый поворот камеры
    private Vector3 _transitionEndPos;            // Конечная (стартовая) позиция облёта
    private Quaternion _transitionEndRot;         // Конечный (стартовый) поворот облёта

    // --- Для облёта ---
    private float _orbitStartTime = 0f;
    /// <summary>
    /// Set by PrepareForOrbiting to revolutionsCount * secondsPerRevolution, for example 1 * 10 =
    /// 10 seconds.
    /// </summary>
    private float _orbitTotalDuration = 1f;

    #region ПУБЛИЧНЫЙ API: StartOrbit()

    /// <summary>
    /// Can be called again mid-animation: it recomputes bounds and randomness, and restarts the
    /// transition from wherever the camera is now.
    /// </summary>
    public void StartOrbit()
    {
        if (useMeshColliderBounds)
        {
            _modelBounds = CalculateMeshColliderBounds();
        }
        else
        {
            _modelBounds = CalculateBoundingBox();
        }

        // An empty result from either bounds method is a zero-size box at the origin, so it falls
        // back to orbiting the origin at fallbackRadius. Randomization below still scales that
        // radius.
        if (_modelBounds.size.magnitude < 0.001f)
        {
            _modelCenter = Vector3.zero;
            _finalRadius = fallbackRadius;
        }
        else
        {
            _modelCenter = _modelBounds.center;
            // Half the box diagonal. Size (4,2,4) gives extents (2,1,2) and a magnitude of 3,
            // which at factor 1.2 becomes a radius of 3.6.
            float diag = _modelBounds.extents.magnitude;
            _finalRadius = diag * cameraDistanceFactor;
        }

        if (useRandomization)
        {
            _randomExtraElevation = Random.Range(-randomElevationRange, randomElevationRange);
            float offset = Random.Range(-randomRadiusFactorRange, randomRadiusFactorRange);
            _randomExtraRadius = 1f + offset; // Например от (1 - 0.2=0.8) до (1 + 0.2=1.2)
            _finalRadius *= _randomExtraRadius;
        }
        else
        {
            _randomExtraElevation = 0f;
            _randomExtraRadius = 1f;
        }

        // With the defaults 30 and 40 the mean elevation is 35°, the same midline that OrbitUpdate
        // oscillates around.
        float baseElevationDeg = 0.5f * (minElevationAngle + maxElevationAngle);
        float totalElevationDeg = baseElevationDeg + _randomExtraElevation;

        float elevationRad = totalElevationDeg * Mathf.Deg2Rad;
        float horizontalDist = _finalRadius * Mathf.Cos(elevationRad);

        // Angle 0 gives x = 0, so the orbit starts on the +Z side of the center. With radius 3.6
        // at 35° that is about z = 2.95 and y = 2.06. OrbitUpdate also begins at angle 0, so the
        // poses match.
        float startAngle = 0f;
        float x = horizontalDist * Mathf.Sin(startAngle);
        float z = horizontalDist * Mathf.Cos(startAngle);
        float y = _finalRadius * Mathf.Sin(elevationRad);

        _transitionStartPos = transform.position;
        _transitionStartRot = transform.rotation;
        _transitionEndPos = _modelCenter + new Vector3(x, y, z);
        // Faces the center with world up, which is the same orientation transform.LookAt produces
        // in OrbitUpdate, so the camera does not snap when the orbit starts.
        _transitionEndRot = Quaternion.LookRotation(_modelCenter - _transitionEndPos, Vector3.up);

        _transitionStartTime = Time.time;
        _isTransitioningToOrbit = true;
        _isOrbitingInProgress = false;
    }

    #endregion

    private void OrbitUpdate()
    {
        float timeSinceStart = Time.time - _orbitStartTime;
        // Once time is up, the flag clears and the camera stays at its last orbit pose. No further
        // motion follows.
        if (timeSinceStart > _orbitTotalDuration)
        {
            _isOrbitingInProgress = false;
            return;
        }

        float linearT = timeSinceStart / _orbitTotalDuration;
        // The azimuth grows linearly with time. For example, at 5 s of a 10 s single revolution,
        // linearT is 0.5 and the angle is 180°.
        float totalAngleDeg = 360.0f * revolutionsCount;
        float currentAngleDeg = Mathf.Lerp(0f, totalAngleDeg, linearT);
        float currentAngleRad = currentAngleDeg * Mathf.Deg2Rad;

        float midElevation = 0.5f * (minElevationAngle + maxElevationAngle) + _randomExtraElevation;
        float elevationAmplitude = (maxElevationAngle - minElevationAngle);
        // Makes one sine cycle over the whole orbit regardless of revolutionsCount. With 30/40 the
        // elevation reaches 40° at a quarter of the way and 30° at three quarters.
        float elevationVariation = Mathf.Sin(linearT * Mathf.PI * 2f) * (elevationAmplitude * 0.5f);
        float elevationDeg = midElevation + elevationVariation;
        float elevationRad = elevationDeg * Mathf.Deg2Rad;

        // Driven by raw seconds rather than orbit progress, so the period is
        // 2π/radiusOscillationSpeed seconds (about 6.28 s at speed 1). The radius swings between
        // (1 ± radiusVariation) * _finalRadius. Since sin(0) = 0, the radius starts unchanged.
        float radiusVar = Mathf.Sin(timeSinceStart * radiusOscillationSpeed) * (radiusVariation * _finalRadius);
        float currentRadius = _finalRadius + radiusVar;

        float horizontalDist = currentRadius * Mathf.Cos(elevationRad);
        float x = Mathf.Sin(currentAngleRad) * horizontalDist;
        float z = Mathf.Cos(currentAngleRad) * horizontalDist;
        float y = currentRadius * Mathf.Sin(elevationRad);

        transform.position = _modelCenter + new Vector3(x, y, z);
        transform.LookAt(_modelCenter);
    }

    private void OnDrawGizmos()
    {
        // Draws nothing until StartOrbit has computed a non-empty box.
        if (_modelBounds.size.magnitude > 0.001f)
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireCube(_modelBounds.center, _modelBounds.size);
        }
    }

    private Bounds CalculateMeshColliderBounds()
    {
        // Only active objects are searched. Their order is unspecified, but the union of boxes
        // does not depend on order.
        MeshCollider[] colliders = UnityEngine.Object.FindObjectsByType<MeshCollider>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        bool foundAny = false;
        Bounds combined = default(Bounds);

        foreach (var meshCollider in colliders)
        {
            if (!meshCollider.gameObject.name.StartsWith(AppText.LabelStrings.th())) continue;

            Bounds colliderBounds = meshCollider.bounds;
            // The first match seeds the box. Starting from the default Bounds and encapsulating
            // into it would wrongly include the origin.
            if (!foundAny)
            {
                combined = colliderBounds;
                foundAny = true;
            }
            else
            {
                combined.Encapsulate(colliderBounds);
            }
        }

        if (!foundAny)
        {
            return new Bounds(Vector3.zero, Vector3.zero);
        }

        return combined;
    }

    private Bounds CalculateBoundingBox()
    {
        GameObject[] allObjects = UnityEngine.Object.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        // Selects objects by the name prefix that CalculateMeshColliderBounds also uses. Geometry
        // is then read from the name of each match's first child instead of from a collider.
        var combinePlanes = allObjects.Where(obj => obj.name.StartsWith(AppText.LabelStrings.th())).ToArray();

        float minX = float.MaxValue, maxX = float.MinValue;
        float minY = float.MaxValue, maxY = float.MinValue;
        float minZ = float.MaxValue, maxZ = float.MinValue;
        bool foundAny = false;

        foreach (var plane in combinePlanes)
        {
            if (plane.transform.childCount == 0) continue;
            var child = plane.transform.GetChild(0).gameObject;
            var splitted = child.name.Split(';').Select(str => str.Trim()).ToList();

            // Needs index 1 for the level and at least one coordinate pair at indices 3 and 4.
            // Names with fewer parts, or an unparsable level, skip the whole object.
            if (splitted.Count < 5) continue;
            if (!float.TryParse(splitted[1], out float vLevel)) continue;

            // Every point of one object shares this height, so a single object gives a box with
            // zero Y size.
            float convertedY = vLevel / 1000f;

            // Reads the pairs (3,4), (5,6), and so on. The bound Count - 1 keeps i + 1 in range,
            // so with 6 parts only the pair (3,4) is read and the leftover part 5 is ignored. An
            // unparsable pair is skipped without affecting the others.
            for (int i = 3; i < splitted.Count - 1; i += 2)
            {
                if (!float.TryParse(splitted[i], out float vX)) continue;
                if (!float.TryParse(splitted[i + 1], out float vZ)) continue;

                // Преобразовали в метры
                float convertedX = vX / 1000f;
                float convertedZ = vZ / 1000f;

                if (convertedX < minX) minX = convertedX;
                if (convertedX > maxX) maxX = convertedX;
                if (convertedY < minY) minY = convertedY;
                if (convertedY > maxY) maxY = convertedY;
                if (convertedZ < minZ) minZ = convertedZ;
                if (convertedZ > maxZ) maxZ = convertedZ;
                foundAny = true;
            }
        }

        // The min/max sentinels stay untouched if no pair parsed, so the flag guards against
        // building a box from them.
        if (!foundAny)
        {
            return new Bounds(Vector3.zero, Vector3.zero);
        }

        Vector3 center = new Vector3(0.5f * (minX + maxX), 0.5f * (minY + maxY), 0.5f * (minZ + maxZ));
        Vector3 size = new Vector3(maxX - minX, maxY - minY, maxZ - minZ);
        return new Bounds(center, size);
    }

    private void PrepareForOrbiting()
    {
        _orbitStartTime = Time.time;
        // Zero revolutions or zero seconds give a duration of 0, and the orbit ends on its first
        // frame.
        _orbitTotalDuration = revolutionsCount * secondsPerRevolution;
        _isTransitioningToOrbit = false;
        _isOrbitingInProgress = true;
    }

    private void Update()
    {
        if (_isTransitioningToOrbit || _isOrbitingInProgress)
        {
            // Checked in both phases. Cancelling simply stops, leaving the camera at its current
            // pose.
            if (cancelOnMouseMove)
            {
                float mouseX = Input.GetAxis(AppText.LabelStrings.sk());
                float mouseY = Input.GetAxis(AppText.LabelStrings.sl());
                if (Mathf.Abs(mouseX) > 0.001f || Mathf.Abs(mouseY) > 0.001f)
                {
                    _isTransitioningToOrbit = false;
                    _isOrbitingInProgress = false;
                    return;
                }
            }
        }

        if (_isTransitioningToOrbit)
        {
            float elapsedTime = Time.time - _transitionStartTime;
            float t = elapsedTime / transitionDuration;
            // On the last transition frame the pose is snapped to exactly t = 1 and the orbit is
            // armed. OrbitUpdate first runs on the next frame at elapsed time near 0, which is the
            // pose just set.
            if (t >= 1.0f)
            {
                t = 1.0f;
                _isTransitioningToOrbit = false;
                PrepareForOrbiting();
            }

            Vector3 interpPos = Vector3.Lerp(_transitionStartPos, _transitionEndPos, t);
            Quaternion interpRot = Quaternion.Slerp(_transitionStartRot, _transitionEndRot, t);

            transform.position = interpPos;
            transform.rotation = interpRot;
        }
        else if (_isOrbitingInProgress)
        {
            OrbitUpdate();
        }
    }
}
