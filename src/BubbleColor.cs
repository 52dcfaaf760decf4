/*
 * Seven bubble colours; Play's board uses only Red, Green and Blue.
 */
namespace DragonPop
{
    public enum BubbleColor
    {
        Red,
        Green,
        Blue,
        Yellow,
        Orange,
        Purple,
        Grey
    }
}
