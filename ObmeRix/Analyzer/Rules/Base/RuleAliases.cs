using System.Collections;
using System.Collections.Generic;

namespace BelraVex.ObmeRix.Analyzer.Rules.Base
{
    /// <summary>
    /// The aliases of a rule, each under its number; enumerated in the order of the numbers.
    /// </summary>
    public class RuleAliases : IEnumerable<RuleAlias>
    {
        private readonly SortedDictionary<int, RuleAlias> _aliases = new SortedDictionary<int, RuleAlias>();

        public RuleAliases(params (int number, RuleAlias alias)[] aliases)
        {
            foreach (var (number, alias) in aliases)
                _aliases.Add(number, alias);
        }

        public IEnumerator<RuleAlias> GetEnumerator() => _aliases.Values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
