/*
 * Base data asset pairing a hidden guid field with the asset's own object name.
 */
using UnityEngine;
using System;
using Larva;

namespace DragonPop
{

public class Data : ScriptableObject
{
    [HideInInspector]
    public String guid;

    public String Name
    {
        get { return name;  }
    }

    public String Guid
    {
        get { return guid; }
    }
}

}
