// Game-server stand-in: routes client.* (the version check on connect, the DB hotfixes).
using Newtonsoft.Json.Linq;

public static class ClientRoutes {
    [Route("client.connect")]
    static JObject Connect(Session session, JObject data) {
        string clientVersion = (string)data["version"];
        if (clientVersion != GameServer.version) {
            return GameServer.Fail($"$bad_version_no_launcher@{clientVersion}@{GameServer.version}");
        }
        return GameServer.Ok();
    }

    // GameDB-shaped: table name -> rows, merged by _id over the client's bundled tables.
    [Route("client.hotfixes")]
    static JObject Hotfixes(Session session, JObject data) {
        return GameServer.Ok(new { hotfixes = GameServer.ReadData("hotfixes.json") });
    }
}
