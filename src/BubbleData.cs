/*
 * Data asset holding a list of bubble GameObjects behind a getter.
 */
using UnityEngine;
using System.Collections.Generic;
using Larva;

namespace DragonPop
{

public class BubbleData : Data
{
    public List<GameObject> bubbles = new List<GameObject>();

    public List<GameObject> Bubbles
    {
        get { return bubbles; }
    }
}

}
