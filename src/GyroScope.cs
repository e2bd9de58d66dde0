/*
 * Slides this object within [minX, maxX] x [minY, maxY] as the device tilts, using the x and y
 * parts of the gyro attitude quaternion. Start enables the gyro and records the starting attitude
 * and rest position. Each Update compares the attitude with the last one used and turns each large
 * enough change into an offset. The object then eases toward the new target. Near-level attitudes
 * make it drift back to the rest position instead.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class GyroScope : MonoBehaviour
{
    public float range = 0.01f;

    //陀螺仪的变化区间（避免捕捉到微动，防止屏幕动个不停）
    public float section = 0.3f;

    //图片变化区间
    public float maxX, minX, maxY, minY;

    //放大倍数
    public float sensitivity = 5f;

    //参数修改  

    private Quaternion lastAttitude;
    //上一次的方向

    private Quaternion curAttitude;
    //当前的方向

    private Vector3 lastAcc;
    //上一次的重力加速度

    private Vector3 curAcc;
    //当前的重力加速度

    private float meanX;
    //两个角之间的差距 的一个系数

    private float meanY;

    /// <summary>
    /// This is the rest position captured in Start, and it is what the object returns to when the
    /// device is held level.
    /// </summary>
    private Vector3 initPos;


    //参数修改  

    public void Start()
    {
        Input.gyro.enabled = true; //启动陀螺仪  

        Input.gyro.updateInterval = 0.01f; //刷新数据间隔  

        lastAttitude = Input.gyro.attitude;  //上一次的角度
        lastAttitude.x = Clamp(lastAttitude.x, -1, 1);// 由于手机最大角度问题，其角度的（-180，180）于imageborder（x：-100：100，y：-150：150）不一致，故差距大

        lastAttitude.y = Clamp(lastAttitude.y, -1, 1);//限制y值在 （-1~1），防止晃动时过大

        initPos = transform.localPosition;

        lastAcc = Input.gyro.gravity;//重力加速度 （x,y,z）

    }

    public void Update()
    {
        if(transform == null)
        {
            return;
        }
        curAttitude = Input.gyro.attitude;

        curAttitude.x = Clamp(curAttitude.x, -1, 1);

        curAttitude.y = Clamp(curAttitude.y, -1, 1);

        curAcc = Input.gyro.gravity;

        // Dead zone: both parts within 0.1 count as level. lastAttitude is still updated here, so
        // leaving the zone measures from there and causes no jump.
        if (Math.Abs(curAttitude.x) <= 0.1 && Math.Abs(curAttitude.y) <= 0.1)
        {
            // Lerp with Time.deltaTime closes only a small fraction of the gap each frame, so the
            // return is gradual.
            transform.localPosition = Vector3.Lerp(transform.localPosition, initPos, Time.deltaTime);
            lastAttitude = curAttitude;
            return;
        }
        float x = transform.localPosition.x;
        float y = transform.localPosition.y;

        // Smaller changes leave lastAttitude untouched, so slow drift builds up until it crosses
        // range and is then applied all at once.
        if (Math.Abs(curAttitude.x - lastAttitude.x) >= range)
        {
            float dx = curAttitude.x - lastAttitude.x;//两个角的差距

            // Each attitude change of section spans the whole range: with maxX 100, minX -100 and
            // section 0.3, meanX is 666.7, so dx 0.03 moves the target 20 units.
            meanX = (maxX - minX) / section;//此处meanX为一个自定义值，用来相差倍数
            float ax = dx * meanX; //乘系数

            x = Clamp(transform.localPosition.x + ax, minX, maxX);
            lastAttitude.x = curAttitude.x;

        }

        if (Math.Abs(curAttitude.y - lastAttitude.y) >= range)
        {
            float dy = curAttitude.y - lastAttitude.y;

            meanY = (maxY - minY) / section;

            float ay = dy * meanY;

            y = Clamp(transform.localPosition.y + ay, minY, maxY);

            lastAttitude.y = curAttitude.y;

        }


        //控制坐标
        Vector3 pos = new Vector3(x, y, transform.localPosition.z);

        // If deltaTime*sensitivity reaches 1, Lerp clamps t to 1 and the object jumps straight to
        // the target.
        transform.localPosition = Vector3.Lerp(transform.localPosition, pos, Time.deltaTime * sensitivity);

        lastAcc = curAcc;


    }

    //控制最大最小范围
    private float Clamp(float origin, float min, float max)
    {
        // When min <= max this behaves like Mathf.Clamp, with equal values snapping to the bound.
        float value = origin;
        if (value >= max)
        {
            value = max;
        }
        else if (value <= min)
        {
            value = min;
        }

        return value;


    }


}
