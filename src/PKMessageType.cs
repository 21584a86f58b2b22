/// <summary>
/// Message type codes sent to the PK server, as the message classes' comments give them.
/// </summary>
public enum PKMessageTypeC2S
{
    Match = 0,
    UseSkill = 1,
    EndTurn = 2,
}

/// <summary>
/// Message type codes received from the PK server; each PKReceive class carries its code as CODE.
/// </summary>
public enum PKMessageTypeS2C
{
    MatchResult = 3,
    GameStart = 4,
    YourTurn = 5,
    UseSkillResult = 6,
    GameOver = 7,
    UseSkillResultEndTurn = 8,
    GameOver2 = 23,
    InvalidVersion = 122,
    CombatPowerNotMatch = 123,
    OtherError = 124,
}
