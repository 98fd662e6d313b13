// Game-server stand-in: an account and its player, kept as the client's RawPlayer JSON.
using System.Linq;
using Newtonsoft.Json.Linq;

public class Account {
    public int id;
    public string email;
    public string username;
    public string password;
    public bool gm;
    // A legacy account logs in by username and must register again (auth.register with its id).
    public bool legacy;
    public JObject player;
    public Session session;

    public JObject core => (JObject)player["core"];
    public int MapId => (int)core["current_map"];

    // An entry of ServerData/accounts.json.
    public static Account FromData(JObject entry) {
        var a = new Account {
            id = GameServer.NextId(),
            email = (string)entry["email"],
            username = (string)entry["username"],
            password = (string)entry["password"],
            gm = (bool?)entry["gm"] ?? false,
            legacy = (bool?)entry["legacy"] ?? false,
        };
        a.player = NewPlayer(a.id, (string)entry["charname"] ?? a.username, entry);
        return a;
    }

    // A new player from the kit (ServerData/kit.json): its units get the class cards of their job
    // (job_skill table) and the kit's grimoire cards. look holds body and hair_*.
    public static JObject NewPlayer(int id, string charname, JObject look) {
        JObject kit = (JObject)GameServer.ReadData("kit.json");
        var core = new JObject {
            ["id"] = id,
            ["username"] = charname,
            ["charname"] = charname,
            ["body"] = look["body"],
            ["hair_style"] = look["hair_style"],
            ["hair_color"] = look["hair_color"],
            ["hair_shade"] = look["hair_shade"],
            ["current_map"] = kit["map_id"],
            ["current_cell"] = kit["cell"],
            ["map_facing"] = kit["facing"],
            ["currency_gold"] = kit["gold"],
            ["pvp_level"] = 1,
            ["last_version"] = GameServer.version,
        };
        var units = new JArray();
        foreach (JObject u in kit["units"]) {
            int unit_id = GameServer.NextId();
            int job_id = (int)u["job_id"];
            JObject job = (JObject)GameServer.Table("job").First(j => (int)j["id"] == job_id);
            var cards = new JArray();
            foreach (JToken js in GameServer.Table("job_skill").Where(js => (int)js["job_id"] == job_id)) {
                cards.Add(UnitCard(unit_id, (int)js["card_id"], "CLASS"));
            }
            foreach (JToken card_id in u["cards"]) {
                cards.Add(UnitCard(unit_id, (int)card_id, "GRIMORY"));
            }
            units.Add(new JObject {
                ["core"] = new JObject {
                    ["id"] = unit_id, ["player_id"] = id, ["job_id"] = job_id, ["level"] = u["level"], ["experience"] = 0,
                    ["pr_hp"] = 1, ["pr_ap"] = 1, ["pr_mp"] = 1, ["skin"] = job["skin"],
                    ["name_ptbr"] = job["name_ptbr"], ["name_enus"] = job["name_enus"],
                    ["talents"] = new JObject(), ["ranks"] = new JObject(), ["gears"] = new JObject(),
                    ["temp_buffs"] = new JObject(), ["perm_buffs"] = new JObject(),
                },
                ["cards"] = cards,
            });
        }
        return new JObject {
            ["core"] = core,
            ["auth"] = new JObject { ["tempkey"] = "" },
            ["stats"] = new JObject { ["speed"] = 250 },
            ["items"] = new JArray(kit["items"].Select(i => new JObject {
                ["id"] = GameServer.NextId(), ["player_id"] = id, ["item_id"] = i["item_id"], ["qty"] = i["qty"],
            })),
            ["cards"] = new JArray(kit["cards"].Select(c => new JObject {
                ["id"] = GameServer.NextId(), ["card_id"] = c["card_id"], ["qty"] = c["qty"], ["rank"] = 1,
            })),
            ["professions"] = new JArray(GameServer.Table("profession").Select(p => new JObject {
                ["id"] = GameServer.NextId(), ["player_id"] = id, ["profession_id"] = p["id"], ["level"] = 1, ["experience"] = 0,
            })),
            ["recipes"] = new JArray(), ["units"] = units, ["avatars"] = new JArray(),
            ["tasks"] = new JArray(GameServer.Table("alpha_task").Select(t => new JObject {
                ["id"] = GameServer.NextId(), ["player_id"] = id, ["alpha_task_id"] = t["id"], ["qty"] = 0,
            })),
            ["outfits"] = new JArray(),
            ["maps"] = new JArray(new JObject { ["id"] = GameServer.NextId(), ["player_id"] = id, ["map_id"] = kit["map_id"] }),
            ["vars"] = new JArray(), ["quests"] = new JArray(), ["currencies"] = new JArray(), ["instances"] = new JArray(),
        };
    }

    static JObject UnitCard(int unit_id, int card_id, string skill_type) {
        return new JObject {
            ["id"] = GameServer.NextId(), ["player_unit_id"] = unit_id, ["card_id"] = card_id, ["rank"] = 1, ["skill_type"] = skill_type,
        };
    }
}
