/*
 * User query criteria in which each null property means that criterion was not given.
 */
namespace Bot.Library.Abstractions;

public record BotUserFilter
{
    public string? Search { get; init; }
    public bool? Blocked { get; init; }
    public bool? Trashed { get; init; }
}
