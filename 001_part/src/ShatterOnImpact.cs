/*
 * Runs a projectile that removes itself after lifeTime seconds or on its first collision. When the
 * object it hits has a name that starts with the checked prefix, it reuses or adds a
 * ShatterableRenderer on that object. It passes that component the first contact point and asks
 * the shared GameManager for slow motion.
 */
using UnityEngine;

public class ShatterOnImpact : MonoBehaviour
{
    public GameObject particleCubePrefab;              // 粒子cubeプレハブ
    public ComputeShader subdivideShader;         // 分裂処理用のComputeShader
    public float lifeTime = 1f;                   // ヒットしなかった場合の弾の寿命
    public bool stopOnCollision = true;           // 衝突時に弾を停止するかどうか
    public float cubeSize = 0.1f;                 // 粒子cubeの1辺の長さ
    public float impulseStrength = 5f;            // 分裂時に粒子に与える力
    public float baseLifetime = 5f;

    private Rigidbody rb;

    void Start()
    {
        rb = GetComponent<Rigidbody>();
        // 弾のライフタイム後に自動で削除
        Destroy(gameObject, lifeTime);
    }

    void OnCollisionEnter(Collision collision)
    {
        // 衝突時に、重力による動きはそのまま、他の物理的動きは停止（キネマティックに設定）
        if (stopOnCollision)
        {
            rb.linearVelocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
            rb.isKinematic = true;
        }

        // 衝突した相手のゲームオブジェクト名が "pm_i2_" で始まるかを確認
        if (collision.collider.gameObject.name.StartsWith("pm_i2_"))
        {
            ShatterableRenderer h = collision.collider.gameObject.GetComponent<ShatterableRenderer>();
            if (h == null)
            {
                h = collision.collider.gameObject.AddComponent<ShatterableRenderer>();
                // Settings are copied only into a newly added component, so an existing one keeps
                // its own values.
                h.particleCubePrefab = particleCubePrefab;
                h.subdivideShader = subdivideShader;
                h.cubeSize = cubeSize;
                h.impulseStrength = impulseStrength;
                h.baseLifetime = baseLifetime;
            }

            // With no contact point the shatter call is skipped, but slow motion still starts
            // below.
            if (collision.contacts.Length > 0)
            {
                Vector3 hitPoint = collision.contacts[0].point;
                h.ShatterFromHitCentered(hitPoint);
            }
            
            if (GameManager.instance != null)
            {
                GameManager.instance.PlaySlowMotion();
            }
        }

        // This runs on every collision, whatever the prefix check found, so the bullet never
        // outlives its first hit.
        Destroy(gameObject);
    }
}
