/*
 * Links an instance to the ObjectPool that created it. When RecycleOnStart is set, Start returns
 * the instance at once, which is how pre-generated instances reach the queue.
 */
using UnityEngine;

public class PooledObject : MonoBehaviour
{
    ObjectPool fromObjectPool;
    
    public string PrefabPath { get; set; }

    public string PrefabName { get; set; }

    public bool IsRecycled { get; set; }

    public bool RecycleOnStart { get; set; }

    void Start()
    {
        

        if (RecycleOnStart)
        {
            RecycleOnStart = false;
            RecycleObject();
        }
    }

    public void SetObjectPool(ObjectPool objectPool)
    {
        this.fromObjectPool = objectPool;
    }

    public void RecycleObject()
    {
        if (fromObjectPool != null)
            fromObjectPool.ReturnObjectToPool(gameObject);

    }
}
