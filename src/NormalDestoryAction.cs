/*
 * Destroys a played hand card. When the data asks for a notification, it first sends Lua
 * CardDestoryMove with the card's LogicId, its UI position from the card camera and the value 0.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class NormalDestoryAction : CardDecoratorAction {

    public override void PlayCardAction(HandCardAgent card, CardShowData data) {
        if (null!=card && data!=null) {
            if (data.needNtf) {
                Vector2 pos = UGUIHelper.GetUiPosionFromCardCamera(card.gameObject);
                LuaFunSet.FireEvent("CardDestoryMove", card.LogicId, pos.x, pos.y, 0);
            }
            GameObject.Destroy(card.gameObject);
        }
    }
}
