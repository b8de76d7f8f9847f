/*
 * Reports a project-level error when code calls, constructs or reads a property of a symbol that
 * comes from a referenced assembly whose name and version match entries in a vulnerability storage
 * loaded once from resources. Each visit resolves the symbol, checks its containing assembly, then
 * walks that assembly's referenced assemblies recursively, carrying the chain of assemblies walked
 * so far. A match is traced back to an assembly or package reference of the project to build the
 * message. Findings are keyed by assembly name and version, so repeated usages merge and a direct
 * usage outranks a transitive one. Name and version pairs with no matches are cached in a static
 * set shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.SCA.Common;
using System.Text.RegularExpressions;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V5625CSharpRule : ISingleErrorCodeRule, IVisitInvocationExpressionRule, IVisitObjectCreationExpressionRule, IVisitMemberAccessExpressionRule
    {
        /// <summary>
        /// Limit on the length of the transitive chain: the used assembly and up to three further
        /// levels of its references are looked up, and references of the fourth level are not
        /// walked.
        /// </summary>
        private const int MaxTransitiveDepth = 3;
        
        private static HashSet<string> _assembliesWithoutVulnerabilities = new HashSet<string>();
        /// <summary>
        /// Set once per instance by the first visit and used for assemblies that carry no
        /// TargetFrameworkAttribute.
        /// </summary>
        private string _fallbackAssembliesTargetFramework = null;

        private const string ReferencedItemType_Package = "package";
        private const string ReferencedItemType_Assembly = "assembly";

        public string ErrorCode => "V5625";

        public uint Level => 2;

        public uint CWEId => 1352;

        public AnalyzerType AnalyzerType => AnalyzerType.OWASP;

        private static readonly Type _targetFrameworkAttributeType = typeof(System.Runtime.Versioning.TargetFrameworkAttribute);

        /// <summary>
        /// Volatile so the unlocked null check in EnsureStorageLoaded sees a fully assigned storage
        /// published by another thread.
        /// </summary>
        private static volatile VulnerabilitiesStorage? _vulnerabilitiesStorage = null;
        private static readonly object _lock = new object();

        private static IEnumerable<SpecificPackageVersionVulnerability> FindExactVulnerabilitiesInfo(string? targetFramework, string assemblyName, Version version)
        {
            EnsureStorageLoaded();

            // With no known framework the lookup matches on assembly name and version only.
            if (targetFramework == null)
            {
                return _vulnerabilitiesStorage!.GetVulnerabilitiesForAssembly(assemblyName, version);
            }
            
            return _vulnerabilitiesStorage!.GetVulnerabilitiesForAssembly(targetFramework, assemblyName, version, false);
        }

        /// <summary>
        /// Double-checked locking: the storage is deserialized at most once per process, and later
        /// calls skip the lock.
        /// </summary>
        private static void EnsureStorageLoaded()
        {
            if (_vulnerabilitiesStorage == null)
            {
                lock (_lock)
                {
                    if (_vulnerabilitiesStorage == null)
                    {
                        _vulnerabilitiesStorage = VulnerabilitiesSerializer.LoadVulnerabilities(AnalyzerResources.ScaStorage);
                    }
                }
            }
        }

        public void VisitInvocationExpression(SemanticModelAdapter model, VisitInfo visitInfo, InvocationExpressionSyntax node, AnalysisResults results)
        {
            EnsureFallbackTargetFrameworkIsDefined(model);
            ProcessSymbolUsage(model.GetSymbol(node), results);
        }

        public void VisitObjectCreationExpression(SemanticModelAdapter model, VisitInfo visitInfo, ObjectCreationExpressionSyntax node, AnalysisResults results)
        {
            EnsureFallbackTargetFrameworkIsDefined(model);
            ProcessSymbolUsage(model.GetSymbol(node), results);
        }

        /// <summary>
        /// Only property accesses are handled here, because method calls and constructions arrive
        /// through the other two visit methods.
        /// </summary>
        public void VisitMemberAccessExpression(SemanticModelAdapter model, VisitInfo visitInfo, MemberAccessExpressionSyntax node, AnalysisResults results)
        {
            EnsureFallbackTargetFrameworkIsDefined(model);
            if (model.TryGetSymbol<IPropertySymbol>(node, out IPropertySymbol nodeSymbol))
            {
                ProcessSymbolUsage(nodeSymbol, results);
            }
        }

        private void EnsureFallbackTargetFrameworkIsDefined(SemanticModelAdapter model)
        {
            if (_fallbackAssembliesTargetFramework != null)
            {
                return;
            }
            
            // For NET the raw moniker is used as it is. Other types get the ".Type,Version=vX"
            // form, the same shape as the string GetAssemblyTargetFramework reads from the
            // attribute. For example, a type rendering as NETFramework with version 4.7.2 gives
            // ".NETFramework,Version=v4.7.2".
            if (model.TFInfo.Type == TargetFrameworkType.NET)
            {
                _fallbackAssembliesTargetFramework = model.TFInfo.Raw;
            }
            else
            {
                _fallbackAssembliesTargetFramework = $".{model.TFInfo.Type},Version=v{model.TFInfo.Version.GetFullVersionString()}";
            }
        }

        private void ProcessSymbolUsage(ISymbol symbol, AnalysisResults results)
        {
            if (symbol == null)
            {
                return;
            }

            // Symbols declared in the compilation's own source are skipped, because only metadata
            // from dependencies can match the storage.
            if (!IsSymbolFromExternalDependency(symbol))
            {
                return;
            }

            var assembly = symbol.ContainingAssembly;
            if (assembly == null)
            {
                return;
            }

            // The chain starts empty, which marks the used assembly as a direct usage.
            ProcessAssembly(assembly, results, ImmutableArray<(string, string)>.Empty);
        }

        private void ProcessAssembly(IAssemblySymbol assembly, AnalysisResults results, ImmutableArray<(string Name, string Version)> transitiveChain)
        {
            // Name and version pairs cached as having no matches skip the storage lookup, but their
            // references are still walked. An assembly with no matches can still depend on one that has them.
            if (!IsAssemblyWithoutVulnerabilities($"{assembly.Identity.Name}:{assembly.Identity.Version}"))
            {
                ProcessPotentiallyVulnerableAssembly(assembly, results, transitiveChain);
            }

            ProcessReferencedAssemblies(assembly, results, transitiveChain);
        }

        /// <summary>
        /// The assembly's own target framework attribute takes precedence over the project-wide
        /// fallback.
        /// </summary>
        private void ProcessPotentiallyVulnerableAssembly(IAssemblySymbol assembly, AnalysisResults results, ImmutableArray<(string Name, string Version)> transitiveChain)
        {
            var assemblyIdentity = assembly.Identity;

            var foundVulnerabilities = FindExactVulnerabilitiesInfo(GetAssemblyTargetFramework(assembly) ?? _fallbackAssembliesTargetFramework, assemblyIdentity.Name, assemblyIdentity.Version);
            if (foundVulnerabilities.Any())            
            {
                var vulnerabilitiesByPackageNames = foundVulnerabilities.GroupBy(info => info.PackageName);
                // An error is added only when every match belongs to a single package name.
                if (vulnerabilitiesByPackageNames.CountEqualTo(1))
                {
                    var firstVulnerabilityPackage = vulnerabilitiesByPackageNames.Single();
                    AppendSinglePackageVulnerabilityError(
                        assemblyIdentity,
                        firstVulnerabilityPackage.Key, 
                        firstVulnerabilityPackage, 
                        transitiveChain, 
                        results);
                }
            }
            else
            {
                // Recorded only when the lookup returns nothing, so later visits skip the lookup
                // for this name and version.
                AddSafeAssembly($"{assemblyIdentity.Name}:{assemblyIdentity.Version}");
            }
        }

        /// <summary>
        /// Finds which project reference the finding is reported against. For a transitive usage
        /// that is the reference behind the first chain entry. For a direct usage it is the
        /// assembly itself or its package. If no project reference matches, nothing is reported.
        /// </summary>
        private void AppendSinglePackageVulnerabilityError(AssemblyIdentity assemblyIdentity, string packageName, IEnumerable<SpecificPackageVersionVulnerability> singlePackageVulnerabilities, ImmutableArray<(string Name, string Version)> transitiveChain, AnalysisResults results)
        {
            string foundMessage;

            var projectAssemblyReferences = results.AssemblyReferences;
            var projectPackageReferences = results.PackageReferences;

            if (transitiveChain.Length > 0)
            {
                // The first chain entry is always the assembly that user code touched directly,
                // because ProcessReferencedAssemblies appends before recursing.
                var directlyReferencedAssembly = transitiveChain[0];
                string referencedName;
                string referencedVersion;
                string referencedItemType;

                // An exact assembly reference name wins. Otherwise the package whose normalized
                // name best matches the assembly name is used.
                if (projectAssemblyReferences.Any(reference => reference.Name == directlyReferencedAssembly.Name))
                {
                    referencedName = directlyReferencedAssembly.Name;
                    referencedVersion = directlyReferencedAssembly.Version;
                    referencedItemType = ReferencedItemType_Assembly;
                } 
                else if (TryFindTheMostAppropriatePackageReference(directlyReferencedAssembly.Name, projectPackageReferences, out var packageReferenceName, out var packageReferenceVersion))
                {
                    referencedName = packageReferenceName;
                    referencedVersion = packageReferenceVersion;
                    referencedItemType = ReferencedItemType_Package;
                }
                else
                {
                    return;
                }

                referencedName = referencedName.Trim();
                referencedVersion = referencedVersion.Trim();

                var groupedByGeneralVulnerabilities = singlePackageVulnerabilities.GroupBy(vulnerability => vulnerability.GeneralVulnerability);
                
                foundMessage = BuildTransitiveUsageMessage(
                    assemblyIdentity,
                    packageName,
                    referencedName, 
                    referencedVersion,
                    referencedItemType,
                    groupedByGeneralVulnerabilities.Count() > 1, 
                    singlePackageVulnerabilities,
                    transitiveChain
                );
            }
            else
            {
                var vulnerabilities = singlePackageVulnerabilities;
                string referencedName;
                string referencedVersion;
                string referencedItemType;

                if (projectAssemblyReferences.Any(assemblyReference => assemblyReference.Name == assemblyIdentity.Name))
                {
                    referencedName = assemblyIdentity.Name;
                    referencedVersion = assemblyIdentity.Version.ToString();
                    referencedItemType = ReferencedItemType_Assembly;
                }
                else 
                {
                    // The references are value tuples, so with no matching package FirstOrDefault
                    // gives a tuple whose Version is null, and the method returns.
                    string? packageVersionInProject = projectPackageReferences.FirstOrDefault(reference => reference.Name == packageName).Version;
                    if (packageVersionInProject == null)
                    {
                        return;
                    }

                    referencedName = packageName;
                    referencedVersion = packageVersionInProject;
                    referencedItemType = ReferencedItemType_Package;

                    // A package reference narrows the matches to entries for the exact version the
                    // project declares. If none remain, the check below returns without an error.
                    vulnerabilities = singlePackageVulnerabilities.Where(vulnerability => vulnerability.PackageVersion == packageVersionInProject);
                }
                
                if (!vulnerabilities.Any())
                {
                    return;
                }

                referencedName = referencedName.Trim();
                referencedVersion = referencedVersion.Trim();
            
                var groupedByGeneralVulnerabilities = vulnerabilities.GroupBy(vulnerability => vulnerability.GeneralVulnerability);
                var multipleGeneralVulnerabilities = groupedByGeneralVulnerabilities.Count() > 1;

                if (referencedItemType == ReferencedItemType_Package)
                {
                    foundMessage = BuildPackageDirectUsageMessage(referencedName, referencedVersion, vulnerabilities, multipleGeneralVulnerabilities);
                }
                else
                {
                    foundMessage = BuildAssemblyDirectUsageMessage(referencedName, referencedVersion, packageName, vulnerabilities, multipleGeneralVulnerabilities);
                }
            }

            // The key omits the chain, so the same vulnerable assembly found directly and through
            // references yields one error. The priority is the negated chain length, 0 for direct
            // and -1 to -3 for transitive, and UpdateErrorAction keeps the higher one.
            results.AddOrUpdateUniqueProjectLevelError(
                $"{ErrorCode}:{assemblyIdentity.Name}:{assemblyIdentity.Version}",
                ErrorCode, 
                AnalyzerType,
                transitiveChain.Length > 0 ? 2u : 1u,
                foundMessage,
                UpdateErrorAction,
                -transitiveChain.Length
            );
        }

        private string BuildAssemblyDirectUsageMessage(string assemblyName, string assemblyVersion, string packageName, IEnumerable<SpecificPackageVersionVulnerability> vulnerabilities, bool multipleGeneralVulnerabilities)
        {
            // Trim drops the separating space when the version is empty.
            var foundMessageBuilder = (assemblyName + " " + assemblyVersion).Trim();

            if (multipleGeneralVulnerabilities)
            {
                return string.Format(AnalyzerResources.V5625MessageAssemblyDirectUsage, foundMessageBuilder, packageName, GetVulnerabilityIdentifiersString(vulnerabilities));
            }
            else
            {
                // With a single general vulnerability, every match shares it, so the first one
                // supplies the identifiers and the comment.
                var vulnerability = vulnerabilities.First();
                return string.Format(AnalyzerResources.V5625MessageAssemblyDirectUsageSingleCVE, foundMessageBuilder, packageName, GetVulnerabilityIdentifiersString(vulnerability), vulnerability.Comment);
            }
        }

        private string BuildPackageDirectUsageMessage(string packageName, string packageVersion, IEnumerable<SpecificPackageVersionVulnerability> vulnerabilities, bool multipleGeneralVulnerabilities)
        {
            var foundMessageBuilder = (packageName + " " + packageVersion).Trim();

            if (multipleGeneralVulnerabilities)
            {
                return string.Format(AnalyzerResources.V5625MessagePackageDirectUsage, foundMessageBuilder, GetVulnerabilityIdentifiersString(vulnerabilities));
            }
            else
            {
                var vulnerability = vulnerabilities.First();
                return string.Format(AnalyzerResources.V5625MessagePackageDirectUsageSingleCVE, foundMessageBuilder, GetVulnerabilityIdentifiersString(vulnerability), vulnerability.Comment);
            }
        }

        private string BuildTransitiveUsageMessage(AssemblyIdentity assemblyIdentity, string packageName, string referencedName, string referencedVersion, string referencedItemType, bool multipleGeneralVulnerabilities, IEnumerable<SpecificPackageVersionVulnerability> singlePackageVulnerabilities, ImmutableArray<(string Name, string Version)> transitiveChain)
        {
            // A chain of one means the vulnerable assembly is referenced straight from the
            // directly used one. Longer chains add " indirectly".
            var transitiveText = transitiveChain.Length > 1 ? " indirectly" : string.Empty;
            if (multipleGeneralVulnerabilities)
            {
                return string.Format(AnalyzerResources.V5625MessageTransitiveUsage, referencedItemType, (referencedName + " " + referencedVersion).Trim(), transitiveText, assemblyIdentity.Name, assemblyIdentity.Version, packageName, GetVulnerabilityIdentifiersString(singlePackageVulnerabilities));
            }
            else
            {
                var vulnerability = singlePackageVulnerabilities.First();
                return string.Format(AnalyzerResources.V5625MessageTransitiveUsageSingleCVE, referencedItemType, (referencedName + " " + referencedVersion).Trim(), transitiveText, assemblyIdentity.Name, assemblyIdentity.Version, packageName, GetVulnerabilityIdentifiersString(vulnerability), vulnerability.Comment);
            }
        }

        /// <summary>
        /// Strict greater-than against a starting rate of 0 rejects the -1 rate and keeps the
        /// earliest reference on ties. For assembly "Foo.Bar.Core" with packages "Foo" and
        /// "foo.bar", the rates are 80 and 80, so "Foo" is chosen.
        /// </summary>
        private bool TryFindTheMostAppropriatePackageReference(string assemblyName, (string Name, string Version)[] projectPackageReferences, out string? packageName, out string? packageVersion)
        {
            const int defaultRate = 0;

            int highestRate = defaultRate;
            packageName = null;
            packageVersion = null;

            foreach (var (referenceName, referenceVersion) in projectPackageReferences)
            {
                var assemblyReferenceRate = EstimateCorrespondence(assemblyName, referenceName);
                if (assemblyReferenceRate > highestRate)
                {
                    highestRate = assemblyReferenceRate;
                    (packageName, packageVersion) = (referenceName, referenceVersion);
                }
            }

            return packageName != null;
        }

        /// <summary>
        /// Returns 100 when the normalized names are equal, 80 when the assembly name starts with
        /// the package name, and -1 otherwise. For example, "My.Lib.Extensions" against "my-lib"
        /// gives "mylibextensions" against "mylib", which rates 80.
        /// </summary>
        private int EstimateCorrespondence(string assemblyName, string packageName)
        {
            const int notCorrespondingRate = -1;
            const int sameRate = 100;
            const int startsWithRate = 80;

            var processedAssemblyName = NormalizeName(assemblyName);
            var processedPackageName = NormalizeName(packageName);
            if (processedAssemblyName == processedPackageName)
            {
                return sameRate;
            }
            
            if (processedAssemblyName.StartsWith(processedPackageName))
            {
                return startsWithRate;
            }

            return notCorrespondingRate;
        }

        /// <summary>
        /// Lowercases the name and removes hyphens, dots, underscores and whitespace, so
        /// "Foo_Bar.Baz" becomes "foobarbaz".
        /// </summary>
        private static string NormalizeName(string name)
        {
            return Regex.Replace(name.ToLower(), @"[-._\s]", "");
        }

        /// <summary>
        /// Merge callback for errors sharing one key. It assumes both errors are present and
        /// returns the one to keep, together with its priority.
        /// </summary>
        private ErrorInfo? UpdateErrorAction(ErrorInfo? existingError, int existingPriority, ErrorInfo? newError, int newPriority, out int updatedPriority)
        {
            bool NeedToReplace(ErrorInfo a, int aPriority, ErrorInfo b, int bPriority)
            {
                // A higher priority always wins, so a direct usage at 0 replaces a transitive one
                // at -2.
                if (bPriority != aPriority)
                {
                    return bPriority > aPriority;
                }

                // At equal priority, the error with the lower Level is kept, so level 1 is
                // preferred over level 2.
                if (a.Level != b.Level)
                {
                    return a.Level > b.Level;
                }

                // The remaining tie-breaks make the choice independent of visit order: identical
                // messages keep the existing error, then the shorter message wins, then the one
                // that sorts first by CompareTo.
                if (a.Message == b.Message)
                {
                    return false;
                }

                if (a.Message.Length > b.Message.Length)
                {
                    return true;
                }
                else if (a.Message.Length < b.Message.Length)
                {
                    return false;
                }

                return a.Message.CompareTo(b.Message) > 0;
            }

            if (NeedToReplace(existingError!, existingPriority, newError!, newPriority))
            {
                updatedPriority = newPriority;
                return newError;
            }
            
            updatedPriority = existingPriority;
            return existingError;
        }

        private string GetVulnerabilityIdentifiersString(IEnumerable<SpecificPackageVersionVulnerability> vulnerabilities)
        {
            // Identifiers are collected from every general vulnerability and deduplicated, then
            // joined with ", ".
            var identifiers = vulnerabilities.SelectMany(vulnerability => vulnerability.GeneralVulnerability.VulnerabilitiesIds).Distinct();
            return string.Join(", ", identifiers);
        }

        private string GetVulnerabilityIdentifiersString(SpecificPackageVersionVulnerability vulnerability)
        {
            var identifiers = vulnerability.VulnerabilityIdentifiers;
            return string.Join(", ", identifiers);
        }

        /// <summary>
        /// Returns the first constructor argument of the first TargetFrameworkAttribute as a
        /// string, or null when the attribute is absent or has no string argument.
        /// </summary>
        private string? GetAssemblyTargetFramework(IAssemblySymbol assembly)
        {
            return assembly
                .GetAttributes()
                .Where(attrInfo => TypeUtils.AreTypesEqual(attrInfo.AttributeClass, _targetFrameworkAttributeType))
                .FirstOrDefault()?
                .ConstructorArguments
                .FirstOrDefault()
                .Value as string;
        }

        private void ProcessReferencedAssemblies(IAssemblySymbol assembly, AnalysisResults results, ImmutableArray<(string Name, string Version)> transitiveChain)
        {
            // Check against MaxTransitiveDepth: at a chain length of 3, the current assembly has
            // already been looked up, but its references are not walked.
            if (transitiveChain.Length >= MaxTransitiveDepth)
                return;

            // ImmutableArray.Add returns a new array, so sibling branches of the walk each keep
            // their own chain.
            transitiveChain = transitiveChain.Add((assembly.Name, assembly.Identity.Version.ToString()));

            // Only the first module's references are walked.
            foreach (var referencedAssembly in assembly.Modules.First().ReferencedAssemblySymbols)
            {
                ProcessAssembly(referencedAssembly, results, transitiveChain);
            }
        }

        private bool IsSymbolFromExternalDependency(ISymbol symbol)
        {
            // Implicitly declared methods, such as a default constructor, have no syntax even in
            // source, so their containing symbol decides instead.
            if (symbol.Kind == SymbolKind.Method && symbol.IsImplicitlyDeclared)
            {
                symbol = symbol.ContainingSymbol;
            }
            
            // Having no declaring syntax means the symbol was loaded from metadata rather than
            // from this compilation's source.
            return symbol.DeclaringSyntaxReferences.Length == 0;
        }

        private static bool IsAssemblyWithoutVulnerabilities(string assemblyName)
        {
            lock (_assembliesWithoutVulnerabilities)
            {
                return _assembliesWithoutVulnerabilities.Contains(assemblyName);
            }
        }

        private static void AddSafeAssembly(string assemblyName)
        {
            lock (_assembliesWithoutVulnerabilities)
            {
                _assembliesWithoutVulnerabilities.Add(assemblyName);
            }
        }
    }
}
