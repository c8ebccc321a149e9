/*
 * Moves a first-person player through a CharacterController from mouse and keyboard input, and
 * fires a prefab on left click. Start caches the controller and a child camera found by name. Each
 * Update then turns the body from mouse X and pitches the camera from mouse Y. It then moves
 * horizontally, applies jump or gravity in a second Move, and calls OnShoot.
 */
using UnityEngine;

[RequireComponent(typeof(CharacterController))]
public class FirstPersonController : MonoBehaviour
{
    // 移動速度やジャンプ力、重力、マウス感度などのパラメータ
    public float moveSpeed = 5f;
    public float jumpForce = 5f;
    public float gravity = -9.81f;
    public float mouseSensitivity = 100f;
    public float lookUpLimit = 75f;


    public GameObject bulletPrefab;
    public Transform bulletSpawnPoint;
    public float bulletForce = 50f;

    private CharacterController characterController;
    /// <summary>
    /// Only y is used, and it persists between frames so that gravity keeps adding to it while the
    /// player is airborne.
    /// </summary>
    private Vector3 verticalVelocity;
    /// <summary>
    /// This is the camera pitch in degrees, summed over frames and always kept within plus or minus
    /// lookUpLimit.
    /// </summary>
    private float xRotation = 0f;
    private Camera cam;

    void Start()
    {
        characterController = GetComponent<CharacterController>();

        // FPS_Camera を直接参照（Hierarchy に事前に設定しておく）
        Transform fpsCamTransform = transform.Find("FPS_Camera");
        if (fpsCamTransform != null)
        {
            cam = fpsCamTransform.GetComponent<Camera>();
        }

        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    void Update()
    {
        // マウス入力によるプレイヤーの回転（水平回転：Yaw）
        float mouseX = Input.GetAxis("Mouse X") * mouseSensitivity * Time.deltaTime;
        float mouseY = Input.GetAxis("Mouse Y") * mouseSensitivity * Time.deltaTime;
        transform.Rotate(Vector3.up, mouseX);

        // カメラの上下回転（Pitch）：カメラが設定されている場合
        if (cam != null)
        {
            // Subtracting makes an upward mouse motion give a negative X angle. Example: with a
            // limit of 75, xRotation 70 and mouseY -10, the sum is 80, which is clamped to 75.
            xRotation -= mouseY;
            xRotation = Mathf.Clamp(xRotation, -lookUpLimit, lookUpLimit);
            cam.transform.localRotation = Quaternion.Euler(xRotation, 0f, 0f);
        }

        // キーボード入力による前後・左右の移動
        float moveX = Input.GetAxis("Horizontal");
        float moveZ = Input.GetAxis("Vertical");
        Vector3 move = transform.right * moveX + transform.forward * moveZ;
        characterController.Move(move * moveSpeed * Time.deltaTime);

        // ジャンプ処理と重力処理
        if (characterController.isGrounded)
        {
            // 接地状態の場合、垂直速度をリセットし、スペースキーでのジャンプ
            if (verticalVelocity.y < 0)
            {
                // A small negative value instead of zero keeps the controller pressed onto the
                // ground, so isGrounded stays true on the next frame.
                verticalVelocity.y = -2f;
            }
            if (Input.GetKeyDown(KeyCode.Space))
            {
                // On the jump frame this overrides the -2 set above. With jumpForce 5 and gravity
                // -9.81, upward speed reaches zero after about 0.51 s.
                verticalVelocity.y = jumpForce;
            }
        }
        else
        {
            // 空中にいる場合は重力を適用
            verticalVelocity.y += gravity * Time.deltaTime;
        }
        // This is the last Move of the frame, so the isGrounded value read next frame mostly comes
        // from this vertical step.
        characterController.Move(verticalVelocity * Time.deltaTime);


        if (Input.GetMouseButtonDown(0))
        {
            OnShoot();
        }
    }

    void OnShoot()
    {
        // Nothing spawns unless both references are set. A prefab without a Rigidbody spawns but
        // gets no impulse.
        if (bulletPrefab && bulletSpawnPoint)
        {
            GameObject bulletInstance = Instantiate(bulletPrefab, bulletSpawnPoint.position, bulletSpawnPoint.rotation);
            Rigidbody bulletRb = bulletInstance.GetComponent<Rigidbody>();
            if (bulletRb != null)
            {
                // 弾にカメラの中心の正面（forward方向）への力を加える
                bulletRb.AddForce(bulletSpawnPoint.forward * bulletForce, ForceMode.Impulse);
            }
        }
    }
}
