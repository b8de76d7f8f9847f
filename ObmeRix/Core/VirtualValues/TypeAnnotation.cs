/*
 * Tracks one ObjectTypeInfo fact per type symbol about what a value's type is known to be, and
 * combines such facts as they accumulate. A fact arrives either from a syntax node, whose type is
 * resolved through the SemanticModelAdapter, or from another annotation. It is merged by OrLogic
 * or AndLogic, two symmetric tables over six states. Queries read back an exact entry with
 * GetInfoAboutType, or summarize entries related through base classes or interfaces with
 * CheckInParents. Copies get their own dictionary with the same comparer, so later merges on one
 * annotation do not touch the other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using Microsoft.CodeAnalysis;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public class TypeAnnotation : IVariableAnnotation
    {
        #region properties
        public SyntaxNode OriginatingNode { get; private set; }
        /// <summary>
        /// Keyed with SymbolEqualityComparer.Default, which ignores nullable annotations, so string
        /// and string? share one entry. Each type holds exactly one fact, and merges overwrite it
        /// in place.
        /// </summary>
        private Dictionary<ITypeSymbol, ObjectTypeInfo> _allTypes = new(SymbolEqualityComparer.Default);

        /// <summary>
        /// Empty when no type has been recorded, otherwise the prefix followed by AllTypeInfo, e.g.
        /// "Type: IsType Stream,NotType String".
        /// </summary>
        public string TypeString
        {
            get
            {
                if (!_allTypes.Any())
                {
                    return String.Empty;
                }
                return "Type: " + AllTypeInfo;
            }
        }

        /// <summary>
        /// Each entry prints as the fact and then the simple type name, joined by commas with no
        /// space. The name is not namespace-qualified, so same-named types from different
        /// namespaces print alike.
        /// </summary>
        public string AllTypeInfo => string.Join(",", _allTypes.Select((item => $"{item.Value} {item.Key.Name}")));
        #endregion


        public TypeAnnotation()
        {
        }

        /// <summary>
        /// Adopts the given dictionary as it is, without copying, so the caller hands over one
        /// built with the symbol comparer and does not keep using it.
        /// </summary>
        private TypeAnnotation(Dictionary<ITypeSymbol, ObjectTypeInfo> allTypes)
        {
            _allTypes = allTypes;
        }


        /// <summary>
        /// OR-merges one fact for the type of node; if the adapter resolves no type symbol, the
        /// annotation is left unchanged.
        /// </summary>
        public void AppendTypeOr(SemanticModelAdapter model, SyntaxNode node, ObjectTypeInfo infoType)
        {
            var typeSymbol = model.GetTypeSymbol(node);
            if (typeSymbol == null)
            {
                return;
            }
            OrLogic(typeSymbol, infoType);
        }

        /// <summary>
        /// AND-merges one fact for the type of node; a node with no resolvable type symbol is
        /// ignored, as in AppendTypeOr.
        /// </summary>
        public void AppendTypeAnd(SemanticModelAdapter model, SyntaxNode node, ObjectTypeInfo infoType)
        {
            var typeSymbol = model.GetTypeSymbol(node);
            if (typeSymbol == null)
            {
                return;
            }
            AndLogic(typeSymbol, infoType);
        }

        /// <summary>
        /// Folds every entry of the given annotation into this one with OrLogic, one type at a
        /// time; the argument itself is only read.
        /// </summary>
        public void AppendTypeOr(TypeAnnotation left)
        {
            foreach (var rightPair in left._allTypes)
            {
                OrLogic(rightPair.Key, rightPair.Value);
            }
        }

        /// <summary>
        /// Folds every entry of the given annotation into this one with AndLogic; types present
        /// only here keep their current fact.
        /// </summary>
        public void AppendTypeAnd(TypeAnnotation left)
        {
            foreach (var rightPair in left._allTypes)
            {
                AndLogic(rightPair.Key, rightPair.Value);
            }
        }

        /// <summary>
        /// Joins an incoming fact with the stored one, and the table is symmetric, so argument
        /// order never changes the result. Empty is the neutral element: Empty with X gives X.
        /// Disagreeing answers weaken to a possibility or to Unknown: IsType with NotType gives
        /// Unknown, IsType with Unknown gives Possible, NotType with Unknown gives PossibleNot, and
        /// Possible with PossibleNot gives Unknown.
        /// </summary>
        private void OrLogic(ITypeSymbol typeSymbol, ObjectTypeInfo typeInfo)
        {
            // A symbol whose FullName() equals the runtime name of System.Object is dropped, so
            // object never gets an entry.
            if (typeSymbol.FullName() == typeof(object).FullName)
            {
                return;
            }
            // A type seen for the first time takes the incoming fact unchanged, which is the same
            // result as combining it with Empty.
            if (_allTypes.ContainsKey(typeSymbol) == false)
            {
                _allTypes.Add(typeSymbol, typeInfo);
            }
            else if (_allTypes[typeSymbol] != typeInfo)
            {
                // Equal facts skip the switch, so merging a fact with itself changes nothing;
                // otherwise the stored fact selects a row of the table below.
                switch (_allTypes[typeSymbol])
                {
                    // For a stored IsType, only NotType drops it to Unknown and Empty keeps it,
                    // while Possible, PossibleNot and Unknown leave Possible.
                    case ObjectTypeInfo.IsType:
                        if (typeInfo == ObjectTypeInfo.NotType)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.Unknown;
                        }
                        else if (typeInfo == ObjectTypeInfo.Possible)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.Possible;
                        }
                        else if (typeInfo == ObjectTypeInfo.PossibleNot)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.Possible;
                        }
                        else if (typeInfo == ObjectTypeInfo.Empty)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.IsType;
                        }
                        else if (typeInfo == ObjectTypeInfo.Unknown)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.Possible;
                        }
                        break;
                    // This row mirrors the IsType row: IsType gives Unknown, Empty keeps NotType,
                    // and the remaining partners leave PossibleNot.
                    case ObjectTypeInfo.NotType:
                        if (typeInfo == ObjectTypeInfo.IsType)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.Unknown;
                        }
                        else if (typeInfo == ObjectTypeInfo.Possible)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.PossibleNot;
                        }
                        else if (typeInfo == ObjectTypeInfo.PossibleNot)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.PossibleNot;
                        }
                        else if (typeInfo == ObjectTypeInfo.Empty)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.NotType;
                        }
                        else if (typeInfo == ObjectTypeInfo.Unknown)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.PossibleNot;
                        }
                        break;
                    // A stored Possible survives IsType, Empty and Unknown, leans to PossibleNot
                    // when met by NotType, and cancels to Unknown against PossibleNot.
                    case ObjectTypeInfo.Possible:
                        if (typeInfo == ObjectTypeInfo.IsType)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.Possible;
                        }
                        else if (typeInfo == ObjectTypeInfo.NotType)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.PossibleNot;
                        }
                        else if (typeInfo == ObjectTypeInfo.PossibleNot)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.Unknown;
                        }
                        else if (typeInfo == ObjectTypeInfo.Empty)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.Possible;
                        }
                        else if (typeInfo == ObjectTypeInfo.Unknown)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.Possible;
                        }
                        break;
                    case ObjectTypeInfo.PossibleNot:
                        if (typeInfo == ObjectTypeInfo.IsType)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.Possible;
                        }
                        else if (typeInfo == ObjectTypeInfo.NotType)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.PossibleNot;
                        }
                        else if (typeInfo == ObjectTypeInfo.Possible)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.Unknown;
                        }
                        else if (typeInfo == ObjectTypeInfo.Empty)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.PossibleNot;
                        }
                        else if (typeInfo == ObjectTypeInfo.Unknown)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.PossibleNot;
                        }
                        break;
                    // Empty is the identity of OR, so the stored value is simply replaced by the
                    // incoming one.
                    case ObjectTypeInfo.Empty:
                        if (typeInfo == ObjectTypeInfo.IsType)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.IsType;
                        }
                        else if (typeInfo == ObjectTypeInfo.NotType)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.NotType;
                        }
                        else if (typeInfo == ObjectTypeInfo.Possible)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.Possible;
                        }
                        else if (typeInfo == ObjectTypeInfo.PossibleNot)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.PossibleNot;
                        }
                        else if (typeInfo == ObjectTypeInfo.Unknown)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.Unknown;
                        }
                        break;
                    // Unknown takes the direction of any certain or possible partner, turning
                    // IsType into Possible and NotType into PossibleNot, and stays Unknown only
                    // with Empty.
                    case ObjectTypeInfo.Unknown:
                        if (typeInfo == ObjectTypeInfo.IsType)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.Possible;
                        }
                        else if (typeInfo == ObjectTypeInfo.NotType)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.PossibleNot;
                        }
                        else if (typeInfo == ObjectTypeInfo.Possible)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.Possible;
                        }
                        else if (typeInfo == ObjectTypeInfo.PossibleNot)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.PossibleNot;
                        }
                        else if (typeInfo == ObjectTypeInfo.Empty)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.Unknown;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Intersects an incoming fact with the stored one, and like OrLogic the table is
        /// symmetric. Here Unknown is the neutral element and Empty absorbs everything, the reverse
        /// of OrLogic. A certain fact overrides a possibility: IsType with Possible or PossibleNot
        /// stays IsType, and NotType with either stays NotType. Contradictions collapse: IsType
        /// with NotType gives Empty, while Possible with PossibleNot gives Unknown.
        /// </summary>
        private void AndLogic(ITypeSymbol typeSymbol, ObjectTypeInfo typeInfo)
        {
            // Object is skipped here too, so neither merge ever creates an entry for it.
            if (typeSymbol.FullName() == typeof(object).FullName)
            {
                return;
            }
            // A new type is stored with the incoming fact as it is, the same result as AND with
            // Unknown, this table's neutral element.
            if (_allTypes.ContainsKey(typeSymbol) == false)
            {
                _allTypes.Add(typeSymbol, typeInfo);
            }
            else if (_allTypes[typeSymbol] != typeInfo)
            {
                switch (_allTypes[typeSymbol])
                {
                    // IsType is kept against every partner except NotType and Empty, which both
                    // yield Empty.
                    case ObjectTypeInfo.IsType:
                        if (typeInfo == ObjectTypeInfo.NotType)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.Empty;
                        }
                        else if (typeInfo == ObjectTypeInfo.Possible)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.IsType;
                        }
                        else if (typeInfo == ObjectTypeInfo.PossibleNot)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.IsType;
                        }
                        else if (typeInfo == ObjectTypeInfo.Empty)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.Empty;
                        }
                        else if (typeInfo == ObjectTypeInfo.Unknown)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.IsType;
                        }
                        break;
                    // NotType likewise holds against Possible, PossibleNot and Unknown, and
                    // becomes Empty only with IsType or Empty.
                    case ObjectTypeInfo.NotType:
                        if (typeInfo == ObjectTypeInfo.IsType)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.Empty;
                        }
                        else if (typeInfo == ObjectTypeInfo.Possible)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.NotType;
                        }
                        else if (typeInfo == ObjectTypeInfo.PossibleNot)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.NotType;
                        }
                        else if (typeInfo == ObjectTypeInfo.Empty)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.Empty;
                        }
                        else if (typeInfo == ObjectTypeInfo.Unknown)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.NotType;
                        }
                        break;
                    // A certain partner sharpens Possible to IsType or NotType, PossibleNot
                    // cancels it to Unknown, and Empty empties it.
                    case ObjectTypeInfo.Possible:
                        if (typeInfo == ObjectTypeInfo.IsType)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.IsType;
                        }
                        else if (typeInfo == ObjectTypeInfo.NotType)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.NotType;
                        }
                        else if (typeInfo == ObjectTypeInfo.PossibleNot)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.Unknown;
                        }
                        else if (typeInfo == ObjectTypeInfo.Empty)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.Empty;
                        }
                        else if (typeInfo == ObjectTypeInfo.Unknown)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.Possible;
                        }
                        break;
                    case ObjectTypeInfo.PossibleNot:
                        if (typeInfo == ObjectTypeInfo.IsType)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.IsType;
                        }
                        else if (typeInfo == ObjectTypeInfo.NotType)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.NotType;
                        }
                        else if (typeInfo == ObjectTypeInfo.Possible)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.Unknown;
                        }
                        else if (typeInfo == ObjectTypeInfo.Empty)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.Empty;
                        }
                        else if (typeInfo == ObjectTypeInfo.Unknown)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.PossibleNot;
                        }
                        break;
                    // Empty absorbs everything: whatever arrives, the entry stays Empty.
                    case ObjectTypeInfo.Empty:
                        if (typeInfo == ObjectTypeInfo.IsType)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.Empty;
                        }
                        else if (typeInfo == ObjectTypeInfo.NotType)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.Empty;
                        }
                        else if (typeInfo == ObjectTypeInfo.Possible)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.Empty;
                        }
                        else if (typeInfo == ObjectTypeInfo.PossibleNot)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.Empty;
                        }
                        else if (typeInfo == ObjectTypeInfo.Unknown)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.Empty;
                        }
                        break;
                    // Unknown adopts the incoming fact unchanged.
                    case ObjectTypeInfo.Unknown:
                        if (typeInfo == ObjectTypeInfo.IsType)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.IsType;
                        }
                        else if (typeInfo == ObjectTypeInfo.NotType)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.NotType;
                        }
                        else if (typeInfo == ObjectTypeInfo.Possible)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.Possible;
                        }
                        else if (typeInfo == ObjectTypeInfo.PossibleNot)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.PossibleNot;
                        }
                        else if (typeInfo == ObjectTypeInfo.Empty)
                        {
                            _allTypes[typeSymbol] = ObjectTypeInfo.Empty;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Summarizes the facts of every stored type that TypeUtils.IsBaseClassOrInterfaceIntersect
        /// relates to the queried type, and returns Unknown when nothing matches. Empty returns at
        /// once. NotType also returns at once, as NotType, or as Empty after an IsType. IsType and
        /// PossibleNot weaken each other to Possible, and Unknown entries are skipped. Matches are
        /// visited in dictionary enumeration order, which decides mixed cases: IsType then NotType
        /// returns Empty, but NotType first returns NotType before IsType is seen.
        /// </summary>
        public ObjectTypeInfo CheckInParents(ITypeSymbol typeSymbol)
        {
            ObjectTypeInfo result = ObjectTypeInfo.Unknown;
            foreach (var type in _allTypes.Keys.Where(x => TypeUtils.IsBaseClassOrInterfaceIntersect(x, typeSymbol)))
            {
                switch (_allTypes[type])
                {
                    case ObjectTypeInfo.IsType:
                        // Once Possible has been reached, a later IsType does not raise it back to
                        // certainty.
                        if (result != ObjectTypeInfo.Possible)
                        {
                            result = ObjectTypeInfo.IsType;
                        }
                        break;
                    case ObjectTypeInfo.Possible:
                        result = ObjectTypeInfo.Possible;
                        break;
                    case ObjectTypeInfo.Empty:
                        return ObjectTypeInfo.Empty;
                    case ObjectTypeInfo.PossibleNot:
                        // Worked case: IsType then PossibleNot yields Possible, while a Possible
                        // already held is overwritten with PossibleNot.
                        if (result == ObjectTypeInfo.IsType)
                        {
                            result = ObjectTypeInfo.Possible;
                        }
                        else
                        {
                            result = ObjectTypeInfo.PossibleNot;
                        }
                        break;
                    case ObjectTypeInfo.NotType:
                        if (result == ObjectTypeInfo.IsType)
                        {
                            return ObjectTypeInfo.Empty;
                        }
                        return ObjectTypeInfo.NotType;
                    default:
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Looks up only the exact type, not base types or interfaces. A null symbol and a type
        /// never recorded both read as Unknown, so callers cannot tell them apart from a stored
        /// Unknown.
        /// </summary>
        public ObjectTypeInfo GetInfoAboutType(ITypeSymbol typeSymbol)
        {
            if (typeSymbol == null)
            {
                return ObjectTypeInfo.Unknown;
            }
            if (_allTypes.ContainsKey(typeSymbol))
            {
                return _allTypes[typeSymbol];
            }
            return ObjectTypeInfo.Unknown;
        }

        /// <summary>
        /// The new dictionary is independent of this one, so later merges on either side do not
        /// leak across; the type symbols themselves are shared.
        /// </summary>
        public IVariableAnnotation Copy()
        {
            return new TypeAnnotation {_allTypes = new Dictionary<ITypeSymbol, ObjectTypeInfo>(_allTypes, SymbolEqualityComparer.Default)};
        }

        /// <summary>
        /// Keeps the set of known types but resets every fact to Unknown. The copy uses
        /// SymbolEqualityComparer.Default like the original.
        /// </summary>
        public TypeAnnotation CopyWithDefaultValue()
        {
            return new TypeAnnotation(new Dictionary<ITypeSymbol, ObjectTypeInfo>(_allTypes.ToDictionary(p => p.Key, p => ObjectTypeInfo.Unknown), SymbolEqualityComparer.Default));
        }
    }
}
