using UnityEngine;
///////////////////////////////////////////////////////
using System;
using System.Collections.Generic;
using System.Text;
using LuaInterface;
using LuaFramework;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;
using DG.Tweening.Plugins.Options;
using Assets.Script.Utils;


//////////////////////////////////////////////////////
// UGUIHelper UI调用
//////////////////////////////////////////////////////
class UGUIHelper
{

    /////////////////////////////////////////////////////////////////
    // U-GUI 控制  
    /////////////////////////////////////////////////////////////////
    /**
 * 设置UI元素的局部位置
 * @obj 处理父物体
 * @x y z 参数
 * @return 是否设置成功
 */
    public static bool SetUGUIRecetPos(GameObject obj, Single x, Single y, Single z)
    {

        if (null != obj)
        {
            RectTransform objRect = obj.GetComponent<RectTransform>();
            if (null != objRect)
            {
                objRect.anchoredPosition3D = new Vector3(x, y, z);
                return true;
            }
        }
        return false;
    }

    /**
 * 获取UI元素的局部位置
 * @obj 处理父物体
 * @return Vector3 局部位置
 */
    public static Vector3 GetUGUIRecetPos(GameObject obj)
    {

        if (null != obj)
        {
            RectTransform objRect = obj.GetComponent<RectTransform>();
            if (null != objRect)
            {
                return objRect.anchoredPosition3D;
            }
        }
        return Vector3.zero;
    }

    /**
 * 设置UI元素的局部角度
 * @obj 处理父物体
 * @x y z 参数
 * @return Nothing
 */
    public static void SetUGUIRotation(GameObject obj, Single x, Single y, Single z)
    {
        if (null != obj)
        {
            RectTransform objRect = obj.GetComponent<RectTransform>();
            if (null != objRect)
            {
                objRect.localRotation = Quaternion.Euler(x, y, z);
            }
        }
    }

    /**
* 获取UI元素的中心点
* @obj Translate对象
* @return Vector3 Translate坐标
*/
    public static Vector3 GetUGUICenterPos(GameObject obj)
    {

        if (null != obj)
        {
            RectTransform objRect = obj.GetComponent<RectTransform>();
            if (null != objRect)
            {
                return objRect.localPosition;
            }
        }
        return Vector3.zero;
    }

    /**
	 * 设置UI元素的角色震动
	 * @name 动画名称
	 * @return Nothing
	 */
    public static void PlayActorCameraShock(string name)
    {
        if (null == GameManager.Ins.ActorCamera)
        {
            return;
        }
        Animator anim = GameManager.Ins.ActorCamera.GetComponentInParent<Animator>();
        if (null != anim)
        {
            int shockId = Animator.StringToHash(name);
            if (anim.HasState(0, shockId) == false)
            {
                shockId = Animator.StringToHash("normal");
            }
            anim.Play(shockId, 0, 0);
        }
    }

    /**
	 * 设置UI元素的场景震动
	 * @name 动画名称
	 * @return Nothing
	 */
    public static void PlayEnvCameraShock(string name)
    {
        if (null == GameManager.Ins.EnvCamera)
        {
            return;
        }
        Animator anim = GameManager.Ins.EnvCamera.GetComponentInParent<Animator>();
        if (null != anim)
        {
            int shockId = Animator.StringToHash(name);
            if (anim.HasState(0, shockId) == false)
            {
                shockId = Animator.StringToHash("normal");
            }
            anim.Play(shockId, 0, 0);
        }
    }

    public static void UGUIFitScreen(GameObject go, float upMove, float downMove)
    {
        if (null != go)
        {
            UGUIScreenFit resize = go.GetComponent<UGUIScreenFit>();
            if (null != resize)
            {
                resize.ScreenFit(upMove, downMove);
            }
        }
    }
    /** 设置UGUI元素的Size大小
     * @obj Size对象
     * @width.h  长，宽
     * @return bool Size是否设置成功
     */
    public static bool SetUGUIRectSizeData(GameObject obj, float width, float height)
    {

        if (null != obj)
        {
            RectTransform objRect = obj.GetComponent<RectTransform>();
            if (null != objRect)
            {
                objRect.sizeDelta = new Vector2(width, height);
                return true;
            }
        }
        return false;
    }

    /** 获取UGUI元素的Size大小
 * @obj 对象
 * @return Vector2 Size
 */
    public static Vector2 GetUGUiRectSizeData(GameObject obj)
    {

        if (null != obj)
        {
            RectTransform objRect = obj.GetComponent<RectTransform>();
            if (null != objRect)
            {
                return objRect.sizeDelta;
            }
        }
        return Vector2.zero;
    }

    /** 获取UGUi元素锚点最大值
 * @obj 对象
 * @return Vector2 锚点
 */
    public static Vector2 GetUGUiRectAnchorMax(GameObject obj)
    {

        if (null != obj)
        {
            RectTransform objRect = obj.GetComponent<RectTransform>();
            if (null != objRect)
            {
                return objRect.anchorMax;
            }
        }
        return Vector2.zero;
    }

    /** 设置UGUi元素锚点最大值
 * @obj UI对象
 * @Top Right 参数
 * @return bool 
 */
    public static bool SetUGUIRectAnchorMax(GameObject obj, Single Top, Single Right)
    {

        if (null != obj)
        {
            RectTransform objRect = obj.GetComponent<RectTransform>();
            if (null != objRect)
            {
                objRect.anchorMax = new Vector2(Top, Right);
                return true;
            }
        }
        return false;
    }

    /** 获取UGUi元素锚点最小值
* @obj 对象
* @return Vector2 锚点
*/
    public static Vector2 GetUGUiRectAnchorMin(GameObject obj)
    {

        if (null != obj)
        {
            RectTransform objRect = obj.GetComponent<RectTransform>();
            if (null != objRect)
            {
                return objRect.anchorMin;
            }
        }
        return Vector2.zero;
    }
    /** 设置UGUi元素锚点最小值
* @obj 对象
* @bottom left 参数
* @return bool 
*/
    public static bool SetUGUIRectAnchorMin(GameObject obj, Single bottom, Single left)
    {

        if (null != obj)
        {
            RectTransform objRect = obj.GetComponent<RectTransform>();
            if (null != objRect)
            {
                objRect.anchorMin = new Vector2(bottom, left);
                return true;
            }
        }
        return false;
    }

    /** 设置UGUi元素锚点位置
* @obj 对象
* x y 参数
* @return bool 
*/
    public static bool SetUGUIPivot(GameObject obj, float x, float y)
    {

        if (null != obj)
        {
            RectTransform objRect = obj.GetComponent<RectTransform>();
            if (null != objRect)
            {
                objRect.pivot = new Vector2(x, y);
                return true;
            }
        }
        return false;
    }

    /** 获取UGUi元素锚点位置
 * @obj 对象
 * @return Vector2 
 */
    public static Vector2 GetUGUIPivot(GameObject obj)
    {
        if (null != obj)
        {
            RectTransform objRect = obj.GetComponent<RectTransform>();
            if (null != objRect)
            {
                return objRect.pivot;
            }
        }
        return Vector2.zero;
    }

