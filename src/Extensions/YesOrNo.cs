namespace Bot.Library.Extensions;

/// <summary>
/// What a user's "yes"/"no" answer is translated into.
/// </summary>
public enum YesOrNo
{
    /// <summary>
    /// Unknown covers any answer that fits neither yes nor no.
    /// </summary>
    Yes = 0,
    No = 1,
    Unknown = 2
}
