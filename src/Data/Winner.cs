namespace LastLie.Data
{
    public enum Winner : byte
    {
        /// <summary>
        /// None means the match has not ended.
        /// </summary>
        None = 0,
        Citizens = 1,
        Liar = 2
    }

    public enum EndReason : byte
    {
        /// <summary>
        /// None means the match has no end reason yet; the others are implicit values 1 to 5.
        /// </summary>
        None = 0,
        /// <summary>A voting phase ejected the liar.</summary>
        LiarVotedOut,
        /// <summary>Citizens voted out an innocent player.</summary>
        InnocentVotedOut,
        /// <summary>A voting phase produced no clear eliminated player.</summary>
        NoMajority,
        /// <summary>The liar left while the match was live.</summary>
        LiarDisconnected,
        /// <summary>Too few players remained to continue.</summary>
        NotEnoughPlayers
    }
}