    /**
 * 重置位置
 * @obj 处理对象
 * @return Nothing
 */
    public static void ResetUGUIPosition(GameObject obj)
    {
        if (obj != null)
        {
            RectTransform rect = obj.GetComponent<RectTransform>();
            if (rect != null)
            {
                rect.anchoredPosition3D = Vector3.zero;
            }
        }
    }

    /**
 * 设置缩放
 * @obj 处理对象
 * @x y 参数
 * @return Nothing
 */
    public static void SetUGUIScale(GameObject obj, Single x, Single y)
    {
        if (obj != null)
        {
            RectTransform rect = obj.GetComponent<RectTransform>();
            if (rect != null)
            {
                rect.localScale = new Vector3(x, y, 1.0f);
            }
        }
    }
    /////////////////////////////////////////////////////////////////
    // U-GUI 操作 
    /////////////////////////////////////////////////////////////////

    /** 修改UGUi文本
* @obj 标签对象
* @text 修改的内容
* @return Nothing
*/
    public static void SetUGUIText(GameObject obj, string text)
    {
        if (obj != null)
        {
            Text messageText = obj.GetComponent<Text>();
            if (messageText != null && !text.Equals(messageText.text))
            {
                //修改文本内容
                messageText.text = text;
            }
        }
    }
    /**
	* 大数值动态滚动
	*	obj ------文本对象
	*	fromNum -----起始数值
	*	toNum --------目标数值
	*	title ----------前缀
	*	endStr --------后缀
	*	eventName ---动画结束后执行的事件名
	*/

    public static void TweenTextNum(GameObject obj, int fromNum, int toNum, float time, string title, string endStr, string eventName)
    {
        if (obj != null)
        {
            RollLabelNum rollLabelNum = obj.GetComponent<RollLabelNum>();
            if (null != rollLabelNum)
            {
                rollLabelNum.PlayerNumChange(title, fromNum, toNum, time, endStr, eventName);
            }
        }
    }
    /** 设置UGUi文本动画
* @obj 标签对象
* @text 修改的内容
* @time 动画播放时间
* @return Nothing
*/
    public static void DoUGUIText(GameObject obj, string text, float time)
    {
        if (obj != null)
        {
            Text messageText = obj.GetComponent<Text>();
            if (messageText != null && !text.Equals(messageText.text))
            {
                //修改文本内容
                messageText.DOText(text, time);
            }
        }
    }

    /** 设置UGUi文本排版方式
* @obj 标签对象
* @horizontal 布局方式， true水平方向， false垂直方向
* @type 布局类型
* @return Nothing
*/
    public static void SetUGUITextOverflow(GameObject obj, bool horizontal, int type)
    {
        if (obj != null)
        {
            Text messageText = obj.GetComponent<Text>();
            if (messageText != null)
            {
                if (horizontal == true)
                {
                    messageText.horizontalOverflow = (HorizontalWrapMode)type;
                }
                else
                {
                    messageText.verticalOverflow = (VerticalWrapMode)type;
                }
            }
        }
    }

    /** 取得UGUi文本
* @obj 标签对象
* @return string 文本
*/
    public static string GetUGUIText(GameObject obj)
    {
        if (obj != null)
        {
            Text messageText = obj.GetComponent<Text>();
            if (messageText != null)
            {
                return messageText.text;
            }
        }
        return string.Empty;
    }

    /** 设置文本颜色
* @obj 标签对象
* @r, @g, @b 参数
* @return Nothing
*/
    public static void SetLabelColor(GameObject obj, float r, float g, float b)
    {
        if (null != obj)
        {
            Text label = obj.GetComponent<Text>();
            if (label != null)
            {
                label.color = new Color(r, g, b);
            }
        }
    }
    /** 获得文本的透明度
* @obj label的游戏物体
* @return float 透明度
*/
    public static float GetLabelAlpha(GameObject obj)
    {
        float ret = 0.0f;
        if (null != obj)
        {
            Text label = obj.GetComponent<Text>();
            if (label != null)
            {
                ret = label.color.a;
            }
        }
        return ret;
    }
    /** 设置文本的透明度
 * @obj label的游戏物体
 * @a 参数透明度
 * @return Nothing
 */
    public static void SetLabelAlpha(GameObject obj, float a)
    {
        if (null != obj)
        {
            Text label = obj.GetComponent<Text>();
            if (label != null)
            {
                label.color = new Color(label.color.r, label.color.g, label.color.b, a);
            }
        }
    }

    /** 获得文本的字体大小
 * @obj label的游戏物体
 * @return float 字体大小
 */
    public static float GetLabelFountSize(GameObject obj)
    {
        float ret = 0.0f;
        if (obj)
        {
            Text label = obj.GetComponent<Text>();
            if (label)
            {
                ret = label.fontSize;
            }
        }
        return ret;
    }

    /** 设置文本的字体大小
*/
    public static void SetLabelFontSize(GameObject obj, int size)
    {
        if (null != obj)
        {
            Text label = obj.GetComponent<Text>();
            if (null != label)
            {
                label.fontSize = size;
            }
        }
    }

    /** 设置Text组件是否按字形几何对齐
     */
    public static void SetLabelAlighGeometry(GameObject obj, bool isOpen)
    {
        if (null != obj)
        {
            Text label = obj.GetComponent<Text>();
            if (null != label)
            {
                if (isOpen != label.alignByGeometry)
                {
                    label.alignByGeometry = isOpen;
                }
            }
        }
    }

    /** 设置Text组件是否接受射线事件
* */
    public static void SetLabelRaycast(GameObject obj, bool isOpen)
    {
        if (null != obj)
        {
            Text label = obj.GetComponent<Text>();
            if (null != label)
            {
                if (isOpen != label.raycastTarget)
                {
                    label.raycastTarget = isOpen;
                }
            }
        }
    }

    /** 设置UGUi图片填充百分比
* @obj 对象
* @rate 百分比
* @return Nothing
*/
    public static void SetUGUIImageFillAmount(GameObject obj, float rate)
    {
        if (obj != null)
        {
            Image img = obj.GetComponent<Image>();
            if (img != null)
            {
                img.fillAmount = rate;
            }
        }
    }
    /** 获得UGUi图片填充百分比
* @obj 对象
* @return float 百分比
*/
    public static float GetUGUIImageFillAmout(GameObject obj)
    {
        if (obj != null)
        {
            Image img = obj.GetComponent<Image>();
            if (img != null)
            {
                return img.fillAmount;
            }
        }
        return 0;
    }

    /** 设置UGUi图片组件
* @obj 对象
* @path UI路径 如:UI/Texture/main
* @return Nothing
*/
    public static void SetUGUIImage(GameObject obj, string path)
    {
        if (obj != null)
        {
            Image img = obj.GetComponent<Image>();
            if (img != null)
            {
                Sprite sprite = ResourceMgr.Load<Sprite>(path);
                if (null != sprite)
                {
                    img.sprite = sprite;
                }
            }
        }
    }

