/*
 * Turns EasyTouch swipe and pinch callbacks into game events. Pinches fire GesturePinchIn or
 * GesturePinchOut with an amount scaled by frame time. Swipes fire GestureSwipe with a movement
 * scaled by screen density, frame timing and a screen-size factor computed once in Start. A bit
 * mask records which gestures are running, and a shared enable flag gates handling. Start
 * callbacks set them; end callbacks, GameShutdown, UIPanelLoadingRealClose and EasyTouchForceEnd
 * clear them, so a missed end event can be recovered. Handlers are bound in OnEnable and unbound
 * in OnDisable, and Ins exposes the live instance.
 */
using HedgehogTeam.EasyTouch;
using UnityEngine;

/// <summary>
/// <para>一个byte表示一个手势 如果有多个手势同时执行的情况 在这里控制另一个手势的开关 如果策划现在已经设计了那保留接口吧</para>
/// <para>对每个手势统一控制开关 0关 1开</para>
/// <para>0b _ _ _ _ _ _ _ _</para>
/// </summary>
public class GesturesHandleManager : MonoBehaviourX
{
	/// <summary>
	/// Bit 0 of gestureHandleMark; PINCH_HANDLE uses bit 2 (value 4), so the two flags never
	/// overlap.
	/// </summary>
	private const uint SWIPE_HANDLE = 1;
	private const uint PINCH_HANDLE = 4;

	//需要记录当前手势操作 因为在转换视角 和 Swipe 的时候 我们会调整灵敏度  有时候遗漏end事件 就会导致最终失灵
	private uint gestureHandleMark = 0;
	/// <summary>
	/// Gates the pinch and swipe handlers. It is set by a two-finger touch start or a swipe start,
	/// and cleared by a two-finger touch up, a swipe end, GameShutdown or EasyTouchForceEnd.
	/// </summary>
	private bool enableTouchEvent = false;

    /// <summary>
    /// Pixels per inch, used to turn swipe deltas into inches. CalcScreenDeviceFactor replaces it
    /// in Start, so the 96 only applies before then.
    /// </summary>
    public float deviceDpi = 96.0f;
    /// <summary>
    /// Longer screen side in pixels. It sizes the fallback DPI and is the divisor of swipe speed.
    /// </summary>
    private float deviceWidthPixels = 1704.0f;
    /// <summary>
    /// Swipe distance multiplier derived from physical screen size; it stays 1.0 until
    /// CalcScreenDeviceFactor runs.
    /// </summary>
    private float camMoveDeviceFactor = 1.0f;
    
	public int SwipeFingerIndex { get { return swipeFingerIndex; } }
	// 为 1 时可以滑屏 0 不能滑屏
	private int swipeFingerIndex = -1;
    /// <summary>
    /// Written by the SetBuildSwipeEnable listener. Swipes are dropped only when it is exactly 0,
    /// so any nonzero value allows them.
    /// </summary>
    private int buildSwipeEnable = 1;

    public static GesturesHandleManager Ins
	{
		get { return ins; }
	}
    private static GesturesHandleManager ins = null;
    /// <summary>
    /// A second instance only logs an error and then replaces the first as Ins. OnDestroy clears
    /// Ins only if it still points at the destroyed instance.
    /// </summary>
    private void Awake()
    {
        if (null != GesturesHandleManager.ins)
        {
            Debug.LogError("GesturesHandleManager Recreate!!");
        }

        GesturesHandleManager.ins = this;
    }
    void Start () 
	{
        CalcScreenDeviceFactor();
    }

    /// <summary>
    /// Re-enabling rebinds both the EasyTouch handlers and the named-event listeners, matching what
    /// OnDisable removes.
    /// </summary>
    void OnEnable()
    {
        BindEasyTouch();
        BindEvent();
    }

    void OnDisable()
    {
        UnBindEasyTouch();
		scope.ClearEvent(); 
    }

    void BindEasyTouch()
    {        		
		// Only the two-finger touch start raises the enable flag here; swipes raise it in
		// EasyTouch_On_Swipe_Start.
		EasyTouch.On_TouchStart2Fingers += On_TouchStart;
        EasyTouch.On_SwipeStart += EasyTouch_On_Swipe_Start;
        EasyTouch.On_SwipeEnd += EasyTouch_On_Swipe_End;
        EasyTouch.On_Swipe += EasyTouch_On_Swipe;
        EasyTouch.On_PinchIn += On_PinchIn;
        EasyTouch.On_PinchOut += On_PinchOut;
        // A two-finger touch up is treated as the end of a pinch.
        EasyTouch.On_TouchUp2Fingers += On_PinchEnd;
    }

    void UnBindEasyTouch()
    {
		EasyTouch.On_TouchStart2Fingers -= On_TouchStart;
        EasyTouch.On_SwipeStart -= EasyTouch_On_Swipe_Start;
        EasyTouch.On_SwipeEnd -= EasyTouch_On_Swipe_End;
        EasyTouch.On_Swipe -= EasyTouch_On_Swipe;
        EasyTouch.On_PinchIn -= On_PinchIn;
        EasyTouch.On_PinchOut -= On_PinchOut;
        EasyTouch.On_TouchUp2Fingers -= On_PinchEnd;
    }

