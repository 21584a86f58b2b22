/*
 * Runs the lower player panel: knight clicks, a single-choice skill bar, the mage power display
 * and skill descriptions. Init finds the Mage, Skills and SkillInfo/Text children and attaches
 * OnClick to every skill slot. SetSkills fills up to five slots and tags each one with its skill
 * code through SetData. OnClick, GetSelectedSkill and ShowSkillDesc read that code back with
 * GetData(0). SetMage stores the power that OnClick checks against a skill's cost before it lets a
 * skill be selected. Description text is chosen from fixed strings by skill code and level.
 */
using UnityEngine;
using System.Collections.Generic;
using XLAF.Extension;
using XLAF.Public;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class UserDownView : UserViewBase
{
    /// <summary>
    /// Its children act as power pips; SetMage shows the first magPower of them.
    /// </summary>
    private Transform mages;
    private Transform skillsParent;

    private Text skillDesc;

    /// <summary>
    /// Written only by SetMage and compared with a skill's cost in OnClick.
    /// </summary>
    private int magPower;

    /// <summary>
    /// Holds the clicked slot GameObject, not the skill itself; null means nothing is selected, and
    /// SetSkills resets it.
    /// </summary>
    private GameObject selectedSkill;
    /// <summary>
    /// Read only when SetSkills draws the slots, so changing it has no visible effect until the
    /// next SetSkills call.
    /// </summary>
    public bool isdouble;

    public override void Init(MainGame maingame)
    {
        base.Init(maingame);

		mages = this.transform.GetChild("Mage");
        skillsParent = this.transform.GetChild ("Skills");
        skillDesc = this.transform.GetChild<Text>("SkillInfo/Text");

        for (int i = 0; i < skillsParent.childCount; i++) {
            XLAFEventTriggerListener.Get(skillsParent.GetChild(i).gameObject).onClick = OnClick;
        }
    }

    /// <summary>
    /// Filled by SetSkills in slot order, so entry i belongs to the child named i.
    /// </summary>
    private List<KnightSkillsInfo.Skill> skills = new List<KnightSkillsInfo.Skill>();
    public override void OnClick(GameObject go, PointerEventData eventData)
    {
        Log.Debug("UserDownView onClick", go.name);
        // When a slot name parses, skillCode holds the slot's index, not the skill's code; the
        // real code always comes from go.GetData(0).
        int skillCode = 0;
        if(go.name.Equals("K")) {
            if(!GetKnightIsDie(KnightsInfo.KnightType.Knight)){
                maingame.KnightClick(true, 1);
            }
        }else if(go.name.Equals("A")){
            if (!GetKnightIsDie(KnightsInfo.KnightType.Archer))
            {
                maingame.KnightClick(true, 2);
            }
        }else if(go.name.Equals("M")){
            if (!GetKnightIsDie(KnightsInfo.KnightType.Mage))
            {
                maingame.KnightClick(true, 3);
            }
        }else if(int.TryParse(go.name, out skillCode)){
            XLAF.Public.Log.Debug("skill.code", go.GetData(0));

            // The power check happens before any selection change. For example, with power 2 and a
            // cost of 3, the confirm popup opens and the current selection stays as it was.
            if(GetMagPower()<GameConfig.skillDescription[go.GetData(0)].cost) {
                XLAF.Public.Log.Debug("法力值不足");

                ConfirmConfig config = new ConfirmConfig(XLAF.Public.MgrMultiLanguage.GetString("nomal.tips"), XLAF.Public.MgrMultiLanguage.GetString("game.pk.nopower"));
                config.SetButton2Text(XLAF.Public.MgrMultiLanguage.GetString("nomal.ok"));
                // The callback is empty because the popup only needs to be dismissed.
                config.SetCallback((i) => {
                });
                MgrPopup.Show(StyleConfig.Format("Confirm"), config);
                return;
            }

            bool deselected = false;
            // Only the first five children are visited. If the clicked slot is not the current
            // selection, each slot's Selected marker is lit only on the clicked slot. Clicking the
            // selected slot again turns every marker off and blanks the description.
            for(int i=0; i<5; i++) {
                Transform skillItem = skillsParent.GetChild(i);

                if(selectedSkill==null || !go.name.Equals(selectedSkill.name)) {
                    //未选中
                    skillItem.GetChild("Selected").gameObject.SetActive(skillItem.name.Equals(go.name));
                    ShowSkillDesc(go.GetData(0));
                } else {
                    //选中了
                    skillItem.GetChild("Selected").gameObject.SetActive(false);
                    // Passing 0 blanks the text through ShowSkillDesc. Unless a skill with code 0
                    // exists in skills, its level stays 0, and no branch of GetSkillDescText
                    // handles level 0.
                    ShowSkillDesc(0);
                    deselected = true;
                }
            }

            // For example, with slot 1 selected, clicking 1 again clears the selection, while
            // clicking 3 moves both the marker and selectedSkill to slot 3.
            if(!deselected) {
                selectedSkill = go;
            } else {
                selectedSkill = null;
            }
        }
    }

    /// <summary>
    /// Maps the selected slot back to its stored skill by code and returns skill.GetCopy(). It
    /// returns null when nothing is selected or no stored skill has that code.
    /// </summary>
    public KnightSkillsInfo.Skill GetSelectedSkill() {
        if(selectedSkill == null) {
            return null;
        }
        int selectedSkillCode = selectedSkill.GetData(0);
        foreach(KnightSkillsInfo.Skill skill in skills) {
            if(skill.code == selectedSkillCode) {
                return skill.GetCopy();
            }
        }
        return null;
    }

    public int GetMagPower() {
        return magPower;
    }

    /// <summary>
    /// The text label updates only in the official style, but the pips always update. Child i is
    /// active when i &lt; magPower, so power 3 over five pips lights pips 0 to 2, and zero or
    /// negative power lights none.
    /// </summary>
    public void SetMage(int magPower) {
        if(StyleConfig.isOfficial) {
            transform.GetChild<Text>("MageFront/Text").text = magPower.ToString();
        }
        this.magPower = magPower;
        for (int i = 0; i < mages.childCount; i++)
        {
            mages.GetChild(i).gameObject.SetActive(i < this.magPower);
        }
    }

    /// <summary>
    /// This always clears the selection and rebuilds all five slots. Slot i shows skills[i] if it
    /// exists and is hidden otherwise; entries past the fifth are ignored. Each code must be a key
    /// of GameConfig.skillDescription, because the cost label is read from it.
    /// </summary>
    public void SetSkills(List<KnightSkillsInfo.Skill> skills) {
        selectedSkill = null;
        this.skills.Clear();

        for(int i=0; i<5; i++) {
            // Every Selected marker is reset, including those on slots about to be hidden, so no
            // stale highlight remains.
            skillsParent.GetChild(i.ToString() + "/Selected").gameObject.SetActive(false);
            if(i<skills.Count) {
                // The panel stores the result of GetCopy rather than the caller's list element.
                KnightSkillsInfo.Skill skill = skills[i].GetCopy();

                this.skills.Add(skill);

                skillsParent.GetChild(i.ToString()).gameObject.SetActive(true);
				skillsParent.GetChild(i.ToString()).SetData(skill.code);
                // The sprite path is built from the style folder and the skill code, in the form
                // skills/skill_ followed by the code.
                skillsParent.GetChild<Image>(i.ToString()).sprite = Resources.Load<Sprite>("Images/" + (StyleConfig.isOfficial ? "OfficialStyle" : "SpecialStyle") + "/skills/skill_" + skill.code.ToString());
                skillsParent.GetChild<Text>(i.ToString()+"/Text").text = GameConfig.skillDescription[skill.code].cost.ToString();

                skillsParent.GetChild(i.ToString()+"/DoubleBg").gameObject.SetActive(isdouble);
                skillsParent.GetChild(i.ToString()+"/Double").gameObject.SetActive(isdouble);
            } else {
                skillsParent.GetChild(i.ToString()).gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Removes every entry with that code, then redraws through SetSkills. The remaining skills
    /// therefore shift left and the selection clears. For example, removing b from [a, b, c] puts a
    /// and c in slots 0 and 1 and hides slot 2. An unknown code simply redraws the same skills.
    /// </summary>
    public void RemoveSkill(int skillCode) {
        List<KnightSkillsInfo.Skill> tmp = new List<KnightSkillsInfo.Skill>();
        foreach (KnightSkillsInfo.Skill skill in skills)
        {
            if (skill.code != skillCode)
            {
                tmp.Add(skill.GetCopy());
            }
        }
        SetSkills(tmp);
    }

    /// <summary>
    /// Takes the level of the first stored skill with that code; if none is found, the level stays
    /// 0 and the text becomes empty.
    /// </summary>
    private void ShowSkillDesc(int skillCode) {
        int skillLevel = 0;
        foreach (KnightSkillsInfo.Skill skill in skills)
        {
            if (skill.code == skillCode)
            {
                skillLevel = skill.level;
                break;
            }
        }

        skillDesc.text = GetSkillDescText(skillCode, skillLevel);
    }

    /// <summary>
    /// Most codes have texts for levels 1 to 3, CODE_A3 only for levels 1 and 2, and CODE_M6 and
    /// CODE_M7 only for level 1. Any other code or level leaves the result as the empty string.
    /// </summary>
    private string GetSkillDescText(int skillCode, int skillLevel) {
        string ret = "";
        switch (skillCode) {
            case KnightSkillsInfo.CODE_K1:
                if (skillLevel == 1) {
                    ret = "【Knight】【1/3】对敌人造成180%的攻击伤害。";
                } else if (skillLevel == 2) {
                    ret = "【Knight】【2/3】对敌人造成230%的攻击伤害。";
                } else if (skillLevel == 3) {
                    ret = "【Knight】【3/3】对敌人造成280%的攻击伤害。";
                }
                break;
            case KnightSkillsInfo.CODE_K2:
                if (skillLevel == 1) {
                    ret = "【Knight】【1/3】对所有敌人造成60%的攻击伤害。";
                } else if (skillLevel == 2) {
                    ret = "【Knight】【2/3】对所有敌人造成80%的攻击伤害。";
                } else if (skillLevel == 3) {
                    ret = "【Knight】【3/3】对所有敌人造成100%的攻击伤害。";
                }
                break;
            case KnightSkillsInfo.CODE_K3:
                if (skillLevel == 1) {
                    ret = "【Knight】【1/3】对随机3个敌人各造成80%的攻击伤害。";
                } else if (skillLevel == 2) {
                    ret = "【Knight】【2/3】对随机3个敌人各造成105%的攻击伤害。";
                } else if (skillLevel == 3) {
                    ret = "【Knight】【3/3】对随机3个敌人各造成130%的攻击伤害。";
                }
                break;
            case KnightSkillsInfo.CODE_K4:
                if (skillLevel == 1) {
                    ret = "【Knight】【1/3】对敌人造成150%的攻击和防御伤害。";
                } else if (skillLevel == 2) {
                    ret = "【Knight】【2/3】对敌人造成190%的攻击和防御伤害。";
                } else if (skillLevel == 3) {
                    ret = "【Knight】【3/3】对敌人造成230%的攻击和防御伤害。";
                }
                break;
            case KnightSkillsInfo.CODE_K5:
                if (skillLevel == 1) {
                    ret = "【Knight】【1/3】本回合，你的攻击提升20%。";
                } else if (skillLevel == 2) {
                    ret = "【Knight】【2/3】本回合，你的攻击提升24%。";
                } else if (skillLevel == 3) {
                    ret = "【Knight】【3/3】本回合，你的攻击提升28%。";
                }
                break;
            case KnightSkillsInfo.CODE_K6:
                if (skillLevel == 1) {
                    ret = "【Knight】【1/3】本回合，你的防御提升30%。";
                } else if (skillLevel == 2) {
                    ret = "【Knight】【2/3】本回合，你的防御提升35%。";
                } else if (skillLevel == 3) {
                    ret = "【Knight】【3/3】本回合，你的防御提升40%。";
                }
                break;
            case KnightSkillsInfo.CODE_K7:
                if (skillLevel == 1) {
                    ret = "【Knight】【1/3】对敌人造成270%的攻击伤害。";
                } else if (skillLevel == 2) {
                    ret = "【Knight】【2/3】对敌人造成350%的攻击伤害。";
                } else if (skillLevel == 3) {
                    ret = "【Knight】【3/3】对敌人造成430%的攻击伤害。";
                }
                break;
            case KnightSkillsInfo.CODE_A1:
                if (skillLevel == 1) {
                    ret = "【Archer】【1/3】对敌人造成180%的攻击伤害。";
                } else if (skillLevel == 2) {
                    ret = "【Archer】【2/3】对敌人造成230%的攻击伤害。";
                } else if (skillLevel == 3) {
                    ret = "【Archer】【3/3】对敌人造成280%的攻击伤害。";
                }
                break;
            case KnightSkillsInfo.CODE_A2:
                if (skillLevel == 1) {
                    ret = "【Archer】【1/3】对所有敌人造成60%的攻击伤害。";
                } else if (skillLevel == 2) {
                    ret = "【Archer】【2/3】对所有敌人造成80%的攻击伤害。";
                } else if (skillLevel == 3) {
                    ret = "【Archer】【3/3】对所有敌人造成100%的攻击伤害。";
                }
                break;
            case KnightSkillsInfo.CODE_A3:
                if (skillLevel == 1) {
                    // This skill has only two levels, so level 3 falls through to the empty
                    // string.
                    ret = "【Archer】【1/2】50%概率躲避下一轮攻击。";
                } else if (skillLevel == 2) {
                    ret = "【Archer】【2/2】70%概率躲避下一轮攻击。";
                }
                break;
            case KnightSkillsInfo.CODE_A4:
                if (skillLevel == 1) {
                    ret = "【Archer】【1/3】本回合，你的攻击提升40%。";
                } else if (skillLevel == 2) {
                    ret = "【Archer】【2/3】本回合，你的攻击提升48%。";
                } else if (skillLevel == 3) {
                    ret = "【Archer】【3/3】本回合，你的攻击提升56%。";
                }
                break;
            case KnightSkillsInfo.CODE_A5:
                if (skillLevel == 1) {
                    ret = "【Archer】【1/3】对敌人造成140%的攻击伤害，并在接下来2回合对敌人造成50%的毒药伤害。";
                } else if (skillLevel == 2) {
                    ret = "【Archer】【2/3】对敌人造成165%的攻击伤害，并在接下来2回合对敌人造成65%的毒药伤害。";
                } else if (skillLevel == 3) {
                    ret = "【Archer】【3/3】对敌人造成190%的攻击伤害，并在接下来2回合对敌人造成80%的毒药伤害。";
                }
                break;
            case KnightSkillsInfo.CODE_A6:
                if (skillLevel == 1) {
                    ret = "【Archer】【1/3】对敌人造成150%的攻击伤害，如果敌人中毒，则额外造成100%的伤害。";
                } else if (skillLevel == 2) {
                    ret = "【Archer】【2/3】对敌人造成180%的攻击伤害，如果敌人中毒，则额外造成120%的伤害。";
                } else if (skillLevel == 3) {
                    ret = "【Archer】【3/3】对敌人造成210%的攻击伤害，如果敌人中毒，则额外造成140%的伤害。";
                }
                break;
            case KnightSkillsInfo.CODE_A7:
                if (skillLevel == 1) {
                    ret = "【Archer】【1/3】对敌人造成100%的攻击伤害，并在接下来2回合对所有敌人造成30%的毒药伤害。";
                } else if (skillLevel == 2) {
                    ret = "【Archer】【2/3】对敌人造成115%的攻击伤害，并在接下来2回合对所有敌人造成40%的毒药伤害。";
                } else if (skillLevel == 3) {
                    ret = "【Archer】【3/3】对敌人造成130%的攻击伤害，并在接下来2回合对所有敌人造成50%的毒药伤害。";
                }
                break;
            case KnightSkillsInfo.CODE_M1:
                if (skillLevel == 1) {
                    ret = "【Mage】【1/3】对敌人造成180%的攻击伤害。";
                } else if (skillLevel == 2) {
                    ret = "【Mage】【2/3】对敌人造成230%的攻击伤害。";
                } else if (skillLevel == 3) {
                    ret = "【Mage】【3/3】对敌人造成280%的攻击伤害。";
                }
                break;
            case KnightSkillsInfo.CODE_M2:
                if (skillLevel == 1) {
                    ret = "【Mage】【1/3】本回合，你的攻击提升20%。";
                } else if (skillLevel == 2) {
                    ret = "【Mage】【2/3】本回合，你的攻击提升24%。";
                } else if (skillLevel == 3) {
                    ret = "【Mage】【3/3】本回合，你的攻击提升28%。";
                }
                break;
            case KnightSkillsInfo.CODE_M3:
                if (skillLevel == 1) {
                    ret = "【Mage】【1/3】使一个骑士生命值恢复，数值为释放者攻击力的16%。";
                } else if (skillLevel == 2) {
                    ret = "【Mage】【2/3】使一个骑士生命值恢复，数值为释放者攻击力的20%。";
                } else if (skillLevel == 3) {
                    ret = "【Mage】【3/3】使一个骑士生命值恢复，数值为释放者攻击力的24%。";
                }
                break;
            case KnightSkillsInfo.CODE_M4:
                if (skillLevel == 1) {
                    ret = "【Mage】【1/3】对敌人造成180%的攻击伤害，并在接下来2回合减少敌人20%的攻击和防御。";
                } else if (skillLevel == 2) {
                    ret = "【Mage】【2/3】对敌人造成230%的攻击伤害，并在接下来2回合减少敌人24%的攻击和防御。";
                } else if (skillLevel == 3) {
                    ret = "【Mage】【3/3】对敌人造成280%的攻击伤害，并在接下来2回合减少敌人28%的攻击和防御。";
                }
                break;
            case KnightSkillsInfo.CODE_M5:
                if (skillLevel == 1) {
                    ret = "【Mage】【1/3】本回合，使你的防御提高35%。";
                } else if (skillLevel == 2) {
                    ret = "【Mage】【2/3】本回合，使你的防御提高40%。";
                } else if (skillLevel == 3) {
                    ret = "【Mage】【3/3】本回合，使你的防御提高45%。";
                }
                break;
            case KnightSkillsInfo.CODE_M6:
                if (skillLevel == 1) {
                    // Level 1 is the only level here, so any other level yields an empty
                    // description.
                    ret = "【Mage】【1/1】本回合获得1点额外的AP。";
                }
                break;
            case KnightSkillsInfo.CODE_M7:
                if (skillLevel == 1) {
                    ret = "【Mage】【1/1】下一个技能产生2倍效果（注意，不是触发两次，有差别）。";
                }
                break;
        }
        return ret;
    }
}