    /**
 * 根据id转换成sprite
 */
    public static void SetUGUIImageSpriteById(GameObject obj, int spriteId)
    {
        if (obj != null)
        {
            ImageSpritePicker img = obj.GetComponent<ImageSpritePicker>();
            if (img != null)
            {
                img.SetSpriteId(spriteId);
            }
        }
    }

    /** UGUi设置RawImage组件
* @obj 对象
* @path UI路径
* @return Nothing
*/
    public static void SetUGUIRawImage(GameObject obj, string path)
    {
        if (path == null || path == string.Empty) return;
        if (obj != null)
        {
            RawImage rimg = obj.GetComponent<RawImage>();
            if (rimg != null)
            {
                rimg.texture = ResourceMgr.Load(path) as Texture2D;
            }
        }
    }

    /** 设置UGUi RawImage组件的颜色
 * @obj 对象
 * @r, @g, @ 参数
 * @return Nothing
 */
    public static void SetUGUIRawImageColor(GameObject obj, float r, float g, float b)
    {
        if (obj != null)
        {
            RawImage rimg = obj.GetComponent<RawImage>();

            if (rimg != null)
            {
                rimg.color = new Color(r, g, b);
            }
            else
            {
                Image img = obj.GetComponent<Image>();
                if (img != null)
                {
                    img.color = new Color(r, g, b);
                }
            }
        }
    }

    /** 设置UGUi RawImage组件的透明度
 * @obj 对象
 * @a 参数
 * @return Nothing
 */
    public static void SetUGUIImageAlpha(GameObject obj, float a)
    {
        if (obj != null)
        {
            RawImage rimg = obj.GetComponent<RawImage>();
            if (rimg != null)
            {
                rimg.color = new Color(rimg.color.r, rimg.color.g, rimg.color.b, a);
            }
            else
            {
                Image img = obj.GetComponent<Image>();
                if (img != null)
                {
                    img.color = new Color(img.color.r, img.color.g, img.color.b, a);
                }
            }
        }
    }

    public static GameObject AddUGUIObjBySourceId(string sourceId, string path)
    {
        return default(GameObject);
    }

    /**
	  * UGUi滑动条组件
	  */

    /** 设置UGUi滑动条数值
 * @obj 对象
 * @value 0--1 的数值
 * @return Nothing
 */
    public static void SetUGUISliderValue(GameObject obj, float value, bool isNotify)
    {
        if (null != obj)
        {
            Slider slider = obj.GetComponent<Slider>();
            if (null != slider)
            {
                // Without notify the change callbacks are set aside while the value is set.
                Slider.SliderEvent onChanged = slider.onValueChanged;
                if (!isNotify)
                {
                    slider.onValueChanged = new Slider.SliderEvent();
                }
                slider.value = value;
                slider.onValueChanged = onChanged;
            }
        }
    }
    /** 获取UGUi滑动条数值
 * @obj 对象
 * @return value 0--1 的数值
 */
    public static float GetUGUISliderValue(GameObject obj)
    {
        if (null != obj)
        {
            Slider slider = obj.GetComponent<Slider>();
            if (null != slider)
            {
                return slider.value;
            }
        }
        return 0.0f;
    }

    /** 
	  * UGUi按钮组件
	  */

    /** 设置UGUi按钮控制
* @obj 对象
* @isEnable 是否可用
* @return Nothing
*/
    public static void SetUGUIButtonEnable(GameObject obj, bool isEnable)
    {
        if (null != obj)
        {
            CanvasGroup group = obj.GetComponent<CanvasGroup>();
            if (null == group)
            {
                group = obj.AddComponent<CanvasGroup>();
            }
            group.interactable = isEnable;
            group.blocksRaycasts = isEnable;
        }
    }

    /** UGUi 按钮播放淡入淡出
     * @param alpha
     * @param time 
     */
    public static void FadeDurationTween(GameObject obj, float alpha, float time)
    {
        if (null != obj)
        {
            Graphic[] graphics = obj.GetComponentsInChildren<Graphic>();
            if (graphics != null)
            {
                for (int i = 0; i < graphics.Length; i++)
                {
                    Graphic tmpG = graphics[i];
                    tmpG.DOKill();
                    tmpG.DOFade(alpha, time);
                }
            }
        }
    }

    /** 获取UGUI按钮是否可用
* @obj 对象
* @return isEnable
*/
    public static bool GetUGUIButtonEnable(GameObject obj)
    {
        if (null != obj)
        {
            Button button = obj.GetComponent<Button>();
            if (null != button)
            {
                return button.IsInteractable();
            }
        }
        return false;
    }

    /** 
	 * UGUi进度条组件
	 */

    /** 设置UGUi进度条值
* @obj 对象
* @value 
* @return Nothing
*/
    public static void SetUGUIProgressBarValue(GameObject obj, float value)
    {
        if (null != obj)
        {
            Scrollbar bar = obj.GetComponent<Scrollbar>();
            if (null != bar)
            {
                bar.value = value;
            }
        }
    }
    /** 获取UGUi进度条值
* @obj 对象
* @return value 
*/
    public static float GetUGUIProgressBarValue(GameObject obj)
    {
        if (null != obj)
        {
            Scrollbar bar = obj.GetComponent<Scrollbar>();
            if (null != bar)
            {
                return bar.value;
            }
        }
        return 0.0f;
    }

    /** 
	 * UGUi开关组件
	 */

    /** 设置UGUi开关值
* @obj 对象
* @value 
* @return Nothing
*/
    public static void SetUGUIToggleIsOn(GameObject obj, bool isOn)
    {
        if (null != obj)
        {
            Toggle toggle = obj.GetComponent<Toggle>();
            if (null != toggle)
            {
                toggle.isOn = isOn;
            }
        }
    }
    /** 获取UGUi开关值
* @obj 对象
* @return bool 
*/
    public static bool GetUGUIToggleIsOn(GameObject obj)
    {
        if (null != obj)
        {
            Toggle toggle = obj.GetComponent<Toggle>();
            if (null != toggle)
            {
                return toggle.isOn;
            }
        }
        return false;
    }


    /** 
	 * UGUi下拉列表组件
	 */

    /** 设置UGUi下拉组件初始
* @obj 对象
* @selectIndex 选项索引
* @return Nothing
*/
    public static void SetUGUIStartIndex(GameObject obj, int selectIndex)
    {
        if (null != obj)
        {
            Dropdown dropDown = obj.GetComponent<Dropdown>();
            if (null != dropDown)
            {
                dropDown.value = selectIndex;
            }
        }
    }

    /** 设置UGUi下拉组件选项
* @obj 对象
* @value 选项字符内容：
* @return Nothing
*/
    public static void SetUGUIDropdownOptions(GameObject obj, string value)
    {
        string[] content = value.Split(':');
        if (null != obj)
        {
            Dropdown dropDown = obj.GetComponent<Dropdown>();
            if (null != dropDown)
            {
                List<Dropdown.OptionData> datas = new List<Dropdown.OptionData>();
                for (int i = 0; i < content.Length; i++)
                {
                    datas.Add(new Dropdown.OptionData(content[i]));
                }
                dropDown.ClearOptions();
                dropDown.AddOptions(datas);
            }
        }
    }

