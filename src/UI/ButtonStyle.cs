/*
 * Visual styles a UI button can take, from primary to ghost.
 */
namespace LastLie.UI
{
    public enum ButtonStyle { Primary, Secondary, Danger, Ghost }
}
