using Bot.Library.Abstractions;
using Bot.Library.Dialogs;
using Microsoft.Extensions.DependencyInjection;
using Telegram.Bot.Types;

namespace Bot.Library.Infrastructure;

/// <summary>
/// Scope-per-update dispatcher generic over the consumer's one-and-only
/// <see cref="BotController"/> subclass.
///
/// Each update is processed inside a freshly created <see cref="IServiceScope"/>: the
/// controller, its dependencies, dialog factory and any resolved dialogs are all scoped
/// per update.
/// </summary>
public class BotUpdateDispatcher<TController> : IBotUpdateDispatcher
    where TController : BotController
{
    private readonly IServiceScopeFactory _scopeFactory;

    public BotUpdateDispatcher(IServiceScopeFactory scopeFactory)
    {
        _scopeFactory = scopeFactory;
    }

    public async Task DispatchAsync(Update update, CancellationToken cancellationToken = default)
    {
        // Disposing the scope at the end releases the controller and every scoped service,
        // including dialogs, once this update finishes.
        using var scope = _scopeFactory.CreateScope();
        var controller = scope.ServiceProvider.GetRequiredService<TController>();
        // Exceptions propagate to the caller; the scope is still disposed by the using
        // declaration.
        await controller.ProcessAsync(update, cancellationToken);
    }
}