    /** 获取UGUi下拉组件当前选中
	 * @obj 对象
	 * @return string 选项文本
	 */
    public static string GetUGUICurrentOptiona(GameObject obj)
    {
        if (null != obj)
        {
            Dropdown dropDown = obj.GetComponent<Dropdown>();
            if (null != dropDown)
            {
                return dropDown.options[dropDown.value].text;
            }
        }
        return string.Empty;
    }
    public static int GetUGUICurrentIndex(GameObject obj)
    {
        if (null != obj)
        {
            Dropdown dropDown = obj.GetComponent<Dropdown>();
            if (null != dropDown)
            {
                return dropDown.value;
            }
        }
        return 0;
    }

    /**
	 * UGUi输入框组件
	 */

    /** 获取UGUI输入框的值
* @obj 对象
* @return string 返回字符内容
*/
    public static string GetUGUIInputValue(GameObject obj)
    {
        if (obj != null)
        {
            InputField input = obj.GetComponent<InputField>();
            if (input != null)
            {
                return input.text;
            }
        }
        return string.Empty;
    }

    public static void SetUGUIInputValue(GameObject obj, string value)
    {
        if (obj != null)
        {
            InputField input = obj.GetComponent<InputField>();
            if (null != input)
            {
                input.text = value;
            }
        }
    }

    /** 获取UGUI输入框的值长度。
* @obj 对象
* @return int
*/
    public static int GetUGUIInputValueLength(GameObject obj)
    {
        if (obj != null)
        {
            InputField input = obj.GetComponent<InputField>();
            if (input != null)
            {
                return input.text.Length;
            }
        }
        return 0;
    }

    /** 删除指定物体
* */
    public static void DestroyUGUIObj(GameObject obj)
    {
        if (obj)
        {
            GameObjectHelper.DestroyGameObject(obj);
        }
    }
    /** 设置ToggleGroup的值
* */
    public static void SetToggleGroupActive(GameObject obj, string key)
    {
        if (null != obj)
        {
            ToggleGroup group = obj.GetComponent<ToggleGroup>();
            if (null != group)
            {
                GameObject toggle = GameObjectHelper.FindChildByName(obj, key);
                if (null != toggle)
                {
                    Toggle t = toggle.GetComponent<Toggle>();
                    if (null != t)
                    {
                        t.isOn = true;
                    }
                }
            }
        }
    }

    //////////////////////////////////////////////////
    //绑定Toggle组事件
    //////////////////////////////////////////////////
    public static void BindToggleGroupEvent(GameObject go, double luaFun)
    {
        if (null != go)
        {
            EventListenerCleaner.Trace(go, luaFun);
            ToggleGroup group = go.GetComponent<ToggleGroup>();
            if (null != group)
            {
                //为GameObject下所有子Toggle绑定选中事件，选中后不可再点击
                Toggle[] toggles = go.GetComponentsInChildren<Toggle>();
                if (null != toggles)
                {
                    foreach (Toggle toggle in toggles)
                    {
                        // A listener bound before is outdated, as with the triggers below.
                        toggle.onValueChanged.RemoveAllListeners();
                        toggle.onValueChanged.AddListener((value) =>
                        {
                            toggle.interactable = !value;
                            if (value)
                            {
                                LuaFunSet.FireUIEvent(luaFun, toggle.name);
                            }
                        });
                    }
                }
            }
        }
    }

    /// <summary>
    /// event trigger中可能已存在过相同类型的Listener，这些被隐式地认为过时的Listener应当予以清理
    /// </summary>
    private static void clearExistedTrigger(List<EventTrigger.Entry> triggers, EventTriggerType eventId)
    {
        triggers.RemoveAll(x => (x.eventID == eventId));
    }

    //////////////////////////////////////////////////
    //绑定生命周期内单击响应事件
    public static void BindClickEvent(GameObject go, double lua)
    {
        if (go != null)
        {
            EventListenerCleaner.Trace(go, lua);
            EventTrigger listener = GameObjectHelper.AddMissingComponent<EventTrigger>(go);

            EventTrigger.Entry entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.PointerClick;
            clearExistedTrigger(listener.triggers, entry.eventID);

            entry.callback.AddListener((data) =>
            {
                PointerEventData sightData = data as PointerEventData;
                if (sightData != null)
                {
                    Vector2 dragVector = sightData.pressPosition - sightData.position;
                    float dragDistanceSqr = dragVector.SqrMagnitude();
                    // 以下只有鼠标左键 只有唯一点击 且点击移动距离正常 才响应
                    if (sightData.button == PointerEventData.InputButton.Left && sightData.pointerId <= 0 && dragDistanceSqr <= MAX_CLICK_DIS_SQR)
                    {
                        LuaFunSet.FireUIEvent(lua);
                    }
                }
            });

            listener.triggers.Add(entry);
        }
        else
        {
            UnityEngine.Debug.LogWarning("UGUIHelper::BindClickEvent go=nil!");
        }
    }

    public static float MAX_CLICK_DIS_SQR = (20 * 20);

    public static void BindClickEventIgnoreDrag(GameObject go, double lua)
    {
        if (go != null)
        {
            EventListenerCleaner.Trace(go, lua);
            EventTrigger listener = GameObjectHelper.AddMissingComponent<EventTrigger>(go);

            EventTrigger.Entry entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.PointerClick;
            clearExistedTrigger(listener.triggers, entry.eventID);

            entry.callback.AddListener((data) =>
            {
                PointerEventData sightData = data as PointerEventData;

                // 根据是否处于拖拽状态 来区分响应
                // 以下只有鼠标左键 只有唯一点击 且点击不是拖拽 才响应
                if (sightData != null && sightData.button == PointerEventData.InputButton.Left && sightData.pointerId <= 0 && !sightData.dragging)
                {
                    LuaFunSet.FireUIEvent(lua);
                }
            });

            listener.triggers.Add(entry);
        }
        else
        {
            UnityEngine.Debug.LogWarning("UGUIHelper::BindClickEvent go=nil!");
        }
    }

