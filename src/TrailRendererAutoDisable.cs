/*
 * Replaces a TrailRenderer's own autodestruct with deactivation. Once the object has stayed still
 * for as long as the trail lasts, the GameObject is turned off instead of destroyed, and Reset
 * turns it back on. For trails without autodestruct set, this component removes itself.
 */
using UnityEngine;

[RequireComponent(typeof(TrailRenderer))]
/// <summary>
/// 检测是否有运动的轨迹特效，没有运动，隐藏拖尾效果
/// </summary>
public class TrailRendererAutoDisable : MonoBehaviour
{
    //特效
    private TrailRenderer target;

    private float pendingTime;

    //是否在运动中
    private bool isMoving;

    private Vector3 lastWorldPosition;

    private bool isStopped;

    private float stoppedDuration;

    private bool isDisabled;

    private void Awake()
    {
        if (null != target)
        {
            return;
        }
        target = GetComponent<TrailRenderer>();

        if (null != target)
        {
            if (!target.autodestruct)
            {
                Destroy(this);
                return;
            }

            // Autodestruct is switched off so Unity no longer destroys the object, and the trail's
            // time becomes the wait before deactivation.
            target.autodestruct = false;
            pendingTime = target.time;
            Reset(true);
        }
    }

    public void Reset(bool isInit)
    {
        if (null == target)
        {
            return;
        }

        // The initial reset skips Clear; later resets wipe the old trail points before
        // reactivating.
        if (!isInit)
        {
            //清除已有的效果
            target.Clear();
        }

        isMoving = false;
        lastWorldPosition = transform.position;
        isStopped = false;
        stoppedDuration = 0;
        isDisabled = false;

        gameObject.SetActive(true);
    }

    private void Update()
    {
        if (null == target)
        {
            return;
        }

        if (target.enabled)
        {
            // An object that is reactivated from outside without Reset is turned off again.
            if (isDisabled)
            {
                //保险
                gameObject.SetActive(false);
                return;
            }

            Vector3 nowWorldPosition = transform.position;
            if (nowWorldPosition != lastWorldPosition)
            {
                lastWorldPosition = nowWorldPosition;
                isMoving = true;
                isStopped = false;
                stoppedDuration = 0;
            }
            else
            {
                // Counting only starts after the object has moved since the last Reset, so an
                // object that never moved is never turned off. Example: a trail time of 0.5 s at
                // 60 fps turns the object off after about 30 still frames, with the first still
                // frame counting its own deltaTime.
                if (isMoving || isStopped)
                {
                    if (isMoving)
                    {
                        isMoving = false;
                        isStopped = true;
                        stoppedDuration = Time.deltaTime;
                    }
                    else if (isStopped)
                    {
                        stoppedDuration += Time.deltaTime;
                    }

                    if (stoppedDuration >= pendingTime)
                    {
                        isDisabled = true;
                        gameObject.SetActive(false);
                    }
                }
            }
        }
        else
        {
            // While the renderer is disabled, a stop already underway keeps counting whatever the
            // position.
            if (isStopped && !isDisabled)
            {
                stoppedDuration += Time.deltaTime;

                if (stoppedDuration >= pendingTime)
                {
                    isDisabled = true;
                    gameObject.SetActive(false);
                }
            }
        }
    }
}
