namespace LastLie.Data
{
    /// <summary>Why a discussion phase started.</summary>
    public enum DiscussionTrigger : byte
    {
        /// <summary>
        /// Implicit values start at 0 in declaration order.
        /// </summary>
        TimeUp,
        EmergencyMeeting,
        AllTasksDone
    }
}
