namespace DragonPop
{
    /// <summary>
    /// The game's own layers, each at a fixed user layer index.
    /// </summary>
    public enum Layer
    {
        Bubble = 8,
        BubbleProxy = 9,
        Touchable = 10,
        Combos = 11
    }

    public static class Layers
    {
        public static int GetLayer(Layer layer)
        {
            return (int)layer;
        }

        public static int GetLayerMask(Layer layer)
        {
            return 1 << GetLayer(layer);
        }
    }
}
