namespace Bot.Library.Models;

/// <summary>
/// Marks a property that must NOT be persisted as a document member, such as
/// runtime-only state.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class NotPersistedAttribute : Attribute;
