/*
 * Serializable card bundle that joins a core definition with its effect and animation lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

[Serializable]
public class PackCard
{
    public DefCard core;

    public List<DefCardEffect> effects;

    public List<DefCardAnimation> animations;

    /// <summary>
    /// Stays -1 when a deserialized payload omits rank, because the field initializer runs first.
    /// </summary>
    public int rank = -1;
}