    ///////////////////////////////////////////////////
    //绑定按压状态响应事件
    ///////////////////////////////////////////////////
    public static void BindPressEvent(GameObject go, double luaFun)
    {
        if (go != null)
        {
            EventListenerCleaner.Trace(go, luaFun);
            EventTrigger listener = GameObjectHelper.AddMissingComponent<EventTrigger>(go);
            //PointerDown  --> 按下
            EventTrigger.Entry entryP2 = new EventTrigger.Entry();
            entryP2.eventID = EventTriggerType.PointerDown;
            clearExistedTrigger(listener.triggers, entryP2.eventID);

            entryP2.callback.AddListener((data) =>
            {
                PointerEventData sightData = data as PointerEventData;
                if (sightData != null)
                {
                    // 以下只有鼠标左键 只有唯一点击 才响应
                    if (sightData.button == PointerEventData.InputButton.Left
                        && sightData.pointerId <= 0)
                    {
                        Vector3 vpos = sightData.pointerPressRaycast.screenPosition;
                        LuaFunSet.FireUIEvent(luaFun, true, vpos.x, vpos.y);
                    }
                }
            });
            listener.triggers.Add(entryP2);
            //PointerUp    --> 释放
            EventTrigger.Entry entryP1 = new EventTrigger.Entry();
            entryP1.eventID = EventTriggerType.PointerUp;
            clearExistedTrigger(listener.triggers, entryP1.eventID);
            entryP1.callback.AddListener((data) =>
            {
                PointerEventData sightData = data as PointerEventData;
                if (sightData != null)
                {
                    // 以下只有鼠标左键 只有唯一点击 才响应
                    if (sightData.button == PointerEventData.InputButton.Left
                        && sightData.pointerId <= 0)
                    {
                        Vector3 vpos = sightData.pointerCurrentRaycast.screenPosition;
                        LuaFunSet.FireUIEvent(luaFun, false, vpos.x, vpos.y);
                    }
                }
            });
            listener.triggers.Add(entryP1);
        }
        else
        {
            UnityEngine.Debug.LogWarning("UGUIHelper::BindPressEvent go=nil!");
        }
    }

    public static void BindInputChangeEvent(GameObject go, double lua)
    {
        if (go != null)
        {
            InputField input = go.GetComponent<InputField>();
            if (null != input)
            {
                EventListenerCleaner.Trace(go, lua);
                // A listener bound before is outdated, as with the triggers above.
                input.onValueChanged.RemoveAllListeners();
                input.onValueChanged.AddListener((data) =>
                {
                    LuaFunSet.FireUIEvent(lua);
                });
            }
        }
        else
        {
            UnityEngine.Debug.LogWarning("UGUIHelper::BindInputChangeEvent go=nil!");
        }
    }

    /// <summary>
    /// 返回参数 1： BeginDrag / 2： Drag /3 ： EndDrag          (2个实数为增量的横纵坐标)
    /// </summary>
    /// <param name="go"></param>
    /// <param name="lua"></param>
    public static void BindDragEvent(GameObject go, double lua)
    {
        if (go != null)
        {
            EventListenerCleaner.Trace(go, lua);
            EventTrigger listener = GameObjectHelper.AddMissingComponent<EventTrigger>(go);

            EventTrigger.Entry entryP0 = new EventTrigger.Entry();
            entryP0.eventID = EventTriggerType.Drag;
            clearExistedTrigger(listener.triggers, entryP0.eventID);
            entryP0.callback.AddListener((data) =>
            {
                PointerEventData sightData = data as PointerEventData;
                if (sightData != null)
                {
                    LuaFunSet.FireUIEvent(lua, 2, sightData.delta.x, sightData.delta.y);
                }
            });
            listener.triggers.Add(entryP0);

            EventTrigger.Entry entryP2 = new EventTrigger.Entry();
            entryP2.eventID = EventTriggerType.BeginDrag;
            clearExistedTrigger(listener.triggers, entryP2.eventID);
            entryP2.callback.AddListener((data) =>
            {
                PointerEventData sightData = data as PointerEventData;
                if (sightData != null)
                {
                    LuaFunSet.FireUIEvent(lua, 1, sightData.delta.x, sightData.delta.y);
                }
            });
            listener.triggers.Add(entryP2);

            EventTrigger.Entry entryP1 = new EventTrigger.Entry();
            entryP1.eventID = EventTriggerType.EndDrag;
            clearExistedTrigger(listener.triggers, entryP1.eventID);
            entryP1.callback.AddListener((data) =>
            {
                PointerEventData sightData = data as PointerEventData;
                if (sightData != null)
                {
                    LuaFunSet.FireUIEvent(lua, 3, sightData.delta.x, sightData.delta.y);
                }
            });
            listener.triggers.Add(entryP1);
        }
    }

    /////////////////////////////////////////////////////
    //绑定点事件
    /////////////////////////////////////////////////////
    public static void BindPointEvent(GameObject go, double lua)
    {
        if (go != null)
        {
            EventListenerCleaner.Trace(go, lua);
            EventTrigger listener = GameObjectHelper.AddMissingComponent<EventTrigger>(go);
            //pointerEnter
            EventTrigger.Entry entryP2 = new EventTrigger.Entry();
            entryP2.eventID = EventTriggerType.PointerEnter;
            clearExistedTrigger(listener.triggers, entryP2.eventID);
            entryP2.callback.AddListener((data) =>
            {
                PointerEventData sightData = data as PointerEventData;
                if (sightData != null)
                {
                    LuaFunSet.FireUIEvent(lua, 1);
                }
            });
            listener.triggers.Add(entryP2);
            //pointerExit
            EventTrigger.Entry entryP1 = new EventTrigger.Entry();
            entryP1.eventID = EventTriggerType.PointerExit;
            clearExistedTrigger(listener.triggers, entryP1.eventID);
            entryP1.callback.AddListener((data) =>
            {
                PointerEventData sightData = data as PointerEventData;
                if (sightData != null)
                {
                    LuaFunSet.FireUIEvent(lua, 0);
                }
            });
            listener.triggers.Add(entryP1);
        }
    }
    /**////////////////////////////////////////////////////////////////////////////////////////////////////
    // PlayerPrefs操作
    ////////////////////////////////////////////////////////////////////////////////////////////////////*/
    public static void SetPlayerPrefsString(string key, string value)
    {
        PlayerPrefs.SetString(key, value);
    }

    public static string GetPlayerPrefsString(string str)
    {
        return PlayerPrefs.GetString(str);
    }

    public static void SetCanvasSortOrder(GameObject go, int sortorder)
    {
        if (null == go)
        {
            Log.Error("SetCanvasSortOrder go is null");
            return;
        }

        Canvas can = go.GetComponent<Canvas>();
        if (null == can)
        {
            Log.Error("SetCanvasSortOrder Canvas is null");
            return;
        }
        can.sortingOrder = sortorder;
    }

    public static void SetAllCanvasSortOrder(GameObject go, int sortorder)
    {
        if (null == go)
        {
            Log.Error("SetAllCanvasSortOrder go is null");
            return;
        }

        Canvas[] cans = go.GetComponentsInChildren<Canvas>();
        foreach(Canvas a in cans)
        {
            a.sortingOrder = sortorder;
        }
        
    }
    /// <summary>
    /// 激活子节点中的Image脏标记
    /// </summary>
    public static void SetChildrenImagesDirty(GameObject go)
    {
        if (null == go)
        {
            Log.Error("EnableCanvas go is null");
            return;
        }

        Image[] Images = go.GetComponentsInChildren<Image>();
        foreach(Image image in Images)
        {
            image.SetAllDirty();
        }
    }

