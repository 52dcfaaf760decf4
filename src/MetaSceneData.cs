/*
 * Data asset listing scenes with the layer, render order, culling mask and clear flags each should
 * use, plus a context string.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Larva;

namespace DragonPop
{
public class MetaSceneData : Data
{
    [System.Serializable]
    public class Scene
    {
        [Scene]
        public String name;
        [Layer]
        public String layer;
        public int    renderOrder;
        /// <summary>
        /// Holds layer bits, one per layer index, as a camera culling mask uses them.
        /// </summary>
        [LayerMask]
        public int    cullingMask;
        public CameraClearFlags clearFlags;

        public String Name
        {
            get { return name; }
        }

        public int Layer
        {
            // The layer is stored by name and resolved on each read; LayerMask.NameToLayer gives
            // -1 for a name that is not defined.
            get { return LayerMask.NameToLayer(layer); }
        }

        public int RenderOrder
        {
            get { return renderOrder; }
        }

        public int CullingMask
        {
            get { return cullingMask; }
        }

        public CameraClearFlags ClearFlags
        {
            get { return clearFlags;  }
        }
    }

    [Class(typeof(Context))]
    public String context;
    public List<Scene> scenes = new List<Scene>();

    public String Context
    {
        get { return context; }
    }

    public List<Scene> Scenes
    {
        get { return scenes; }
    }
}

}
