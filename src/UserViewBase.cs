/*
 * Drives one player's panel of three units, found under the children "K", "A" and "M". Init
 * attaches a fresh KnightDesc to each unit, wires its stat labels, HP bar, buff icons, hit popup,
 * talent marker and death marker by child path, and routes clicks to the virtual OnClick. The
 * public methods take a KnightsInfo.KnightType, look up its KnightDesc in the dictionary and push
 * new values into it. SetKnightHADL and SetKnightHADLEndTurn also compare the new HP with the
 * displayed HP to show a heal or damage popup. Init must run first, because looking up a missing
 * key throws.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using XLAF.Extension;
using XLAF.Public;

public class UserViewBase: MonoBehaviour
{
    //-------------------------------------私有部分---------------------------------------------
    protected MainGame maingame;
    /// <summary>
    /// Filled only by _InitKnights and emptied at the start of Init, so it holds one entry per unit
    /// type.
    /// </summary>
    private Dictionary<KnightsInfo.KnightType, KnightDesc> knights = new Dictionary<KnightsInfo.KnightType, KnightDesc>();

    /// <summary>
    /// The three unit roots, found by name in Init; clicks on each of them reach OnClick with the
    /// clicked GameObject.
    /// </summary>
    protected Transform knight;
    protected Transform archer;
    protected Transform mage;
    
    /// <summary>
    /// Added at runtime to each unit root as a view holder. Its UI references have public setters
    /// and private getters, so _InitKnights assigns them and only KnightDesc itself reads them.
    /// Current HP is kept nowhere but in the hp label text.
    /// </summary>
    public class KnightDesc: MonoBehaviour
    {
        //初始化图标
        private Dictionary<int, Sprite> skillMarks = new Dictionary<int, Sprite>();

        /// <summary>
        /// 攻击力
        /// </summary>
        /// <value>The attack.</value>
        public Text attack { private get; set; }
        /// <summary>
        /// 防御力
        /// </summary>
        /// <value>The defense.</value>
        public Text defense { private get; set; }
        /// <summary>
        /// 生命值
        /// </summary>
        /// <value>The hp.</value>
        public Text hp { private get; set; }
        /// <summary>
        /// The hpp.
        /// </summary>
        public Image hpp { private get; set; }
        /// <summary>
        /// 幸运值
        /// </summary>
        /// <value>The luck.</value>
        public Text luck { private get; set; }
        /// <summary>
        /// 动画上的生命值
        /// </summary>
        /// <value>The animation hp.</value>
        public Text animTextHp { private get; set; }
        /// <summary>
        /// 动画上的字(DUN或者是PIA)
        /// </summary>
        /// <value>The animation text.</value>
        public Text animText { private get; set; }
        public GameObject die { private get; set; }
        /// <summary>
        /// 受伤动画
        /// </summary>
        /// <value>The animation.</value>
        public GameObject anim { private get; set; }
        public GameObject talent { private get; set; }

        /// <summary>
        /// The buffnuf parent.
        /// </summary>
        public Transform buffnuffParent  { private get; set; }

        /// <summary>
        /// The buffnuf prefab.
        /// </summary>
        public GameObject buffnuffPrefab  { private get; set; }

        /// <summary>
        /// 骑士人物的最大生命值
        /// </summary>
        private int maxHp = -1;

        /// <summary>
        /// Loads icons from the folder of the current style, so a style change shows only once
        /// _InitKnights recreates this component. Several skill codes share one icon.
        /// </summary>
        public void Init()
        {
            skillMarks.Add(15, Resources.Load<Sprite>("Images/" + (StyleConfig.isOfficial ? "OfficialStyle" : "SpecialStyle") + "/icons/attackbuff"));
            skillMarks.Add(16, Resources.Load<Sprite>("Images/" + (StyleConfig.isOfficial ? "OfficialStyle" : "SpecialStyle") + "/icons/defensebuff"));
            skillMarks.Add(18, Resources.Load<Sprite>("Images/" + (StyleConfig.isOfficial ? "OfficialStyle" : "SpecialStyle") + "/icons/attackbuff"));
            skillMarks.Add(23, Resources.Load<Sprite>("Images/" + (StyleConfig.isOfficial ? "OfficialStyle" : "SpecialStyle") + "/icons/dudge"));
            skillMarks.Add(24, Resources.Load<Sprite>("Images/" + (StyleConfig.isOfficial ? "OfficialStyle" : "SpecialStyle") + "/icons/attackbuff"));
            skillMarks.Add(25, Resources.Load<Sprite>("Images/" + (StyleConfig.isOfficial ? "OfficialStyle" : "SpecialStyle") + "/icons/dotdamage"));
            skillMarks.Add(27, Resources.Load<Sprite>("Images/" + (StyleConfig.isOfficial ? "OfficialStyle" : "SpecialStyle") + "/icons/dotdamage"));
            skillMarks.Add(28, Resources.Load<Sprite>("Images/" + (StyleConfig.isOfficial ? "OfficialStyle" : "SpecialStyle") + "/icons/dotbuff"));
            skillMarks.Add(32, Resources.Load<Sprite>("Images/" + (StyleConfig.isOfficial ? "OfficialStyle" : "SpecialStyle") + "/icons/attackbuff"));
            skillMarks.Add(34, Resources.Load<Sprite>("Images/" + (StyleConfig.isOfficial ? "OfficialStyle" : "SpecialStyle") + "/icons/defensenuff"));
            skillMarks.Add(35, Resources.Load<Sprite>("Images/" + (StyleConfig.isOfficial ? "OfficialStyle" : "SpecialStyle") + "/icons/defensebuff"));
        }

        /// <summary>
        /// Call this before SetHP, as InitKnightHADL does, so the bar ratio uses the right maximum;
        /// until then maxHp stays -1 and SetHP fills the bar completely.
        /// </summary>
        public void SetMaxHp(int maxHp){
            this.maxHp = maxHp;
        }
        
        //生命值

        public void SetHP(int hp){
            // The label text is the only store of current HP; GetHP parses it back.
            this.hp.text = hp.ToString();
            if(maxHp == -1){
                this.hpp.fillAmount = 1.0f;
            }else{
                // The cast keeps the division fractional: hp 50 with maxHp 200 gives 0.25, where
                // integer division would give 0.
                this.hpp.fillAmount = (float)hp / maxHp;
            }
        }

        public int GetHP(){
            // Parses the label text, so it throws a FormatException if the label does not hold an
            // integer.
            return Convert.ToInt32(hp.text);
        }

        //攻击力

        public void SetAttack(int attack){
            this.attack.text = attack.ToString();
        }
       
        //防御力

        public void SetDefense(int defense){
            this.defense.text = defense.ToString();
        }

        //幸运值

        public void SetLuck(int luck){
            this.luck.text = luck.ToString();
        }
        /// <summary>
        /// 设置骑士死亡
        /// </summary>
        /// <param name="isDie">If set to <c>true</c> is die.</param>
        public void SetDie(bool isDie = true) {
            die.SetActive(isDie);
        }
        /// <summary>
        /// 显示骑士天赋
        /// </summary>
        /// <param name="show">If set to <c>true</c> show.</param>
        public void SetTalent(bool show = true) {
            talent.SetActive(show);
        }
        /// <summary>
        /// 骑士受伤
        /// </summary>
        /// <param name="hp">Hp.</param>
        /// <param name="isMiss">If set to <c>true</c> is miss.</param>
        public void SetAttackedHp(int hp, bool isMiss) {
            // hp is a change, not a total. A positive value plays the heal sound and shows green
            // "+n"; a negative value plays the damage sound and shows red "-n", with the minus
            // sign coming from ToString. A drop from 100 to 70 therefore shows "Pia" and "-30".
            if (hp > 0) {
                MgrAudio.PlaySound("s_hp_inc.mp3", 0.5f);
                this.animText.text = "Dun";
                this.animTextHp.text = "+" + hp.ToString();
                this.animTextHp.color = Color.green;
            }else if (hp < 0) {
                MgrAudio.PlaySound("s_hp_dec.mp3", 0.5f);
                this.animText.text = "Pia";
                this.animTextHp.text = hp.ToString();
                this.animTextHp.color = Color.red;
            }else {
                // When HP does not change, the popup shows "Miss" only for a miss; otherwise both
                // texts are blanked, yet ShowAttackedAnim still shows the empty popup.
                if (isMiss) {
                    MgrAudio.PlaySound("s_attack2.mp3", 0.5f);
                    this.animText.text = "";
                    this.animTextHp.text = "Miss";
                    this.animTextHp.color = Color.red;
                } else {
                    this.animText.text = "";
                    this.animTextHp.text = "";
                    this.animTextHp.color = Color.red;
                }
            }
        }
        /// <summary>
        /// 显示骑士被攻击动画
        /// </summary>
        public void ShowAttackedAnim() {
            anim.SetActive(true);
            // The popup hides itself half a second after the latest hit; a second hit within that
            // time cancels the earlier pending hide.
            this.CancelInvoke();
            this.Invoke("HideAttackedAnim", 0.5f);
        }

        /// <summary>
        /// 隐藏骑士被攻击动画
        /// </summary>
        public void HideAttackedAnim() {
            anim.SetActive(false);
        }

        //是否死亡

        public bool GetIsDie(){
            // The death marker's active flag doubles as the dead state, so SetDie and this method
            // always agree.
            return die.activeSelf;
        }

        //增加标记
        private void AddBuffNuffMark(int skillCode){
            // Skill codes without an icon in skillMarks are skipped without any message.
            if (!skillMarks.ContainsKey(skillCode)){
                return;
            }
            // The clone copies the template's active state, so it is switched on explicitly.
            // Naming it by skill code lets ClearBuffNuffMark tell clones apart from the template.
            GameObject go= Instantiate(buffnuffPrefab);
            go.name = skillCode.ToString();
            go.SetActive(true);
            go.transform.SetParent(buffnuffParent);
            // By default SetParent keeps the world transform, so position and scale are reset in
            // local space after reparenting.
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;
            go.GetComponent<Image>().sprite = skillMarks[skillCode];
        }

        //更新标记
        public void UpdateBuffNuffMark(KnightBuffNuff buffnuff){
            // Rebuilds the icon row from scratch; a code that appears twice in the marks gives two
            // icons.
            ClearBuffNuffMark();
            var marks = buffnuff.GetAllBuffMark();
            foreach(int mark in marks){
                AddBuffNuffMark(mark);
            }
        }

        //清除标记
        public void ClearBuffNuffMark(){
            // Keeps only the child whose name matches the template. Destroy is deferred to the end
            // of the frame, so childCount and the indices stay stable during the loop.
            for(int i=0; i<buffnuffParent.childCount; i++){
                GameObject child = buffnuffParent.GetChild(i).gameObject;
                if(!child.name.Equals(buffnuffPrefab.name)){
                    Destroy(child);
                }
            }
        }
    }

    /// <summary>
    /// 初始化骑士
    /// </summary>
    /// <param name="kntParent">Knt parent.</param>
    /// <param name="knight">Knight.</param>
    private void _InitKnights(Transform kntParent, KnightsInfo.KnightType knight) {
        // Replaces any earlier KnightDesc, so a repeated Init starts with freshly loaded icons and
        // maxHp back at -1. The old component lingers until the end of the frame, but the
        // dictionary refers only to the new one.
        if (kntParent.GetComponent<KnightDesc>() != null) {
            Destroy(kntParent.GetComponent<KnightDesc>());
        }

        KnightDesc knightDesc = kntParent.gameObject.AddComponent<KnightDesc>();
        // Init only loads sprites, so it can run before the UI references below are assigned.
        knightDesc.Init();
        knightDesc.hp = kntParent.GetChild<Text>("HP/Text");
        knightDesc.hpp = kntParent.GetChild<Image>("HP/HPp");
        knightDesc.attack = kntParent.GetChild<Text>("AT/Text");
        knightDesc.defense = kntParent.GetChild<Text>("DE/Text");
        knightDesc.luck = kntParent.GetChild<Text>("LU/Text");
        knightDesc.buffnuffParent = kntParent.GetChild("BN");
        knightDesc.buffnuffPrefab = kntParent.GetChild("BN/Tmp").gameObject;
        knightDesc.talent = kntParent.GetChild("TA").gameObject;
        knightDesc.anim = kntParent.GetChild("AN").gameObject;
        knightDesc.animText = kntParent.GetChild<Text>("AN/Text");
        knightDesc.animTextHp = kntParent.GetChild<Text>("AN/hp");
        knightDesc.die = kntParent.GetChild("DIE").gameObject;
        this.knights.Add(knight, knightDesc);
    }
    
    //------------------------------公有部分-----------------------------
    public virtual void Init(MainGame maingame) {
        this.maingame = maingame;
        knight = transform.GetChild("K");
        archer = transform.GetChild("A");
        mage = transform.GetChild("M");
        // Emptied first because _InitKnights uses Add, which throws on a key that is already
        // present, so a second Init would otherwise fail.
        knights.Clear();
        _InitKnights(knight, KnightsInfo.KnightType.Knight);
        _InitKnights(archer, KnightsInfo.KnightType.Archer);
        _InitKnights(mage, KnightsInfo.KnightType.Mage);
        //绑定骑士按钮事件
        XLAFEventTriggerListener.Get(knight.gameObject).onClick = OnClick;
        XLAFEventTriggerListener.Get(archer.gameObject).onClick = OnClick;
        XLAFEventTriggerListener.Get(mage.gameObject).onClick = OnClick;
    }
    /// <summary>
    /// 点击骑士
    /// </summary>
    public virtual void OnClick(GameObject go, UnityEngine.EventSystems.PointerEventData eventData) {
    }
    /// <summary>
    /// 初始化骑士数值
    /// </summary>
    /// <param name="knight">Knight.</param>
    /// <param name="h">生命值.</param>
    /// <param name="a">攻击力.</param>
    /// <param name="d">防御力.</param>
    /// <param name="l">幸运值.</param>
    public void InitKnightHADL(KnightsInfo.KnightType knight, int h, int a, int d, int l) {
        // Treats h as both the maximum and the current HP, so the bar starts full; the maximum is
        // set first so SetHP divides by it.
        this.knights[knight].SetMaxHp(h);
        this.knights[knight].SetHP(h);
        this.knights[knight].SetAttack(a);
        this.knights[knight].SetDefense(d);
        this.knights[knight].SetLuck(l);
    }

    /// <summary>
    /// 设置骑士的数据
    /// </summary>
    /// <param name="knight">Knight.</param>
    /// <param name="h">生命值.</param>
    /// <param name="a">攻击力.</param>
    /// <param name="d">防御力.</param>
    /// <param name="l">幸运值.</param>
    public void SetKnightHADL(KnightsInfo.KnightType knight, int h, int a, int d, int l, 
            bool isMeUser1, bool isMyTurn, bool isDownView, int skillCode, List<int> toknts, List<int> miss) {     
        // Only the skill codes listed below count as attacks and show a hit popup in this method;
        // for other codes the numbers are just updated.
        bool isAttackSkill = false;
        switch (skillCode)
        {
            case 11:
            case 12:
            case 13:
            case 14:
            case 17:
            case 21:
            case 22:
            case 25:
            case 26:
            case 27:
            case 31:
            case 33:            
            case 34:
                isAttackSkill = true;
                break;
        }

        // This flag is set true on every path below, so whether the popup shows depends on
        // isAttackSkill.
        bool isAttackKnight = false;        //该骑士被攻击了
        bool isAttackMiss = false;          //攻击是否Miss 
        int tknt = (int)knight;
        if (isMeUser1) {       //如果是我释放
            if (skillCode == 33) {     //贯穿
                isAttackKnight = true;
            }else {        //非贯穿
                isAttackKnight = true;
                // The miss flag is looked up only when isMyTurn differs from isDownView. toknts
                // and miss are parallel lists, and an entry matches this unit when its value % 10
                // equals the enum value, so 12 matches value 2. miss 1 at the matching index means
                // a miss, and the first match wins.
                if (isMyTurn != isDownView){
                    for (int i = 0; i < toknts.Count; i++){
                        if (toknts[i] % 10 == tknt){
                            isAttackMiss = (miss[i] == 1);
                            break;
                        }
                    }
                }
            }
        }else {     //如果是他释放
            if (skillCode == 33) {     //贯穿
                isAttackKnight = true;
            }else {    //非贯穿
                isAttackKnight = true;
                if (isMyTurn != isDownView){
                    for (int i = 0; i < toknts.Count; i++){
                        if (toknts[i] % 10 == tknt){
                            isAttackMiss = (miss[i] == 1);
                            break;
                        }
                    }
                }
            }
        }

        if (isAttackSkill) {     //是攻击类技能
            if (isAttackKnight) {     //实际上后端认为该骑士被攻击了
                // Reads the old HP from the label before the SetHP below overwrites it; a drop
                // from 100 to 70 gives th = -30.
                int th = h - this.knights[knight].GetHP();
                BeingAttacked(knight, th, isAttackMiss);
            }
        }

        this.knights[knight].SetHP(h);
        this.knights[knight].SetAttack(a);
        this.knights[knight].SetDefense(d);
        this.knights[knight].SetLuck(l);
       

        // Checked through the label that was just written; this method only ever switches death
        // on, never back off.
        if (this.knights[knight].GetHP() == 0) {
            this.knights[knight].SetDie(true);
        }
    }
    public void SetKnightHADLEndTurn(KnightsInfo.KnightType knight, int h, int a, int d, int l){
        // Shows the change popup without any skill or miss check, so an unchanged HP still shows
        // an empty popup.
        int th = h - this.knights[knight].GetHP();
        BeingAttacked(knight, th, false);
        this.knights[knight].SetHP(h);
        this.knights[knight].SetAttack(a);
        this.knights[knight].SetDefense(d);
        this.knights[knight].SetLuck(l);
        if (this.knights[knight].GetHP() == 0){
            this.knights[knight].SetDie(true);
        }
    }

    /// <summary>
    /// 显示账号名字
    /// </summary>
    /// <param name="acc">Acc.</param>
    public void SetAccount(string acc){
        // Looks up the "Acc" label by path on every call.
        this.transform.GetChild<Text>("Acc").text = acc;
    }

    /// <summary>
    /// 更新骑士受益标志
    /// </summary>
    /// <param name="knight">Knight.</param>
    /// <param name="buffnuff">Buffnuff.</param>
    public void UpdateBuffNuffMark(KnightsInfo.KnightType knight, KnightBuffNuff buffnuff){
        this.knights[knight].UpdateBuffNuffMark(buffnuff);
    }

    /// <summary>
    /// 获得骑士天赋
    /// </summary>
    /// <param name="knight">Knight.</param>
    /// <param name="buffnuff">Buffnuff.</param>
    public void ShowTalentMark(KnightsInfo.KnightType knight, KnightBuffNuff buffnuff){
        // Turns the talent marker on and rebuilds the buff icons in one step.
        this.knights[knight].SetTalent();
        this.knights[knight].UpdateBuffNuffMark(buffnuff);
    }

    /// <summary>
    /// 对直接结算结束回合发出的数据后续处理--骑士死亡
    /// </summary>
    public void MakeKnightDie(KnightsInfo.KnightType knight){
        // Marks death directly, without needing HP to reach 0.
        this.knights[knight].SetDie();
    }

    /// <summary>
    /// 骑士是否死亡
    /// </summary>
    /// <returns><c>true</c>, if is die was gotten, <c>false</c> otherwise.</returns>
    /// <param name="knight">Knight.</param>
    public bool GetKnightIsDie(KnightsInfo.KnightType knight){
        return this.knights[knight].GetIsDie();
    }

    /// <summary>
    /// 骑士被攻击动画
    /// </summary>
    /// <param name="knight">骑士类型.</param>
    /// <param name="hp">伤害值.</param>
    /// <param name="isMiss">是否miss.</param>
    public void BeingAttacked(KnightsInfo.KnightType knight, int hp, bool isMiss) {
        // The texts are filled in before the popup is shown; hp is a change in HP, not the new
        // total.
        this.knights[knight].SetAttackedHp(hp, isMiss);
        this.knights[knight].ShowAttackedAnim();
    }
}
