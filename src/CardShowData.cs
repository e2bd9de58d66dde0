/*
 * Carries per-card presentation data and chooses the destroy animation for a hand card.
 * HandCardsManager fills a CardShowData (source and destination, former slot, spawn point) and
 * attaches it to the card. DestoryCardShowManager turns a numeric loss type into a
 * CardDecoratorAction and stores it on the card. HandCardAgent.PlayDestoryAction later runs that
 * action with the data. Both managers are lazily created singletons reached through Instance().
 */
using UnityEngine;

public class CardShowData
{
    public int from;
    public int to;
    public int insId;
    public int sort;
    /// <summary>
    /// Set by HandCardsManager when the spawn point is nonzero; the card then starts at oringeVec
    /// with zero rotation, and the flag is cleared after its first 0.5 s arrange tween.
    /// </summary>
    public bool isSpecialHandCard = false;
    /// <summary>
    /// RemoveAllCard copies its caller's value here, while RemoveOneHandCard leaves the default
    /// true.
    /// </summary>
    public bool needNtf = true;
    public Vector3 oringeVec = Vector3.zero;   
}

public class CreateCardShowManager
{
    public static CreateCardShowManager ins = null;


    public static CreateCardShowManager Instance()
    {
        if (ins == null)
        {
            ins = new CreateCardShowManager();
        }
        return ins;
    }

    public void AddCreateAction(HandCardAgent card, int type)
    {
        switch (type)
        {
            case 1:
                break;
            case 2:
                break;
            case 3:
                break;
        }
    }
}

public class DestoryCardShowManager
{  
    public static DestoryCardShowManager ins = null;
    

    public static DestoryCardShowManager Instance()
    {
        if (ins == null)
        {
            ins = new DestoryCardShowManager();
        }
        return ins;
    }

    /// <summary>
    /// Types 0 to 5 each pick one action class, and an unknown type falls back to the normal
    /// action. The card keeps only the last action given to it.
    /// </summary>
    public void AddDestroyAction(HandCardAgent card, int type)
    {
        CardDecoratorAction destoryAction = null;
        switch (type)
        {
            case 0:
                destoryAction = new NormalDestoryAction(); 
                break;
            case 1:
                destoryAction = new CardSelfDestoryAction();
                break;
            case 2:
                destoryAction = new SingleCostDestoryAction();
                break;
            case 3:
                destoryAction = new AllCostDestoryAction();
                break;
            case 4:
                destoryAction = new AbilitySelfDestoryAction();
                break;
            case 5:
                destoryAction = new MoveToDrawDestoryAction();
                break;
            default:
                destoryAction = new NormalDestoryAction();
                break;
        }
        if (destoryAction != null)
        {
            card.AddDestoryAction(destoryAction);
        }

    }
}
