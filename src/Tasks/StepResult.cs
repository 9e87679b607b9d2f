/*
 * Outcome of a task step: a step, task done, or glitched.
 */
namespace LastLie.Tasks
{
    public enum StepResult : byte
    {
        Step,
        TaskDone,
        Glitched
    }
}
