/*
 * Builds and parses ids shaped Name<cmd:Command>; a Step uses its DialogName, so ids made by a
 * dialog and by its steps parse alike.
 */
using System.Text.RegularExpressions;
using Bot.Library.Dialogs;
using Bot.Library.Dialogs.Steps;

namespace Bot.Library.Extensions;

public static class DialogExtensions
{
    /// <summary>
    /// Both groups accept only letters, digits, hyphen, underscore and space, and the anchors
    /// reject any surrounding text.
    /// </summary>
    private static readonly Regex CommandSyntax = new Regex("^(?<NAME>[-_ A-Za-z0-9]+)<cmd:(?<CMD>[-_ A-Za-z0-9]+)>$", RegexOptions.Compiled);

    public static string CreateCommandId(this Dialog dialog, string cmdName) => $"{dialog.Name}<cmd:{cmdName}>";
    
    public static string GetCommandName(this Dialog dialog, string commandId)
    {
        var match = CommandSyntax.Match(commandId);

        if (!match.Success) return null;

        // An id for another dialog, e.g. Menu<cmd:back> checked by dialog Shop, yields null.
        if (dialog.Name != match.Groups["NAME"].Value)
            return null;

        return match.Groups["CMD"].Value;
    }

    public static string CreateCommandId(this Step step, string cmdName) => $"{step.DialogName}<cmd:{cmdName}>";
    
    public static string GetCommandName(this Step step, string commandId)
    {
        var match = CommandSyntax.Match(commandId);

        if (!match.Success) return null;

        if (step.DialogName != match.Groups["NAME"].Value)
            return null;

        return match.Groups["CMD"].Value;
    }
}
