using Bot.Library.Abstractions;
using Bot.Library.Dialogs;
using Bot.Library.Exceptions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Bot.Library.Infrastructure;

public class DialogFactory : IDialogFactory
{
    private readonly IServiceProvider _serviceProvider;
    private readonly DialogRegistry _registry;

    public DialogFactory(IServiceProvider serviceProvider, DialogRegistry registry)
    {
        _serviceProvider = serviceProvider;
        _registry = registry;
    }

    public bool IsRegistered(string dialogKey) => _registry.IsRegistered(dialogKey);

    /// <summary>
    /// Throws DialogConfigurationException when the key is unknown (from TypeFor) or when the type
    /// is not resolvable from the container.
    /// </summary>
    public Dialog Create(string dialogKey)
    {
        // Deterministically resolve the class registered for this key, then create it
        // via DI. No "first concrete Dialog in a scanned assembly" auto-pick.
        var type = _registry.TypeFor(dialogKey);
        if (_serviceProvider.GetService(type) is not Dialog dialog)
        {
            throw new DialogConfigurationException(
                $"Dialog '{dialogKey}' ({type.Name}) is in the registry but could not be resolved from the container. " +
                $"Register it with AddDialog<{type.Name}>(\"{dialogKey}\").");
        }

        // Inject the developer-given key from the registration, independent of the class name,
        // so it is what gets persisted.
        dialog.Key = dialogKey;

        // Give the dialog a logger named after its own type. Best-effort: only set when a
        // logger factory is registered.
        if (_serviceProvider.GetService(typeof(ILoggerFactory)) is ILoggerFactory loggerFactory)
        {
            // Logger, VerboseErrors and Text keep their defaults when their services are absent,
            // so dialogs must tolerate them being unset.
            dialog.Logger = loggerFactory.CreateLogger(type);
        }

        // Propagate the global error verbosity so every dialog frames its messages the
        // same way, with no per-dialog wiring. Best-effort: only set when options are registered.
        if (_serviceProvider.GetService(typeof(BotOptions)) is BotOptions options)
        {
            dialog.VerboseErrors = options.VerboseErrors;
        }

        // Propagate the consumer's static-text provider so dialogs read the same text as the
        // controller. Best-effort: only set when a provider is registered.
        if (_serviceProvider.GetService(typeof(IBotTextProvider)) is IBotTextProvider textProvider)
        {
            dialog.Text = textProvider;
        }

        return dialog;
    }
}
