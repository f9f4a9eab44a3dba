/*
 * One form action that takes parameters and asynchronously returns a string.
 */
using System.Threading.Tasks;

namespace FormioEngineStandard.Strategy
{
    public interface IFormioActionStrategy
    {
        Task<string> Exec(FormioActionStrategyParams formioActionStrategyParams);
    }
}