    void BindEvent()
    {
		// Clearing first keeps listeners from piling up when the component is disabled and enabled
		// again.
		scope.ClearEvent();
        scope.Listen("GameShutdown", OnShutdown);
		//滑动斯科特战场的时候 再次点击 BossPop 的时候 卡屏问题。。。。。
		scope.Listen("UIPanelLoadingRealClose", args => {
			EasyTouchForceEnd();
		});

        scope.Listen("SetBuildSwipeEnable", args =>
        {
            // The payload arrives boxed as a double, and unboxing it straight to int would throw.
            // It is unboxed as double and then truncated, so 1.0 becomes 1.
            this.buildSwipeEnable = (int)(double)args[0];
        });
    }

	void On_PinchOut (Gesture gesture)
	{
		if(!enableTouchEvent) return;
        // Frame time is capped at 0.1 s so a long frame does not make a huge zoom step: a
        // deltaPinch of 20 over a 0.5 s frame gives 2, not 10.
        float deltaTime = Mathf.Min(Time.deltaTime, 0.1f);
        float finalPinch = gesture.deltaPinch * deltaTime;
        // Pinching out sends the negated amount, so listeners get negative values for out and
        // positive values for in.
        Eventer.Fire("GesturePinchOut", -finalPinch);
        AddGestureHandle(PINCH_HANDLE);
	}

    void On_PinchIn(Gesture gesture)
    {
		if(!enableTouchEvent) return;
        float deltaTime = Mathf.Min(Time.deltaTime, 0.1f);
        float finalPinch = gesture.deltaPinch * deltaTime;
        Eventer.Fire("GesturePinchIn", finalPinch);
        AddGestureHandle(PINCH_HANDLE);
    }

    void On_PinchEnd(Gesture gesture)
    {
		// Ending a pinch also clears the shared enable flag, which stops a swipe in progress from
		// being handled too.
		enableTouchEvent = false;
        RemoveGestureHandle(PINCH_HANDLE);
    }


	void On_TouchStart(Gesture gesture)
	{
		enableTouchEvent = true;
	}

    void EasyTouch_On_Swipe_Start(Gesture gesture)
    {
		// The recorded finger index marks an active swipe; -1 means none, which EasyTouch_On_Swipe
		// checks.
		swipeFingerIndex = gesture.fingerIndex;
		enableTouchEvent = true;
        AddGestureHandle(SWIPE_HANDLE);
    }

    void EasyTouch_On_Swipe_End(Gesture gesture)
    {
		swipeFingerIndex = -1;
		enableTouchEvent = false;
        RemoveGestureHandle(SWIPE_HANDLE);
    }

    void EasyTouch_On_Swipe(Gesture gesture)
    {
        // All four guards must pass: the swipe bit is set, a finger is recorded, handling is
        // enabled and building swipes are allowed.
        if (!CheckGestureHandle(SWIPE_HANDLE)) return;
        if (this.swipeFingerIndex == -1) return;
		if(!enableTouchEvent) return;
        if (this.buildSwipeEnable == 0) return;

        Vector2 dp = gesture.deltaPosition;
        // Movements under 0.1 pixel (squared length 0.01) fire nothing.
        if (dp.sqrMagnitude > 0.01f)
        {
            // Dividing pixels by DPI gives inches: 40 pixels at 400 DPI is 0.1.
            Vector2 swipeAmount = dp / this.deviceDpi;

            //慢速灵敏度
            float timeFactor = 1.0f;
            if (gesture.deltaTime > 0.0001f && Time.deltaTime > 0.0001f)
            {
                // The ratio of frame time to gesture time is clamped to 1..300 and then multiplied
                // by 2.5, so the boost is at least 2.5. A 0.033 s frame over a 0.016 s gesture
                // gives about 2.06, times 2.5 about 5.2, turning 0.1 inch into about 0.52.
                timeFactor = Mathf.Clamp(Time.deltaTime / gesture.deltaTime, 1.0f, 300.0f);
                timeFactor *= 2.5f;
                swipeAmount *= timeFactor;
            }
            //快速滑动距离修正
            swipeAmount *= this.camMoveDeviceFactor;
            //快速滑动灵敏修正
            float swipeSpeed = 1.0f;
            if (gesture.deltaTime > 0.0001f && Mathf.Abs(dp.x) > 0.1f)
            {
                // Horizontal speed in pixels per second times 0.3, divided by the long screen
                // side, clamped to 1..1.6, in either direction.
                swipeSpeed = Mathf.Abs(dp.x / gesture.deltaTime * 0.30f /*1 pixel ~= 3ms per 1 finger */) / this.deviceWidthPixels;
                // Example: dp.x of 100 pixels in 0.01 s gives 10000 × 0.3 / 1704 ≈ 1.76, which is
                // clamped to 1.6; slow swipes end at the floor of 1.
                swipeSpeed = Mathf.Clamp(swipeSpeed, 1.0f, 1.6f);
            }
            // The vertical amount is sent first, then the horizontal amount, then the speed
            // factor.
            Eventer.Fire("GestureSwipe", swipeAmount.y, swipeAmount.x, swipeSpeed);
        }

    }

