/*
 * Base class for wallet backends. It stores the platform at Init and keeps one callback per
 * request kind. Subclasses call the base method to store the callback, set currActionUUID to tag
 * the pending request, then send it. Their reply handlers read both back. A new request of the
 * same kind replaces the earlier callback, so only one reply per kind can be matched.
 */
using SimpleJSON;
using UnityEngine;

public class PocketImpl : MonoBehaviour {
    #region Base Fields
    protected RuntimePlatform currPlatform;

    /// <summary>
    /// Tag of the most recently sent request. Subclasses use it to route replies that do not say
    /// which request they answer.
    /// </summary>
    protected string currActionUUID = "";

    protected bool isAndroid {
        get {
            return currPlatform == RuntimePlatform.Android;
        }
    }

    protected bool isIOS {
        get {
            return currPlatform == RuntimePlatform.IPhonePlayer;
        }
    }

    /// <summary>
    /// Must run before any request. Until then currPlatform holds its default, so neither isAndroid
    /// nor isIOS is true and no branch sends anything.
    /// </summary>
    public virtual void Init()
    {
        currPlatform = Application.platform;
    }

    /// <summary>
    /// Unix seconds now, rounded to the nearest second, plus 60, as text. For example, 1000 seconds
    /// after the epoch gives "1060".
    /// </summary>
    protected string expiredTimestamp {
        get {
            return (System.Convert.ToInt64((System.DateTime.UtcNow
                        - new System.DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds) + 60).ToString();
        }
    }

    /// <summary>
    /// Each field holds the callback of the latest request of that kind. A reply handler invokes it
    /// only when it is not null.
    /// </summary>
    protected System.Action<PocketAuthData> authCallback;
    protected System.Action<PocketBaseData> buyTicketsCallback;
    protected System.Action<PocketBaseData> getGiftCallback;
    protected System.Action<PocketBaseData> signupCallback;
    protected System.Action<PocketBaseData> joinTourCallback;

    public virtual void AuthLogin(System.Action<PocketAuthData> callback)
    {
        authCallback = callback;
    }

    public virtual void BuyTickets(string amount, string memo, string desc, System.Action<PocketBaseData> callback)
    {
        buyTicketsCallback = callback;
    }

    public virtual void GetGift(System.Action<PocketBaseData> callback)
    {
        getGiftCallback = callback;
    }

    public virtual void SignUp(System.Action<PocketBaseData> callback)
    {
        signupCallback = callback;
    }

    public virtual void JoinTour(string amount, string memo, string desc, System.Action<PocketBaseData> callback)
    {
        joinTourCallback = callback;
    }
    #endregion
}
