/*
 * A popup for buying tickets, where every button except BtnExit stands for one purchase choice.
 * OnUIEvent works out the choice from the button's name and its parent's name, shows the pockets
 * mask and calls BuyTickets. If the call fails, ShowPocketError hides the mask and shows an error
 * dialog. If it succeeds, ShowPocketSucceed waits, reloads the tickets info and checks that it
 * changed before reporting success. The popup only closes itself on that confirmed success or on
 * BtnExit.
 */
using System;
using UnityEngine;
using XLAF.Extension;
using XLAF.Public;

public class PopBuyTickets : Storyboard
{
    void ShowPocketError()
    {
        GameConfig.mgrPockets.HideMask();
        var showconfig = new ConfirmConfig(MgrMultiLanguage.GetString("nomal.error"), MgrMultiLanguage.GetString("nomal.unknownerror"));
        showconfig.SetButton2Text(MgrMultiLanguage.GetString("nomal.ok"));
        showconfig.SetCallback((i)=>{});
        MgrPopup.Show(StyleConfig.Format("Confirm"),showconfig,0.1f);
    }

    void ShowPocketSucceed()
    {
        // The delay gives the chain time to reflect the purchase before the tickets info is
        // reloaded.
        ModUtils.DelayCall(5,()=>{
            MgrEOSMainnet.LoadTicketsInfo(GameConfig.account, (res)=>{
                GameConfig.mgrPockets.HideMask();
                // A null result or one equal to the cached info means the purchase is not visible
                // yet, so it is reported as an error and the cache is left unchanged.
                if(res == null || res.IsSame(GameConfig.ticketsInfo)) {
                    ShowPocketError();
                    return;
                }
                GameConfig.ticketsInfo = res;
                var showconfig = new ConfirmConfig(MgrMultiLanguage.GetString("pocket.succeed.title"), MgrMultiLanguage.GetString("pocket.buy.succeed"));
                showconfig.SetButton2Text(MgrMultiLanguage.GetString("nomal.ok"));
                showconfig.SetCallback((i)=>{});
                MgrPopup.Show(StyleConfig.Format("Confirm"),showconfig,0.1f);
                // Only this path closes the popup; on any error it stays open.
                MgrPopup.Hide(sceneName,0.1f);
            });
        });

    }

    public override void OnUIEvent(XLAF_UIEvent e)
    {
        if(e.phase == XLAF_UIEventPhase.PointUpInside)
        {
            if(e.target.name == "BtnExit")
            {
                MgrPopup.Hide(sceneName,0.1f);
            }
            else
            {
                // Takes the fourth character of the parent's name: a parent named "Row2" gives
                // "2". A parent name shorter than four characters makes Substring throw.
                var foh = e.target.transform.parent.name.Substring(3, 1);
                // The button's name must be a plain integer, such as "5" meaning 5; any other name
                // makes Convert.ToInt32 throw.
                var times = Convert.ToInt32(e.target.name);
                GameConfig.mgrPockets.ShowMask();
                GameConfig.mgrPockets.BuyTickets(foh, times, (res)=>{
                    Log.Debug("BtnBuyTickets=>res=>",res.isSucceed,res.rawData);
                    if(res.isSucceed) {
                        ShowPocketSucceed();
                    }else {
                        ShowPocketError();
                    }
                });
                
            }
        }
    }
    public override void CreateScene(System.Object obj)
    {
        BindAllButtonsClickEvent ();
    }

    public override void WillEnterScene(System.Object obj) { }

    public override void EnterScene(System.Object obj) { }

    public override void WillExitScene() { }

    public override void ExitScene() { }

    public override void DestroyScene() { }

    public override void UpdateLanguage()
    {

    }

    public override void AndroidGoBack()
    {

    }

    void Update()
    {
        
    }
}
