/*
 * Resolves a strategy from a type name and caches the last one, reusing it while the same type is
 * requested. Unknown names, and types that do not implement the interface, yield null.
 */
using System;

namespace FormioEngineStandard.Strategy
{
    public class FormioActionStrategyActivator
    {
        private IFormioActionStrategy _strategy;

        public IFormioActionStrategy GetStrategy(string concreteStrategyTypeName)
        {
            var type = Type.GetType(concreteStrategyTypeName);
            if (type == null) return null;

            if ((_strategy != null) && (_strategy.GetType() == type))
                return _strategy;

            _strategy = Activator.CreateInstance(type) as IFormioActionStrategy;
            return _strategy;
        }
    }
}
