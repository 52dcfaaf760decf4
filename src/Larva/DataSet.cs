using System.Collections.Generic;
using UnityEngine;
using DragonPop;

namespace Larva
{
    /// <summary>
    /// The asset that lists every data asset of the game.
    /// </summary>
    public class DataSet : ScriptableObject
    {
        public List<Data> items = new List<Data>();

        public List<Data> Items
        {
            get { return items; }
        }
    }
}
