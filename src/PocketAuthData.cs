/*
 * Login result handed to the auth callback; its defaults describe a failed login.
 */
using UnityEngine;

public class PocketAuthData
{
    public bool isSucceed = false;
    public bool isActiveKey = false;
    public string account = "";

    public string sign = "";

    public string rawData = "";
}
