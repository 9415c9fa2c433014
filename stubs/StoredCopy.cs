// Part of the in-memory stand-ins for the host's database: how a stored record is copied in and out,
// so that a caller never holds the stored object itself, just as with rows read from a database.
using System.Reflection;
using Bot.Library.Models;

namespace Bot.Library.Stubs;

internal static class StoredCopy
{
    /// <summary>
    /// A fresh copy of every property with a setter, public or not, except those marked
    /// <see cref="NotPersistedAttribute"/>.
    /// </summary>
    public static T Of<T>(T source) where T : new()
    {
        var copy = new T();
        foreach (var property in typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            if (property.SetMethod is null || property.IsDefined(typeof(NotPersistedAttribute)))
                continue;
            property.SetValue(copy, property.GetValue(source));
        }

        return copy;
    }
}
