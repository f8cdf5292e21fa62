/*
 * Polls the particle system every half second after each enable; once nothing in it or its
 * children is alive, it recycles the object through its pool component, or, without one,
 * deactivates or destroys it.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(ParticleSystem))]
public class CFX_AutoDestructShuriken : MonoBehaviour
{
	ParticleSystem ps;
	PooledObject pooledObject;

    public
	bool OnlyDeactivate;
    WaitForSeconds rutineWaitObject = new WaitForSeconds (0.5f);

    void Start()
    {
		if(pooledObject == null)
            pooledObject = GetComponent<PooledObject>();

		if (ps == null)
			ps = GetComponent<ParticleSystem>();
    }

	void OnEnable ()
	{
		if (ps == null)
			ps = GetComponent<ParticleSystem>();

		StartCoroutine(CheckIfAlive());
	}

	IEnumerator CheckIfAlive ()
	{
		while (ps != null)
		{
            // The first check comes after this wait, so Start has already filled pooledObject by
            // the time it is read.
            yield return rutineWaitObject;
			if(!ps.IsAlive(true))
			{
                //pool
				if (pooledObject == null)
				{
					if (OnlyDeactivate) { this.gameObject.SetActive(false); }
						else 
					{
						Debug.LogWarning("object destroyed, maybe it can bee pooled.");
						GameObject.Destroy(this.gameObject);
					}
				}
				else
                {
					pooledObject.RecycleObject ();
				}

				break;
			}
		}
	} 
}