    /// <summary>
    ///  沿X轴移动
    /// </summary>
    public static void DoTweenAnimMoveX(GameObject obj, float time, float x, string message, string key)
    {
        if (null != obj)
        {
            RectTransform rect = obj.GetComponent<RectTransform>();
            if (null != rect)
            {
                Tweener tweener = rect.DOAnchorPosX(x, time).SetUpdate(true).SetEase(Ease.Linear);
                if ("none" != message)
                {
                    tweener.OnComplete(()=>
                    {
                        LuaFunSet.FireEvent(message, key);
                    });
                }
                
            }
        }
    }
    /// <summary>
    ///  沿Y轴移动
    /// </summary>
    public static Tweener DoTweenAnimMoveY(GameObject obj, float time, float y, string message, string key)
    {
        Tweener tweener = null;
        if (null != obj)
        {
            RectTransform rect = obj.GetComponent<RectTransform>();
            if (null != rect)
            {
                tweener = rect.DOAnchorPosY(y, time).SetUpdate(true).SetEase(Ease.Linear);
                if ("none" != message)
                {
                    tweener.OnComplete(()=>
                    {
                        LuaFunSet.FireEvent(message, key);
                    });
                }
            }
        }

        return tweener;
    }
    /// <summary>
    /// 沿贝塞尔曲线移动
    /// </summary>
    public static void DoTweenAnimBeizerLine(GameObject obj, float time, float endPointX, float endPointY, float deviationintX, float deviationintY, int num, string message, int key)
    {
        if (null != obj)
        {
            RectTransform rect = obj.GetComponent<RectTransform>();
            if (null != rect)
            {
                Vector3 startPoint = new Vector3(obj.transform.localPosition.x, obj.transform.localPosition.y, obj.transform.localPosition.z);
                Vector3 endPoint = new Vector3(endPointX, endPointY, obj.transform.localPosition.z); 
                Vector3 deviation = new Vector3(startPoint.x + deviationintX, startPoint.y + deviationintY, obj.transform.localPosition.z);
                Vector3[] beizerList = BezierUtils.GetBeizerList(startPoint, deviation, endPoint, num);
                var tweener = rect.transform.DOLocalPath(beizerList, time, PathType.CatmullRom, PathMode.TopDown2D, 10, null);
                if ("none" != message)
                {
                    tweener.OnComplete(()=>
                    {
                        LuaFunSet.FireEvent(message, key);
                    });
                }
            }
        }
    }

    public static void SetCanvasEventCamera(GameObject obj)
    {
        if (obj)
        {
            Canvas c = obj.GetComponent<Canvas>();
            if (c && c.renderMode == RenderMode.WorldSpace)
            {
                c.worldCamera = GameManager.Ins.HeadTagCamera.GetComponent<Camera>();
            }
        }
    }

