/*
 * Drives the card battle through the same entry points Lua uses (CmdBattleCard, HandAgenetHelp and
 * UGUIHelper) and through simulated pointer events. It then checks positions, sorting orders,
 * active states and the events logged back to Lua. Each test boots the game and keeps the test
 * server in a field, so Dispose shuts it down afterwards. Deal, Target and Make build cards,
 * targets and hand items from prefabs and register them under the card group roots. Finger replays
 * a pointer the way the input module would, running frames between steps so animations and
 * managers update. Lift combines these to reach a picked card that can be aimed at targets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HedgehogTeam.EasyTouch;
using LuaInterface;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Issue 7: the card battle: deal, select, drag, target, play, remove, show, hand item, showcase, lines, tutorial, gestures (J26–J40).</summary>
public class CardTests : IDisposable
{
    /// <summary>
    /// Set by Boot; it stays null if a test never boots, hence the null check in Dispose.
    /// </summary>
    TestServer server;

    void Boot()
    {
        World.Reset();
        server = World.Boot();
    }

    public void Dispose() { server?.Dispose(); }

    // CmdBattleCard and UGUIHelper are internal: the tests call them as Lua does.
    static object[] Lua(string type, string name, params object[] args)
    {
        // Builds a one-off Lua function that imports the named type and calls its member with the
        // remaining arguments, so the call crosses the same bridge a script uses. All of Lua's
        // return values come back as an array.
        var f = (LuaFunction)LuaManager.Ins.DoString("return function(t, n, ...) return luanet.import_type(t)[n](...) end")[0];
        // The type and member names go first, followed by the caller's own arguments.
        return f.Call(new object[] { type, name }.Concat(args).ToArray());
    }

    static object[] Cmd(string name, params object[] args) { return Lua("CmdBattleCard", name, args); }

    /// <summary>
    /// Looks up children of the card group root, such as the hand, target, show and current-card
    /// roots.
    /// </summary>
    static GameObject Node(string name) { return GameObjectHelper.Find("_ROOT/CARD_GROUP_ROOT/" + name); }

    static Camera Cam { get { return GameManager.Ins.CardCamera.GetComponent<Camera>(); } }

    /// <summary>
    /// Float comparison within 0.01 by default; the vector overload compares the length of the
    /// difference instead.
    /// </summary>
    static void Near(float want, float got, float tol = 0.01f) { Assert.InRange(got, want - tol, want + tol); }

    static void Near(Vector3 want, Vector3 got) { Assert.True((want - got).magnitude < 0.01f, "want " + want + " got " + got); }

    /// <summary>
    /// A log entry is either a bare event name or the name followed by |-separated arguments. Both
    /// forms match, but names that merely begin with the same text do not.
    /// </summary>
    static List<string> Ev(string name) { return LuaLog.Events().Where(e => e == name || e.StartsWith(name + "|")).ToList(); }

    static T Make<T>(string prefab, string root) where T : Component
    {
        GameObject go = Object.Instantiate(ResourceMgr.Load<GameObject>(prefab));
        // Parents the object under the root at local 0,0,0 with scale 1. A false result fails the
        // test at once.
        Assert.Equal(true, Cmd("AddCardRoot", go, Node(root), 0, 0, 0, 1)[0]);
        return go.GetComponent<T>();
    }

    // A card as Lua makes one: ids, usability and title set, placed under the hand root and drawn.
    static HandCardAgent Deal(int id, bool canUse = true)
    {
        HandCardAgent card = Make<HandCardAgent>("Card/Card", "_HAND_CARDS_ROOT");
        HandAgenetHelp.SetAgentBaseLogicId(card.gameObject, id, id);
        HandAgenetHelp.SetAgentCardCanUse(card.gameObject, canUse);
        card.TitleText = "Card " + id;
        // Drawn with the animation off, so the card is placed immediately and takes input.
        Cmd("DrawCardAction", id, card.gameObject, false, 0, 0, 0);
        return card;
    }

    static CardTargetAgent Target(string id, int mode = 1)
    {
        CardTargetAgent t = Make<CardTargetAgent>("Card/CardTarget", "_CARD_TARGET_ROOT");
        HandAgenetHelp.SetAgentTargetLogicId(t.gameObject, id);
        // Mode 1 by default; a mode 2 target stays hidden until it is selected.
        HandAgenetHelp.SetAgentTargetSelectMode(t.gameObject, mode);
        Cmd("AddOneTarget", id, t.gameObject);
        return t;
    }

    /// <summary>
    /// The preview card under the current-card root, found even while it is inactive.
    /// </summary>
    static HandCardAgent Preview { get { return Node("_CURRENT_CARD_ROOT").GetComponentInChildren<HandCardAgent>(true); } }

    /// <summary>
    /// A target counts as highlighted when its SpecialAniRoot child is active.
    /// </summary>
    static bool Shown(CardTargetAgent t) { return t.transform.Find("SpecialAniRoot").gameObject.activeSelf; }

    /// <summary>One pointer sent as the input module sends it: raycast from the card camera, enter, down, begin drag, drag, up, end drag.</summary>
    sealed class Finger
    {
        /// <summary>
        /// One event data object serves the whole gesture, so the press and drag state carry from
        /// Down through Move to Up.
        /// </summary>
        readonly PointerEventData d = new PointerEventData(EventSystem.current);
        /// <summary>
        /// The object last sent pointer enter; enter is sent again only when the object under the
        /// pointer changes.
        /// </summary>
        GameObject hover;
        /// <summary>
        /// World point of the last cast; By moves relative to it.
        /// </summary>
        public Vector3 At;

        GameObject Cast(Vector3 world)
        {
            // The world point goes through the card camera to screen space. The first hit across
            // all raycasters becomes the current raycast, and with no hit an empty result leaves
            // the object null.
            d.position = Cam.WorldToScreenPoint(At = world);
            var hits = new List<RaycastResult>();
            EventSystem.current.RaycastAll(d, hits);
            d.pointerCurrentRaycast = hits.Count > 0 ? hits[0] : new RaycastResult();
            GameObject over = d.pointerCurrentRaycast.gameObject;
            // Enter is sent to the new object only; the previous one gets no exit.
            if (over != hover) ExecuteEvents.ExecuteHierarchy(hover = over, d, ExecuteEvents.pointerEnterHandler);
            return over;
        }

        public Finger Down(Vector3 world, int frames = 1)
        {
            GameObject over = Cast(world);
            d.eligibleForClick = true;
            d.pressPosition = d.position;
            // The press goes to whichever ancestor handles pointer down, while the drag target is
            // looked up on its own, as the input module does. The requested frames then run with
            // the press held.
            d.pointerPress = ExecuteEvents.ExecuteHierarchy(over, d, ExecuteEvents.pointerDownHandler);
            d.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(over);
            World.Run(frames);
            return this;
        }

        public Finger Move(Vector3 world, int frames = 1)
        {
            Cast(world);
            // Begin drag is sent on the first move after a press. If no handler takes it, dragging
            // stays false and no drag events follow.
            if (d.pointerDrag != null && !d.dragging) d.dragging = ExecuteEvents.Execute(d.pointerDrag, d, ExecuteEvents.beginDragHandler);
            if (d.dragging) ExecuteEvents.Execute(d.pointerDrag, d, ExecuteEvents.dragHandler);
            World.Run(frames);
            return this;
        }

        public Finger By(Vector3 delta, int frames = 1) { return Move(At + delta, frames); }

        public void Up(int frames = 1)
        {
            // Up goes to the pressed object, and end drag only if a drag began. The state is then
            // cleared so the next Down starts fresh.
            ExecuteEvents.Execute(d.pointerPress, d, ExecuteEvents.pointerUpHandler);
            if (d.dragging) ExecuteEvents.Execute(d.pointerDrag, d, ExecuteEvents.endDragHandler);
            d.eligibleForClick = d.dragging = false;
            d.pointerPress = d.pointerDrag = null;
            World.Run(frames);
        }
    }

    [Fact]
    public void J26_CardSystemCreateClearRootsDepthAndShowState()
    {
        Boot();
        GameObject loose = new GameObject("Loose");
        loose.layer = 5;
        new GameObject("Child").transform.SetParent(loose.transform, false);
        // The Lua block creates the card system and places the loose object under the show root at
        // 1,2,3 with scale 0.5. It tries again with no root, which must return false, then raises
        // the card camera depth.
        LuaManager.Ins.DoString(@"
local C = luanet.import_type('CmdBattleCard')
local G = luanet.import_type('GameObjectHelper')
C.CreateCardSystem()
Added = C.AddCardRoot(G.Find('Loose'), G.Find('_ROOT/CARD_GROUP_ROOT/_SHOW_CARDS_ROOT'), 1, 2, 3, 0.5)
NoRoot = C.AddCardRoot(G.Find('Loose'), nil, 0, 0, 0, 1)
C.ChangeCardCameraDepth(true)");
        World.Run(1);
        // The preview: hidden, not draggable nor hit, drawn on top, with its title and description.
        HandCardAgent preview = Preview;
        Assert.True(!preview.gameObject.activeSelf && preview.ShowTitle && preview.ShowDescription);
        Assert.Null(preview.GetComponent<HandCardEventHandler>());
        Assert.Null(preview.GetComponentInChildren<BoxCollider2D>(true));
        Assert.Equal(999, preview.GetComponent<SortingGroup>().sortingOrder);
        Assert.Equal(new object[] { true, false }, LuaManager.Ins.DoString("return Added, NoRoot"));
        Assert.Equal(Node("_SHOW_CARDS_ROOT").transform, loose.transform.parent);
        Near(new Vector3(1, 2, 3), loose.transform.localPosition);
        Near(0.5f, loose.transform.localScale.x);
        // AddCardRoot moves the children onto the card camera's layer too, not only the added
        // object.
        Assert.Equal(GameManager.Ins.CardCamera.layer, loose.transform.GetChild(0).gameObject.layer);
        // The raised depth is 102 and the normal one 2, a difference of 100.
        Assert.Equal(102f, Cam.depth);
        Cmd("ChangeCardCameraDepth", false);
        Assert.Equal(2f, Cam.depth);

        Cmd("SetCardShowState", false);
        Assert.False(Node("_HAND_CARDS_ROOT").activeSelf);
        Cmd("SetCardShowState", true);
        Assert.True(Node("_HAND_CARDS_ROOT").activeSelf);
        HandCardAgent card = Deal(1);
        LuaManager.Ins.DoString("luanet.import_type('CmdBattleCard').ClearCardSystem()");
        World.Run(1);
        // A destroyed object compares equal to null only after the frame ends, hence the frame run
        // first.
        Assert.True(card == null);
        Assert.Equal(0, Node("_CURRENT_CARD_ROOT").transform.childCount);
    }

    [Fact]
    public void J27_HelpersAndSettersChangeWhatCardsTargetsAndItemsShow()
    {
        Boot();
        var errors = new List<string>();
        // Collects error logs. The setters must log nothing on the right agent and exactly one
        // error each on a wrong one.
        Application.LogCallback log = (msg, trace, type) => { if (type == LogType.Error) errors.Add(msg); };
        Application.logMessageReceived += log;
        try
        {
            HandCardAgent card = Make<HandCardAgent>("Card/Card", "_HAND_CARDS_ROOT");
            GameObject go = card.gameObject;
            HandAgenetHelp.SetAgentBaseLogicId(go, 7, 3);
            HandAgenetHelp.SetAgentCardShowCost(go, false);
            HandAgenetHelp.SetAgentBaseInteractable(go, false);
            HandAgenetHelp.SetAgentCardCanUse(go, false);
            card.SetCardImage("Card/Art/card_001");
            card.SetCardTypeImage("Card/Art/type_attack");
            card.SetCostTextImage("Card/Art/cost_1");
            card.TitleText = "Strike";
            card.DescriptionText = "Deal 6";
            card.SetOutFrameColor(1, 0, 0);
            card.SetInFrameColor(0, 0, 1);
            card.PlaySpecialEffect("UIFX/UIFX_kapai_xiaoshi_01");
            SpriteRenderer cost = go.transform.Find("Cost/Num").GetComponent<SpriteRenderer>();
            // An unusable card tints its cost numeral red, and a usable one turns it white again.
            // Interactable false disables the card's event handler.
            Assert.Equal((7, 3, false, false, Color.red), (card.LogicId, card.SortId, go.transform.Find("Cost").gameObject.activeSelf, go.GetComponent<HandCardEventHandler>().enabled, cost.color));
            Assert.Equal(new[] { "card_001", "type_attack", "cost_1" }, new[] { card.CardImage.name, card.CardTypeImage.name, cost.sprite.name });
            Assert.Equal(("Strike", "Deal 6"), (go.transform.Find("Title/Text").GetComponent<TMPro.TextMeshPro>().text, go.transform.Find("Description/Text").GetComponent<TMPro.TextMeshPro>().text));
            Assert.Equal((Color.red, Color.blue), (card.GetOutColor(), card.GetInColor()));
            Assert.Equal("UIFX_kapai_xiaoshi_01", card.SpecialAniRoot.transform.GetChild(0).name);
            HandAgenetHelp.SetAgentCardCanUse(go, true);
            Assert.Equal(Color.white, cost.color);
            // A card with no cost renderer still takes the flag.
            GameObject bare = new GameObject("Bare", typeof(HandCardAgent), typeof(HandCardEventHandler));
            HandAgenetHelp.SetAgentCardCanUse(bare, false);
            Assert.False(bare.GetComponent<HandCardEventHandler>().CheckUse(bare.GetComponent<HandCardAgent>()));

            HandItemAgent item = Make<HandItemAgent>("Card/HandItem", "_HAND_ITEM_ROOT");
            HandAgenetHelp.SetAgentItemSelectType(item.gameObject, 2);
            HandAgenetHelp.SetAgentBaseInteractable(item.gameObject, false);
            Assert.Equal((2, false), (item.SelectType, item.GetComponent<HandItemEventAction>().enabled));

            CardTargetAgent target = Make<CardTargetAgent>("Card/CardTarget", "_CARD_TARGET_ROOT");
            HandAgenetHelp.SetAgentTargetLogicId(target.gameObject, "m1");
            HandAgenetHelp.SetAgentTargetSelectMode(target.gameObject, 2);
            target.SetTargetImage("Card/Art/target_001");
            target.TitleText = "Slime";
            Assert.Equal(("m1", 2, "target_001", "Slime"), (target.LogicId, target.SelectMode, target.TargetImage.name, target.transform.Find("Title/Text").GetComponent<TMPro.TextMeshPro>().text));
            Assert.Empty(errors);
            // An object without the agent: logged, unchanged.
            HandAgenetHelp.SetAgentCardCanUse(target.gameObject, false);
            HandAgenetHelp.SetAgentItemSelectType(go, 5);
            HandAgenetHelp.SetAgentTargetLogicId(go, "x");
            HandAgenetHelp.SetAgentBaseLogicId(target.gameObject, 9, 9);
            Assert.Equal(4, errors.Count);
            Assert.Contains("HandCardAgent", errors[0]);
            Assert.Equal(Color.white, cost.color);
        }
        finally
        {
            Application.logMessageReceived -= log;
        }
    }

    [Fact]
    public void J28_DealCardsLaysOutTheHand()
    {
        Boot();
        HandCardsManager hand = HandCardsManager.ins;
        // The hand spans the card camera's view at the hand's distance, less a unit.
        float dist = Vector3.Distance(hand.transform.position, Cam.transform.position);
        // At distance d, a view with a 30 degree half-angle is 2·d·tan 30° high; times the aspect
        // gives its width, and one unit is taken off.
        Near(2f * dist * Mathf.Tan(30f * Mathf.Deg2Rad) * Cam.aspect - 1f, hand.MaxWidth);
        LuaManager.Ins.DoString(@"
local C = luanet.import_type('CmdBattleCard')
local H = luanet.import_type('HandAgenetHelp')
local R = luanet.import_type('ResourceMgr')
local O = luanet.import_type('UnityEngine.Object')
local root = luanet.import_type('GameObjectHelper').Find('_ROOT/CARD_GROUP_ROOT/_HAND_CARDS_ROOT')
Cards = {}
function Deal(i, x, y, z)
    local go = O.Instantiate(R.Load('Card/Card'))
    H.SetAgentBaseLogicId(go, i, i)
    C.AddCardRoot(go, root, 0, 0, 0, 1)
    C.DrawCardAction(i, go, true, x, y, z)
    Cards[i] = go
end
Deal(1, 0, 0, 0) Deal(2, 0, 0, 0)");
        // Ten frames let the two animated cards settle before the third arrives.
        World.Run(10);
        LuaManager.Ins.DoString("Deal(3, 0, 0, 0)");
        Func<int, Transform> dealt = i => ((GameObject)LuaManager.Ins.DoString("return Cards[" + i + "]")[0]).transform;
        Transform[] cards = { dealt(1), dealt(2), dealt(3) };
        // The new card starts at the deal pose; the others slide over.
        Near(hand.battleCardConfig.PositionByStart, cards[2].localPosition);
        World.Run(10);
        for (int i = 0; i < 3; i++)
        {
            // Three cards sit 2.5 apart around the centre (-2.5, 0 and 2.5) and 0.1 up. Sorting
            // orders run 110, 120, 130 from the left.
            Near(new Vector3(2.5f * (i - 1), 0.1f, 0f), cards[i].localPosition);
            Assert.Equal(110 + 10 * i, cards[i].GetComponent<SortingGroup>().sortingOrder);
            // Cards dealt with the animation do not take input yet; the unanimated deal at the end
            // enables them.
            Assert.False(cards[i].GetComponent<HandCardEventHandler>().enabled);
        }
        // A special card starts at the given world point and takes 0.5 s.
        LuaManager.Ins.DoString("Deal(4, 3, 1, 15)");
        Transform special = dealt(4);
        Near(new Vector3(3f, 1f, 15f), special.position);
        // Half a second at 1/30 s per frame is 15 frames. After 12 frames the card is still short
        // of its slot; after 16 it has arrived.
        World.Run(12);
        Assert.True(special.localPosition.x < 3.74f);
        World.Run(4);
        // Four cards at 2.5 spacing sit at -3.75, -1.25, 1.25 and 3.75.
        Near(new Vector3(3.75f, 0.1f, 0f), special.localPosition);
        Near(-3.75f, cards[0].localPosition.x);
        // Without the animation the cards are placed at once and can be used.
        Cmd("DrawCardAction", 5, Make<HandCardAgent>("Card/Card", "_HAND_CARDS_ROOT").gameObject, false, 0, 0, 0);
        // A fifth card widens the row so the first moves to -5, placed at once.
        Near(new Vector3(-5f, 0.1f, 0f), cards[0].localPosition);
        Assert.True(cards[0].GetComponent<HandCardEventHandler>().enabled);
    }

    [Fact]
    public void J29_PressSlideLiftOrRefuseAndFollowThePointer()
    {
        Boot();
        Cmd("CreateCardSystem");
        HandCardAgent a = Deal(1), b = Deal(2), c = Deal(3, false);
        World.Run(2);
        LuaLog.Clear();
        // Holding the press for 20 frames selects card 1, shows the preview with its title and
        // raises the card from y 0.1 to 0.65.
        var f = new Finger().Down(a.transform.position, 20);
        Assert.Equal((a, true, "Card 1", 1), (HandCardsManager.ins.CurrentSelectedCard, Preview.gameObject.activeSelf, Preview.TitleText, Ev("SelectCardPop").Count));
        Near(0.65f, a.transform.localPosition.y);
        // Sliding the held pointer onto the next card moves the selection.
        f.Move(b.transform.position, 20);
        Assert.Equal((b, "Card 2", 2), (HandCardsManager.ins.CurrentSelectedCard, Preview.TitleText, Ev("SelectCardPop").Count));
        Near(0.1f, a.transform.localPosition.y);
        Near(0.65f, b.transform.localPosition.y);
        // A rise under the threshold does not pick; past it the card is picked and follows the pointer.
        f.By(new Vector3(0f, 0.4f, 0f));
        Assert.False(HandCardsManager.ins.SelectedCardPicked);
        f.By(new Vector3(0f, 0.3f, 0f));
        Assert.True(HandCardsManager.ins.SelectedCardPicked && !Preview.gameObject.activeSelf);
        Assert.Equal(new[] { "CardPicked|2" }, Ev("CardPicked"));
        // Once picked, the card moves by exactly the pointer's displacement.
        Vector3 lifted = b.transform.position;
        f.By(new Vector3(1f, 1.5f, 0f));
        Near(lifted + new Vector3(1f, 1.5f, 0f), b.transform.position);
        // Released away from any target, the card drops: DragDown, then EndDragCard, and it
        // returns to its slot at 0, 0.1.
        f.Up(20);
        Assert.Equal(new[] { "DragDown", "EndDragCard|2" }, Ev("DragDown").Concat(Ev("EndDragCard")));
        Assert.Null(HandCardsManager.ins.CurrentSelectedCard);
        Near(new Vector3(0f, 0.1f, 0f), b.transform.localPosition);

        // A card that cannot be used refuses the lift, once, and drops back on release.
        LuaLog.Clear();
        // Card 3 was dealt unusable. Two rises of 1 pass the threshold, yet the card stays
        // selected and raised, and InterruptPickCard is logged once rather than per move.
        f = new Finger().Down(c.transform.position, 20).By(new Vector3(0f, 1f, 0f)).By(new Vector3(0f, 1f, 0f));
        Assert.False(HandCardsManager.ins.SelectedCardPicked);
        Assert.Equal(new[] { "InterruptPickCard|3" }, Ev("InterruptPickCard"));
        Near(0.65f, c.transform.localPosition.y);
        f.Up();
        Assert.Equal(new[] { "DragDown", "EndDragCard|3" }, Ev("CardPicked").Concat(Ev("DragDown")).Concat(Ev("EndDragCard")));
        // A plain click selects and drops.
        LuaLog.Clear();
        // With no move between press and release, there is no pick, only selection and drop.
        new Finger().Down(a.transform.position).Up();
        Assert.Equal(new[] { "SelectCardPop", "DragDown" }, LuaLog.Events().Where(e => e == "SelectCardPop" || e == "DragDown"));
        // An agent that is not a card gets the base rule, not the card's refusal.
        Assert.True(c.GetComponent<HandCardEventHandler>().CheckUse(Make<HandItemAgent>("Card/HandItem", "_HAND_ITEM_ROOT")));
    }

    // Deals cards, lays out n targets and lifts card 1 past the threshold.
    Finger Lift(int targets, out HandCardAgent card, out CardTargetAgent[] ts)
    {
        Boot();
        Cmd("CreateCardSystem");
        card = Deal(1);
        Deal(2);
        ts = Enumerable.Range(0, targets).Select(i => Target("m" + i)).ToArray();
        World.Run(15);
        // A rise of 1 passes the pick threshold. The log is then cleared so callers see only
        // events from the drag that follows.
        var f = new Finger().Down(card.transform.position, 20).By(new Vector3(0f, 1f, 0f));
        Assert.True(HandCardsManager.ins.SelectedCardPicked);
        LuaLog.Clear();
        return f;
    }

    /// <summary>
    /// Maps a point in the hand's local plane to world space; target and auto-band positions are
    /// given this way.
    /// </summary>
    static Vector3 HandPoint(float x, float y) { return HandCardsManager.ins.transform.TransformPoint(new Vector3(x, y, 0f)); }

    [Fact]
    public void J30_DraggingSelectsTheTargetUnderThePointerOrInTheAutoZone()
    {
        HandCardAgent card;
        CardTargetAgent[] ts;
        Finger f = Lift(2, out card, out ts);
        CardTargetManager targets = CardTargetManager.ins;
        // Over a target (above the auto band): selected through the sorting-group raycaster, once.
        f.By(ts[1].transform.position - card.transform.position, 5);
        f.By(new Vector3(0.2f, 0f, 0f), 5);
        Assert.Equal((ts[1], true, false, true), (targets.CurrentSelectedTarget, Shown(ts[1]), Shown(ts[0]), card.transform.Find("SelectTargetAnima").gameObject.activeSelf));
        Assert.Equal(new[] { "SelectCardTarget|m1" }, Ev("SelectCardTarget"));
        // The selected target is at scale 1 and the others at 0.8.
        Near(1f, ts[1].transform.localScale.x);
        Near(0.8f, ts[0].transform.localScale.x);
        // Away from any target: the selection goes and Lua hears TagLeaveSelect.
        f.By(HandPoint(0f, 10f) - card.transform.position);
        Assert.True(targets.CurrentSelectedTarget == null && Ev("TagLeaveSelect").Count > 0 && !card.transform.Find("SelectTargetAnima").gameObject.activeSelf);
        // In the auto band, two targets split at x = 0.
        LuaLog.Clear();
        // Hand y 6 lies in the auto band, so the card is not over any target: x -2 picks the first
        // target and x 2 the second.
        f.By(HandPoint(-2f, 6f) - card.transform.position);
        Assert.Equal(ts[0], targets.CurrentSelectedTarget);
        f.By(HandPoint(2f, 6f) - card.transform.position);
        Assert.Equal(ts[1], targets.CurrentSelectedTarget);
        Assert.True(Shown(ts[1]) && !Shown(ts[0]));
        Assert.Equal(new[] { "SelectCardTarget|m0", "SelectCardTarget|m1" }, Ev("SelectCardTarget"));
        f.Up();

        // Three targets: bands at x = -1.5 and 1.5; type ALL highlights all and chooses the first.
        f = Lift(3, out card, out ts);
        targets = CardTargetManager.ins;
        // x -3, 0 and 3 fall in the three bands, and -0.5 lies between -1.5 and 1.5, so the middle
        // one is chosen. Only the chosen target is highlighted.
        foreach (var (x, i) in new[] { (-3f, 0), (0f, 1), (3f, 2), (-0.5f, 1) })
        {
            f.By(HandPoint(x, 5f) - card.transform.position);
            Assert.Equal(ts[i], targets.CurrentSelectedTarget);
            Assert.Equal(new[] { i }, Enumerable.Range(0, 3).Where(k => Shown(ts[k])));
        }
        // Type 1 highlights every target and selects the first whatever x is, here checked at x 3.
        Cmd("SetTargetType", 1);
        f.By(HandPoint(3f, 5f) - card.transform.position);
        Assert.Equal(ts[0], targets.CurrentSelectedTarget);
        Assert.True(ts.All(Shown));
    }

    [Fact]
    public void J31_ReleaseOnATargetUsesTheCardElsewhereDropsIt()
    {
        HandCardAgent card;
        CardTargetAgent[] ts;
        Finger f = Lift(2, out card, out ts);
        // Three frames over the first target, then release. UseBattleCard carries the card and
        // target ids, no DragDown follows, and the card stays where it was let go.
        f.By(ts[0].transform.position - card.transform.position, 3);
        Vector3 at = card.transform.position;
        f.Up(20);
        Assert.Equal(new[] { "UseBattleCard|1|m0", "EndDragCard|1" }, Ev("UseBattleCard").Concat(Ev("EndDragCard")).Concat(Ev("DragDown")));
        Assert.Null(HandCardsManager.ins.CurrentSelectedCard);
        Near(at, card.transform.position);

        f = Lift(2, out card, out ts);
        // Released at hand y 10, outside targets and auto band, the card drops back to its slot;
        // with two cards the first is at -1.25.
        f.By(HandPoint(0f, 10f) - card.transform.position).Up(20);
        Assert.Equal(new[] { "DragDown", "EndDragCard|1" }, Ev("UseBattleCard").Concat(Ev("DragDown")).Concat(Ev("EndDragCard")));
        Near(new Vector3(-1.25f, 0.1f, 0f), card.transform.localPosition);
    }

    [Fact]
    public void J32_TargetsAreLaidOutTypedAndRemoved()
    {
        Boot();
        CardTargetAgent[] ts = { Target("m0"), Target("m1"), Target("m2") };
        CardTargetAgent hidden = Target("m3", 2);
        // Each one drops from y = 1 into its place across the width, with its selected effect ready.
        Near(1f, ts[0].transform.localPosition.y);
        World.Run(12);
        for (int i = 0; i < 4; i++)
        {
            CardTargetAgent t = i < 3 ? ts[i] : hidden;
            // Four targets sit 2.75 apart around the centre (-4.125, -1.375, 1.375 and 4.125), the
            // hidden one included, with sorting orders 510 to 540.
            Near(new Vector3(-4.125f + 2.75f * i, 0f, 0f), t.transform.localPosition);
            Assert.Equal(510 + 10 * i, t.GetComponent<SortingGroup>().sortingOrder);
            Assert.Equal("UIFX_mubiao_xuanzhong_01", t.transform.Find("SpecialAniRoot").GetChild(0).name);
        }
        Assert.True(ts.All(t => t.gameObject.activeSelf));
        Assert.False(hidden.gameObject.activeSelf);
        // The hidden target shows while selected and hides again when another one is.
        CardTargetManager.ins.SetSelectedTarget(hidden);
        Assert.True(hidden.gameObject.activeSelf && hidden.transform.Find("Image").GetComponent<SpriteRenderer>().color == Color.white);
        CardTargetManager.ins.SetSelectedTarget(ts[0]);
        Assert.False(hidden.gameObject.activeSelf);
        // Type 2 maps to TARGET_TYPE_SELF, and RemoveAllTarget resets the type to single.
        Cmd("SetTargetType", 2);
        Assert.Equal(TargetEnum.TARGET_TYPE_SELF, CardTargetManager.ins.curTargetType);
        Cmd("RemoveAllTarget");
        World.Run(1);
        Assert.True(ts.All(t => t == null) && hidden == null);
        Assert.Equal(TargetEnum.TARGET_TYPE_SINGLE, CardTargetManager.ins.curTargetType);
        // A target object without the agent is destroyed.
        GameObject bare = new GameObject("Bare");
        Cmd("AddOneTarget", "x", bare);
        World.Run(1);
        Assert.True(bare == null);
    }

    /// <summary>
    /// Loss types 1 to 3 animate, taking 15, 18 or 19 frames. The others send one CardDestoryMove
    /// notice whose last field is the mode: 0 for types 0 and 9, 1 for type 4 and 3 for type 5.
    /// </summary>
    [Theory]
    [InlineData(0, "0", 0)]
    [InlineData(1, null, 15)]
    [InlineData(2, null, 18)]
    [InlineData(3, null, 19)]
    [InlineData(4, "1", 0)]
    [InlineData(5, "3", 0)]
    [InlineData(9, "0", 0)]
    public void J33_GiveUpRemovesACardByItsLossType(int lostType, string mode, int frames)
    {
        Boot();
        Cmd("CreateCardSystem");
        HandCardAgent a = Deal(1), b = Deal(2), c = Deal(3);
        World.Run(1);
        LuaLog.Clear();
        Cmd("GiveUpCardAction", 2, 1, 2, lostType);
        if (mode == null)
        {
            // Animated losses: the card stops taking input, plays the vanish effect and goes later.
            Assert.False(b.Interactable);
            // Two frames before the end of its animation the card must still exist and carry the
            // vanish effect.
            World.Run(frames - 2);
            Assert.True(b != null);
            Assert.Equal("UIFX_kapai_xiaoshi_01", b.SpecialAniRoot.transform.GetChild(0).name);
        }
        // Allows up to 40 frames for the card to be destroyed.
        Assert.True(World.RunUntil(() => b == null, 40));
        List<string> moves = Ev("CardDestoryMove");
        if (mode == null) Assert.Empty(moves);
        else Assert.Matches(@"^CardDestoryMove\|2\|-?[0-9.E-]+\|-?[0-9.E-]+\|" + mode + "$", Assert.Single(moves));
        World.Run(10);
        // The two remaining cards close up to -1.25 and 1.25.
        Near(new Vector3(-1.25f, 0.1f, 0f), a.transform.localPosition);
        Near(new Vector3(1.25f, 0.1f, 0f), c.transform.localPosition);
        if (lostType == 2)
        {
            // Removing all: with notices, one per card (normal loss); the preview is hidden.
            Cmd("RemoveAllCards", true, 0, 0);
            World.Run(1);
            Assert.True(a == null && c == null);
            // Only the first two fields are compared; notices come from the right end first, card
            // 3 and then card 1.
            Assert.Equal(new[] { "CardDestoryMove|3", "CardDestoryMove|1" }, Ev("CardDestoryMove").Select(e => string.Join("|", e.Split('|').Take(2))));
        }
        if (lostType == 3)
        {
            // Removing all by cost: each slot waits a little longer, and all are gone within a second.
            HandCardsManager.ins.RemoveAllCard(false, 0, 0, 3);
            // Thirty frames at 1/30 s is the one-second limit.
            Assert.True(World.RunUntil(() => a == null && c == null, 30));
        }
    }

    [Fact]
    public void J34_ShownCardsPopInTheCentreAndLeaveAfterTwoSeconds()
    {
        Boot();
        HandCardAgent a = Make<HandCardAgent>("Card/Card", "_SHOW_CARDS_ROOT"), b = Make<HandCardAgent>("Card/Card", "_SHOW_CARDS_ROOT");
        a.LogicId = 7;
        b.LogicId = 8;
        LuaLog.Clear();
        // ShowCardAction shows the title and description, disables input and starts the card at
        // half scale.
        Cmd("ShowCardAction", a.gameObject, 7, 3);
        Assert.True(a.ShowTitle && a.ShowDescription && !a.Interactable);
        Near(0.5f, a.transform.localScale.x);
        World.Run(30);
        Cmd("ShowCardAction", b.gameObject, 8, 1);
        World.Run(20);
        // Two shown cards sit at ±1.25 and 0.2 up, at scale 1.2 and unrotated.
        Near(new Vector3(-1.25f, 0.2f, 0f), a.transform.localPosition);
        Near(new Vector3(1.25f, 0.2f, 0f), b.transform.localPosition);
        Near(1.2f, b.transform.localScale.x);
        Near(0f, Quaternion.Angle(Quaternion.identity, a.transform.localRotation), 0.1f);
        // Fifty frames after a was shown, no notice has been sent yet.
        Assert.Empty(LuaLog.Events());
        Vector3 p = a.transform.position;
        // At 62 frames, past two seconds, a is gone and its HandCardActionMoveAction notice
        // carries its id and last world position.
        World.Run(12);
        Assert.True(a == null);
        string[] e = Assert.Single(LuaLog.Events()).Split('|');
        Assert.Equal(new[] { "HandCardActionMoveAction", "7" }, e.Take(2));
        Near(p, new Vector3(float.Parse(e[2]), float.Parse(e[3]), float.Parse(e[4])));
        World.Run(30);
        Assert.True(b == null);
        // b reaches 62 frames too. Shown with 1 as the last argument, its notice is
        // MoveFlayParticle ending in 1, where a, shown with 3, got HandCardActionMoveAction.
        Assert.Matches(@"^MoveFlayParticle\|8\|-?[0-9.E-]+\|-?[0-9.E-]+\|1$", LuaLog.Events()[1]);

        HandCardAgent c = Make<HandCardAgent>("Card/Card", "_SHOW_CARDS_ROOT");
        Cmd("ShowCardAction", c.gameObject, 9, 1);
        // RemoveAllShowCard destroys c within 70 frames and adds no notice, so the log still holds
        // only the two from before.
        Cmd("RemoveAllShowCard");
        World.Run(70);
        Assert.True(c == null);
        Assert.Equal(2, LuaLog.Events().Count);
    }

    [Fact]
    public void J35_TheHandItemAppearsUnderThePointerAndIsUsedOnATargetOrDropped()
    {
        Boot();
        CardTargetAgent[] ts = { Target("m0"), Target("m1") };
        HandItemAgent item = Make<HandItemAgent>("Card/HandItem", "_HAND_ITEM_ROOT");
        HandAgenetHelp.SetAgentBaseLogicId(item.gameObject, 40, 2);
        // SetHandItem keeps the item hidden until it is triggered.
        Cmd("SetHandItem", item.gameObject);
        Assert.False(item.gameObject.activeSelf);
        World.Run(12);
        Vector3 mouse = Input.mousePosition;
        try
        {
            foreach (bool onTarget in new[] { true, false })
            {
                LuaLog.Clear();
                Vector3 at = HandPoint(6f, 1f);
                var f = new Finger().Down(at);
                // The item appears at the pointer, so the mouse is moved to the press point and
                // held before triggering.
                Input.mousePosition = (Vector2)Cam.WorldToScreenPoint(at);
                Input.SetMouseButton(0, true);
                Cmd("TriggerHandItem");
                Assert.True(item.gameObject.activeSelf);
                Near(at, item.transform.position);
                // The held pointer enters the item, which takes over the press and the drag.
                f.By(new Vector3(0f, 0.1f, 0f));
                Assert.Equal((item, 800), (HandItemManager.ins.CurrentSelectedItem, item.GetComponent<SortingGroup>().sortingOrder));
                f.By(new Vector3(0f, 1f, 0f));
                Assert.Equal(new[] { "ItemPicked|40" }, Ev("ItemPicked"));
                f.By((onTarget ? ts[1].transform.position : HandPoint(0f, 10f)) - item.transform.position).Up();
                Input.SetMouseButton(0, false);
                // On a target, the use notice carries the item id, the target id and the item's
                // sort id 2; elsewhere the item is dropped. Either way EndDragItem follows and the
                // item hides.
                Assert.Equal(new[] { onTarget ? "UseBattleItem|40|m1|2" : "DragDown", "EndDragItem|40" }, Ev("UseBattleItem").Concat(Ev("DragDown")).Concat(Ev("EndDragItem")));
                Assert.True(!item.gameObject.activeSelf && HandItemManager.ins.CurrentSelectedItem == null);
            }
        }
        finally
        {
            // Restores the mouse even when an assertion fails, so later tests see no held button.
            Input.SetMouseButton(0, false);
            Input.mousePosition = mouse;
        }
    }

    static RectTransform Ui(string name, Transform parent, Vector2 size, params Type[] components)
    {
        // Makes a UI object with a RectTransform plus the given components, parented without
        // keeping its world position and sized through sizeDelta.
        var go = new GameObject(name, new[] { typeof(RectTransform) }.Concat(components).ToArray());
        go.transform.SetParent(parent, false);
        ((RectTransform)go.transform).sizeDelta = size;
        return (RectTransform)go.transform;
    }

    static ScrollRect Scroller(RectTransform view, RectTransform content)
    {
        // Sets the scroll view to scroll the given content vertically only.
        var scroll = view.GetComponent<ScrollRect>();
        scroll.content = content;
        scroll.horizontal = false;
        return scroll;
    }

    static RectTransform UiRoot { get { return (RectTransform)GameObjectHelper.Find("_ROOT/UI_SYSTEM/_UI_ROOT").transform; } }

    static PointerEventData Pointer(Vector2 screen, Vector2 scroll = default(Vector2))
    {
        // Pointer data pressed at the screen point, with an optional scroll delta.
        return new PointerEventData(EventSystem.current) { position = screen, pressPosition = screen, scrollDelta = scroll };
    }

    [Fact]
    public void J36_TheShowcaseTellsLuaWhichItemsAreVisibleAndWhichToRemove()
    {
        Boot();
        RectTransform view = Ui("Showcase", UiRoot, new Vector2(400, 720), typeof(ScrollRect), typeof(CardShowScrollView));
        RectTransform content = Ui("Content", view, new Vector2(400, 3000));
        var showcase = view.GetComponent<CardShowScrollView>();
        showcase.mScrollRect = Scroller(view, content);
        showcase.mGridContent = content;
        for (int i = 0; i < 10; i++)
        {
            RectTransform item = Ui("Item" + i, content, new Vector2(300, 280), typeof(CardShowScrollViewItem));
            // Items are 300 px apart from y 1350 down; each is registered with Lua and given index
            // 101 + i.
            item.anchoredPosition = new Vector2(0, 1350 - 300 * i);
            Lua("UGUIHelper", "AddCardShowItemList", item.gameObject);
            Lua("UGUIHelper", "SetCardShowItemIndex", item.gameObject, 101 + i);
        }
        World.Run(1);
        LuaLog.Clear();
        // Scrolled down 200 px, the items sit at screen y 1510 - 300 i: more than 400 px off the screen are to be removed, the rest listed.
        ExecuteEvents.Execute(view.gameObject, Pointer(new Vector2(640, 360), new Vector2(0, 200)), ExecuteEvents.scrollHandler);
        // Reads the newest Lua event log entry as its name and its list joined by commas.
        Func<string> shown = () => (string)LuaManager.Ins.DoString("local e = EventLog[#EventLog] return e[1] .. ':' .. table.concat(e[2], ',')")[0];
        Assert.Equal(new[] { 101, 102, 108, 109, 110 }.Select(i => "RemoveCardShowItemControl|" + i), Ev("RemoveCardShowItemControl"));
        Assert.Equal("SetCurCardShowList:103,104,105,106,107", shown());
        // Scrolling 600 px the other way shifts everything by two items, so 105 to 109 are listed.
        ExecuteEvents.Execute(view.gameObject, Pointer(new Vector2(640, 360), new Vector2(0, -600)), ExecuteEvents.scrollHandler);
        Assert.Equal("SetCurCardShowList:105,106,107,108,109", shown());
        // Nothing in range: only removals, no list.
        Lua("UGUIHelper", "ClearCardShowItemList", content.GetChild(0).gameObject);
        Lua("UGUIHelper", "AddCardShowItemList", content.GetChild(0).gameObject);
        // Only item 101 is registered again, and the content is moved 5000 px away so that item is
        // out of range.
        content.anchoredPosition = new Vector2(0, -5000);
        LuaLog.Clear();
        Lua("UGUIHelper", "RefreshCardShowScrollView", view.gameObject);
        Assert.Equal(new[] { "RemoveCardShowItemControl|101" }, LuaLog.Events());
    }

    [Fact]
    public void J37_TargetLinesDrawArcsWhileStartedAndClear()
    {
        Boot();
        var line = new GameObject("Lines").AddComponent<TargetLineRender>();
        line.LineRenderPrefab = "Card/TargetLine";
        World.Run(1);
        line.start = new Vector3(0, 0, 5);
        line.ends.Add(new Vector3(4, 0, 5));
        line.ends.Add(new Vector3(-2, 2, 5));
        line.parabolaHeight = 2;
        World.Run(1);
        // Nothing is drawn until IsStart is set.
        Assert.Empty(line.GetComponentsInChildren<LineRenderer>());
        line.IsStart = true;
        World.Run(1);
        LineRenderer[] lines = line.GetComponentsInChildren<LineRenderer>();
        Assert.Equal(2, lines.Length);
        // Each arc has 50 points and starts exactly at the start point.
        Assert.All(lines, l => Assert.True(l.enabled && l.positionCount == 50 && l.GetPosition(0) == line.start));
        // From the start to each end, lifted half-way by the full height.
        Near(new Vector3(4, 0, 5), lines[0].GetPosition(49));
        Near(new Vector3(-2, 2, 5), lines[1].GetPosition(49));
        // Index 25 is t = 25/49, just past half-way. x is 4·25/49, and the lift is checked as the
        // full height 2 within 0.01.
        Near(new Vector3(4 * 25 / 49f, 2, 5), lines[0].GetPosition(25));
        Near(new Vector3(-2 * 25 / 49f, 2 * 25 / 49f + 2, 5), lines[1].GetPosition(25));
        line.IsStart = false;
        World.Run(1);
        // Stopping disables the lines but keeps them; Clear then removes them and empties the
        // ends.
        Assert.All(lines, l => Assert.False(l.enabled));
        line.Clear();
        World.Run(1);
        Assert.True(line.transform.childCount == 0 && line.ends.Count == 0);
        // A prefab with no line renderer draws nothing, and its copies do not pile up.
        line.LineRenderPrefab = "UIFX/UIFX_kapai_xiaoshi_01";
        line.ends.Add(new Vector3(4, 0, 5));
        line.IsStart = true;
        // Five frames must not leave more than one child.
        Assert.False(World.RunUntil(() => line.transform.childCount > 1, 5));
    }

    [Fact]
    public void J38_TutorialFilterLetsOnlyTheAssignedObjectsThrough()
    {
        Boot();
        GameObject deep = new GameObject("BtnA"), elsewhere = new GameObject("BtnA"), free = new GameObject("BtnB");
        deep.transform.SetParent(new GameObject("Row").transform, false);
        deep.transform.parent.SetParent(new GameObject("Panel").transform, false);
        elsewhere.transform.SetParent(new GameObject("Other").transform, false);
        TutorialManager tm = TutorialManager.Ins;
        // BtnA must sit under Panel, while BtnB has an empty path and passes anywhere. Spaces and
        // trailing commas in the lists are tolerated, and an unlisted BtnC is refused.
        tm.SetEventAssignMode("BtnA, BtnB", "Panel,", ",");
        Assert.Equal(EventModeType.ASSIGN, tm.CurEventMode);
        Assert.True(tm.CheckEventAssignEnable(deep));
        Assert.False(tm.CheckEventAssignEnable(elsewhere));
        // A parentless BtnA fails just like one under Other.
        Assert.False(tm.CheckEventAssignEnable(new GameObject("BtnA")));
        Assert.True(tm.CheckEventAssignEnable(free));
        Assert.False(tm.CheckEventAssignEnable(new GameObject("BtnC")));
        tm.ClearEventMode();
        Assert.Equal(EventModeType.NONE, tm.CurEventMode);
        // With the mode cleared, nothing passes.
        Assert.False(tm.CheckEventAssignEnable(deep) || tm.CheckEventAssignEnable(free));
        LuaLog.Clear();
        // EndCurTutorial reaches Lua as ForceCloseTutorial.
        tm.EndCurTutorial();
        Assert.Equal(new[] { "ForceCloseTutorial" }, LuaLog.Events());
        // A newer manager stays the one in use when the older one goes.
        TutorialManager second = new GameObject("TutorialManager2").AddComponent<TutorialManager>();
        // Destroying the older manager must not clear or replace the newer one.
        Object.Destroy(tm.gameObject);
        Assert.True(World.RunUntil(() => tm == null, 5));
        Assert.Same(second, TutorialManager.Ins);
    }

    [Fact]
    public void J39_SwipesAndPinchesBecomeGestureEvents()
    {
        float dpi = Screen.dpi;
        // The dpi is lowered only during the boot, where the manager reads it, and is restored
        // even if the boot throws.
        Screen.dpi = 10;
        try { Boot(); }
        finally { Screen.dpi = dpi; }
        // Below 72 dpi the Android display metrics are asked; they give none here, so the long side is taken as 4 inches.
        Near(1280f / 4f, GesturesHandleManager.Ins.deviceDpi);
        var got = new List<string>();
        var scope = new Eventer.Scope(GesturesHandleManager.Ins);
        foreach (string name in new[] { "GestureSwipe", "GesturePinchIn", "GesturePinchOut" })
            scope.Listen(name, args => got.Add(name + "|" + string.Join("|", args.Select(a => Math.Round((float)a, 3)))));
        Func<float, float, float, Gesture> g = (dx, dy, dt) => new Gesture { fingerIndex = 0, deltaPosition = new Vector2(dx, dy), deltaTime = dt, deltaPinch = 6 };
        // A swipe before SwipeStart is ignored.
        EasyTouch.RaiseSwipe(g(100, 0, 0.01f));
        Assert.Empty(got);
        EasyTouch.RaiseSwipeStart(g(0, 0, 0));
        Assert.True(GesturesHandleManager.Ins.IsDoingGesture());
        // Fast swipes get the same speed boost either way; a slow one none.
        EasyTouch.RaiseSwipe(g(-200, 40, 0.01f));
        EasyTouch.RaiseSwipe(g(200, 40, 0.01f));
        EasyTouch.RaiseSwipe(g(5, 0, 0.1f));
        string[] left = got[0].Split('|'), right = got[1].Split('|');
        // The fast left and right swipes share the first and third values, and the second differs
        // only in sign. The third is 1.6 for a fast swipe and 1 for the slow one.
        Assert.Equal((left[1], left[3]), (right[1], right[3]));
        Assert.Equal("-" + right[2], left[2]);
        Assert.Equal("1.6", right[3]);
        Assert.Equal("1", got[2].Split('|')[3]);
        // Lua turns swipes off and on (its numbers reach C# as doubles, as under ToLua).
        LuaManager.Ins.DoString("luanet.import_type('Eventer').Fire('SetBuildSwipeEnable', 0)");
        EasyTouch.RaiseSwipe(g(200, 40, 0.01f));
        LuaManager.Ins.DoString("luanet.import_type('Eventer').Fire('SetBuildSwipeEnable', 1)");
        EasyTouch.RaiseSwipe(g(200, 40, 0.01f));
        Assert.Equal(got[1], Assert.Single(got.Skip(3)));
        EasyTouch.RaiseSwipeEnd(g(0, 0, 0));
        got.Clear();
        // After SwipeEnd swipes are ignored. Pinches count only between two-finger start and
        // two-finger up, and a deltaPinch of 6 gives 0.2 in and -0.2 out.
        EasyTouch.RaiseSwipe(g(200, 40, 0.01f));
        EasyTouch.RaisePinchIn(g(0, 0, 0));
        EasyTouch.RaiseTouchStart2Fingers(g(0, 0, 0));
        EasyTouch.RaisePinchIn(g(0, 0, 0));
        EasyTouch.RaisePinchOut(g(0, 0, 0));
        EasyTouch.RaiseTouchUp2Fingers(g(0, 0, 0));
        EasyTouch.RaisePinchOut(g(0, 0, 0));
        Assert.Equal(new[] { "GesturePinchIn|0.2", "GesturePinchOut|-0.2" }, got);
        Assert.False(GesturesHandleManager.Ins.IsDoingGesture());
    }

    class ChildWatch : MonoBehaviour
    {
        /// <summary>
        /// Counts the child-change messages that reach this object.
        /// </summary>
        public int Heard;
        void OnTransformChildrenChanged() { Heard++; }
    }

    [Fact]
    public void J40_OverlayPassesEventsThroughAndChildChangesGoUp()
    {
        Boot();
        RectTransform below = Ui("Below", UiRoot, new Vector2(300, 300), typeof(Image), typeof(Button));
        RectTransform list = Ui("List", UiRoot, new Vector2(300, 300), typeof(Image), typeof(ScrollRect));
        RectTransform content = Ui("Content", list, new Vector2(300, 900));
        Scroller(list, content);
        RectTransform overlay = Ui("Overlay", UiRoot, new Vector2(1280, 720), typeof(Image), typeof(ClickEventPenetration));
        int clicks = 0;
        below.GetComponent<Button>().onClick.AddListener(() => clicks++);
        Vector2 centre = new Vector2(640, 360);
        // A click on the full-screen overlay reaches the button beneath it.
        ExecuteEvents.Execute(overlay.gameObject, Pointer(centre), ExecuteEvents.pointerClickHandler);
        Assert.Equal(1, clicks);
        // A 50 px drag on the overlay scrolls the list beneath by 50; a scroll of 30 then brings
        // it back to 20.
        PointerEventData drag = Pointer(centre);
        drag.pointerPressRaycast = new RaycastResult { module = UiRoot.GetComponent<GraphicRaycaster>() };
        ExecuteEvents.Execute(overlay.gameObject, drag, ExecuteEvents.beginDragHandler);
        drag.position = centre + new Vector2(0, 50);
        ExecuteEvents.Execute(overlay.gameObject, drag, ExecuteEvents.dragHandler);
        ExecuteEvents.Execute(overlay.gameObject, drag, ExecuteEvents.endDragHandler);
        Near(50f, content.anchoredPosition.y, 0.5f);
        ExecuteEvents.Execute(overlay.gameObject, Pointer(centre, new Vector2(0, 30)), ExecuteEvents.scrollHandler);
        Near(20f, content.anchoredPosition.y, 0.5f);

        var watch = new GameObject("Watch").AddComponent<ChildWatch>();
        GameObject root = new GameObject("Root");
        root.transform.SetParent(watch.transform, false);
        GameObject a = new GameObject("A"), b = new GameObject("B");
        a.transform.SetParent(root.transform, false);
        b.transform.SetParent(a.transform, false);
        // The notifier on Root must forward a change made two levels down, under B, to Watch above
        // it exactly once. The counter is zeroed after two frames so set-up changes are not
        // counted.
        root.AddComponent<TransformChildrenChangedNotify>();
        World.Run(2);
        watch.Heard = 0;
        new GameObject("New").transform.SetParent(b.transform, false);
        Assert.Equal(1, watch.Heard);
    }
}
