/*
 * Pooled wind particle that returns itself to its pool when its DelayAction fires, with the delay
 * reset to Lifetime at each launch.
 */
using UnityEngine;

[RequireComponent(typeof(PooledObject))]
[RequireComponent(typeof(DelayAction))]
[RequireComponent(typeof(Rigidbody2D))]
public class WindParticle : MonoBehaviour {
    public float Lifetime { get; set; }

    public PooledObject PooledObject;
    public Rigidbody2D Body;
    public DelayAction recycleTrigger;

    private void Start() {
        recycleTrigger.onAction.AddListener(RecycleParticle);
    }

    private void RecycleParticle() {
        PooledObject.RecycleObject();
    }

    public void InitializeParticle() {
        // Lifetime must be set before this call, because its value is copied into the delay here.
        recycleTrigger.delay = Lifetime;
        recycleTrigger.ExecuteAction();
    }
}
