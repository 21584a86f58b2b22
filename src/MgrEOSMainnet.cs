/*
 * Reads single rows from contract tables by POSTing JSON table queries to GameConfig.apiUrlKnight
 * through BestHTTP. Each loader sends a query for one row and then handles the response. The
 * handler deserializes the body, compares the row's account field where the table has one, and
 * converts the row with ToObject. Results come back only through the callback, after Send has
 * returned. Each loader has its own rule for what it reports on no matching row versus a failed
 * request. LoadStatusInfo can also start a sign-up through GameConfig.mgrPockets.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using XLAF.Public;

public class MgrEOSMainnet
{
    /// <summary>
    /// Maps one account character to a 5-bit symbol. '1' to '5' become 1 to 5 and 'a' to 'z' become
    /// 6 to 31; every other character, including upper case letters and '.', becomes 0.
    /// </summary>
    private static ulong CharToSymbol(char c)
    {
        if (c >= 'a' && c <= 'z')
        {
            return (ulong) (c - 'a') + 6;
        }

        if (c >= '1' && c <= '5')
        {
            return (ulong) (c - '1') + 1;
        }

        return 0;
    }

    /// <summary>
    /// Packs up to 12 characters into a 64-bit key, 5 bits each, with the first character in the
    /// highest bits. Example: "ab" gives (6 &lt;&lt; 59) | (7 &lt;&lt; 54). The twelfth character
    /// lands at shift 4, so the low 4 bits are always zero. A null account throws on Length.
    /// </summary>
    public static ulong GetAccountLowerBound(string account)
    {
        if (account.Length > 12)
        {
            // Characters past the twelfth are dropped, which keeps every shift at 4 or more and
            // never negative.
            account = account.Substring(0, 12);
        }

        ulong value = 0;
        // Each step ORs one symbol into its own 5-bit slot. Example: i = 0 shifts by 59, i = 1 by
        // 54, i = 11 by 4.
        for (var i = 0; i < account.Length; ++i)
        {
            // The 0x1f mask limits a symbol to 5 bits. CharToSymbol never returns more than 31, so
            // the mask changes nothing today.
            value |= (CharToSymbol(account[i]) & 0x1f) << (64 - 5 * (i + 1));
        }
        return value;
    }

    /// <summary>
    /// The callback gets true plus "15" and the row's dt when the account is listed. It gets false
    /// plus "" when the account is not listed, and null plus "" when the request did not finish
    /// or the node answered an error status.
    /// </summary>
    public static void LoadBlacklist(string account, Action<bool?, string> callback)
    {
        // The handler runs once the request ends. State is checked first, so the response, which
        // may be null when the request did not finish, is only read after a Finished state.
        var request = new HTTPRequest(new Uri(GameConfig.apiUrlKnight), HTTPMethods.Post, (originalRequest, response) =>
                {
                    if (originalRequest.State == HTTPRequestStates.Finished && response.IsSuccess)
                    {
                        XLAF.Public.Log.Debug("LoadBlacklist", response.DataAsText);
                        // Deserializing to JContainer allows indexing by key. A body without a
                        // rows field makes resp["rows"] null, and HasValues then throws inside
                        // this handler.
                        var resp = JsonConvert.DeserializeObject<JContainer>(response.DataAsText);
                        // A lower-bound query returns the first row at or after the key, and that
                        // row may belong to another account. So the row's acc field must equal the
                        // account before it counts as listed.
                        if (resp["rows"].HasValues && resp["rows"][0]["acc"].ToString().Equals(account))
                            callback(true, "15" + resp["rows"][0]["dt"].ToString());
                        else
                            callback(false, "");
                    }
                    else
                    {
                        XLAF.Public.Log.Debug(originalRequest.State);
                        callback(null, "");
                    }
                }
            )
            {
                // The doubled braces are string.Format escapes for literal JSON braces. {0}
                // receives the numeric key from GetAccountLowerBound, unquoted, and limit 1 asks
                // for a single row.
                RawData = System.Text.Encoding.UTF8.GetBytes(string.Format(
                    "{{\"json\": true," +
                    "\"code\": \"eosknightspk\", " +
                    "\"scope\": \"eosknightspk\", " +
                    "\"table\": \"blacklist\", " +
                    "\"table_key\":\"\"," +
                    "\"key_type\": \"i64\", " +
                    "\"lower_bound\": {0}, " +
                    "\"index_position\": 1," +
                    "\"limit\": 1}}", GetAccountLowerBound(account)))
            };
        // The body is sent as raw UTF-8 bytes, so the JSON content type is set here and not
        // inferred.
        request.AddHeader("content-type", "application/json; charset=UTF-8");
        // The timeout is ten seconds. A timed-out request does not end in Finished, so it takes
        // the null branch.
        request.Timeout = new TimeSpan(0, 0, 10);
        request.Send();
    }

    /// <summary>
    /// Always calls back with a list, which is empty when there is no row, the row is another
    /// owner's or the request failed. An empty list therefore cannot tell "no knights" apart from
    /// "not loaded".
    /// </summary>
    public static void LoadKnightsInfo(string account, Action<List<KnightsInfo>> callback)
    {
        var request = new HTTPRequest(new Uri(GameConfig.apiUrlKnight), HTTPMethods.Post, (originalRequest, response) =>
                {
                    if (originalRequest.State == HTTPRequestStates.Finished && response.IsSuccess)
                    {
                        XLAF.Public.Log.Debug("LoadKnightsInfo", response.DataAsText);
                        var resp = JsonConvert.DeserializeObject<JContainer>(response.DataAsText);
                        // Knight rows name their account owner, not acc. The knights themselves
                        // are the nested rows array inside that one row.
                        if (resp["rows"].HasValues && resp["rows"][0]["owner"].ToString().Equals(account))
                        {
                            // The nested array is converted as a whole, so each element must match
                            // KnightsInfo's fields.
                            var knightsList = resp["rows"][0]["rows"].ToObject<List<KnightsInfo>>();
                            // Sorts by type in ascending order: the comparer returns -1, 0 or 1.
                            // Example: x.type 3 and y.type 1 give 1, so the type-1 knight comes
                            // first.
                            knightsList.Sort((x, y) =>
                                x.type <= y.type ? (x.type >= y.type ? 0 : -1) : 1);
                            callback(knightsList);
                        }
                        else
                            callback(new List<KnightsInfo>());
                    }
                    else
                    {
                        XLAF.Public.Log.Debug(originalRequest.State);
                        callback(new List<KnightsInfo>());
                    }
                }
            )
            {
                RawData = System.Text.Encoding.UTF8.GetBytes(string.Format(
                    "{{\"json\": true," +
                    "\"code\": \"eosknightsio\", " +
                    "\"scope\": \"eosknightsio\", " +
                    "\"table\": \"knight\", " +
                    "\"table_key\":\"\"," +
                    "\"key_type\": \"i64\", " +
                    "\"lower_bound\": {0}, " +
                    "\"index_position\": 1," +
                    "\"limit\": 1}}", GetAccountLowerBound(account)))
            };
        request.AddHeader("content-type", "application/json; charset=UTF-8");
        request.Timeout = new TimeSpan(0, 0, 10);
        request.Send();
    }

    /// <summary>
    /// Calls back with an empty KnightSkillsInfo when there is no row or the row is another owner's,
    /// and with null when the request did not finish or the node answered an error status.
    /// </summary>
    public static void LoadSkillInfo(string account, Action<KnightSkillsInfo> callback)
    {
        var request = new HTTPRequest(new Uri(GameConfig.apiUrlKnight), HTTPMethods.Post, (originalRequest, response) =>
                {
                    if (originalRequest.State == HTTPRequestStates.Finished && response.IsSuccess)
                    {
                        XLAF.Public.Log.Debug("LoadSkillInfo", response.DataAsText);
                        var resp = JsonConvert.DeserializeObject<JContainer>(response.DataAsText);
                        // Skill rows are also matched on owner. On a match the whole row is
                        // converted, not a nested array.
                        if (resp["rows"].HasValues && resp["rows"][0]["owner"].ToString().Equals(account))
                            callback(resp["rows"][0].ToObject<KnightSkillsInfo>());
                        else
                            callback(new KnightSkillsInfo());
                    }
                    else
                    {
                        XLAF.Public.Log.Debug(originalRequest.State);
                        callback(null);
                    }
                }
            )
            {
                RawData = System.Text.Encoding.UTF8.GetBytes(string.Format(
                    "{{\"json\": true," +
                    "\"code\": \"eosknightsio\", " +
                    "\"scope\": \"eosknightsio\", " +
                    "\"table\": \"kntskills\", " +
                    "\"table_key\":\"\"," +
                    "\"key_type\": \"i64\", " +
                    "\"lower_bound\": {0}, " +
                    "\"index_position\": 1," +
                    "\"limit\": 1}}", GetAccountLowerBound(account)))
            };
        request.AddHeader("content-type", "application/json; charset=UTF-8");
        request.Timeout = new TimeSpan(0, 0, 10);
        request.Send();
    }

    /// <summary>
    /// Calls back with the matching status row. It calls back with null when the request did not
    /// finish or the node answered an error status, and only after a sign-up attempt when this
    /// account has no row.
    /// </summary>
    public static void LoadStatusInfo(string account, Action<PlayerPKStatus> callback)
    {
        var request = new HTTPRequest(new Uri(GameConfig.apiUrlKnight), HTTPMethods.Post, (originalRequest, response) =>
                {
                    if (originalRequest.State == HTTPRequestStates.Finished && response.IsSuccess)
                    {
                        XLAF.Public.Log.Debug("LoadStatusInfo", response.DataAsText);
                        var resp = JsonConvert.DeserializeObject<JContainer>(response.DataAsText);
                        // Having no status row for this account counts as not signed up. A SignUp
                        // is sent, and this loader's callback waits for that result.
                        if (resp["rows"].HasValues && resp["rows"][0]["acc"].ToString().Equals(account))
                            callback(resp["rows"][0].ToObject<PlayerPKStatus>());
                        else
                            GameConfig.mgrPockets.SignUp((res) =>
                            {
                                if (res.isSucceed)
                                {
                                    // On success the callback gets an empty PlayerPKStatus, passed
                                    // through ModUtils.DelayCall with 3.0f. The table is not read
                                    // again, so the new row is not returned here.
                                    ModUtils.DelayCall(3.0f,() =>
                                    {
                                        callback(new PlayerPKStatus());
                                    });
                                }
                                else
                                {
                                    callback(null);
                                }
                            });
                    }
                    else
                    {
                        XLAF.Public.Log.Debug(originalRequest.State);
                        callback(null);
                    }
                }
            )
            {
                RawData = System.Text.Encoding.UTF8.GetBytes(string.Format(
                    "{{\"json\": true," +
                    "\"code\": \"eosknightspk\", " +
                    "\"scope\": \"eosknightspk\", " +
                    "\"table\": \"status\", " +
                    "\"table_key\":\"\"," +
                    "\"key_type\": \"i64\", " +
                    "\"lower_bound\": {0}, " +
                    "\"index_position\": 1," +
                    "\"limit\": 1}}", GetAccountLowerBound(account)))
            };
        request.AddHeader("content-type", "application/json; charset=UTF-8");
        request.Timeout = new TimeSpan(0, 0, 10);
        request.Send();
    }

    /// <summary>
    /// An empty PlayerPKTickets means no row for this account, while null means the request did not
    /// finish or the node answered an error status.
    /// </summary>
    public static void LoadTicketsInfo(string account, Action<PlayerPKTickets> callback)
    {
        var request = new HTTPRequest(new Uri(GameConfig.apiUrlKnight), HTTPMethods.Post, (originalRequest, response) =>
                {
                    if (originalRequest.State == HTTPRequestStates.Finished && response.IsSuccess)
                    {
                        XLAF.Public.Log.Debug("LoadTicketsInfo", response.DataAsText);
                        var resp = JsonConvert.DeserializeObject<JContainer>(response.DataAsText);
                        // Ticket rows, like status and record rows, name their account acc.
                        if (resp["rows"].HasValues && resp["rows"][0]["acc"].ToString().Equals(account))
                            callback(resp["rows"][0].ToObject<PlayerPKTickets>());
                        else
                            callback(new PlayerPKTickets());
                    }
                    else
                    {
                        XLAF.Public.Log.Debug(originalRequest.State);
                        callback(null);
                    }
                }
            )
            {
                RawData = System.Text.Encoding.UTF8.GetBytes(string.Format(
                    "{{\"json\": true," +
                    "\"code\": \"eosknightspk\", " +
                    "\"scope\": \"eosknightspk\", " +
                    "\"table\": \"tickets\", " +
                    "\"table_key\":\"\"," +
                    "\"key_type\": \"i64\", " +
                    "\"lower_bound\": {0}, " +
                    "\"index_position\": 1," +
                    "\"limit\": 1}}", GetAccountLowerBound(account)))
            };
        request.AddHeader("content-type", "application/json; charset=UTF-8");
        request.Timeout = new TimeSpan(0, 0, 10);
        request.Send();
    }

    /// <summary>
    /// Same contract as the tickets loader: an empty PlayerPKRecords for no matching row, null on
    /// transport failure or an error status.
    /// </summary>
    public static void LoadRecordsInfo(string account, Action<PlayerPKRecords> callback)
    {
        var request = new HTTPRequest(new Uri(GameConfig.apiUrlKnight), HTTPMethods.Post, (originalRequest, response) =>
                {
                    if (originalRequest.State == HTTPRequestStates.Finished && response.IsSuccess)
                    {
                        XLAF.Public.Log.Debug("LoadRecordsInfo", response.DataAsText);
                        var resp = JsonConvert.DeserializeObject<JContainer>(response.DataAsText);
                        if (resp["rows"].HasValues && resp["rows"][0]["acc"].ToString().Equals(account))
                            callback(resp["rows"][0].ToObject<PlayerPKRecords>());
                        else
                            callback(new PlayerPKRecords());
                    }
                    else
                    {
                        XLAF.Public.Log.Debug(originalRequest.State);
                        callback(null);
                    }
                }
            )
            {
                RawData = System.Text.Encoding.UTF8.GetBytes(string.Format(
                    "{{\"json\": true," +
                    "\"code\": \"eosknightspk\", " +
                    "\"scope\": \"eosknightspk\", " +
                    "\"table\": \"records\", " +
                    "\"table_key\":\"\"," +
                    "\"key_type\": \"i64\", " +
                    "\"lower_bound\": {0}, " +
                    "\"index_position\": 1," +
                    "\"limit\": 1}}", GetAccountLowerBound(account)))
            };
        request.AddHeader("content-type", "application/json; charset=UTF-8");
        request.Timeout = new TimeSpan(0, 0, 10);
        request.Send();
    }

    public static void LoadGifts(string account, Action<PlayerPKGifts> callback)
    {
        var request = new HTTPRequest(new Uri(GameConfig.apiUrlKnight), HTTPMethods.Post, (originalRequest, response) =>
                {
                    if (originalRequest.State == HTTPRequestStates.Finished && response.IsSuccess)
                    {
                        XLAF.Public.Log.Debug("LoadGifts", response.DataAsText);
                        var resp = JsonConvert.DeserializeObject<JContainer>(response.DataAsText);
                        // There is no account comparison here. The query starts at lower bound 0,
                        // so the callback receives the table's first row, or an empty
                        // PlayerPKGifts when the table has none.
                        if (resp["rows"].HasValues)
                            callback(resp["rows"][0].ToObject<PlayerPKGifts>());
                        else
                            callback(new PlayerPKGifts());
                    }
                    else
                    {
                        XLAF.Public.Log.Debug(originalRequest.State);
                        callback(null);
                    }
                }
            )
            {
                // string.Format is still needed even without arguments, because it turns the
                // doubled braces into single ones.
                RawData = System.Text.Encoding.UTF8.GetBytes(string.Format(
                    "{{\"json\": true," +
                    "\"code\": \"eosknightspk\", " +
                    "\"scope\": \"eosknightspk\", " +
                    "\"table\": \"gifts\", " +
                    "\"table_key\":\"\"," +
                    "\"key_type\": \"i64\", " +
                    "\"lower_bound\": 0, " +
                    "\"index_position\": 1," +
                    "\"limit\": 1}}"))
            };
        request.AddHeader("content-type", "application/json; charset=UTF-8");
        request.Timeout = new TimeSpan(0, 0, 10);
        request.Send();
    }

    public static void LoadTournament(string account, Action<PlayerPKTournaments> callback)
    {
        var request = new HTTPRequest(new Uri(GameConfig.apiUrlKnight), HTTPMethods.Post, (originalRequest, response) =>
                {
                    if (originalRequest.State == HTTPRequestStates.Finished && response.IsSuccess)
                    {
                        XLAF.Public.Log.Debug("LoadTournament", response.DataAsText);
                        var resp = JsonConvert.DeserializeObject<JContainer>(response.DataAsText);

                        // Same rule as the gifts loader: the first row of the tournaments table
                        // from key 0, with no account comparison.
                        if (resp["rows"].HasValues)
                            callback(resp["rows"][0].ToObject<PlayerPKTournaments>());
                        else
                            callback(new PlayerPKTournaments());
                    }
                    else
                    {
                        XLAF.Public.Log.Debug(originalRequest.State);
                        callback(null);
                    }
                }
            )
            {
                RawData = System.Text.Encoding.UTF8.GetBytes(string.Format(
                    "{{\"json\": true," +
                    "\"code\": \"eosknightspk\", " +
                    "\"scope\": \"eosknightspk\", " +
                    "\"table\": \"tournaments\", " +
                    "\"table_key\":\"\"," +
                    "\"key_type\": \"i64\", " +
                    "\"lower_bound\": 0, " +
                    "\"index_position\": 1," +
                    "\"limit\": 1}}"))
            };
        request.AddHeader("content-type", "application/json; charset=UTF-8");
        request.Timeout = new TimeSpan(0, 0, 10);
        request.Send();
    }
}
