/*
 * Schedules destruction of this object after a caller-given delay, with a 0.1 second floor.
 */
using UnityEngine;

public class TimedDestroyer : MonoBehaviour
{
    public void DestroyAfterMinimumDelay(float newTime)
    {
        // 設定時にも安全な値にチェック
        if (newTime < 0.1f)
        {
            // Example: 0.05 or a negative value becomes 0.1.
            newTime = 0.1f;
        }
        Destroy(gameObject, newTime);
    }
}
