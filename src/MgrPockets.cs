/*
 * Puts two wallet components, TokenPocket and MeetOne, behind one set of calls. Init must run
 * first: it finds the "Mask" child, hides it, and adds and initializes both components on this
 * same GameObject. AuthLogin records the chosen wallet in currPocket. Every later request
 * (tickets, sign-up, gift, tournament) goes to that same wallet. The caller's callback is passed
 * straight through, so results come from the component, not from here.
 */
using UnityEngine;
using XLAF.Extension;

public class MgrPockets : MonoBehaviour
{
    public enum PocketType
    {
        MEETONE,
        TOKENPOCKET
    }

    TokenPocket tp;
    MeetOne m1;

    /// <summary>
    /// Set by AuthLogin. Until then it holds the enum's default, MEETONE (value 0), so requests
    /// made before any login go to m1.
    /// </summary>
    PocketType currPocket;

    /// <summary>
    /// Overlay child found by Init. ShowMask and HideMask need Init to have run, or mask is still
    /// null.
    /// </summary>
    GameObject mask;

    public void Init()
    {
        mask = transform.GetChild("Mask").gameObject;
        HideMask();

        tp = gameObject.AddComponent<TokenPocket>();
        tp.Init();

        m1 = gameObject.AddComponent<MeetOne>();
        m1.Init();
    }

    public void ShowMask()
    {
        mask.SetActive(true);
    }

    public void HideMask()
    {
        mask.SetActive(false);
    }

    /// <summary>
    /// The pocket chosen here is stored before the call is forwarded, so every later request
    /// follows it.
    /// </summary>
    public void AuthLogin(PocketType pocket, System.Action<PocketAuthData> callback)
    {
        currPocket = pocket;
        switch (pocket) {
            case PocketType.TOKENPOCKET:
                tp.AuthLogin(callback);
                break;
            case PocketType.MEETONE:
                m1.AuthLogin(callback);
                break;
        }
    }

    /// <summary>
    /// Turns the ticket tier foh and the ticket count into a four-decimal amount string. The tier
    /// sets a per-ticket price in ten-thousandths. An unknown tier returns before anything is sent,
    /// and the callback is never called.
    /// </summary>
    public void BuyTickets(string foh, int ticketCount, System.Action<PocketBaseData> callback)
    {
        var amount = "0.0000";
        var memo = string.Format("kntpk:buyticket:{0}:{1}", foh, ticketCount);
        // Only counts above 1 get the plural "s", so 0 and 1 both read "ticket".
        var desc = string.Format("Buy {0} ticket{1} for duel:{2}", ticketCount, ticketCount > 1 ? "s" : "", foh);
        var amountInt = 0;

        switch (foh) {
            case "1":
                amountInt = 100 * ticketCount;
                break;
            case "2":
                amountInt = 1000 * ticketCount;
                break;
            case "3":
                amountInt = 5000 * ticketCount;
                break;
            case "4":
                amountInt = 10000 * ticketCount;
                break;
            case "5":
                amountInt = 1 * ticketCount;
                break;
            default:
                return;
        }
        
        // amountInt is in ten-thousandths, and padding to five digits keeps a digit before the
        // point. 2 tickets at tier "1" give 200, then "00200", then "0.0200". 1 ticket at tier "4"
        // gives 10000 and "1.0000". 3 tickets at tier "5" give "0.0003".
        amount = amountInt.ToString();
        amount = amount.PadLeft(5,'0');
        amount = amount.Insert(amount.Length - 4, ".");

        // Forwarded to the wallet chosen at login, with the callback untouched.
        switch (currPocket) {
            case PocketType.TOKENPOCKET:
                tp.BuyTickets(amount, memo, desc, callback);
                break;
            case PocketType.MEETONE:
                m1.BuyTickets(amount, memo, desc, callback);
                break;
        }
    }

    public void SignUp(System.Action<PocketBaseData> callback)
    {
        switch (currPocket) {
            case PocketType.TOKENPOCKET:
                tp.SignUp(callback);
                break;
            case PocketType.MEETONE:
                m1.SignUp(callback);
                break;
        }
    }

    public void GetGift(System.Action<PocketBaseData> callback)
    {
        switch (currPocket) {
            case PocketType.TOKENPOCKET:
                tp.GetGift(callback);
                break;
            case PocketType.MEETONE:
                m1.GetGift(callback);
                break;
        }
    }

    /// <summary>
    /// Unlike BuyTickets, amount is passed on as given, so the caller must supply it already
    /// formatted. memo and desc are fixed.
    /// </summary>
    public void JoinTour(string amount, System.Action<PocketBaseData> callback)
    {
        var memo = "kntpk:buyticket:6:1";
        var desc = "Join tounament!";
        switch (currPocket) {
            case PocketType.TOKENPOCKET:
                tp.JoinTour(amount, memo, desc, callback);
                break;
            case PocketType.MEETONE:
                m1.JoinTour(amount, memo, desc, callback);
                break;
        }
    }
    
}
