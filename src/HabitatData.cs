using UnityEngine;
using System.Collections.Generic;

namespace DragonPop
{

/// <summary>
/// Data asset for a habitat: its place in the habitat order, its shown name and its level meta
/// scenes in play order.
/// </summary>
public class HabitatData : Data
{
    public int order;
    public string habitatName;
    public List<MetaSceneData> levels = new List<MetaSceneData>();

    public int Order
    {
        get { return order; }
    }

    public string HabitatName
    {
        get { return habitatName; }
    }

    public List<MetaSceneData> Levels
    {
        get { return levels; }
    }
}

}
