/*
 * A user record whose setters track changes: each tracked setter returns early on an equal value,
 * otherwise stores the value and calls OnPropertyChanged, which sets IsDirty and raises
 * PropertyChanged only when before and after really differ. IsDirty stays true until MakeClean is
 * called. ID, Created, LastModified, Trashed and AutoRestoredAt are plain auto-properties, so
 * assigning them never marks the record dirty.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Bot.Library.Models;

public class UserInfo : ITimestamped, INotifyPropertyChanged
{
    public string ID { get; set; } = string.Empty;
    private string _email = string.Empty;

    public string Email
    {
        get => _email;
        set
        {
            // Ordinal comparison, so a change of letter case alone counts as a change.
            if (string.Equals(_email, value, StringComparison.Ordinal))
            {
                return;
            }

            var before = Email;
            _email = value;
            OnPropertyChanged(nameof(Email), before, Email);
        }
    }

    private string _userName = string.Empty;

    public string UserName
    {
        get => _userName;
        set
        {
            if (string.Equals(_userName, value, StringComparison.Ordinal))
            {
                return;
            }

            var before = UserName;
            _userName = value;
            OnPropertyChanged(nameof(UserName), before, UserName);
        }
    }

    private string _firstName = string.Empty;

    public string FirstName
    {
        get => _firstName;
        set
        {
            if (string.Equals(_firstName, value, StringComparison.Ordinal))
            {
                return;
            }

            var before = FirstName;
            _firstName = value;
            OnPropertyChanged(nameof(FirstName), before, FirstName);
        }
    }

    /// <summary>
    /// The field stays non-null even though the property accepts null, because null is stored as
    /// the empty string. For example, setting null on an empty name passes the early check
    /// (string.Equals("", null) is false) and stores "". OnPropertyChanged then sees "" equal to
    /// "", so the record is not marked dirty.
    /// </summary>
    private string _lastName = string.Empty;

    public string? LastName
    {
        get => _lastName;
        set
        {
            if (string.Equals(_lastName, value, StringComparison.Ordinal))
            {
                return;
            }

            var before = LastName;
            _lastName = value ?? string.Empty;
            OnPropertyChanged(nameof(LastName), before, LastName);
        }
    }

    private string _nickName = string.Empty;

    public string NickName
    {
        get => _nickName;
        set
        {
            if (string.Equals(_nickName, value, StringComparison.Ordinal))
            {
                return;
            }

            var before = NickName;
            _nickName = value;
            OnPropertyChanged(nameof(NickName), before, NickName);
        }
    }

    public DateTime Created { get; set; }
    public DateTime LastModified { get; set; }

    /// <summary>
    /// Marks the account as trashed. Independent of <see cref="Blocked"/>.
    /// </summary>
    public DateTime? Trashed { get; set; }

    /// <summary>
    /// Set when the user has been automatically restored.
    /// </summary>
    public DateTime? AutoRestoredAt { get; set; }

    /// <summary>
    /// Tracked like the name fields, so writing a different bot identifier marks the record dirty.
    /// </summary>
    private string _lastModifiedByBot = string.Empty;

    public string LastModifiedByBot
    {
        get => _lastModifiedByBot;
        set
        {
            if (string.Equals(_lastModifiedByBot, value, StringComparison.Ordinal))
            {
                return;
            }

            var before = LastModifiedByBot;
            _lastModifiedByBot = value;
            OnPropertyChanged(nameof(LastModifiedByBot), before, LastModifiedByBot);
        }
    }

    /// <summary>
    /// The Blocked setter changes only this flag; it does not stamp BlockedAt, BlockedBy or
    /// BlockedReason, which are set separately.
    /// </summary>
    private bool _blocked;

    /// <summary>
    /// Authoritative block flag. <c>true</c> means the bot has banned this user for any
    /// reason — see <see cref="BlockedReason"/> for why.
    /// </summary>
    public bool Blocked
    {
        get => _blocked;
        set
        {
            if (_blocked == value)
            {
                return;
            }

            var before = Blocked;
            _blocked = value;
            OnPropertyChanged(nameof(Blocked), before, Blocked);
        }
    }

    private DateTime? _blockedAt;

    /// <summary>
    /// Timestamp of the most recent block.
    /// </summary>
    public DateTime? BlockedAt
    {
        get => _blockedAt;
        set
        {
            // Nullable DateTime equality means null equals only null, so setting a time on a
            // never-blocked user counts as a change.
            if (_blockedAt == value)
            {
                return;
            }

            var before = BlockedAt;
            _blockedAt = value;
            OnPropertyChanged(nameof(BlockedAt), before, BlockedAt);
        }
    }

    private string _blockedBy = string.Empty;

    /// <summary>
    /// Display name of the actor behind the most recent block.
    /// </summary>
    public string BlockedBy
    {
        get => _blockedBy;
        set
        {
            if (string.Equals(_blockedBy, value, StringComparison.Ordinal))
            {
                return;
            }

            var before = BlockedBy;
            _blockedBy = value;
            OnPropertyChanged(nameof(BlockedBy), before, BlockedBy);
        }
    }

    private string _blockedReason = string.Empty;

    /// <summary>
    /// Free-text reason persisted alongside the block.
    /// </summary>
    public string BlockedReason
    {
        get => _blockedReason;
        set
        {
            if (string.Equals(_blockedReason, value, StringComparison.Ordinal))
            {
                return;
            }

            var before = BlockedReason;
            _blockedReason = value;
            OnPropertyChanged(nameof(BlockedReason), before, BlockedReason);
        }
    }

    private string _languageCode = string.Empty;

    /// <summary>
    /// The user's Telegram language code (an ISO 639-1 tag such as "en" or "da").
    /// </summary>
    public string LanguageCode
    {
        get => _languageCode;
        set
        {
            if (string.Equals(_languageCode, value, StringComparison.Ordinal))
            {
                return;
            }

            var before = LanguageCode;
            _languageCode = value;
            OnPropertyChanged(nameof(LanguageCode), before, LanguageCode);
        }
    }

    /// <summary>
    /// Listeners get only the property name; they read the new value from the instance, and the old
    /// value is not passed on.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Values arrive boxed. Two nulls are no change, and a null before with a value after is a
    /// change; otherwise Equals decides, so a boxed false compared with a boxed false is equal.
    /// </summary>
    private void OnPropertyChanged(string? propertyName, object? before, object? after)
    {
        if (before == null && after == null) return;
        if (before == null || !before.Equals(after))
        {
            IsDirty = true;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// NotPersisted keeps the flag out of the stored document; only OnPropertyChanged sets it and
    /// only MakeClean clears it.
    /// </summary>
    [NotPersisted] public bool IsDirty { get; private set; }

    /// <summary>
    /// Joins the names with a space and trims, so an empty LastName yields just the first name, and
    /// two empty names yield "".
    /// </summary>
    public string FullName() => (FirstName + " " + LastName).Trim();

    public void MakeClean()
    {
        IsDirty = false;
    }
}
