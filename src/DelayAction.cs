/*
 * Each call to ExecuteAction starts a coroutine that invokes onAction after delay seconds;
 * executed is false until it fires. ResetAction only sets the flag and leaves pending coroutines
 * running.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Events;

public class DelayAction : MonoBehaviour
{
    private bool executed;
    public float delay;
    public UnityEvent onAction;

    private float executeTime;
    private void Start()
    {
        executed = true;
    }

    public void ExecuteAction()
    {
        executed = false;
        StartCoroutine(ExecuteActionRutine());
    }

    IEnumerator ExecuteActionRutine()
    {
        yield return new WaitForSeconds(delay);
        executed = true;
        onAction.Invoke();
    }

    public void ResetAction()
    {
        executed = true;
    }
}
