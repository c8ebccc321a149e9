/*
 * Keeps one shared instance that switches between the main camera view and a first-person view on
 * the G key, and runs a timed slow-motion effect when asked. Awake keeps only the first instance
 * and records the fixed timestep. The slow-motion coroutine later scales that timestep together
 * with Time.timeScale. ToggleFPSMode flips the cameras, cursor lock and listed UI objects in one
 * step. PlaySlowMotion restarts the coroutine, so that only one runs at a time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// The first Awake sets this. Other scripts null-check it and reach PlaySlowMotion through it.
    /// </summary>
    public static GameManager instance;

    // VRエリア用のカメラ、プレイヤー、FPS用UI（既存のUI管理）
    public GameObject mainCamera;
    public GameObject player;
    public GameObject FPS_UI;

    // FPSモードで一時的に非表示にするUIオブジェクトリスト
    public List<GameObject> uiElementsToHide;

    private bool isFPSMode = false;
    /// <summary>
    /// This is captured in Awake, before any slowdown, so every restore uses the unscaled step.
    /// </summary>
    private float originalFixedDeltaTime;
    /// <summary>
    /// This is non-null only while BulletTimeTransition runs. PlaySlowMotion uses it to stop an
    /// earlier run.
    /// </summary>
    private Coroutine bulletTimeCoroutine = null;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
            // Returning here keeps the duplicate that is being destroyed from recording a
            // timestep.
            return;
        }
        originalFixedDeltaTime = Time.fixedDeltaTime;
    }

    // FPS入力による通常切替
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.G))
        {
            ToggleFPSMode();
        }
    }

    void Start()
    {
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    IEnumerator BulletTimeTransition()
    {
        // バレットタイム開始：アニメーション開始直後にタイムスケールを0.1に設定
        Time.timeScale = 0.1f;
        // The physics step shrinks in proportion to timeScale, so fixed updates keep about the
        // same rate per real second.
        Time.fixedDeltaTime = originalFixedDeltaTime * Time.timeScale;

        // アニメーション再生中（約2秒間）、徐々にタイムスケールを1に戻す
        float duration = 2f; // アニメーションの長さに応じて調整
        float elapsed = 0f;
        while (elapsed < duration)
        {
            // unscaledDeltaTimeを使用してTime.timeScaleの影響を受けない経過時間を計測
            elapsed += Time.unscaledDeltaTime;
            float t = Mathf.Clamp01(elapsed / duration);
            Time.timeScale = Mathf.Lerp(0.1f, 1f, t);
            Time.fixedDeltaTime = originalFixedDeltaTime * Time.timeScale;
            yield return null;
        }
        Time.timeScale = 1f;
        Time.fixedDeltaTime = originalFixedDeltaTime;

        bulletTimeCoroutine = null;  // ここでフラグをリセット

    }

    // FPS ⇔ VR モード切替処理
    void ToggleFPSMode()
    {
        // Only this flag picks the branch. The current active states of the scene objects are not
        // checked.
        isFPSMode = !isFPSMode;

        if (isFPSMode)
        {
            // VRエリアのカメラとプレイヤーを無効化
            if (mainCamera) mainCamera.SetActive(false);
            if (player)
            {
                // The first-person camera is found by child name under player. If either is
                // missing, that part is skipped.
                Transform fpsCamera = player.transform.Find("FPS_Camera");
                if (fpsCamera != null)
                    fpsCamera.gameObject.SetActive(true);
            }
            // FPSモードではマウスカーソルをロック＆非表示
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;

            // FPSモードでは対象のUIを非表示に
            foreach (GameObject uiElem in uiElementsToHide)
            {
                if (uiElem) uiElem.SetActive(false);
            }

            FPS_UI.SetActive(true);
        }
        else
        {
            // ここでは単純にオブジェクトの活性状態を切り替えるとする
            if (mainCamera) mainCamera.SetActive(true);
            if (player)
            {
                Transform fpsCamera = player.transform.Find("FPS_Camera");
                if (fpsCamera != null)
                    fpsCamera.gameObject.SetActive(false);
            }
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;

            // VRモードに戻すときに非表示にしたUIを再表示
            foreach (GameObject uiElem in uiElementsToHide)
            {
                if (uiElem) uiElem.SetActive(true);
            }

            FPS_UI.SetActive(false);
        }
    }

    // バレットタイム用の外部呼び出しメソッド（弾のヒット時に呼ばれる想定）
    public void PlaySlowMotion()
    {
        // 前回のコルーチンが実行中なら停止
        if (bulletTimeCoroutine != null)
        {
            // A stopped run leaves timeScale at whatever value it had reached. The new run sets it
            // straight back to 0.1.
            StopCoroutine(bulletTimeCoroutine);
        }
        bulletTimeCoroutine = StartCoroutine(BulletTimeTransition());
    }
}
