/*
 * Card presentation actions: each subclass takes a hand card and its show data and plays the
 * card's exit on it. The two timed subclasses store the card and data in fields and then run a
 * coroutine through the card's PlayStartCoroutine. That coroutine disables interaction, plays the
 * dissolve effect, waits in unscaled real time and destroys the card object. The ability variant
 * sends the card's UI position to Lua and destroys the card at once.
 */
using System.Collections ;
using System.Collections.Generic ;
using UnityEngine ;

/// <summary>
/// 这个类不直接 可以继续重载
/// </summary>
public abstract class CardDecoratorAction  {
	/// <summary>
	/// Plaies the card action.
	/// </summary>
	/// <param name="card">Card. 操作目标受体是什么 受影响卡牌必须UI</param>
	/// <param name="data">Data. 卡牌展示数据</param>
	public abstract void PlayCardAction( HandCardAgent card , CardShowData data );
}

/// <summary>
/// 这个不一定归类于卡片装饰器
/// 其实談不上裝飾 他就是負責卡片表現
/// </summary>
public class CardSelfDestoryAction : CardDecoratorAction {
	public CardSelfDestoryAction () { }

	/// <summary>
	/// The coroutine takes no parameters, so PlayCardAction hands it the card and data through
	/// these fields before starting it.
	/// </summary>
	HandCardAgent myCard;
	CardShowData showData;

	public override void PlayCardAction ( HandCardAgent card, CardShowData data ) {
		myCard = card;
		showData = data;
		card.PlayStartCoroutine ( PlayCardAction ());
	}

	private IEnumerator PlayCardAction () {
		if ( null == myCard || showData == null ) {
			yield break;
		}
		myCard.Interactable = false ;
		string cardAni = "UIFX/UIFX_kapai_xiaoshi_01";
		if (null != myCard) {
			myCard.PlaySpecialEffect (cardAni);
		}
		// 播放时间再长点 
		yield return new WaitForSecondsRealtime( 0.5f );
		GameObject.Destroy ( myCard.gameObject );
		myCard = null;
	}
}

public class AbilitySelfDestoryAction : CardDecoratorAction {
	public AbilitySelfDestoryAction() { }

	public override void PlayCardAction ( HandCardAgent card, CardShowData data ) {
		Vector2 CardUiPos = UGUIHelper.GetUiPosionFromCardCamera ( card.gameObject );
		// The card-camera position is read and sent to Lua before the object is destroyed, because
		// it can't be read afterwards.
		LuaFunSet.FireEvent ("CardDestoryMove" , card.LogicId , CardUiPos.x , CardUiPos.y , 1 );
		GameObject.Destroy (card.gameObject);
	}
}

public class AllCostDestoryAction : CardDecoratorAction {
	public AllCostDestoryAction() { }

	HandCardAgent myCard;
	CardShowData showData;

	public override void PlayCardAction ( HandCardAgent card, CardShowData data ) {
		myCard = card;
		showData = data;
		card.PlayStartCoroutine ( PlayCardAction() );
	}
		
	private IEnumerator PlayCardAction () {
		if ( null == myCard || showData == null ) {
			yield break;
		}
		myCard.Interactable = false ;
		// 根据顺序来延迟
		float waittime = showData.sort * 0.1f;
		// Cards are staggered by their sort order: sort 3 waits 0.3 s, so a row of cards leaves
		// one after another.
		yield return new WaitForSecondsRealtime( waittime );
		// The card is lifted first, and the 0.1 s wait below matches the tween's length before the
		// dissolve effect starts.
		myCard.TweenToPositionMoveTo (new Vector3(0, 0.5f, 0), 0.1f);
		myCard.ExpandCollider (false, true);
		yield return new WaitForSecondsRealtime( 0.1f );
		string cardAni = "UIFX/UIFX_kapai_xiaoshi_01";
		if (null != myCard) {
			myCard.PlaySpecialEffect (cardAni);
		}
		yield return new WaitForSecondsRealtime( 0.5f );
		GameObject.Destroy ( myCard.gameObject );
		myCard = null;
	}
}

/// <summary>
/// 这个类本来就是一个借口类
/// </summary>
public class FromMonsterCreateAction : CardDecoratorAction {
	public FromMonsterCreateAction() { }

	public override void PlayCardAction ( HandCardAgent card, CardShowData data ) {
	}
}
