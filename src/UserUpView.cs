/*
 * Handles clicks on this panel's knights: "K", "A" and "M" call MainGame.KnightClick with false
 * and 1, 2 or 3 when that knight type is not dead. Clicks on any other object do nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UserUpView : UserViewBase {
    public override void OnClick(GameObject go, PointerEventData eventData)
    {
        XLAF.Public.Log.Debug("UserUpView onClick", go.name);
        if(go.name.Equals("K")) {
            if(!GetKnightIsDie(KnightsInfo.KnightType.Knight)){
                maingame.KnightClick(false, 1);
            }
        }else if(go.name.Equals("A")){
            if (!GetKnightIsDie(KnightsInfo.KnightType.Archer))
            {
                maingame.KnightClick(false, 2);
            }
        }else if(go.name.Equals("M")){
            if (!GetKnightIsDie(KnightsInfo.KnightType.Mage))
            {
                maingame.KnightClick(false, 3);
            }
        }
    }
}
