/*
 * Toast message styles stored as bytes, from info to danger.
 */
namespace LastLie.Gameplay
{
    public enum ToastStyle : byte
    {
        Info,
        Success,
        Warning,
        Danger
    }
}
