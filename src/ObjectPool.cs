/*
 * Recycles instances of one prefab. GetObjectFromPool dequeues an idle instance or instantiates a
 * new one under a container placed far from the origin, and ReturnObjectToPool deactivates an
 * instance and queues it again. Each new instance carries a PooledObject that points back to its
 * pool, so it can return itself. A static registry keyed by prefab path lets GetObjectPool share
 * one pool per path and lets ReturnObject find a pool from the instance alone.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class ObjectPool {

    private GameObject poolingObject;
    private Queue<GameObject> poolQueue;
    private GameObject objectPoolContainer;
    private string prefabPath;
    //Constructor

    public ObjectPool(string prefabPath, int preGenerateCount)
    {
        this.prefabPath = prefabPath;
        this.poolQueue = new Queue<GameObject>();
        this.poolingObject = Resources.Load(prefabPath) as GameObject;
        // Clones inherit this inactive state, so their components do not start until SetActive in
        // GetObjectFromPool, after PooledObject has been configured.
        this.poolingObject.SetActive(false);

        this.objectPoolContainer = new GameObject("ObjectPool-"+prefabPath);
        this.objectPoolContainer.transform.position = new Vector3(-1000, -1000);

        PreGenerateObjects(preGenerateCount);
    }

    /// <summary>
    /// Pools built from a prefab reference use the prefab name as path but are not added to the
    /// static registry, so ReturnObject ignores their instances, while PooledObject.RecycleObject
    /// still reaches them.
    /// </summary>
    public ObjectPool(GameObject prefab, int preGenerateCount)
    {
        this.prefabPath = prefab.name;
        this.poolQueue = new Queue<GameObject>();
        this.poolingObject = prefab;
        this.poolingObject.SetActive(false);

        this.objectPoolContainer = new GameObject("ObjectPool-" + prefabPath);
        this.objectPoolContainer.transform.position = new Vector3(-1000, -1000);

        PreGenerateObjects(preGenerateCount);
    }

    static Dictionary<string, ObjectPool> pools  = new Dictionary<string,ObjectPool>();

    private void PreGenerateObjects(int count)
    {
        for (int i = 0; i < count; i++)
        {
            // Each instance is activated with recycleOnStart set, so its PooledObject.Start queues
            // it later; the queue stays empty during this loop, and exactly count instances are
            // created.
            var item = GetObjectFromPool(true,true);
            item.transform.localPosition = Vector3.zero;
        }
    }

    public GameObject GetObjectFromPool()
    {
        return GetObjectFromPool(true);
    }
    public GameObject GetObjectFromPool(bool activate)
    {
        return GetObjectFromPool(activate, false);
    }
    /// <summary>
    /// Creates or gets an object from pool
    /// </summary>
    /// <param name="activate"></param>
    /// <param name="recycleOnStart">True if the object will be recycled after be activated</param>
    /// <returns></returns>
    public GameObject GetObjectFromPool(bool activate, bool recycleOnStart)
    {


        GameObject item;
        if (poolQueue.Any())
        {
            item = poolQueue.Dequeue();

        }
        else
        {
            item = GameObject.Instantiate(poolingObject);

            item.transform.parent = objectPoolContainer.transform;

            //Verify or add pooledbehaviour 
            var pooledObject = item.GetComponent<PooledObject>();
            if (pooledObject == null)
            {
                pooledObject = item.AddComponent<PooledObject>();
            }
            pooledObject.PrefabPath = this.prefabPath;
            pooledObject.SetObjectPool(this);
            pooledObject.RecycleOnStart = recycleOnStart;

        }
        item.SetActive(activate);
        item.transform.position = new Vector3(0, 0, 0);

        return item;
    }

    public void ReturnObjectToPool(GameObject gameObject)
    {
        gameObject.SetActive(false);
        gameObject.transform.parent = objectPoolContainer.transform;
        gameObject.GetComponent<PooledObject>().IsRecycled = true;
        gameObject.GetComponent<PooledObject>().RecycleOnStart = false;
        poolQueue.Enqueue(gameObject);
    }

    public static ObjectPool GetObjectPool(string prefabPath, int preGenerateCount)
    {
        if (!pools.ContainsKey(prefabPath))
        {
            ObjectPool pool = new ObjectPool(prefabPath, preGenerateCount);
            pools.Add(prefabPath, pool);
        } else if (pools[prefabPath].poolingObject == null || pools[prefabPath].objectPoolContainer == null)
        {
            // A destroyed prefab or container compares equal to null in Unity, for example after
            // DestroyPool, so the stale pool is replaced by a freshly built one.
            pools.Remove(prefabPath);
            ObjectPool pool = new ObjectPool(prefabPath, preGenerateCount);
            pools.Add(prefabPath, pool);
        }
        return pools[prefabPath];
    }

    /// <summary>
    /// Return this object to the object pool
    /// </summary>
    /// <param name="gameObject"></param>
    public static void ReturnObject(GameObject gameObject)
    {
        var pooledObject = gameObject.GetComponent<PooledObject>();
        // Objects without a PooledObject, or whose path has no registered pool, are left as they
        // are.
        if (pooledObject != null && pools.ContainsKey(pooledObject.PrefabPath))
        {
            pools[pooledObject.PrefabPath].ReturnObjectToPool(gameObject);
           
        }
        
    }

    public void DestroyPool()
    {
        // Destroying the container also destroys the instances still parented under it; the
        // registry entry stays until GetObjectPool sees the null container and rebuilds it.
        GameObject.Destroy(objectPoolContainer);
    }

}
