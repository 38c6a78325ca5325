/*
 * Gives the engine one sync rule for each item state, looked up by that state.
 */
using System.Collections.Generic;
using Sync.Desktop.Core.Engine.Impl.Rules;
using Sync.Desktop.Core.Items.StateMachine;

namespace Sync.Desktop.Core.Engine
{
    public interface ISyncEngineRuleProvider
    {
        IDictionary<ItemState, SyncEngineRule> GetRules();
    }
}
