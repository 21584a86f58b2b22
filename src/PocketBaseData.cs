/*
 * Result of any non-login wallet request; its defaults mean failure.
 */
using UnityEngine;

public class PocketBaseData
{
    public bool isSucceed = false;
    public string rawData = "";
}
