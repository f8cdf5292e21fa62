/*
 * Emits pooled wind particles from this object's position at emitRate per second, each launched
 * along windDirection with a randomized speed and recycled after lifeTime.
 */
using System;
using UnityEngine;
using System.Collections;
using Random = System.Random;

public class WindEmiter : MonoBehaviour {
    [SerializeField]
    private Vector2 windDirection;
    [SerializeField]
    private float intensity;
    [SerializeField]
    private float turbolance;
    [SerializeField]
    private float emitRate;
    [SerializeField]
    private float lifeTime;
    [SerializeField]
    private GameObject windCollider;

    private ObjectPool windColliders;
    private Random random = new Random();

    private void Start() {
        windColliders = new ObjectPool(windCollider, 10);

        StartCoroutine(WindEmitRutine());
    }

    private IEnumerator WindEmitRutine() {
        while (true) {
            WindParticle wind = windColliders.GetObjectFromPool().GetComponent<WindParticle>();
            // Direction is normalized, so only its angle matters; speed is intensity times 1 plus
            // a random fraction of turbolance, e.g. intensity 4 and turbolance 0.5 give 4 up to
            // just under 6.
            wind.Body.velocity = windDirection.normalized * (intensity * (1 + (float)random.NextDouble() * turbolance));
            wind.Lifetime = lifeTime;
            wind.InitializeParticle();

            wind.transform.position = transform.position;
            // Float division: emitRate 4 waits 0.25 seconds between particles.
            yield return new WaitForSeconds(1 / emitRate);
        }
    }
}
