/*
 * Holds the game-wide static state for a PK battle client, along with the data shapes that state
 * and the battle messages use. GameConfig keeps connection settings, the signed-in account and the
 * player's knights, skills, status, tickets, records, gifts and tournament data. Init must run
 * once to fill skillDescription from an embedded JSON skill table keyed by skill code. Send
 * messages turn themselves into JSON through PKMessageBase.ToJson, and receive messages mirror
 * server payloads whose user1/user2 lists carry both sides' knights. Skill codes link these
 * classes: the tens digit equals the KnightType value, and IsMeUsedSkill reads the tens digit of
 * target ids.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameConfig
{
    /// <summary>
    /// Rebuilt from currApiUrl on every read, so changing currApiUrl at runtime redirects this
    /// endpoint too; it only appends the table-rows path.
    /// </summary>
    public static string apiUrlKnight
    {
        get
        {
            return currApiUrl + "/v1/chain/get_table_rows";
        }
    }

    public static string pkServerIp { get; set; }

    public static MgrPockets mgrPockets;
    
    /// <summary>
    /// Fixed value with no setter, unlike pkServerIp, which callers assign before connecting.
    /// </summary>
    public static int pkServerPort
    {
        get
        {
            return 3014;
        }
    }

    /// <summary>
    /// These shared instances are created at type initialization, so they are never null unless
    /// code reassigns them; later code can overwrite their fields or replace them.
    /// </summary>
    public static List<KnightsInfo> knightsInfo = new List<KnightsInfo>();
    public static KnightSkillsInfo skillInfo = new KnightSkillsInfo();
    public static PlayerPKStatus statusInfo = new PlayerPKStatus();
    public static PlayerPKTickets ticketsInfo = new PlayerPKTickets();
    public static PlayerPKRecords recordsInfo = new PlayerPKRecords();
    public static PlayerPKGifts giftsInfo = new PlayerPKGifts();
    public static PlayerPKTournaments tournamentInfo = new PlayerPKTournaments();

    /// <summary>
    /// Filled only by Init, keyed by SkillInfo.code; it stays empty until Init has run.
    /// </summary>
    public static Dictionary<int, SkillInfo> skillDescription = new Dictionary<int, SkillInfo>();
    /// <summary>
    /// Each call adds every entry again, so a second call throws ArgumentException from
    /// Dictionary.Add on the first duplicate code.
    /// </summary>
    public static void Init()
    {
        // The JSON carries more fields per entry than SkillInfo declares, such as maxlevel and the
        // stat fields; Newtonsoft ignores those by default, so only code, knight, cost, type,
        // scope and target are kept.
        foreach (var tmpS in Newtonsoft.Json.JsonConvert.DeserializeObject<List<SkillInfo>>(@"[{""code"":11,""knight"":1,""cost"":2,""maxlevel"":3,""requiredlv"":2,""type"":1,""scope"":1,""target"":1,""stat1type"":1,""stat1target"":1,""stat1"":180,""stat1lvbonus"":50,""stat2type"":0,""stat2target"":0,""stat2"":0,""stat2lvbonus"":0,""stat3type"":0,""stat3target"":0,""stat3"":0,""stat3lvbonus"":0},{""code"":12,""knight"":1,""cost"":2,""maxlevel"":3,""requiredlv"":4,""type"":1,""scope"":1,""target"":2,""stat1type"":1,""stat1target"":2,""stat1"":60,""stat1lvbonus"":20,""stat2type"":0,""stat2target"":0,""stat2"":0,""stat2lvbonus"":0,""stat3type"":0,""stat3target"":0,""stat3"":0,""stat3lvbonus"":0},{""code"":13,""knight"":1,""cost"":3,""maxlevel"":3,""requiredlv"":6,""type"":1,""scope"":1,""target"":1,""stat1type"":3,""stat1target"":4,""stat1"":3,""stat1lvbonus"":0,""stat2type"":1,""stat2target"":3,""stat2"":80,""stat2lvbonus"":25,""stat3type"":0,""stat3target"":0,""stat3"":0,""stat3lvbonus"":0},{""code"":14,""knight"":1,""cost"":2,""maxlevel"":3,""requiredlv"":8,""type"":1,""scope"":1,""target"":1,""stat1type"":4,""stat1target"":1,""stat1"":150,""stat1lvbonus"":40,""stat2type"":0,""stat2target"":0,""stat2"":0,""stat2lvbonus"":0,""stat3type"":0,""stat3target"":0,""stat3"":0,""stat3lvbonus"":0},{""code"":15,""knight"":1,""cost"":1,""maxlevel"":3,""requiredlv"":10,""type"":2,""scope"":2,""target"":4,""stat1type"":5,""stat1target"":6,""stat1"":1,""stat1lvbonus"":0,""stat2type"":11,""stat2target"":4,""stat2"":20,""stat2lvbonus"":4,""stat3type"":0,""stat3target"":0,""stat3"":0,""stat3lvbonus"":0},{""code"":16,""knight"":1,""cost"":1,""maxlevel"":3,""requiredlv"":12,""type"":2,""scope"":2,""target"":4,""stat1type"":5,""stat1target"":6,""stat1"":1,""stat1lvbonus"":0,""stat2type"":13,""stat2target"":4,""stat2"":30,""stat2lvbonus"":5,""stat3type"":0,""stat3target"":0,""stat3"":0,""stat3lvbonus"":0},{""code"":17,""knight"":1,""cost"":3,""maxlevel"":3,""requiredlv"":13,""type"":1,""scope"":1,""target"":1,""stat1type"":1,""stat1target"":1,""stat1"":270,""stat1lvbonus"":80,""stat2type"":0,""stat2target"":0,""stat2"":0,""stat2lvbonus"":0,""stat3type"":0,""stat3target"":0,""stat3"":0,""stat3lvbonus"":0},{""code"":18,""knight"":1,""cost"":0,""maxlevel"":2,""requiredlv"":15,""type"":6,""scope"":3,""target"":6,""stat1type"":7,""stat1target"":6,""stat1"":0,""stat1lvbonus"":0,""stat2type"":5,""stat2target"":6,""stat2"":99,""stat2lvbonus"":0,""stat3type"":11,""stat3target"":6,""stat3"":10,""stat3lvbonus"":5},{""code"":21,""knight"":2,""cost"":2,""maxlevel"":3,""requiredlv"":2,""type"":1,""scope"":1,""target"":1,""stat1type"":1,""stat1target"":1,""stat1"":180,""stat1lvbonus"":50,""stat2type"":0,""stat2target"":0,""stat2"":0,""stat2lvbonus"":0,""stat3type"":0,""stat3target"":0,""stat3"":0,""stat3lvbonus"":0},{""code"":22,""knight"":2,""cost"":2,""maxlevel"":3,""requiredlv"":4,""type"":1,""scope"":1,""target"":2,""stat1type"":1,""stat1target"":2,""stat1"":60,""stat1lvbonus"":20,""stat2type"":0,""stat2target"":0,""stat2"":0,""stat2lvbonus"":0,""stat3type"":0,""stat3target"":0,""stat3"":0,""stat3lvbonus"":0},{""code"":23,""knight"":2,""cost"":1,""maxlevel"":2,""requiredlv"":6,""type"":5,""scope"":2,""target"":4,""stat1type"":5,""stat1target"":6,""stat1"":1,""stat1lvbonus"":0,""stat2type"":15,""stat2target"":4,""stat2"":50,""stat2lvbonus"":20,""stat3type"":0,""stat3target"":0,""stat3"":0,""stat3lvbonus"":0},{""code"":24,""knight"":2,""cost"":2,""maxlevel"":3,""requiredlv"":8,""type"":2,""scope"":2,""target"":4,""stat1type"":5,""stat1target"":6,""stat1"":1,""stat1lvbonus"":0,""stat2type"":11,""stat2target"":4,""stat2"":40,""stat2lvbonus"":8,""stat3type"":0,""stat3target"":0,""stat3"":0,""stat3lvbonus"":0},{""code"":25,""knight"":2,""cost"":2,""maxlevel"":3,""requiredlv"":10,""type"":1,""scope"":1,""target"":1,""stat1type"":1,""stat1target"":1,""stat1"":140,""stat1lvbonus"":25,""stat2type"":5,""stat2target"":6,""stat2"":2,""stat2lvbonus"":0,""stat3type"":17,""stat3target"":1,""stat3"":50,""stat3lvbonus"":15},{""code"":26,""knight"":2,""cost"":2,""maxlevel"":3,""requiredlv"":12,""type"":1,""scope"":1,""target"":1,""stat1type"":1,""stat1target"":1,""stat1"":150,""stat1lvbonus"":30,""stat2type"":2,""stat2target"":1,""stat2"":100,""stat2lvbonus"":20,""stat3type"":0,""stat3target"":0,""stat3"":0,""stat3lvbonus"":0},{""code"":27,""knight"":2,""cost"":3,""maxlevel"":3,""requiredlv"":13,""type"":1,""scope"":1,""target"":1,""stat1type"":1,""stat1target"":2,""stat1"":100,""stat1lvbonus"":15,""stat2type"":5,""stat2target"":6,""stat2"":2,""stat2lvbonus"":0,""stat3type"":17,""stat3target"":2,""stat3"":30,""stat3lvbonus"":10},{""code"":28,""knight"":2,""cost"":0,""maxlevel"":2,""requiredlv"":15,""type"":6,""scope"":3,""target"":6,""stat1type"":7,""stat1target"":6,""stat1"":0,""stat1lvbonus"":0,""stat2type"":5,""stat2target"":6,""stat2"":99,""stat2lvbonus"":0,""stat3type"":16,""stat3target"":6,""stat3"":20,""stat3lvbonus"":10},{""code"":31,""knight"":3,""cost"":2,""maxlevel"":3,""requiredlv"":2,""type"":1,""scope"":1,""target"":1,""stat1type"":1,""stat1target"":1,""stat1"":180,""stat1lvbonus"":50,""stat2type"":0,""stat2target"":0,""stat2"":0,""stat2lvbonus"":0,""stat3type"":0,""stat3target"":0,""stat3"":0,""stat3lvbonus"":0},{""code"":32,""knight"":3,""cost"":1,""maxlevel"":3,""requiredlv"":4,""type"":2,""scope"":2,""target"":4,""stat1type"":5,""stat1target"":6,""stat1"":1,""stat1lvbonus"":0,""stat2type"":11,""stat2target"":4,""stat2"":20,""stat2lvbonus"":4,""stat3type"":0,""stat3target"":0,""stat3"":0,""stat3lvbonus"":0},{""code"":33,""knight"":3,""cost"":2,""maxlevel"":3,""requiredlv"":6,""type"":4,""scope"":1,""target"":4,""stat1type"":8,""stat1target"":4,""stat1"":16,""stat1lvbonus"":4,""stat2type"":0,""stat2target"":0,""stat2"":0,""stat2lvbonus"":0,""stat3type"":0,""stat3target"":0,""stat3"":0,""stat3lvbonus"":0},{""code"":34,""knight"":3,""cost"":3,""maxlevel"":3,""requiredlv"":8,""type"":3,""scope"":1,""target"":1,""stat1type"":1,""stat1target"":1,""stat1"":180,""stat1lvbonus"":50,""stat2type"":5,""stat2target"":6,""stat2"":2,""stat2lvbonus"":0,""stat3type"":14,""stat3target"":1,""stat3"":20,""stat3lvbonus"":4},{""code"":35,""knight"":3,""cost"":1,""maxlevel"":3,""requiredlv"":10,""type"":2,""scope"":2,""target"":4,""stat1type"":5,""stat1target"":6,""stat1"":1,""stat1lvbonus"":0,""stat2type"":13,""stat2target"":4,""stat2"":30,""stat2lvbonus"":5,""stat3type"":0,""stat3target"":0,""stat3"":0,""stat3lvbonus"":0},{""code"":36,""knight"":3,""cost"":0,""maxlevel"":1,""requiredlv"":12,""type"":5,""scope"":2,""target"":4,""stat1type"":9,""stat1target"":4,""stat1"":1,""stat1lvbonus"":0,""stat2type"":0,""stat2target"":0,""stat2"":0,""stat2lvbonus"":0,""stat3type"":0,""stat3target"":0,""stat3"":0,""stat3lvbonus"":0},{""code"":37,""knight"":3,""cost"":2,""maxlevel"":1,""requiredlv"":13,""type"":5,""scope"":2,""target"":4,""stat1type"":10,""stat1target"":4,""stat1"":2,""stat1lvbonus"":0,""stat2type"":0,""stat2target"":0,""stat2"":0,""stat2lvbonus"":0,""stat3type"":0,""stat3target"":0,""stat3"":0,""stat3lvbonus"":0},{""code"":38,""knight"":3,""cost"":0,""maxlevel"":2,""requiredlv"":15,""type"":6,""scope"":3,""target"":6,""stat1type"":6,""stat1target"":6,""stat1"":0,""stat1lvbonus"":0,""stat2type"":8,""stat2target"":6,""stat2"":3,""stat2lvbonus"":2,""stat3type"":0,""stat3target"":0,""stat3"":0,""stat3lvbonus"":0}]"))
        {
            // Add rather than the indexer, so a repeated code in the table fails loudly instead of
            // silently replacing the earlier entry.
            skillDescription.Add(tmpS.code, tmpS);
        }

    }

    /// <summary>
    /// Room, account and combat power start empty or zero; IsMeUser1 compares server user names
    /// against account, so account must be set first.
    /// </summary>
    public static string roomid = "default";
    public static string account = "";
    public static int combatPower = 0;
    public static string currApiUrl = "https://api.eosnewyork.io";
    /// <summary>
    /// Read once during static initialization through the app config, with the second argument
    /// passed in as the default; later config changes are not picked up.
    /// </summary>
    public static string checkUpdateUrl = MgrAppConfig.GetString("checkUpdateUrl", "http://talnovia.com/pk/ck.php");
}

/// <summary>
/// Only the subset of skill fields that Init keeps from the embedded table; knight holds the
/// owner's KnightType value as an int.
/// </summary>
[System.Serializable]
public class SkillInfo
{
    public int code = 0;
    public int knight = 0;
    public int cost = 0;
    public int type = 0;
    public int scope = 0;
    public int target = 0;
}

/// <summary>
/// One knight's stats as sent in match messages and returned in the user1/user2 lists; maxhp is not
/// filled by the server here and is set locally through InitMaxHP.
/// </summary>
[System.Serializable]
public class KnightsInfo
{
    /// <summary>
    /// The numeric values 1 to 3 line up with the knight field of SkillInfo and with the tens digit
    /// of the skill codes, for example 21 to 28 for Archer.
    /// </summary>
    public enum KnightType //type
    {
        Knight = 1,         //骑士
        Archer = 2,         //弓箭手
        Mage = 3,           //法师
    }
    public KnightType type;
    public int level;
    public int attack;      //攻击
    public int defense;     //防御
    public int hp;          //血量
    public int maxhp;
    public int luck;        //幸运
    public int combatPower; //战力


    /// <summary>
    /// Copies the current hp, so it must run while hp is still full; calling it after damage
    /// records the reduced value as the maximum.
    /// </summary>
    public void InitMaxHP()
    {
        maxhp = hp;
    }

    public override string ToString()
    {
        return Newtonsoft.Json.JsonConvert.SerializeObject(this);
    }
    /// <summary>
    /// Weighted sum rounded up: attack 11, defense 3, luck 5, hp 100 gives 16.5 + 2.4 + 0.5 + 100 =
    /// 119.4, which becomes 120; it reads the current hp, not maxhp.
    /// </summary>
    public int CalculateCombatPower()
    {
        return Mathf.CeilToInt(attack * 1.5f + defense * 0.8f + luck * 0.1f + hp);
    }

    /// <summary>
    /// Each knight gets its own buff record, so buff state is per knight.
    /// </summary>
    public KnightBuffNuff buffnuff = new KnightBuffNuff();
}

/// <summary>
/// The CODE_ constants name the seven regular skills per knight type, 11 to 17, 21 to 27 and 31 to
/// 37; the table's eighth codes 18, 28 and 38 have no constant.
/// </summary>
[System.Serializable]
public class KnightSkillsInfo
{
    public const int CODE_K1 = 11;
    public const int CODE_K2 = 12;
    public const int CODE_K3 = 13;
    public const int CODE_K4 = 14;
    public const int CODE_K5 = 15;
    public const int CODE_K6 = 16;
    public const int CODE_K7 = 17;
    public const int CODE_A1 = 21;
    public const int CODE_A2 = 22;
    public const int CODE_A3 = 23;
    public const int CODE_A4 = 24;
    public const int CODE_A5 = 25;
    public const int CODE_A6 = 26;
    public const int CODE_A7 = 27;
    public const int CODE_M1 = 31;
    public const int CODE_M2 = 32;
    public const int CODE_M3 = 33;
    public const int CODE_M4 = 34;
    public const int CODE_M5 = 35;
    public const int CODE_M6 = 36;
    public const int CODE_M7 = 37;
    public override string ToString()
    {
        return Newtonsoft.Json.JsonConvert.SerializeObject(this);
    }
    /// <summary>
    /// A learned skill is a code from the table plus the level the player has reached in it.
    /// </summary>
    [System.Serializable]
    public class Skill
    {
        public int level;
        public int code;
        public override string ToString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
        /// <summary>
        /// Returns a new instance with the same two ints, so changing the copy leaves lists such as
        /// knight_skill untouched.
        /// </summary>
        public Skill GetCopy()
        {
            return new Skill { level = this.level, code = this.code };
        }
    }
    /// <summary>
    /// One list per knight type; each is sent as a whole inside PKSendMatch.skills.
    /// </summary>
    public List<Skill> knight_skill = new List<Skill>();
    public List<Skill> archer_skill = new List<Skill>();
    public List<Skill> mage_skill = new List<Skill>();
}

/// <summary>
/// Buff state per skill code: skillNN holds a count or flag read by GetAllBuffMark, skillNNturn a
/// turn value, and skillNNdata a value that goes with it.
/// </summary>
[System.Serializable]
public class KnightBuffNuff
{
    public int skill15 = 0;
    public int skill16 = 0;
    public int skill18 = 0;
    public int skill23 = 0;
    public int skill24 = 0;
    public int skill25 = 0;
    public int skill27 = 0;
    public int skill28 = 0;
    public int skill32 = 0;
    public int skill34 = 0;
    public int skill35 = 0;
    public int skill38 = 0;
    public int skill15turn = 0;
    public int skill16turn = 0;
    public int skill18turn = 0;
    public int skill23turn = 0;
    public int skill24turn = 0;
    public int skill28turn = 0;
    public int skill32turn = 0;
    public int skill35turn = 0;
    public int skill38turn = 0;
    public int skill15data = 0;
    public int skill16data = 0;
    public int skill18data = 0;
    public int skill23data = 0;
    public int skill24data = 0;
    public int skill28data = 0;
    public int skill32data = 0;
    public int skill35data = 0;
    public int skill38data = 0;
    /// <summary>
    /// Skills 25, 27 and 34 keep arrays instead of single ints, two turn slots each, matching
    /// GetAllBuffMark adding their code up to twice; skill34data has four slots.
    /// </summary>
    public int[] skill25turn = new int[2];
    public int[] skill27turn = new int[2];
    public int[] skill34turn = new int[2];
    public int[] skill25data = new int[2];
    public int[] skill27data = new int[2];
    public int[] skill34data = new int[4];

    public override string ToString()
    {
        return Newtonsoft.Json.JsonConvert.SerializeObject(this);
    }

    /// <summary>
    /// Builds the list of buff icons to show: one code per active buff, in ascending code order,
    /// with 25, 27 and 34 able to appear twice.
    /// </summary>
    public List<int> GetAllBuffMark()
    {
        List<int> retvar = new List<int>();
        if (skill15 > 0)
        {
            retvar.Add(15);
        }
        if (skill16 > 0)
        {
            retvar.Add(16);
        }
        if (skill18 > 0)
        {
            retvar.Add(18);
        }
        if (skill23 > 0)
        {
            retvar.Add(23);
        }
        if (skill24 > 0)
        {
            retvar.Add(24);
        }
        // Two checks make a stack marker: skill25 = 1 adds 25 once, while 2 or more adds it twice;
        // larger counts still stop at two.
        if (skill25 > 0)
        {
            retvar.Add(25);
        }
        if (skill25 > 1)
        {
            retvar.Add(25);
        }
        if (skill27 > 0)
        {
            retvar.Add(27);
        }
        if (skill27 > 1)
        {
            retvar.Add(27);
        }
        if (skill28 > 0)
        {
            retvar.Add(28);
        }
        if (skill32 > 0)
        {
            retvar.Add(32);
        }
        if (skill34 > 0)
        {
            retvar.Add(34);
        }
        if (skill34 > 1)
        {
            retvar.Add(34);
        }
        if (skill35 > 0)
        {
            retvar.Add(35);
        }
        if (skill38 > 0)
        {
            retvar.Add(38);
        }
        return retvar;
    }
}


#region 消息基类
/// <summary>
/// Shared base for the battle messages; the derived classes only declare fields and inherit the
/// JSON conversion.
/// </summary>
[System.Serializable]
public class PKMessageBase
{
    /// <summary>
    /// SerializeObject uses the object's runtime type, so a derived message's fields, including its
    /// type enum as a number by default, appear in the output.
    /// </summary>
    public string ToJson()
    {
        return Newtonsoft.Json.JsonConvert.SerializeObject(this);
    }
}
#endregion

#region 消息对象C->S
//     Client to Server
[System.Serializable]   //  发送服务端 待匹配 "0"
public class PKSendMatch : PKMessageBase
{
    /// <summary>
    /// Unlike the other send messages, type has no initializer here, so whoever builds the message
    /// sets it.
    /// </summary>
    public PKMessageTypeC2S type;
    public List<KnightsInfo> knts;
    public KnightSkillsInfo skills;
    /// <summary>
    /// Version string checked by the server; a mismatch is reported back through
    /// PKReceiveInvalidVersion.
    /// </summary>
    public string ver = "";
}

[System.Serializable]   //  发送服务端 使用技能 "1"
public class PKSendUseSkill : PKMessageBase
{
    public PKMessageTypeC2S type = PKMessageTypeC2S.UseSkill;
    public KnightSkillsInfo.Skill skill;
    public bool isdouble;
    /// <summary>
    /// Target knight id; IsMeUsedSkill reads the server's toknt ids by their tens digit, where 1x
    /// is one side and 2x the other.
    /// </summary>
    public int toknt;
    public int mage;
}

[System.Serializable]   //  发送服务端 结束回合 "2"
public class PKSendEndTurn : PKMessageBase
{
    public PKMessageTypeC2S type = PKMessageTypeC2S.EndTurn;
}

#endregion

#region 消息对象S->C
//     Server to Client
[System.Serializable]   //  服务端发送匹配结果 "3"
public class PKReceiveMatchResult : PKMessageBase
{
    /// <summary>
    /// The message's enum value as an int constant, so it can be compared with a raw type number.
    /// </summary>
    public const int CODE = (int)PKMessageTypeS2C.MatchResult;
    public PKMessageTypeS2C type = PKMessageTypeS2C.MatchResult;
    public string target = "";
    public List<string> users = new List<string>();
    public List<KnightsInfo> user1 = new List<KnightsInfo>();
    public List<KnightsInfo> user2 = new List<KnightsInfo>();
    /// <summary>
    /// Assumes users is non-empty; an empty list throws ArgumentOutOfRangeException, and the result
    /// is false if account is unset or differs.
    /// </summary>
    public bool IsMeUser1()
    {
        return users[0] == GameConfig.account;
    }
}

[System.Serializable]   //  服务端发送游戏开始 "4"
public class PKReceiveGameStart : PKMessageBase
{
    public const int CODE = (int)PKMessageTypeS2C.GameStart;
    public PKMessageTypeS2C type = PKMessageTypeS2C.GameStart;
    public List<KnightsInfo> user1 = new List<KnightsInfo>();
    public List<KnightsInfo> user2 = new List<KnightsInfo>();
}

[System.Serializable]   //  服务端发送轮到该玩家行动 "5"
public class PKReceiveYourTurn : PKMessageBase
{
    public const int CODE = (int)PKMessageTypeS2C.YourTurn;
    public PKMessageTypeS2C type = PKMessageTypeS2C.YourTurn;
    public string turnuser = "";
    public int mage = 0;
    public List<KnightSkillsInfo.Skill> skills = new List<KnightSkillsInfo.Skill>();
}

[System.Serializable]   //  服务端发送技能使用结果 "6"
public class PKReceiveUseSkillResult : PKMessageBase
{
    public const int CODE = (int)PKMessageTypeS2C.UseSkillResult;
    public PKMessageTypeS2C type = PKMessageTypeS2C.UseSkillResult;
    public int mage;
    public List<int> toknt = new List<int>();
    /// <summary>
    /// Maps knight id to a poison value; Newtonsoft turns the JSON object's string keys into ints.
    /// </summary>
    public Dictionary<int, int> poison = new Dictionary<int, int>();
    public List<int> miss = new List<int>();
    public KnightSkillsInfo.Skill skill = new KnightSkillsInfo.Skill();
    public bool isdouble;
    public List<KnightsInfo> user1 = new List<KnightsInfo>();
    public List<KnightsInfo> user2 = new List<KnightsInfo>();
    /// <summary>
    /// Works out the caster's side from the first target's tens digit and the skill's kind; codes
    /// not listed, such as 18, 28 and 38, fall through and give false.
    /// </summary>
    public bool IsMeUsedSkill(bool isUser1)
    {
        bool retvar = false;
        // toknt[0] is read only for listed codes, and an empty toknt then throws; other codes
        // never touch it.
        switch (skill.code)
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
            case 34:
                // Skills aimed at the other side: for user1, code 11 with toknt[0] = 23 gives 23 /
                // 10 = 2, the opposing side, so the result is true.
                if (isUser1)
                {
                    if (toknt[0] / 10 == 2) retvar = true;
                }
                else
                {
                    if (toknt[0] / 10 == 1) retvar = true;
                }
                break;
            case 15:
            case 16:
            case 23:
            case 24:
            case 32:
            case 33:
            case 35:
            case 36:
            case 37:
                // Skills aimed at one's own side: for user1, code 15 with toknt[0] = 12 gives 1,
                // the same side, so the result is true; 22 would give false.
                if (isUser1)
                {
                    if (toknt[0] / 10 == 1) retvar = true;
                }
                else
                {
                    if (toknt[0] / 10 == 2) retvar = true;
                }
                break;
        }

        return retvar;
    }
}

[System.Serializable]   //  服务端发送技能使用结果 节点用 "8"
public class PKReceiveUseSkillResultEndTurn : PKMessageBase
{
    public const int CODE = (int)PKMessageTypeS2C.UseSkillResultEndTurn;
    public PKMessageTypeS2C type = PKMessageTypeS2C.UseSkillResultEndTurn;
    public List<KnightsInfo> user1 = new List<KnightsInfo>();
    public List<KnightsInfo> user2 = new List<KnightsInfo>();
}

[System.Serializable]   //  服务端发送游戏结束 "7"
public class PKReceiveGameOver : PKMessageBase
{
    public const int CODE = (int)PKMessageTypeS2C.GameOver;
    public PKMessageTypeS2C type = PKMessageTypeS2C.GameOver;
    public string winner = "";
}      

[System.Serializable]   //游戏结束返回,给他结算 “23”
public class PKReceiveGameOver2 : PKMessageBase
{
    public const int CODE = (int)PKMessageTypeS2C.GameOver2;
    public PKMessageTypeS2C type = PKMessageTypeS2C.GameOver2;
    public string winner = "";
}

[System.Serializable]   //  服务端发送版本不一致 "122"
public class PKReceiveInvalidVersion : PKMessageBase
{
    public const int CODE = (int)PKMessageTypeS2C.InvalidVersion;
    public PKMessageTypeS2C type = PKMessageTypeS2C.InvalidVersion;
}

[System.Serializable]   //  服务端发送战力不一致 "123"
public class PKReceiveCombatPowerNotMatch : PKMessageBase
{
    public const int CODE = (int)PKMessageTypeS2C.CombatPowerNotMatch;
    public PKMessageTypeS2C type = PKMessageTypeS2C.CombatPowerNotMatch;
}

[System.Serializable]   //  服务端发送其他错误信息 "124"
public class PKReceiveOtherError : PKMessageBase
{
    public const int CODE = (int)PKMessageTypeS2C.OtherError;
    public PKMessageTypeS2C type = PKMessageTypeS2C.OtherError;
    public string msg = "";
}

#endregion

/// <summary>
/// Counters from the player's status record; all start at zero until filled.
/// </summary>
public class PlayerPKStatus
{
    public int gift = 0;
    public int stat = 0;
    public int tourstat = 0;
    public int wins = 0;
    public int total = 0;
    public int cwin = 0;
    public int mwin = 0;
}

public class PlayerPKTickets
{
    public int tk1 = 0;
    public int tk2 = 0;
    public int tk3 = 0;
    public int tk4 = 0;
    public int tk5 = 0;

    /// <summary>
    /// Field-by-field comparison of all five counters; a null argument throws
    /// NullReferenceException.
    /// </summary>
    public bool IsSame(PlayerPKTickets tks)
    {
        return tk1 == tks.tk1
            && tk2 == tks.tk2
            && tk3 == tks.tk3
            && tk4 == tks.tk4
            && tk5 == tks.tk5;
    }

    /// <summary>
    /// Maps 1 to 5 onto tk1 to tk5; 0, negative or larger values return 0 rather than throwing.
    /// </summary>
    public int GetTickets(int foh)
    {
        switch (foh)
        {
            case 1: return tk1;
            case 2: return tk2;
            case 3: return tk3;
            case 4: return tk4;
            case 5: return tk5;
            default: return 0;
        }
    }

}

public class PlayerPKRecords
{
    /// <summary>
    /// Count of the raw record strings; the list starts empty, so the count is 0 until records are
    /// added.
    /// </summary>
    public int GetRecordCount()
    {
        return recordlist.Count;
    }
    public List<string> recordlist = new List<string>();
}

public class PlayerPKGifts
{
    /// <summary>
    /// Compares the current time, as Unix seconds minus 1500000000, with to; it is valid only while
    /// that value is strictly below to, so with the default to of 0 it is false.
    /// </summary>
    public bool isValid
    {
        get
        {
            return System.Convert.ToInt64((System.DateTime.UtcNow - new System.DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds) - 1500000000 < to;
        }
    }
    public int no = 0;
    public int count = 0;
    public int to = 0;
    public int type = 5;
}

public class PlayerPKTournaments
{
    /// <summary>
    /// One leaderboard entry; points is what ToRecord shows, while win and fail are carried along.
    /// </summary>
    public class Tourplayer
    {
        public string acc = "";
        public int points = 0;
        public int fail = 0;
        public int win = 0;
        /// <summary>
        /// Formats rank, account and points; rank 3, acc "abc", points 120 gives "3. abc - 120".
        /// </summary>
        public string ToRecord(int rank = 1)
        {
            return string.Format("{0}. {1} - {2}", rank, acc, points);
        }
    }
    public enum TourState
    {
        NO_TOUR,
        NOT_BEGIN,
        OVER,
        VALID
    }
    /// <summary>
    /// name can hold two translations split by a bar, the first for "zh_cn" and the second for
    /// "en_us"; other languages get the raw string with the bar.
    /// </summary>
    public string GetTourNameWithLanguage()
    {
        // Without a bar the name is returned as is for every language, which also keeps Split from
        // returning a single part that index 1 would overrun.
        if (!name.Contains("|")) { return name; }
        switch (XLAF.Public.MgrMultiLanguage.GetCurrentLanguage())
        {
            case "zh_cn":
                return name.Split('|')[0];
            case "en_us":
                return name.Split('|')[1];
            default:
                return name;
        }
    }
    /// <summary>
    /// Recomputed on each read from the clock, so the state can change between two reads.
    /// </summary>
    public TourState currState
    {
        get
        {
            // Same time base as PlayerPKGifts.isValid, so from and to must be stored as Unix
            // seconds minus 1500000000.
            long nowtime = System.Convert.ToInt64((System.DateTime.UtcNow - new System.DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds) - 1500000000;
            // Checked before the clock so that default zero bounds mean no tournament rather than
            // OVER.
            if (from == 0 && to == 0) return TourState.NO_TOUR;
            if (nowtime < from) return TourState.NOT_BEGIN;
            // Both bounds are inclusive: with from = 100 and to = 200, now = 200 still gives VALID
            // and 201 gives OVER.
            if (nowtime > to) return TourState.OVER;
            return TourState.VALID;
        }
    }

    public int no = 0;
    public string name = "";//赛事名字
    public string desc = "";//赛事描述
    public string sponsor = "";//赛事主办方
    public string sponsorimg = "";//赛事主办方图片url
    /// <summary>
    /// Fee and prize pool are kept as display strings with four decimals and a currency suffix, not
    /// as numbers.
    /// </summary>
    public string regfee = "0.0000 EOS";//赛事报名费
    public string rewards = "0.0000 EOS";//赛事总奖池
    public int from = 0;//开始时间
    public int to = 0;//结束时间
    public int topranking;
    public List<Tourplayer> players = new List<Tourplayer>();
}
