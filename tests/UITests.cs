/*
 * Tests UGUIHelper, which Lua reaches through luanet.import_type, against a panel prefab that is
 * written as JSON into a Resources folder made for each run. Panel builds the world, loads and
 * instantiates that prefab, and installs a CSharpFireEvent that appends to EventLog, which LuaLog
 * later reads back. Lua runs a chunk with the helper bound as H. Each test drives widgets or
 * pointer events through Lua or ExecuteEvents, steps frames with World.Run or World.RunUntil, and
 * then checks both the values Lua returns and the C# component state. Every test begins with
 * World.Reset, either through Panel or directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>The UI toolbox that Lua calls (UGUIHelper) and the UI components on a panel prefab made for the run.</summary>
public class UITests
{
    // The panel prefab: one child per widget family. Written with ' for ".
    const string PanelJson = @"{'name':'Panel','components':[{'type':'RectTransform'},{'type':'Canvas'},{'type':'GraphicRaycaster'}],'children':[
 {'name':'Label','components':[{'type':'RectTransform'},{'type':'Text'},{'type':'RollLabelNum'}]},
 {'name':'Icon','components':[{'type':'RectTransform'},{'type':'Image'},{'type':'ImageSpritePicker','fields':{'Sprites':['UI/icon_a','UI/icon_b']}}]},
 {'name':'Anim','components':[{'type':'RectTransform'},{'type':'UGUISpriteAnimation'}]},
 {'name':'Fill','components':[{'type':'RectTransform'},{'type':'Image','fields':{'type':'Filled'}},{'type':'UGUIImageSlider'}]},
 {'name':'Photo','components':[{'type':'RectTransform'},{'type':'RawImage'}]},
 {'name':'Slider','components':[{'type':'RectTransform'},{'type':'Slider'}]},
 {'name':'Bar','components':[{'type':'RectTransform'},{'type':'Scrollbar'}]},
 {'name':'Toggle','components':[{'type':'RectTransform'},{'type':'Toggle'}]},
 {'name':'Drop','components':[{'type':'RectTransform'},{'type':'Dropdown','fields':{'captionText':{'ref':'Drop/Caption'}}}],
  'children':[{'name':'Caption','components':[{'type':'RectTransform'},{'type':'Text'}]}]},
 {'name':'Input','components':[{'type':'RectTransform'},{'type':'InputField'}]},
 {'name':'Btn','components':[{'type':'RectTransform'},{'type':'Image'},{'type':'Button'}]},
 {'name':'Row','components':[{'type':'RectTransform','fields':{'sizeDelta':[300,40]}},{'type':'HorizontalLayoutGroup','fields':{'childForceExpandWidth':false}}],
  'children':[{'name':'A','components':[{'type':'RectTransform','fields':{'sizeDelta':[50,20]}}]},{'name':'B','components':[{'type':'RectTransform','fields':{'sizeDelta':[30,20]}}]}]},
 {'name':'Group','components':[{'type':'RectTransform'},{'type':'ToggleGroup'}],'children':[
  {'name':'T1','components':[{'type':'RectTransform'},{'type':'Image'},{'type':'Toggle','fields':{'group':{'ref':'Group'}}}]},
  {'name':'T2','components':[{'type':'RectTransform'},{'type':'Image'},{'type':'Toggle','fields':{'group':{'ref':'Group'}}}]}]},
 {'name':'Scroll','components':[{'type':'RectTransform','fields':{'sizeDelta':[200,200]}},{'type':'ScrollRect','fields':{'content':{'ref':'Scroll/View/Content'},'viewport':{'ref':'Scroll/View'},'horizontal':false}}],'children':[
  {'name':'View','components':[{'type':'RectTransform','fields':{'anchorMin':[0,0],'anchorMax':[1,1],'sizeDelta':[0,0]}}],'children':[
   {'name':'Content','components':[{'type':'RectTransform','fields':{'anchorMin':[0,1],'anchorMax':[1,1],'pivot':[0.5,1],'sizeDelta':[0,1000]}}],'children':[
    {'name':'Item','components':[{'type':'RectTransform','fields':{'anchorMin':[0.5,1],'anchorMax':[0.5,1],'sizeDelta':[200,100],'anchoredPosition':[0,-650]}},{'type':'Image'},{'type':'UGUIDragScrollView'}]}]}]}]},
 {'name':'Fit','components':[{'type':'RectTransform'},{'type':'UGUIScreenFit','fields':{'ScreenFitTopList':[{'ref':'Fit/Top'},{'ref':'Fit/List'}],'ScreenFitBottomList':[{'ref':'Fit/Bottom'}]}}],'children':[
  {'name':'Top','components':[{'type':'RectTransform'}]},{'name':'Bottom','components':[{'type':'RectTransform'}]},
  {'name':'List','components':[{'type':'RectTransform','fields':{'anchorMin':[0,0],'anchorMax':[1,1],'sizeDelta':[0,0]}},{'type':'UGUIScteenFitScrollView','fields':{'offsetTop':20,'offsetDown':10}}]}]},
 {'name':'Wide','components':[{'type':'RectTransform'},{'type':'WildScreenFullUIFitting','fields':{'leftSide':{'ref':'Wide/L'},'rightSide':{'ref':'Wide/R'}}}],'children':[
  {'name':'L','components':[{'type':'RectTransform'}]},{'name':'R','components':[{'type':'RectTransform'}]}]}
]}";

    /// <summary>A fresh world with the panel prefab, three sprite frames and a PNG as bytes in a Resources folder made for the run,
    /// the bundle manager started on an empty patch route (so loads fall back to Resources), and a Lua state that records
    /// the events C# fires, as Boot.lua does. Returns the instantiated panel.</summary>
    static GameObject Panel(bool bootScene = false)
    {
        // Reset clears the world and makes the persistent and cache folders under tmp, and the
        // Assets and StreamingAssets folders used below sit under the same tmp. No test reads the
        // shipped Assets.
        string tmp = World.Reset();
        Application.dataPath = tmp + "/Assets";
        Application.streamingAssetsPath = tmp + "/StreamingAssets";
        string ui = Application.dataPath + "/Resources/UI/";
        Directory.CreateDirectory(ui);
        // The prefab text uses ' so it can sit in a verbatim string. Swapping every ' for " turns
        // it into JSON, so no name or value in the prefab may itself contain a '.
        File.WriteAllText(ui + "Panel.prefab", PanelJson.Replace('\'', '"'));
        // icon_a gets a real size because J19 expects SetUGUIImageNativeSize to give the Icon a
        // size of 64,32.
        File.WriteAllBytes(ui + "icon_a.png", Png(64, 32));
        // Zero-length files are enough where a test only checks the sprite's name or whether it is
        // present, as with icon_b and the frame_ files.
        File.WriteAllBytes(ui + "icon_b.png", new byte[0]);
        for (int i = 1; i <= 3; i++) File.WriteAllBytes(ui + "frame_" + i + ".png", new byte[0]);
        File.WriteAllBytes(ui + "photo.bytes", Png(40, 20));
        // With bootScene the UI root from BootScene is used instead, and J22 needs its cameras and
        // canvas.
        if (!bootScene) new GameObject("_BUNDLE").AddComponent<BundleMgr>().LoadStartupExclusiveBundles(new BundlePatchRoute());
        else BootScene.Build();
        LuaManager.Ins.Init();
        // table.pack keeps the count in n even when an argument is nil, and LuaLog.Events relies
        // on that count to print every argument, nil included.
        LuaManager.Ins.DoString("EventLog = {} function CSharpFireEvent(name, ...) EventLog[#EventLog+1] = table.pack(name, ...) end");
        LuaFunSet.Init();
        // "UI/Panel" resolves to the Panel.prefab written above, inside dataPath's Resources
        // folder.
        GameObject prefab = Resources.Load<GameObject>("UI/Panel");
        // Passing false for worldPositionStays keeps the prefab's local layout under the UI root.
        // This branch returns without stepping a frame.
        if (bootScene) return UnityEngine.Object.Instantiate(prefab, GameObjectHelper.Find("_ROOT/UI_SYSTEM/_UI_ROOT").transform, false);
        GameObject panel = UnityEngine.Object.Instantiate(prefab);
        // One frame is stepped before the caller acts on the panel.
        World.Run(1);
        return panel;
    }

    // The header of a PNG of the given size (the texture stand-in reads only the size).
    static byte[] Png(int w, int h)
    {
        // The first 16 bytes are the standard PNG signature followed by the IHDR chunk header. In
        // IHDR, width takes bytes 16 to 19 and height takes 20 to 23, both big-endian.
        var b = new byte[24];
        new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R' }.CopyTo(b, 0);
        // Only the two low bytes of each size are written. For example, w = 64 gives b[18] = 0 and
        // b[19] = 64, and h = 20 gives b[23] = 20. Sizes therefore fit only up to 65535.
        b[18] = (byte)(w >> 8); b[19] = (byte)w; b[22] = (byte)(h >> 8); b[23] = (byte)h;
        return b;
    }

    /// <summary>Runs a Lua chunk with UGUIHelper as H and the arguments as a, b, c, d; returns what it returns.</summary>
    static object[] Lua(string body, params object[] args)
    {
        // The arguments come into the chunk as its vararg `...`, so any argument beyond the fourth
        // is dropped. "UITests" names the chunk in Lua error messages.
        var f = LuaManager.Ins.GetLuaState().LoadBuffer(Encoding.UTF8.GetBytes(
            "local H = luanet.import_type('UGUIHelper') local a, b, c, d = ... " + body), "UITests");
        // Call returns every value the chunk returns, so the tests read their result as r[0].
        return f.Call(args);
    }

    /// <summary>
    /// The tests expect null once the named child has been destroyed, which is what the Toggle
    /// check in J19 relies on.
    /// </summary>
    static GameObject Child(GameObject root, string name) { return GameObjectHelper.FindChildByName(root, name); }

    /// <summary>
    /// Sets every widget family from Lua and reads each one back. Each put adds the space-separated
    /// tokens that the long expected string is built from.
    /// </summary>
    [Fact]
    public void J19_WidgetStateSetAndReadBackFromLua()
    {
        GameObject panel = Panel();
        var slid = new List<float>();
        // This collects every notification from the Slider, so the test can see that a value set
        // with notify false reaches no listener and that one set with notify true reaches the
        // listener exactly once.
        Child(panel, "Slider").GetComponent<Slider>().onValueChanged.AddListener(slid.Add);
        var r = Lua(@"
local F = function(n) return luanet.import_type('GameObjectHelper').FindChildByName(a, n) end
local out = {}
local function put(...) for _, v in ipairs({...}) do out[#out+1] = tostring(v) end end
local function v2(v) return string.format('%g,%g', v.x, v.y) end
local L, I, Row = F('Label'), F('Icon'), F('Row')
put(H.SetUGUIRecetPos(L, 10, -20, 5), v2(H.GetUGUIRecetPos(L)), string.format('%g', H.GetUGUIRecetPos(L).z))
put(H.SetUGUIRectSizeData(L, 120, 40), v2(H.GetUGUiRectSizeData(L)))
put(H.SetUGUIRectAnchorMin(L, 0, 0.25), H.SetUGUIRectAnchorMax(L, 1, 0.75), v2(H.GetUGUiRectAnchorMin(L)), v2(H.GetUGUiRectAnchorMax(L)))
put(H.SetUGUIPivot(L, 0, 1), v2(H.GetUGUIPivot(L)), v2(H.GetUGUIRecetPos(L)))
H.SetUGUIRotation(L, 0, 0, 90) H.SetUGUIScale(L, 2, 0.5) H.SetSiblingIndex(L, 3)
H.SetVorHLayoutSpacing(Row, 8) H.RebuildLayout(Row)
put(v2(H.GetUGUIRecetPos(F('B'))))
H.SetUGUIText(L, 'hello') H.SetLabelColor(L, 1, 0.5, 0) H.SetLabelAlpha(L, 0.25) H.SetLabelFontSize(L, 30)
H.SetUGUITextOverflow(L, true, 1) H.SetUGUITextOverflow(L, false, 1) H.SetLabelAlighGeometry(L, true) H.SetLabelRaycast(L, false)
put(H.GetUGUIText(L), H.GetLabelAlpha(L), H.GetLabelFountSize(L))
H.SetUGUIImageFillAmount(I, 0.75) H.SetUGUIImage(I, 'UI/icon_a') H.SetUGUIImageNativeSize(I) H.SetUGUIImageAlpha(I, 0.5)
put(H.GetUGUIImageFillAmout(I), v2(H.GetUGUiRectSizeData(I)))
H.SetUGUIRawImage(F('Photo'), 'UI/icon_a') H.SetUGUIRawImageColor(F('Photo'), 0, 1, 0) H.SetUGUIImageAlpha(F('Photo'), 0.5)
H.SetUGUISliderValue(F('Slider'), 0.5, false) H.SetUGUIProgressBarValue(F('Bar'), 0.25) H.SetUGUIToggleIsOn(F('Toggle'), true)
put(H.GetUGUISliderValue(F('Slider')), H.GetUGUIProgressBarValue(F('Bar')), H.GetUGUIToggleIsOn(F('Toggle')))
H.SetUGUIDropdownOptions(F('Drop'), 'red:green:blue') H.SetUGUIStartIndex(F('Drop'), 2)
put(H.GetUGUICurrentOptiona(F('Drop')), H.GetUGUICurrentIndex(F('Drop')))
H.SetUGUIInputValue(F('Input'), 'name1')
put(H.GetUGUIInputValue(F('Input')), H.GetUGUIInputValueLength(F('Input')))
H.SetUGUIButtonEnable(F('Btn'), false)
put(H.GetUGUIButtonEnable(F('Btn')))
H.SetCanvasSortOrder(a, 7) H.EnableCanvasGraphicRaycaster(a, false)
H.SetPlayerPrefsString('ui.lang', 'fr')
put(H.GetPlayerPrefsString('ui.lang'))
put(H.SafeAddComponent(L, 'UGUIButtonAnim') ~= nil, H.SafeAddComponent(L, 'NoSuchType') == nil)
put(H.SetUGUIPivot(nil, 0, 0), H.GetUGUIText(nil) == '')
H.DestroyUGUIObj(F('Toggle'))
return table.concat(out, ' ')", panel);
        // In order the tokens are: position 10,-20 and z 5; size; anchors; pivot, which leaves the
        // anchored position at 10,-20; then B in Row at 50 + 8 + 30/2 = 73 across and -20/2 = -10
        // down; text, alpha and font size; fill and native size; slider, bar and toggle; dropdown
        // index 2 of red:green:blue; input and its length; button state; the pref; and then the
        // two SafeAddComponent checks and the two nil checks.
        Assert.Equal("true 10,-20 5 true 120,40 true true 0,0.25 1,0.75 true 0,1 10,-20 73,-10 " +
            "hello 0.25 30 0.75 64,32 0.5 0.25 true blue 2 name1 5 false fr true true false true", r[0]);

        GameObject label = Child(panel, "Label"), icon = Child(panel, "Icon"), photo = Child(panel, "Photo");
        var text = label.GetComponent<Text>();
        // The RGB comes from SetLabelColor and the alpha 0.25 comes from the later SetLabelAlpha,
        // so setting the alpha kept the color.
        Assert.Equal(new Color(1f, 0.5f, 0f, 0.25f), text.color);
        Assert.Equal(HorizontalWrapMode.Overflow, text.horizontalOverflow);
        Assert.Equal(VerticalWrapMode.Overflow, text.verticalOverflow);
        Assert.True(text.alignByGeometry);
        Assert.False(text.raycastTarget);
        // The angle is compared to 3 decimals because reading a rotation back as Euler angles can
        // carry float error.
        Assert.Equal(90f, label.transform.localEulerAngles.z, 3);
        Assert.Equal(new Vector3(2f, 0.5f, 1f), label.transform.localScale);
        Assert.Equal(3, label.transform.GetSiblingIndex());
        Assert.Equal("icon_a", icon.GetComponent<Image>().sprite.name);
        Assert.Equal(0.5f, icon.GetComponent<Image>().color.a);
        Assert.Equal("icon_a", photo.GetComponent<RawImage>().texture.name);
        Assert.Equal(new Color(0f, 1f, 0f, 0.5f), photo.GetComponent<RawImage>().color);
        Assert.Equal("blue", Child(panel, "Caption").GetComponent<Text>().text);
        Assert.Equal(7, panel.GetComponent<Canvas>().sortingOrder);
        Assert.False(panel.GetComponent<GraphicRaycaster>().enabled);
        // The earlier SafeAddComponent added exactly one UGUIButtonAnim. The next line shows that
        // a second call hands back that same component and adds no other.
        Assert.Single(label.GetComponents<UGUIButtonAnim>());
        Assert.Same(label.GetComponent<UGUIButtonAnim>(), Lua("return H.SafeAddComponent(a, 'UGUIButtonAnim')", label)[0]);
        // New dropdown options replace the old; a slider set without notify calls no listener.
        GameObject drop = Child(panel, "Drop");
        Lua("H.SetUGUIDropdownOptions(a, 'one:two')", drop);
        Assert.Equal(new[] { "one", "two" }, drop.GetComponent<Dropdown>().options.Select(o => o.text));
        Assert.Equal("one", Lua("return H.GetUGUICurrentOptiona(a)", drop)[0]);
        // At this point only the notify=false set has happened, so the listener has seen nothing.
        Assert.Empty(slid);
        Lua("H.SetUGUISliderValue(a, 0.75, true)", Child(panel, "Slider"));
        Assert.Equal(new[] { 0.75f }, slid);
        Assert.Null(Child(panel, "Toggle"));
        // A disabled button no longer takes clicks.
        int clicks = 0;
        Child(panel, "Btn").GetComponent<Button>().onClick.AddListener(() => clicks++);
        // ExecuteEvents sends the click straight to the object with no raycast, so only the
        // button's own state can stop it from counting.
        ExecuteEvents.Execute(Child(panel, "Btn"), new PointerEventData(null), ExecuteEvents.pointerClickHandler);
        Assert.Equal(0, clicks);
        Assert.Equal(true, Lua("H.SetUGUIButtonEnable(a, true) return H.GetUGUIButtonEnable(a)", Child(panel, "Btn"))[0]);
        ExecuteEvents.Execute(Child(panel, "Btn"), new PointerEventData(null), ExecuteEvents.pointerClickHandler);
        Assert.Equal(1, clicks);
    }

    /// <summary>
    /// Builds a left-mouse event, whose pointerId is -1 in Unity's convention. The press point and
    /// the current point are copied into the matching raycast results, so a handler finds the same
    /// points whichever of the two it reads.
    /// </summary>
    static PointerEventData Ptr(float x, float y, float pressX = 0, float pressY = 0)
    {
        return new PointerEventData(null)
        {
            button = PointerEventData.InputButton.Left, pointerId = -1, position = new Vector2(x, y), pressPosition = new Vector2(pressX, pressY),
            pointerPressRaycast = new RaycastResult { screenPosition = new Vector2(pressX, pressY) },
            pointerCurrentRaycast = new RaycastResult { screenPosition = new Vector2(x, y) }
        };
    }

    /// <summary>
    /// Thin wrapper so the test lines read as object, event and handler.
    /// </summary>
    static void Send<T>(GameObject go, PointerEventData d, ExecuteEvents.EventFunction<T> f) where T : IEventSystemHandler
    {
        ExecuteEvents.Execute(go, d, f);
    }

    /// <summary>
    /// Binds ids 11 to 17 and fires a fixed sequence of pointer, input and toggle events. The
    /// expected list holds each event that reached Lua, in order. An event with no entry in the
    /// list is one that the binding must ignore.
    /// </summary>
    [Fact]
    public void J20_BoundPointerEventsReachLuaAsCallbackIds()
    {
        GameObject panel = Panel();
        GameObject btn = Child(panel, "Btn"), icon = Child(panel, "Icon"), input = Child(panel, "Input"), group = Child(panel, "Group");
        Lua("H.BindClickEvent(a, 11) H.BindPressEvent(a, 12) H.BindDragEvent(a, 13) H.BindPointEvent(a, 14) " +
            "H.BindClickEventIgnoreDrag(b, 15) H.BindInputChangeEvent(c, 16) H.BindToggleGroupEvent(d, 17)", btn, icon, input, group);
        // The pointer moved by √(10² + 10²) ≈ 14 px from the press point, which still counts as a
        // click.
        Send(btn, Ptr(110, 110, 100, 100), ExecuteEvents.pointerClickHandler);
        Send(btn, Ptr(130, 100, 100, 100), ExecuteEvents.pointerClickHandler);   // moved 30 px: not a click
        var right = Ptr(100, 100, 100, 100); right.button = PointerEventData.InputButton.Right;
        // Neither the right-button click nor the click with pointerId 1 below appears in the
        // expected list, so these clicks are filtered out.
        Send(btn, right, ExecuteEvents.pointerClickHandler);
        var second = Ptr(100, 100, 100, 100); second.pointerId = 1;
        Send(btn, second, ExecuteEvents.pointerClickHandler);
        // The down event reports the press position 100,100 with true, and the up event reports
        // the current position 105,90 with false, as the expected entries show.
        Send(btn, Ptr(105, 90, 100, 100), ExecuteEvents.pointerDownHandler);
        Send(btn, Ptr(105, 90, 100, 100), ExecuteEvents.pointerUpHandler);
        var drag = Ptr(0, 0); drag.delta = new Vector2(3, -4);
        Send(btn, drag, ExecuteEvents.beginDragHandler);
        Send(btn, drag, ExecuteEvents.dragHandler);
        Send(btn, drag, ExecuteEvents.endDragHandler);
        Send(btn, Ptr(0, 0), ExecuteEvents.pointerEnterHandler);
        Send(btn, Ptr(0, 0), ExecuteEvents.pointerExitHandler);
        var dragging = Ptr(100, 100, 100, 100); dragging.dragging = true;
        // On Icon, which was bound to ignore drags, the click is dropped while dragging is set.
        // The next click comes 50 px from its press and still fires id 15.
        Send(icon, dragging, ExecuteEvents.pointerClickHandler);
        Send(icon, Ptr(150, 100, 100, 100), ExecuteEvents.pointerClickHandler);  // far, but not dragging: a click here
        input.GetComponent<InputField>().text = "x";
        // The first click selects T2 and fires id 17 with "T2". The second click on the toggle
        // that is already selected fires nothing.
        Send(Child(panel, "T2"), Ptr(0, 0), ExecuteEvents.pointerClickHandler);
        Send(Child(panel, "T2"), Ptr(0, 0), ExecuteEvents.pointerClickHandler);  // the selected toggle takes no click
        Lua("H.SetToggleGroupActive(a, 'T1')", group);
        // The drag events carry 1, 2 and 3 for begin, drag and end, each with the delta 3,-4.
        // Pointer enter and exit carry 1 and 0.
        Assert.Equal(new[] { "LuaCallback0|11", "LuaCallback3|12|true|100|100", "LuaCallback3|12|false|105|90",
            "LuaCallback3|13|1|3|-4", "LuaCallback3|13|2|3|-4", "LuaCallback3|13|3|3|-4", "LuaCallback1|14|1", "LuaCallback1|14|0",
            "LuaCallback0|15", "LuaCallback0|16", "LuaCallback1|17|T2", "LuaCallback1|17|T1" }, LuaLog.Events());
        // After SetToggleGroupActive(T1), the selected toggle stops taking input and the other one
        // takes it again.
        Assert.False(Child(panel, "T1").GetComponent<Toggle>().interactable);
        Assert.True(Child(panel, "T2").GetComponent<Toggle>().interactable);

        // Rebinding replaces the handler: only the new id fires.
        LuaLog.Clear();
        Lua("H.BindClickEvent(a, 21) H.BindPointEvent(a, 24)", btn);
        Send(btn, Ptr(100, 100, 100, 100), ExecuteEvents.pointerClickHandler);
        Send(btn, Ptr(0, 0), ExecuteEvents.pointerEnterHandler);
        Send(btn, Ptr(0, 0), ExecuteEvents.pointerExitHandler);
        Assert.Equal(new[] { "LuaCallback0|21", "LuaCallback1|24|1", "LuaCallback1|24|0" }, LuaLog.Events());
        LuaLog.Clear();
        Lua("H.BindInputChangeEvent(a, 26) H.BindToggleGroupEvent(b, 27)", input, group);
        input.GetComponent<InputField>().text = "y";
        Send(Child(panel, "T2"), Ptr(0, 0), ExecuteEvents.pointerClickHandler);
        Assert.Equal(new[] { "LuaCallback0|26", "LuaCallback1|27|T2" }, LuaLog.Events());
    }

    /// <summary>
    /// Starts tweens of several kinds in one chunk and checks them at three points in time: partway
    /// through, after the 0.5 s tweens, and after the 1 s number tween.
    /// </summary>
    [Fact]
    public void J21_TweensRunToTheirEndAndSendTheNamedLuaEvent()
    {
        GameObject panel = Panel();
        // These two extra frames come before the tweens start, on top of the one frame Panel
        // steps.
        World.Run(2);
        Lua(@"local F = function(n) return luanet.import_type('GameObjectHelper').FindChildByName(a, n) end
H.DoUGUIText(F('Caption'), 'Welcome', 0.5)
H.TweenTextNum(F('Label'), 0, 100, 1, 'Gold:', '!', 'NumDone')
H.TweenImageFillAmount(F('Fill'), 0, 1, 0.5, 'FillDone', 'hp')
H.DoTweenAnimMoveX(F('Icon'), 0.5, 200, 'MovedX', 'kx')
H.DoTweenAnimMoveY(F('Photo'), 0.5, 50, 'none', 'ky')
H.DoTweenAnimBeizerLine(F('Btn'), 0.5, 100, 0, 50, 80, 10, 'Curve', 3)
H.LocationScrollviewItem(F('Scroll'), F('View'), F('Content'), F('Item'), 0.5, 'Located')
H.FadeDurationTween(F('Group'), 0, 0.5)", panel);
        // At the 30 steps a second that J23 counts with, 8 steps is about 0.27 s, short of every
        // tween, so the typed text is only partly written and no event has been sent yet.
        World.Run(8);
        string typed = Child(panel, "Caption").GetComponent<Text>().text;
        Assert.True(typed.Length > 0 && typed.Length < 7 && "Welcome".StartsWith(typed), typed);
        Assert.True(Child(panel, "Btn").transform.localPosition.y > 10f);   // on the curve, not the straight line
        // This also shows that no event was sent early.
        Assert.Empty(LuaLog.Events());
        // After 18 steps in all, about 0.6 s, the 0.5 s tweens are done. MoveY was given 'none',
        // and it, the typing and the fade appear nowhere in the events. The list is sorted because
        // the order in which tweens finish on the same step is not checked.
        World.Run(10);
        Assert.Equal(new[] { "Curve|3", "FillDone|hp", "Located", "MovedX|kx" }, LuaLog.Events().OrderBy(e => e, StringComparer.Ordinal));
        // After 34 steps, about 1.13 s, the 1 s number tween has ended as well.
        World.Run(16);
        Assert.Equal("NumDone", LuaLog.Events().Last());
        Assert.Equal("Welcome", Child(panel, "Caption").GetComponent<Text>().text);
        Assert.Equal("Gold:100!", Child(panel, "Label").GetComponent<Text>().text);
        Assert.Equal(1f, Child(panel, "Fill").GetComponent<Image>().fillAmount);
        Assert.Equal(200f, ((RectTransform)Child(panel, "Icon").transform).anchoredPosition.x, 3);
        Assert.Equal(50f, ((RectTransform)Child(panel, "Photo").transform).anchoredPosition.y, 3);
        Assert.True(Vector3.Distance(new Vector3(100f, 0f, 0f), Child(panel, "Btn").transform.localPosition) < 0.01f);
        Assert.Equal(0f, Child(panel, "T1").GetComponent<Image>().color.a);
        // The item now sits at the middle of the viewport.
        Vector3 item = Child(panel, "Item").transform.position, view = Child(panel, "View").transform.position;
        // Item's center sits 650 below the top of Content, and View is 200 high with its center
        // 100 below its top. Content must therefore rise 550, which fits inside the 1000 - 200 =
        // 800 it can scroll.
        Assert.Equal(view.y, item.y, 2);

        // Two fills asked for at once play one after the other.
        GameObject fill = Child(panel, "Fill");
        // The second tween starts from 0 and ends at 0.5. The assertions check that 'Up' is sent
        // only after 'Down', and that the final fill is the second tween's 0.5.
        Lua("H.TweenImageFillAmount(a, 1, 0, 0.5, 'Down', 'f') H.TweenImageFillAmount(a, 0, 0.5, 0.5, 'Up', 'f')", fill);
        Assert.True(World.RunUntil(() => LuaLog.Events().Contains("Down|f"), 30));
        Assert.DoesNotContain("Up|f", LuaLog.Events());
        Assert.True(World.RunUntil(() => LuaLog.Events().Contains("Up|f"), 30));
        Assert.Equal(0.5f, fill.GetComponent<Image>().fillAmount);

        // A fill asked for before Start still has the next one wait for it.
        var late = new GameObject("Late").AddComponent<Image>();
        // Nothing steps a frame between adding the slider and the first tween call, so the first
        // request arrives before the component has run a frame.
        late.type = Image.Type.Filled;
        late.gameObject.AddComponent<UGUIImageSlider>();
        Lua("H.TweenImageFillAmount(a, 0, 1, 0.5, 'Full', 'g')", late.gameObject);
        World.Run(1);
        Lua("H.TweenImageFillAmount(a, 1, 0.25, 0.2, 'Part', 'g')", late.gameObject);
        Assert.True(World.RunUntil(() => LuaLog.Events().Contains("Full|g"), 30));
        Assert.DoesNotContain("Part|g", LuaLog.Events());
        Assert.True(World.RunUntil(() => LuaLog.Events().Contains("Part|g"), 30));
        Assert.Equal(0.25f, late.fillAmount);
    }

    /// <summary>
    /// Default anchors and pivot are at the center, so x and y measure from the parent's center.
    /// SetParent with false keeps the local values set afterwards.
    /// </summary>
    static GameObject Widget(string name, GameObject parent, float x, float y, float w = 100, float h = 50)
    {
        var rt = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
        rt.SetParent(parent.transform, false);
        rt.sizeDelta = new Vector2(w, h);
        rt.anchoredPosition = new Vector2(x, y);
        return rt.gameObject;
    }

    /// <summary>
    /// Formats with the invariant culture and one decimal, so the comparison does not depend on the
    /// machine's decimal separator.
    /// </summary>
    static string V(Vector3 v) { return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.0},{1:0.0}", v.x, v.y); }

    /// <summary>
    /// The expected numbers assume a 1280x720 screen, because the panel's center projects to
    /// 640,360. Each UI coordinate is then a pixel offset from that center.
    /// </summary>
    [Fact]
    public void J22_PointsConvertThroughTheUIAndCardCamerasAndScreensFit()
    {
        // The boot scene's cameras, set as a pixel-true UI: the UI and head-tag cameras see 1 unit as 1 pixel.
        GameObject panel = Panel(true);
        Camera ui = GameManager.Ins.UICamera.GetComponent<Camera>(), head = GameManager.Ins.HeadTagCamera.GetComponent<Camera>();
        // An orthographic size of 360 spans 720 units, one unit per pixel of screen height. The
        // head-tag camera is made to match the UI camera so both map points the same way.
        ui.orthographicSize = head.orthographicSize = 360;
        head.orthographic = true;
        head.transform.SetPositionAndRotation(ui.transform.position, ui.transform.rotation);
        Canvas canvas = GameObjectHelper.Find("_ROOT/UI_SYSTEM/_UI_ROOT").GetComponent<Canvas>();
        canvas.worldCamera = ui;
        GameObject w = Widget("W", panel, 100, 50), v = Widget("V", panel, -200, 50), p = Widget("P", panel, 0, 0), t = Widget("T", panel, 600, 0);
        ((RectTransform)p.transform).pivot = Vector2.zero;
        // Seen by the perspective card camera at 5/8 across and 3/4 up the screen.
        Camera cardCam = GameManager.Ins.CardCamera.GetComponent<Camera>();
        // half is half the height the card camera sees at distance 10. In the next line, a quarter
        // of the half-width across (half * 16/9 * 0.25) and half of half up give 0.5 + 0.125 = 5/8
        // across and 0.5 + 0.25 = 3/4 up.
        float half = 10 * Mathf.Tan(cardCam.fieldOfView * 0.5f * Mathf.Deg2Rad);
        var card = new GameObject("Card");
        card.transform.position = cardCam.transform.TransformPoint(new Vector3(half * 16 / 9 * 0.25f, half * 0.5f, 10));
        var r = Lua(@"local function v(p) return string.format('%.1f,%.1f', p.x, p.y) end
local out = { v(H.GetScreenPos(a)), v(H.GetUiPosionFromCardCamera(d)), v(H.GetLocalPointFromScreenPoint(a, 790, 435)),
  string.format('%.2f', H.DistanceFromUIGameObject(a, b)), v(H.GetWorldPointInWidget(c, H.GetWidgetWorldPoint(c))) }
H.SetUGUIRectPosFromScreenPos(b, 540, 260)
out[#out+1] = v(H.GetScreenPos(b))
return table.concat(out, ' ')", w, v, p, card);
        // The tokens are: W at 640+100,360+50; the card at 800,540 seen from the center as
        // 160,180; 790,435 local to W's center 740,410 as 50,25; the distance from W to V,
        // 100-(-200) = 300; the pivot round trip on P; and V placed at 540,260.
        Assert.Equal("740.0,410.0 160.0,180.0 50.0,25.0 300.00 50.0,25.0 540.0,260.0", r[0]);

        // A head tag past the right edge is pulled back inside the screen.
        Lua("H.AdaptationScene(a)", t);
        // T is 100 wide and centered at 640+600 = 1240, so its right edge at 1290 is past 1280. It
        // is pulled in to a center of 1230, which puts its right edge at 1280.
        Assert.Equal("1230.0,360.0", V(RectTransformUtility.WorldToScreenPoint(ui, t.transform.position)));

        // A world-space canvas takes the head-tag camera for its events; a screen-space one keeps its camera.
        var tags = new GameObject("Tags", typeof(RectTransform)).AddComponent<Canvas>();
        tags.renderMode = RenderMode.WorldSpace;
        Lua("H.SetCanvasEventCamera(a) H.SetCanvasEventCamera(b)", tags.gameObject, canvas.gameObject);
        Assert.Same(head, tags.worldCamera);
        Assert.Same(ui, canvas.worldCamera);

        // Safe-area fit, applied once: top objects move by the second value, bottom ones by the first, scroll views are inset.
        Lua("H.UGUIFitScreen(a, 30, -60) H.UGUIFitScreen(a, 5, 5) b:GetComponent('WildScreenFullUIFitting'):Homing(10) b:GetComponent('WildScreenFullUIFitting'):Homing(0)",
            Child(panel, "Fit"), Child(panel, "Wide"));
        // The second UGUIFitScreen call with 5,5 leaves Top, Bottom and List where the first call
        // put them. List's offsetMax of -80 is the -60 shift plus its offsetTop of 20.
        Assert.Equal(-60f, Child(panel, "Top").transform.localPosition.y);
        Assert.Equal(30f, Child(panel, "Bottom").transform.localPosition.y);
        Assert.Equal(-80f, ((RectTransform)Child(panel, "List").transform).offsetMax.y);
        Assert.Equal(0f, ((RectTransform)Child(panel, "List").transform).offsetMin.y);
        Assert.Equal(-8f, Child(panel, "L").transform.localPosition.x);
        Assert.Equal(8f, Child(panel, "R").transform.localPosition.x);

        // Camera shock on the boot scene's camera animators: the named state (given as the game's data), or "normal" when it has none by that name.
        Animator actor = GameManager.Ins.ActorCamera.GetComponent<Animator>(), env = GameManager.Ins.EnvCamera.GetComponent<Animator>();
        actor.states = new[] { "shake" };
        env.states = new[] { "quake" };
        Lua("H.PlayActorCameraShock('shake') H.PlayEnvCameraShock('quake')");
        Assert.True(actor.GetCurrentAnimatorStateInfo(0).IsName("shake"));
        Assert.True(env.GetCurrentAnimatorStateInfo(0).IsName("quake"));
        Lua("H.PlayActorCameraShock('boom') H.PlayEnvCameraShock('boom')");
        Assert.True(actor.GetCurrentAnimatorStateInfo(0).IsName("normal"));
        Assert.True(env.GetCurrentAnimatorStateInfo(0).IsName("normal"));
    }

    /// <summary>
    /// Steps a sprite animation through play, pause, resume, reverse, RemindUGUISpriteAnim and
    /// stop. It also checks sprite choice by id, and checks a texture decoded from bytes across
    /// disable and enable.
    /// </summary>
    [Fact]
    public void J23_SpriteFramesSpritePickerAndBytesTexture()
    {
        GameObject panel = Panel();
        GameObject anim = Child(panel, "Anim"), icon = Child(panel, "Icon"), photo = Child(panel, "Photo");
        Image img = anim.GetComponent<Image>();
        // Substring(6) strips the "frame_" prefix, leaving the frame id. "-" stands for no sprite.
        Func<string> shown = () => img.sprite == null ? "-" : img.sprite.name.Substring(6);
        var seen = new List<string>();
        Lua("H.InitUGUISpriteAnim(a, 'UI/frame_', '1,2,3') H.PlayUGUISpriteAnim(a)", anim);
        seen.Add(shown());
        foreach (int n in new[] { 4, 3, 3 }) { World.Run(n); seen.Add(shown()); }   // 10 frames a second, 30 steps a second; it loops
        Lua("H.PauseUGUISpriteAnim(a)", anim);
        World.Run(6); seen.Add(shown());
        Lua("H.ResumeUGUISpriteAnim(a)", anim);
        World.Run(4); seen.Add(shown());
        // The expected sequence shows that reverse play jumps straight to frame 3 and steps back
        // to 2 after 4 steps. RemindUGUISpriteAnim then shows 3, and after stop the image stays on
        // 3 for the 6 steps.
        Lua("H.PlayReverseUGUISpriteAnim(a)", anim);
        seen.Add(shown());
        World.Run(4); seen.Add(shown());
        Lua("H.RemindUGUISpriteAnim(a)", anim);
        seen.Add(shown());
        Lua("H.StopUGUISpriteAnim(a)", anim);
        World.Run(6); seen.Add(shown());
        // Frames last 3 steps: after 4, 7 and 10 steps the image shows 2, 3 and then 1 again. The
        // 6 steps taken while paused leave it on 1, and the 4 steps after resume bring it to 2.
        Assert.Equal("1 2 3 1 1 2 3 2 3 3", string.Join(" ", seen));
        // A frame id with no sprite is left out.
        Lua("H.InitUGUISpriteAnim(a, 'UI/frame_', '3,9,1')", anim);
        // frame_9 has no file, so the frame list keeps only the two ids that load, in the order
        // given.
        Assert.Equal(new[] { "frame_3", "frame_1" }, anim.GetComponent<UGUISpriteAnimation>().SpriteFrames.Select(x => x.name));

        // Sprite by id: in range it switches, out of range it keeps the sprite.
        Lua("H.SetUGUIImageSpriteById(a, 1) H.SetUGUIImageSpriteById(a, 2) H.SetUGUIImageSpriteById(a, -1)", icon);
        // The picker lists icon_a and icon_b. The last call, with -1, leaves the sprite set by an
        // earlier call.
        Assert.Equal("icon_b", icon.GetComponent<Image>().sprite.name);

        // Image bytes: decoded into a texture on enable, the texture destroyed on disable and made again on enable.
        Lua("luanet.import_type('ResourceMgr').SetRawImageBytes(a, 'UI/photo')", photo);
        // photo.bytes carries the header written by Png(40, 20), so the decoded texture is 40 by
        // 20.
        RawImage raw = photo.GetComponent<RawImage>();
        Texture first = raw.texture;
        Assert.Equal(new Vector2(40, 20), new Vector2(first.width, first.height));
        photo.SetActive(false);
        World.Run(1);
        // One frame after the photo is disabled, the image has no texture. first == null uses the
        // engine's equality, which is true for a destroyed object.
        Assert.Null(raw.texture);
        Assert.True(first == null);
        // The texture is made again at once on enable, with no frame stepped, and the new object
        // differs from the old one.
        photo.SetActive(true);
        Assert.Equal(40, raw.texture.width);
        Assert.NotSame(first, raw.texture);
    }

    /// <summary>
    /// A Button that counts each down and up and still calls the base handler, so the press behaves
    /// as it would on a plain Button.
    /// </summary>
    class PressButton : Button
    {
        public int downs, ups;
        public override void OnPointerDown(PointerEventData eventData) { downs++; base.OnPointerDown(eventData); }
        public override void OnPointerUp(PointerEventData eventData) { ups++; base.OnPointerUp(eventData); }
    }

    [Fact]
    public void J24_ButtonAnimScalesAndPassesThePressDragScrollViewMovesItsScrollRect()
    {
        GameObject panel = Panel();
        GameObject btn = Widget("Press", panel, 0, 0), icon = Child(panel, "Icon");
        // Widget gives the press target a RectTransform. Icon is the object the animation scales:
        // to 1.2 on press and to 0.9 on release.
        PressButton button = btn.AddComponent<PressButton>();
        Lua("H.AddUIButtonClickAnim(a, b, 1.2, 0.9)", btn, icon);
        World.Run(1);
        Send(btn, Ptr(640, 360, 640, 360), ExecuteEvents.pointerDownHandler);
        Assert.Equal(1.2f, icon.transform.localScale.x, 4);
        Send(btn, Ptr(640, 360, 640, 360), ExecuteEvents.pointerUpHandler);
        Assert.Equal(0.9f, icon.transform.localScale.y, 4);
        // Each press reaches the button twice: from the event system, and passed on by UGUIButtonAnim.
        Assert.Equal(2, button.downs);
        // One count comes from ExecuteEvents hitting PressButton directly, and the other from
        // UGUIButtonAnim passing the same event on.
        Assert.Equal(2, button.ups);

        // Dragging an item of the list scrolls the list, up to the end of its content.
        RectTransform content = (RectTransform)Child(panel, "Content").transform;
        GameObject item = Child(panel, "Item");
        // UGUIDragScrollView on Item hands the drag to the ScrollRect. Moving from y 300 to 400
        // raises Content by 100.
        Send(item, Ptr(640, 300, 640, 300), ExecuteEvents.beginDragHandler);
        Send(item, Ptr(640, 400, 640, 300), ExecuteEvents.dragHandler);
        Assert.Equal(100f, content.anchoredPosition.y, 3);
        // A further 900 px of drag would take Content to 1000, but it stops at 800, which is its
        // 1000 height less the 200 of the viewport.
        Send(item, Ptr(640, 1300, 640, 300), ExecuteEvents.dragHandler);
        Send(item, Ptr(640, 1300, 640, 300), ExecuteEvents.endDragHandler);
        Assert.Equal(800f, content.anchoredPosition.y, 3);
    }

    /// <summary>
    /// Calls IsValidNameString with a minimum of 2, a maximum of 10 and the given charSize. Eleven
    /// Latin letters are too long. With charSize 2, six of the CJK characters are too long while
    /// three pass. A space makes the string invalid, an accented letter and a digit are accepted,
    /// and null reports empty.
    /// </summary>
    [Theory]
    [InlineData(null, 1, "string_empty")]
    [InlineData("abcdefghijk", 1, "string_too_long")]
    [InlineData("王小明王小明", 2, "string_too_long")]
    [InlineData("a", 1, "string_too_short")]
    [InlineData("ab c", 1, "string_invalid")]
    [InlineData("Zoé9", 1, "string_valid")]
    [InlineData("王小明", 2, "string_valid")]
    public void J25_IsValidNameStringAnswersEachClass(string name, int charSize, string expected)
    {
        World.Reset();
        LuaManager.Ins.Init();
        // Only a fresh world and a Lua state are needed here. No panel or prefab is loaded.
        Assert.Equal(expected, Lua("return H.IsValidNameString(a, 2, 10, b)", name, charSize)[0]);
    }
}
