// Game-server stand-in: routes auth.* (register, login, logout).
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

public static class AuthRoutes {
    // body {usermail, password}; a legacy account answers with the upgrade data for the register form.
    [Route("auth.login")]
    static JObject Login(Session session, JObject data) {
        string usermail = (string)data["usermail"];
        Account a = GameServer.accounts.FirstOrDefault(x => x.password == (string)data["password"]
            && (x.email == usermail || x.legacy && x.username == usermail));
        if (a == null) {
            return GameServer.Fail("$auth_bad_data");
        }
        if (a.legacy) {
            JObject core = a.core;
            return GameServer.Fail("$auth_need_email", new {
                upgrade = new { a.id, a.username, body = core["body"], hair_style = core["hair_style"], hair_color = core["hair_color"], hair_shade = core["hair_shade"] },
            });
        }
        return Enter(session, a);
    }

    // body {player_id (a legacy account's id, or null), email, password, charname, body, hair_*}
    [Route("auth.register")]
    static JObject Register(Session session, JObject data) {
        string email = ((string)data["email"] ?? "").Trim();
        string password = (string)data["password"] ?? "";
        string charname = ((string)data["charname"] ?? "").Trim();
        int? player_id = (int?)data["player_id"];
        if (email == "") return GameServer.Fail("$auth_no_email");
        if (!Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+$")) return GameServer.Fail("$auth_bad_email");
        if (password == "") return GameServer.Fail("$auth_no_password");
        if (charname == "") return GameServer.Fail("$auth_no_charname");
        if (!Regex.IsMatch(charname, @"^[\p{L} _-]+$")) return GameServer.Fail("$auth_bad_charname");
        if (GameServer.accounts.Any(x => x.email == email)) return GameServer.Fail("$email_already_exists");
        if (GameServer.accounts.Any(x => x.id != player_id && (string)x.core["charname"] == charname)) return GameServer.Fail("$charname_already_exists");

        Account a;
        if (player_id != null) {
            a = GameServer.accounts.FirstOrDefault(x => x.id == player_id && x.legacy);
            if (a == null) return GameServer.Fail("$auth_bad_data");
            a.legacy = false;
        } else {
            a = new Account { id = GameServer.NextId() };
            a.player = Account.NewPlayer(a.id, charname, data);
            GameServer.accounts.Add(a);
        }
        a.email = email;
        a.password = password;
        JObject core = a.core;
        core["charname"] = charname;
        foreach (string key in new[] { "body", "hair_style", "hair_color", "hair_shade" }) {
            core[key] = data[key];
        }
        return Enter(session, a);
    }

    [Route("auth.logout")]
    static JObject Logout(Session session, JObject data) {
        session.Logout();
        return GameServer.Ok();
    }

    // The player payload (RawPlayer) plus godmode and the standing world alert.
    static JObject Enter(Session session, Account a) {
        session.Login(a);
        JObject player = (JObject)a.player.DeepClone();
        player["godmode"] = a.gm;
        player["alert"] = ChatRoutes.alert;
        return GameServer.Ok(new { data = player });
    }
}
