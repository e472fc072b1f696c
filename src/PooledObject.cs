using UnityEngine;

/// <summary>
/// An object an ObjectPool hands out. An inactive one counts as idle in its pool, so Recycle
/// returns it by deactivating it; an object not from a pool just deactivates.
/// </summary>
public class PooledObject : MonoBehaviour
{
    /// <summary>
    /// Called after the pool activates it; a reused object resets here.
    /// </summary>
    public virtual void OnGive() { }

    public virtual void OnRecycle() { }

    public void Recycle()
    {
        OnRecycle();
        gameObject.SetActive(false);
    }
}
