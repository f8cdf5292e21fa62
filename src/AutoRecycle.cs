/*
 * Watches a pooled object's horizontal distance from the player camera and acts in two stages. It
 * first hides the object's children once the object is well outside the view. It then recycles the
 * object to its pool once it also lies far enough on the lower-x side of the camera. Checks run
 * every two seconds from a coroutine and also whenever PlayerCamera raises its reset or fast-move
 * events. The coroutine stops on disable and restarts on enable, and the cooled flag shared by
 * CoolObject and RecycleCheck decides which stage applies.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Events;

public class AutoRecycle : MonoBehaviour
{
    private PooledObject pooledObject;
    private Camera camera;
    /// <summary>
    /// True while the children are hidden; only CoolObject changes it.
    /// </summary>
    private bool isCooled;

    /// <summary>
    /// Compared against camera x minus object x, so it is signed: only objects lying this far on
    /// the lower-x side of the camera are recycled.
    /// </summary>
    public float recycleThreshold;

    [SerializeField]
    private float coolingTreshold;
    public UnityEvent onRecycled;

    /// <summary>
    /// One WaitForSeconds is reused for every wait, so the loop does not allocate a new one each
    /// pass.
    /// </summary>
    private WaitForSeconds rutineWaitObject = new WaitForSeconds(2);

    private Coroutine recycleCheckRutine;

    /// <summary>
    /// Horizontal distance from the camera centre to the view's left edge at this object's depth,
    /// cached together with the orthographic size it was measured for.
    /// </summary>
    private float cameraDistance;
    private float ortograpicSize;   

    /// <summary>
    /// OnEnable runs before Start, so the StartRecycleRutine call here only starts a coroutine if
    /// OnEnable did not; camera is null until this runs, which RecycleCheck guards against.
    /// </summary>
    void Start()
    {
        pooledObject = GetComponent<PooledObject>();
        PlayerCamera.Instance.onCameraReset.AddListener(RecycleCheck);
        PlayerCamera.Instance.onFastMove.AddListener(RecycleCheck);
        camera = PlayerCamera.Instance.CurrentPlayerCamera;
        StartRecycleRutine();


    }

    private void OnDisable()
    {
        StopRecycleRutine();
    }

    private void StopRecycleRutine()
    {
        if (recycleCheckRutine != null)
        {
            StopCoroutine(recycleCheckRutine);
            recycleCheckRutine = null;
        }
    }

    /// <summary>
    /// Restarts the checks when a pooled object is reused; the null guard in StartRecycleRutine
    /// prevents a second coroutine.
    /// </summary>
    private void OnEnable()
    {
        StartRecycleRutine();
    }

    private void StartRecycleRutine()
    {
        if (recycleCheckRutine == null)
        {
            recycleCheckRutine = StartCoroutine(RecycleCheckRutine());
        }
    }

    /// <summary>
    /// Only the children are toggled; the object itself stays active, so its coroutine keeps
    /// running and can wake it again.
    /// </summary>
    public void CoolObject(bool enableCooling)
    {
        if (enableCooling)
        {
            isCooled = true;
            for (int c = 0; c < transform.childCount; c++)
            {
                transform.GetChild(c).gameObject.SetActive(false);
            }
        }
        else
        {
            isCooled = false;
            for (int c = 0; c < transform.childCount; c++)
            {
                transform.GetChild(c).gameObject.SetActive(true);
            }
        }

    }

    private void RecycleCheck()
    {
        if (camera != null)
        {
            // Re-measures the half-width only when the orthographic size has changed;
            // ortograpicSize starts at zero, so the first check with a non-zero size always
            // measures. Example: a camera at x 10 whose left viewport edge maps to x 2 gives
            // cameraDistance 8.
            if (ortograpicSize != PlayerCamera.Instance.CurrentPlayerCamera.orthographicSize)
            {
                float zToViewport = (transform.position - PlayerCamera.Instance.transform.position).z;
                cameraDistance = PlayerCamera.Instance.transform.position.x - PlayerCamera.Instance.CurrentPlayerCamera.ViewportToWorldPoint(new Vector3(0, 0, zToViewport)).x;
                ortograpicSize = PlayerCamera.Instance.CurrentPlayerCamera.orthographicSize;
            }

            float distance = PlayerCamera.Instance.transform.position.x - transform.position.x;
            if (isCooled)
            {
                // The wake distance is 5 units smaller than the cool distance, so an object near
                // the edge does not toggle back and forth. Example: with cameraDistance 8 and
                // coolingTreshold 2, an object is cooled beyond 15 units and woken again within
                // 10.
                if (Mathf.Abs(distance) < cameraDistance + coolingTreshold)
                {
                    CoolObject(false);
                }
                else if (!MapGenerator.DisableBlockRecycling)
                {
                    if (pooledObject != null && isActiveAndEnabled)
                    {
                        // An object is cooled on one check and recycled at the earliest on a later
                        // one. It is recycled only if camera x minus object x exceeds
                        // recycleThreshold.
                        if (distance > recycleThreshold)
                        {
                            pooledObject.RecycleObject();
                            onRecycled.Invoke();
                        }
                    }
                }
            }
            else
            {
                if (Mathf.Abs(distance) > cameraDistance + coolingTreshold + 5)
                {
                    CoolObject(true);
                }
            }
        }

    }
    private IEnumerator RecycleCheckRutine()
    {

        // The first check waits two seconds after the coroutine starts.
        yield return rutineWaitObject;


        while (true)
        {
            RecycleCheck();
            yield return rutineWaitObject;
        }

    }


}
