/*
 * Converts a Json.NET JToken into an instance of T with ToObject.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;

public static class JToken_Extension
{
	public static T ToClass<T>(this JToken data)
	{
		return data.ToObject<T>();
	}
}
