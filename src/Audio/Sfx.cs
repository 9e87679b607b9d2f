/*
 * Names each sound effect the game can request; with no explicit values, members number from zero
 * in declaration order, so reordering changes their integer values.
 */
namespace LastLie.Audio
{
    /// <summary>Sound effect identifiers.</summary>
    public enum Sfx
    {
        Click,
        Hover,
        Join,
        Leave,
        TaskStep,
        TaskComplete,
        TaskFail,
        Sabotage,
        Alarm,
        Door,
        Vote,
        Win,
        Lose,
        Countdown,
        CountdownGo,
        EventStart,
        Meeting,
        Chat,
        Error,
        RoleCitizen,
        RoleLiar,
        Package,
        Step,
        Whoosh,
        Reveal,
        Bad,
        Me
    }
}