    /// <summary>
    /// Resets the finger index and the enable flag, but leaves the gesture mask as it is, unlike
    /// EasyTouchForceEnd.
    /// </summary>
    void OnShutdown(params object[] args)
    {
        swipeFingerIndex = -1;
		this.enableTouchEvent = false;
    }

	/// <summary>
	/// Clears every piece of gesture state, for when an end callback was missed. It also runs on
	/// UIPanelLoadingRealClose.
	/// </summary>
	public void EasyTouchForceEnd()
	{
		this.swipeFingerIndex = -1;
		this.enableTouchEvent = false;
		RemoveGestureHandle(SWIPE_HANDLE);
		RemoveGestureHandle(PINCH_HANDLE);
	}

	// 添加 按位标记
	void AddGestureHandle(uint gestureHandle)
	{
		// ORing is idempotent, so repeated pinch callbacks just keep bit 2 set.
		gestureHandleMark = gestureHandleMark | gestureHandle;
    }

	//清除 按位标记
	void RemoveGestureHandle(uint gestureHandle)
	{
		// ANDing with the inverted flag clears only that bit: a mark of 5 with flag 1 becomes 4.
		uint temp = ~gestureHandle;
		gestureHandleMark = gestureHandleMark & temp;
	}

	// 判断是否  存在相应手势在执行
	bool CheckGestureHandle(uint gestureHandle)
	{
		// Nonzero when any bit of the flag is also set in the mark.
		uint temp = gestureHandleMark & gestureHandle;
		if(temp > 0)
			return true;
		return false;
	}

	/// <summary>
	/// 是否正在进行touch操作
	/// </summary>
	/// <returns><c>true</c>, if doing gesture was ised, <c>false</c> otherwise.</returns>
	public bool IsDoingGesture()
	{		
		// True while any gesture bit remains set.
		return gestureHandleMark != 0;
    }

	private void CalcScreenDeviceFactor()
	{
        //Common device config
        this.deviceDpi = Screen.dpi;
        // Screen.dpi below 72 (it is 0 when Unity cannot tell) triggers a query of Android
        // DisplayMetrics, and the average of its xdpi and ydpi is used.
        if (this.deviceDpi < 72.0f)
        {
            AndroidJavaClass unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject unityActivityObject = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity");

            AndroidJavaObject displayMatricsObject = new AndroidJavaObject("android.util.DisplayMetrics");
            
            AndroidJavaObject windowsMgrObject = unityActivityObject.Call<AndroidJavaObject>("getWindowManager");
            AndroidJavaObject displayObject = windowsMgrObject.Call<AndroidJavaObject>("getDefaultDisplay");
            displayObject.Call("getMetrics", displayMatricsObject);

            float xdpi = displayMatricsObject.Get<float>("xdpi");
            float ydpi = displayMatricsObject.Get<float>("ydpi");
            this.deviceDpi = (xdpi + ydpi) * 0.5f;
        }

        // Takes the longer of the two render dimensions, whatever the orientation.
        this.deviceWidthPixels = RenderConfig.deviceWidth > RenderConfig.deviceHeight ? RenderConfig.deviceWidth : RenderConfig.deviceHeight;
        if (this.deviceDpi < 72.0f || this.deviceDpi > 800.0f)
        {
            // The fallback assumes a long side of four inches: 1920 pixels gives 480 DPI.
            this.deviceDpi = this.deviceWidthPixels / 4.0f;
        }

        const float deviceScreentSizeStd = 3.9172413f;//Xhytk1: 3.9172413 Mi4: 3.9875408
        float deviceScreenSize = this.deviceWidthPixels / this.deviceDpi;
        float deviceScreenSizeFactor = deviceScreenSize / deviceScreentSizeStd;
        // The arctangent maps screen size relative to the reference to a factor between about 0.67
        // and 1.54 for non-negative sizes. A ratio of 1 gives atan(0) = 0 and a factor of 1. A
        // ratio of 2 gives 1 / (1 + 0.352) ≈ 0.74, so larger screens move less per inch.
        this.camMoveDeviceFactor = 1.0f / (1.0f + Mathf.Atan(2.0f * deviceScreenSizeFactor - 2.0f) / Mathf.PI);
    }
    void OnDestroy()
    {
        DestroyScope();
        // Only the registered instance clears Ins, so destroying a duplicate leaves the live one
        // reachable.
        if (GesturesHandleManager.ins == this)
        {
            GesturesHandleManager.ins = null;
        }
    }
}
