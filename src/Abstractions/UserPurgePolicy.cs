using Bot.Library.Models;

namespace Bot.Library.Abstractions;

/// <summary>
/// Plain, storage-agnostic eligibility rule for the idle-user sweep
/// (IBotAdministration.PurgeUsersAsync): which users the sweep trashes.
/// </summary>
public static class UserPurgePolicy
{
    /// <summary>
    /// Whether a user should be trashed by the idle-user sweep.
    /// Blocked users and users with a dialog in progress are never
    /// purged; trashed users are purged once trashed before the
    /// cutoff; otherwise only users without a nickname who have not
    /// changed since the cutoff are purged.
    /// </summary>
    /// <param name="hasDialogInProgress">Caller-supplied: does this
    /// user have a conversation with the bot still running? The
    /// caller reads the row, this method never touches storage.</param>
    public static bool ShouldPurge(UserInfo user, bool hasDialogInProgress, DateTime cutoffUtc)
    {
        // Blocked wins over everything else, so a block is never lost to the sweep.
        if (user.Blocked)
            return false;
        if (hasDialogInProgress)
            return false;
        // A trashed user goes once the trash date is older than the cutoff, whether or not a
        // nickname is set.
        if (user.Trashed is { } trashed)
            return trashed < cutoffUtc;
        // A user with a nickname is kept however long idle.
        if (!string.IsNullOrWhiteSpace(user.NickName))
            return false;
        // A timestamp equal to the cutoff is kept; only strictly older ones go.
        return user.LastModified < cutoffUtc;
    }
}
