/*
 * Sends the instance reset request and turns a pushed "progress" action into a dungeon entry added
 * to MyPlayer; any other pushed action is ignored.
 */
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

/// <summary>
/// Dungeon instances of the player. Routes are "instance.*".
/// </summary>
public static class InstanceService {

    public static Task<WsResetInstancesData> ResetInstances() {
        return Client.Get().Request<WsResetInstancesData>("instance.resetInstances");
    }

    #region PUSH

    public static void OnPush(string action, JToken data) {
        switch (action) {
            case "progress": MyPlayer.Get().AddDungeon(data.ToClass<InstanceProgress>()); break;
        }
    }

    #endregion
}
