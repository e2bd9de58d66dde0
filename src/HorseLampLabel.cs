/*
 * Scrolls a label leftwards from a start point at a set speed. Once the label has moved the given
 * distance, it stops and fires a Lua UI callback. MoveLabel reads x and y from a Lua table, resets
 * progress and starts the motion, and Update advances it each frame. PauseMoveLabel stops or
 * resumes the motion and keeps the progress made so far.
 */
using UnityEngine;
using UnityEngine.UI;
using LuaInterface;

/// <summary>
/// 跑马灯Lable
/// </summary>
public class HorseLampLabel : MonoBehaviour
{
    bool _enable = false;
    //---------
    float _distance;
    float _totalMove = 0;
    float _speed;
    float _moveValue;
    Vector3 _startPos;
    //---------
    double _lf = 0;

    // Use this for initialization
	void Start () 
    {

    }
	
	// Update is called once per frame
	void Update () 
    {
        if (_enable)
        {
            // Frame time is capped at 0.1 s so a stall cannot make the label jump. For example, at
            // speed 200, a 0.5 s frame moves it 20 units, not 100.
            float dt = Mathf.Min(Time.deltaTime, 0.1f);
            float v = dt * _speed;
            _totalMove += v;
            // On the frame that passes the distance the position is not updated, so the label
            // stays at its last drawn spot.
            if (_totalMove > _distance)
            {
                _enable = false;
                // A zero handle means no callback was given.
                if (_lf != 0)
                {
                    LuaFunSet.FireUIEvent(_lf);
                }
            }
            else
            {
                transform.localPosition = new Vector3(_startPos.x - _totalMove, _startPos.y, 0);
            }
        }
    }

    //参数1{x=100，y=200}，参数2：移动的距离，参数3： 滚动完成后回调
    public void MoveLabel(LuaTable start, float distance, double lf,float speed)
    {
        float x = (float)start.GetNumber("x");
        float y = (float)start.GetNumber("y");
        // The table is disposed right after it is read, so the caller must not use it again.
        start.Dispose();
        Vector3 StartPos = new Vector3(x, y, 0);
        transform.localPosition = StartPos;
        _distance = distance;
        _totalMove = 0;
        _enable = true;
        _startPos = StartPos;
        _speed = speed;
        _lf = lf;
    }

    public void PauseMoveLabel(int isPauseMovingLabel)
    {
        if (isPauseMovingLabel == 1)
        {
            _enable = false;
        }
        else
        {
            _enable = true;
        }
    }
}
