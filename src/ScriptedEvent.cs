namespace DragonPop
{
    /// <summary>
    /// Moments of the level's scripted animations, sent with a ScriptedEventMessage.
    /// </summary>
    public enum ScriptedEvent
    {
        KillWalls,
        EggStamp,
        EggHatch,
        HappyDragons,
        SadDragons
    }
}
