/*
 * Completes an ActionBlock and then awaits its Completion, so items already queued are processed
 * first; a null block returns at once.
 */
using System.Threading.Tasks.Dataflow;

namespace Peldera.Infra;

public static class ActionBlockExtensions
{
    public static async Task CompleteAndWaitAsync<TActionBlock>(this ActionBlock<TActionBlock> actionBlock)
    {
        if (actionBlock == null)
        {
            return;
        }

        actionBlock.Complete();
        await actionBlock.Completion;
    }
}
