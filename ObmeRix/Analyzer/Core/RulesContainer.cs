/*
 * Groups rule types by every interface derived from IRule, other than three base interfaces, and
 * stores each type's public parameterless constructor. The constructor builds this map once by
 * reflection. GetOriginalRulesContainer then creates a new container that shares the map and
 * instantiates the rules per interface. It creates each rule type at most once and reuses that
 * instance in every group whose interface it implements. It skips rules disabled by code, group or
 * settings and assigns configuration to configurable rules. Content is filled only in containers
 * returned by GetOriginalRulesContainer.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reflection;

using BelraVex.ObmeRix.Analyzer.Rules;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;


namespace BelraVex.ObmeRix.Analyzer.Core {
	public class RulesContainer {
		Dictionary<Type, ImmutableArray<ConstructorInfo>> SeparatedTypes { get; }
		Dictionary<Type, IEnumerable<IRule>> Content { get; }

		/// <summary>
		/// Dictionary lookup, so an interface with no group throws KeyNotFoundException.
		/// </summary>
		public IEnumerable<IRule>? this [Type index] => Content[index];

		/// <summary>
		/// Passing initialize false leaves the constructor map empty, so derived containers have no
		/// groups.
		/// </summary>
		public RulesContainer(IEnumerable<Type> ruleTypesToUse, bool ignoreDisableRules = false, bool initialize = true) {
			SeparatedTypes = new Dictionary<Type, ImmutableArray<ConstructorInfo>>();
			Content = new Dictionary<Type, IEnumerable<IRule>>();

			if( initialize )
				Initialize(ruleTypesToUse, ignoreDisableRules);
		}

		/// <summary>
		/// The map is shared by reference, not copied, so all derived containers see the same
		/// constructor lists.
		/// </summary>
		RulesContainer(Dictionary<Type, ImmutableArray<ConstructorInfo>> separatedTypes) {
			SeparatedTypes = separatedTypes;
			Content = new Dictionary<Type, IEnumerable<IRule>>();
		}

		void Initialize(IEnumerable<Type> ruleTypesToUse, bool ignoreDisableRules) {
			try {
				var typeRuleBase = typeof(IRule);
				var anotherType = new[] { typeRuleBase, typeof(ISingleErrorCodeRule), typeof(IAliasedRule) };

				// Under Mono the few types that stand on WPF cannot be loaded; the rule interfaces
				// are among the types that can.
				Type[] types;
				// On a partial load, the Types array holds null for each type that failed, and
				// those entries are dropped.
				try { types = typeRuleBase.Assembly.GetTypes(); }
				catch( ReflectionTypeLoadException e ) { types = e.Types.Where(t => t != null).ToArray(); }

				// Except removes IRule and the two base interfaces, so only the more specific rule
				// interfaces become group keys.
				var intrefaces = types
							.Where(t => t.IsInterface && typeRuleBase.IsAssignableFrom(t))
							.Except(anotherType);

				foreach( var currentRule in intrefaces ) {
					var constructors = ruleTypesToUse
						.Where(t => !t.IsAbstract && (ignoreDisableRules || !t.GetCustomAttributes<DisableRuleAttribute>().Any()) && currentRule.IsAssignableFrom(t))
						.Select(t => t.GetConstructor(new Type[0]))
						.ToImmutableArray();

					SeparatedTypes.Add(currentRule, constructors);
				}
			} catch( Exception e ) {
				// Any failure is logged and swallowed, and groups added before the failure stay in
				// the map.
				EVBENORLogger.LogError(e, "");
			}
		}

		public RulesContainer GetOriginalRulesContainer(PVSRulesConfig rulesConfig, ApplicationSettings settings) {
			// Configs are keyed by rule code, so a duplicate code makes ToDictionary throw; only
			// inactive rule codes and groups are passed on.
			return GetOriginalRulesContainerInternal(
				rulesConfig.GetConfRule().ToDictionary(c => c.RuleCode, c => c.Config),
				rulesConfig.GetRulesActivationStates().Where(asi => !asi.IsActive).Select(asi => asi.RuleCode).ToList(),
				rulesConfig.GetGroupActivationStates().Where(g => !g.IsActive).Select(g => g.AnalyzerGroup),
				settings
			);
		}

		public RulesContainer GetOriginalRulesContainer(Dictionary<string, Dictionary<string, bool>> configs) {
			// With no disabled lists and no settings, CreateRuleIfNotDisabled creates every rule
			// unchecked.
			return GetOriginalRulesContainerInternal(configs, null, null, null);
		}

		RulesContainer GetOriginalRulesContainerInternal(
			Dictionary<string, Dictionary<string, bool>> rulesConfigs,
			IEnumerable<string>? disabledRulesCodes,
			IEnumerable<AnalyzerType>? disabledGroups,
			ApplicationSettings? settings) {

			var rules = new List<IRule>();
			var rulesContainer = new RulesContainer(SeparatedTypes);
			// Remembers constructors of disabled rules so that later groups skip them without
			// instantiating them again.
			var notCreatingRuleConstructors = new HashSet<ConstructorInfo>();

			foreach( var group in SeparatedTypes ) {
				var rulesByIRule = new List<IRule>();

				foreach( var constructor in group.Value ) {
					if( notCreatingRuleConstructors.Contains(constructor) )
						continue;

					// Matches by exact type. For example, if type R implements interfaces IA and
					// IB, the IA group creates R and the IB group reuses the same instance.
					var originalImplementation = rules.FirstOrDefault(commonListRule => commonListRule.GetType() == constructor.DeclaringType);

					if( originalImplementation is null ) {
						//Appropriate rule not found for creating.
						if( !CreateRuleIfNotDisabled(constructor, disabledRulesCodes, disabledGroups, settings, out originalImplementation) ) {
							//Rule is disabled. It's info will get deleting from searching.
							notCreatingRuleConstructors.Add(constructor);
							continue;
						}

						//Rule isn't disabled. It's new rule.
						rules.Add(originalImplementation);

						// Config is set once, when the instance is first created.
						if( originalImplementation is IConfigurableRule configurable )
							configurable.Config = GetRuleConfig(rulesConfigs, configurable);
					}

					rulesByIRule.Add(originalImplementation);
				}

				// A group whose rules are all disabled still gets its key, with an empty list.
				rulesContainer.Content.Add(group.Key, rulesByIRule);
			}

			return rulesContainer;
		}

		static bool CreateRuleIfNotDisabled(
			ConstructorInfo constructor,
			IEnumerable<string>? disabledRuleCodes,
			IEnumerable<AnalyzerType>? disabledGroups,
			ApplicationSettings? settings,
			out IRule? rule) {

			// The instance is created before any check, because the codes and group that decide
			// disabling are read from the instance itself.
			var created = (IRule) constructor.Invoke(new object[0]);

			//Check for needs to create and looking for disable rules.
			if( disabledRuleCodes is null && settings is null ) {
				rule = created;
				return true;
			}

			rule = null;

			// Aliased rules are tested first, so a type that is both aliased and IRuleInfo takes
			// this path. It is dropped only if every alias is disabled. For aliases A and B with
			// only A disabled, A.IsEnabled becomes false and the rule is kept.
			if( created is IAliasedRule aliased ) {
				var isDisebled = true;

				foreach( var ruleInfo in aliased.RuleAliases ) {
					if( IsRuleInfoDisabled(disabledRuleCodes, disabledGroups, settings, ruleInfo) ) {
						ruleInfo.IsEnabled = false;
						continue;
					}

					isDisebled = false;
				}

				if( isDisebled )
					return false;
			} else if( created is IRuleInfo ruleInfo ) {
				if( IsRuleInfoDisabled(disabledRuleCodes, disabledGroups, settings, ruleInfo) )
					return false;
			} else
				throw new ArgumentException(string.Format(AnalyzerResources.ErrorUnexpectedRuleType, nameof(IRuleInfo), nameof(IAliasedRule)));

			rule = created;
			return true;
		}

		/// <summary>
		/// Checks run in order: the settings for the analyzer type, then the disabled groups, then
		/// the disabled rule codes.
		/// </summary>
		static bool IsRuleInfoDisabled(IEnumerable<string>? disabledRuleCodes, IEnumerable<AnalyzerType>? disabledGroups, ApplicationSettings? settings, IRuleInfo ruleInfo) {
			//Is analyzer type disabled in exe config.
			if( IsAnalyzerTypeDisabled(settings, ruleInfo.AnalyzerType) )
				return true;

			//Analyzer type not disabled. Search for disable in rules config.
			if( disabledGroups != null && disabledGroups.Contains(ruleInfo.AnalyzerType) )
				return true;

			if( disabledRuleCodes is null )
				return false;

			return disabledRuleCodes.Contains(ruleInfo.ErrorCode);
		}

		static bool IsAnalyzerTypeDisabled(ApplicationSettings? settings, AnalyzerType analyzerType) {
			if( settings is null )
				return false;

			// Only the General and OWASP types can be switched off through settings.
			return analyzerType switch {
				AnalyzerType.General => settings.DisableGAAnalysisCs,
				AnalyzerType.OWASP => settings.DisableOWASPAnalysisCs,
				_ => false,
			};
		}

		/// <summary>
		/// IRuleInfo is checked before IAliasedRule here. For aliased rules, the first alias in
		/// order that has a config wins. With no match, an empty dictionary is returned, not null.
		/// </summary>
		static ImmutableDictionary<string, bool>? GetRuleConfig(Dictionary<string, Dictionary<string, bool>> rulesConfigs, IConfigurableRule rule) {
			Dictionary<string, bool>? currentConfig;

			if( rule is IRuleInfo ruleInfo ) {
				if( rulesConfigs.TryGetValue(ruleInfo.ErrorCode, out currentConfig) )
					return currentConfig.ToImmutableDictionary();

				return ImmutableDictionary<string, bool>.Empty;
			}

			if( rule is IAliasedRule aliased ) {
				foreach( var ruleAlias in aliased.RuleAliases ) {
					if( rulesConfigs.TryGetValue(ruleAlias.ErrorCode, out currentConfig) )
						return currentConfig.ToImmutableDictionary();
				}

				return ImmutableDictionary<string, bool>.Empty;
			}

			throw new ArgumentException(string.Format(AnalyzerResources.ErrorUnexpectedRuleType, nameof(IRuleInfo), nameof(IAliasedRule)));
		}
	}
}