    /// <summary>
    /// 重做对象布局
    /// </summary>
    public static void RebuildLayout(GameObject obj)
    {
        if (obj)
        {
            RectTransform rect = obj.GetComponent<RectTransform>();
            if (rect)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(rect);
            }
        }
    }

    public static Vector2 GetScreenPos(GameObject target)
    {
        if (null != target)
        {
            Camera cam = GameManager.Ins.UICamera.GetComponent<Camera>();
            if(null == cam)
            {
                return Vector2.zero;
            }
            return RectTransformUtility.WorldToScreenPoint(cam, target.transform.position);
        }
        return Vector2.zero;
    }

    public static Vector2 GetUiPosionFromCardCamera(GameObject target)
    {
        if (null != GameManager.Ins && null != GameManager.Ins.CardCamera)
        {
            Camera cam = GameManager.Ins.CardCamera.GetComponent<Camera>();
            Vector3 sp = cam.WorldToScreenPoint(target.transform.position);
            Vector2 localP = GetUiPosionFromScreenPoint(sp.x, sp.y);
            return localP;
        }
        return Vector2.zero;
    }

    public static Vector2 GetUiPosionFromScreenPoint(float sx, float sy)
    {
        GameObject UI_ROOT = GameObjectHelper.Find("_ROOT/UI_SYSTEM/_UI_ROOT");
        if(null != UI_ROOT)
        {
            Canvas canvas = UI_ROOT.GetComponentInParent<Canvas>();
            if (null != canvas)
            {
                GameObject uiCam = GameManager.Ins.UICamera;
                if(null != uiCam)
                {
                    Camera cam = uiCam.GetComponent<Camera>();
                    Vector2 localP;
                    bool bret = RectTransformUtility.ScreenPointToLocalPointInRectangle(UI_ROOT.transform as RectTransform, new Vector2(sx, sy), canvas.worldCamera, out localP);
                    if (bret)
                    {
                        return localP;
                    }
                }
            }
        }
        return Vector2.zero;
    }

    public static Vector2 GetLocalPointFromScreenPoint(GameObject targetLocalGo, float sx, float sy)
    {
        if(null != targetLocalGo)
        {
            Canvas canvas = targetLocalGo.GetComponentInParent<Canvas>();
            if(null == canvas)
            {
                Log.Error("无法找到canvas {0}", targetLocalGo.name);
                return Vector2.zero;
            }
            Vector2 localP;
            bool bret = RectTransformUtility.ScreenPointToLocalPointInRectangle(targetLocalGo.transform as RectTransform, new Vector2(sx, sy), canvas.worldCamera, out localP);
            if (bret)
            {
                return localP;
            }
        }
        return Vector2.zero;
    }
    ////////////////////////////////////////// 动态脚本 ________________________________________
    #region 动态组件
    //动态添加脚本
    public static Component SafeAddComponent(GameObject obj, string componentTypeName)
    {
        if (null != obj)
        {
            Component com = obj.GetComponent(componentTypeName);
            if (null == com)
            {
                var type = System.Type.GetType(componentTypeName);
                if (null == type)
                    return null;
                return obj.AddComponent(type);
            }
            return com;
        }
        return null;
    }

    public static void SetSiblingIndex(GameObject obj, int index)
    {
        if (obj)
        {
            obj.transform.SetSiblingIndex(index);
        }
    }
    /// <summary>
    /// 初始化动画播放
    /// </summary>
    public static void InitUGUISpriteAnim(GameObject obj, string prefix, string idx)
    {
        if (null == obj)
        {
            Log.Error("InitSpriteAnim obj is nil");
            return;
        }
        UGUISpriteAnimation anim = obj.GetComponent<UGUISpriteAnimation>();
        if (null == anim)
        {
            return;
        }
        anim.SpriteFrames.Clear();
        string[] idArr = idx.Split(',');
        for (int i = 0; i < idArr.Length; ++i)
        {
            string tName = prefix + idArr[i];
            Sprite tSprite = ResourceMgr.Load<Sprite>(tName);
            if (null != tSprite)
            {
                anim.SpriteFrames.Add(tSprite);
            }
            else
            {
                Log.Error("无法找到sprite [{0}]", tName);
            }
        }
    }
    /// <summary>
    /// 播放动画
    /// </summary>
    public static void PlayUGUISpriteAnim(GameObject obj)
    {
        if (null == obj)
        {
            Log.Error("InitSpriteAnim obj is nil");
            return;
        }
        UGUISpriteAnimation anim = obj.GetComponent<UGUISpriteAnimation>();
        if (null == anim)
        {
            return;
        }
        anim.Play();
    }
    /// <summary>
    /// 播放反向动画
    /// </summary>
    public static void PlayReverseUGUISpriteAnim(GameObject obj)
    {
        if (null == obj)
        {
            Log.Error("InitSpriteAnim obj is nil");
            return;
        }
        UGUISpriteAnimation anim = obj.GetComponent<UGUISpriteAnimation>();
        if (null == anim)
        {
            return;
        }
        anim.PlayReverse();
    }
    /// <summary>
    /// 动画重置到首帧。
    /// </summary>
    /// <param name="obj"></param>
    public static void RemindUGUISpriteAnim(GameObject obj)
    {
        if (null == obj)
        {
            Log.Error("InitSpriteAnim obj is nil");
            return;
        }
        UGUISpriteAnimation anim = obj.GetComponent<UGUISpriteAnimation>();
        if (null == anim)
        {
            return;
        }
        anim.Rewind();
    }
    /// <summary>
    /// 停止动画。
    /// </summary>
    /// <param name="obj"></param>
    public static void StopUGUISpriteAnim(GameObject obj)
    {
        if (null == obj)
        {
            Log.Error("InitSpriteAnim obj is nil");
            return;
        }
        UGUISpriteAnimation anim = obj.GetComponent<UGUISpriteAnimation>();
        if (null == anim)
        {
            return;
        }
        anim.Stop();
    }

    /// <summary>
    /// 继续暂停动画。
    /// </summary>
    /// <param name="obj"></param>
    public static void ResumeUGUISpriteAnim(GameObject obj)
    {
        if (null == obj)
        {
            Log.Error("InitSpriteAnim obj is nil");
            return;
        }
        UGUISpriteAnimation anim = obj.GetComponent<UGUISpriteAnimation>();
        if (null == anim)
        {
            return;
        }
        anim.Resume();
    }
    /// <summary>
    /// 暂停动画。
    /// </summary>
    /// <param name="obj"></param>
    public static void PauseUGUISpriteAnim(GameObject obj)
    {
        if (null == obj)
        {
            Log.Error("InitSpriteAnim obj is nil");
            return;
        }
        UGUISpriteAnimation anim = obj.GetComponent<UGUISpriteAnimation>();
        if (null == anim)
        {
            return;
        }
        anim.Pause();
    }

    public static void EnableCanvasGraphicRaycaster(GameObject obj, bool enabled)
    {
        if (null == obj)
        {
            Log.Error("EnableCanvasGraphicRaycaster obj is nil");
            return;
        }

        GraphicRaycaster gr = obj.GetComponent<GraphicRaycaster>();
        if (null != gr)
        {
            gr.enabled = enabled;
        }
    }

    public static float DistanceFromUIGameObject(GameObject a, GameObject b)
    {
        float distance = 0.0f;

        // global position
        Vector3 a_screen_pos = GetScreenPos(a);
        Vector2 a_b_local_pos = GetLocalPointFromScreenPoint(b, a_screen_pos.x, a_screen_pos.y);

        distance = a_b_local_pos.magnitude;
        
        return distance;
    }

    public static void SetUGUIRectPosFromScreenPos(GameObject obj, float sx, float sy)
    {
        if(null == obj.transform.parent)
        {
            Log.Error("SetUGUIRectPosFromScreenPos obj has no parent");
            return;
        }
        Vector2 pos = GetLocalPointFromScreenPoint(obj.transform.parent.gameObject, sx, sy);
        RectTransform rect = obj.transform as RectTransform;
        SetUGUIRecetPos(obj, pos.x, pos.y, rect.anchoredPosition3D.z);
    }

    public static void AddUIButtonClickAnim(GameObject obj, GameObject target, float clickScale, float upScale)
    {
        if(obj && target)
        {
            UGUIButtonAnim anim = obj.AddComponent<UGUIButtonAnim>();
            if(anim)
            {
                anim.SetUIButtonAnimTarget(target, clickScale, upScale);
            }
        }
    }

    public static void SetUGUIImageNativeSize(GameObject obj)
    {
        if(obj)
        {
            Image img = obj.GetComponent<Image>();
            if(img)
            {
                img.SetNativeSize();
            }
        }
    }

    public static void LocationScrollviewItem(GameObject scrollView, GameObject viewPoint, GameObject contentObj, GameObject target, float time, string eventName)
    {
        if (scrollView && target && viewPoint && contentObj)
        {
            RectTransform contentRect = contentObj.GetComponent<RectTransform>();
            RectTransform viewPointRect = viewPoint.GetComponent<RectTransform>();
            ScrollRect scrollRect = scrollView.GetComponent<ScrollRect>();
            if (scrollRect && contentRect && viewPointRect)
            {
                Vector3 targetWsp = GetWorldPointInWidget(scrollView, GetWidgetWorldPoint(target));
                Vector3 viewWsp = GetWorldPointInWidget(scrollView, GetWidgetWorldPoint(viewPoint));
                Vector3 disWP = viewWsp - targetWsp;
                disWP.z = 0;
                Vector2 nNP = new Vector2(disWP.x / (contentRect.rect.width - viewPointRect.rect.width), disWP.y / (contentRect.rect.height - viewPointRect.rect.height));
                nNP = scrollRect.normalizedPosition - nNP;
                nNP.x = Mathf.Clamp01(nNP.x);
                nNP.y = Mathf.Clamp01(nNP.y);
                Tweener tweener = DOTween.To(()=>scrollRect.normalizedPosition, x=>scrollRect.normalizedPosition = x, nNP, time);
                if (eventName != "none")
                {
                    tweener.OnComplete(()=>
                    {
                        LuaFunSet.FireEvent(eventName, null);
                    });
                }
            }
        }
    }

    public static Vector3 GetScrollrectNormalizedPos(GameObject obj)
    {
        Vector3 ret = new Vector3(0.0f, 0.0f, 0.0f);
        if(obj)
        {
            ScrollRect sr = obj.GetComponent<ScrollRect>();
            if(sr)
            {
                ret = sr.normalizedPosition;
            }
        }
        return ret;
    }

    public static void SetScrollrectNormalizedPos(GameObject obj, float x, float y)
    {
        Vector3 normalParam = new Vector3(x, y, 0);
        if(obj)
        {
            ScrollRect sr = obj.GetComponent<ScrollRect>();
            if(sr)
            {
                sr.normalizedPosition = normalParam;
            }
        }
    }

    public static Vector3 GetWidgetWorldPoint(GameObject obj)
    {
        if(obj)
        {
            RectTransform tranParam = obj.GetComponent<RectTransform>();
            if(tranParam)
            {
                Vector3 dis = new Vector3((0.5f - tranParam.pivot.x) * tranParam.rect.size.x, (0.5f - tranParam.pivot.y) * tranParam.rect.size.y, 0);
                Vector3 localPoint = tranParam.localPosition + dis;
                return tranParam.parent.TransformPoint(localPoint);
            }
        }
        return new Vector3(0.0f, 0.0f, 0.0f);
    }

    public static Vector3 GetWorldPointInWidget(GameObject obj, Vector3 worldPoint)
    {
        if(obj)
        {
            RectTransform tranParam = obj.GetComponent<RectTransform>();
            if(tranParam)
            {
                return tranParam.InverseTransformPoint(worldPoint);
            }
        }
        return new Vector3(0.0f, 0.0f, 0.0f);
    }

    public static bool CheckGameObjectNull(GameObject go)
    {
        if(go == null)
        {
            return true;
        }
        return false;
    }

    public static void SetVorHLayoutSpacing(GameObject go, float val)
    {
        if(go)
        {
            HorizontalOrVerticalLayoutGroup hvlg = go.GetComponent<HorizontalOrVerticalLayoutGroup>();
            if(hvlg)
            {
                hvlg.spacing = val;
            }
        }
    }

    public static void SetGameObjectAlpha(GameObject obj, float alpha)
    {
        if (obj)
        {
            Component[] aComs = obj.GetComponentsInChildren<Component>();
            foreach (Component a in aComs)
            {
                if (a is Graphic)
                {
                    float r = (a as Graphic).color.r;
                    float g = (a as Graphic).color.g;
                    float b = (a as Graphic).color.b;
                    (a as Graphic).color = new Color(r, g, b, alpha);
                }
            }
        }
    }

    public static void TweenImageFillAmount(GameObject obj, float fromNum, float toNum, float time, string eventName, string key)
    {
        if (obj != null)
        {
            UGUIImageSlider imgSlider = obj.GetComponent<UGUIImageSlider>();
            if (null != imgSlider)
            {
                imgSlider.PlayImageFillAmount(fromNum, toNum, time, eventName, key);
            }
        }
    }

    public static void AddCardShowItemList(GameObject obj)
    {
        if(obj)
        {
            CardShowScrollView csv = obj.GetComponentInParent<CardShowScrollView>();
            if(csv)
            {
                csv.AddCardItemList(obj);
            }
        }
    }

    public static void ClearCardShowItemList(GameObject obj)
    {
        if (obj)
        {
            CardShowScrollView csv = obj.GetComponentInParent<CardShowScrollView>();
            if (csv)
            {
                csv.ClearCardItemList();
            }
        }
    }

    public static void SetCardShowItemIndex(GameObject obj, int index)
    {
        if(obj)
        {
            CardShowScrollViewItem csvi = obj.GetComponentInParent<CardShowScrollViewItem>();
            if(csvi)
            {
                csvi.SetCardShowItemIndex(index);
            }
        }
    }

    public static void RefreshCardShowScrollView(GameObject obj)
    {
        if(obj)
        {
            CardShowScrollView csv = obj.GetComponentInParent<CardShowScrollView>();
            if(csv)
            {
                csv.Refresh();
            }
        }
    }

    public static void SetDEVSDKLoginServerList(string list)
    {
        string path = "_ROOT/GLOBAL_MANAGER/_SDK_MANAGER";
        GameObject dslu = GameObjectHelper.Find(path);
        if(null != dslu)
        {
            DevSDK_LoginUI devSDKLonginUI = dslu.GetComponent<DevSDK_LoginUI>();
            if(devSDKLonginUI)
            {
                devSDKLonginUI.serverListStr = list;
            }
        }
    }
    
    public static string IsValidNameString(string name, int minLen, int maxLen, int characterSize)
    {
        if (string.IsNullOrEmpty(name))
        {
            return "string_empty"; //空字符串
        }

        if (name.Length > maxLen)
        {
            return "string_too_long"; //过长
        }
        // 用于名称长度校验
        Int32 showLen = 0;
        for (var i = 0; i < name.Length; i++)
        {
            var c = name[i];
            if (char.IsLower(c) || char.IsDigit(c) || char.IsUpper(c))
            {
                showLen += characterSize; //字母与数字
            }
            else
            {
                int charCode = Convert.ToInt32(c);
                if (charCode >= 0x4e00 && charCode <= 0x9fcb)
                {
                    showLen += characterSize; //汉字
                }
                else
                {
                    return "string_invalid"; //存在不支持的字符
                }
            }
        }
        if (showLen < minLen)
        {
            return "string_too_short";
        }
        if (showLen > maxLen)
        {
            return "string_too_long";
        }
        return "string_valid";
    }

    /// <summary>
    /// 适应场景上的坐标到屏幕坐标内
    /// </summary>
    public static void AdaptationScene(GameObject obj)
    {
        if (obj)
        {
            //使用摄像机
            Camera uiCamera = GameManager.Ins.UICamera.GetComponent<Camera>();
            Camera headTagCamera = GameManager.Ins.HeadTagCamera.GetComponent<Camera>();

            if (uiCamera != null && headTagCamera != null)
            {
                Vector3 point = headTagCamera.WorldToScreenPoint(obj.transform.position);
                float screenHeight = BaseHelper.GetScreenHeight();
                float screenWidth = BaseHelper.GetScreenWidth();

                RectTransform retTran = obj.GetComponent<RectTransform>();
                if(retTran)
                {
                    float width = retTran.sizeDelta.x;
                    float height = retTran.sizeDelta.y;

                    if (headTagCamera.WorldToViewportPoint(obj.transform.position + new Vector3(width / 2, 0, 0)).x > 1 ||
                        headTagCamera.WorldToViewportPoint(obj.transform.position - new Vector3(width / 2, 0, 0)).x < 0)
                    {
                        if (headTagCamera.WorldToViewportPoint(obj.transform.position + new Vector3(width / 2, 0, 0)).x > 1)
                        {
                            Vector3 itemPos = uiCamera.ScreenToWorldPoint(new Vector3(screenWidth, point.y, point.z));
                            obj.transform.position = new Vector3(itemPos.x - width / 2, itemPos.y, itemPos.z);
                        }
                        else
                        {
                            Vector3 itemPos = uiCamera.ScreenToWorldPoint(new Vector3(0, point.y, point.z));
                            obj.transform.position = new Vector3(itemPos.x + width / 2, itemPos.y, itemPos.z);
                        }
                    }
                    
                    if (headTagCamera.WorldToViewportPoint(obj.transform.position + new Vector3(0, height / 2, 0)).y > 1||
                        headTagCamera.WorldToViewportPoint(obj.transform.position - new Vector3(0, height / 2, 0)).y < 0)
                    {
                        if (headTagCamera.WorldToViewportPoint(obj.transform.position + new Vector3(0, height / 2, 0)).y > 1)
                        {
                            Vector3 itemPos = uiCamera.ScreenToWorldPoint(new Vector3(point.x, screenHeight, point.z));
                            obj.transform.position = new Vector3(itemPos.x, itemPos.y - height / 2, itemPos.z);
                        }
                        else
                        {
                            Vector3 itemPos = uiCamera.ScreenToWorldPoint(new Vector3(point.x, 0, point.z));
                            obj.transform.position = new Vector3(itemPos.x, itemPos.y + height / 2, itemPos.z);
                        }
                    }
                }
            }
        }
    }
    #endregion
}
