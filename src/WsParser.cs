using Newtonsoft.Json.Linq;
using UnityEngine;

public static class WsParser
{
    /// <summary>
    /// Reads a cell sent as {x, y, z}; a missing z is 0.
    /// </summary>
    public static Vector3Int GetVector3Int(JToken token)
    {
        return token.ToObject<Vector3Int>();
    }
}
