/*
 * Models the security-relevant settings of XmlReaderSettings, XmlDocument and XmlTextReader
 * objects as XmlReaderStateAnnotation entries keyed by setting. GetXmlReaderState builds them for
 * an object creation: initializer assignments come first, then defaults fill unset settings,
 * partly depending on whether the project targets .NET Framework 4.5.1 or earlier.
 * SubstituteXmlReaderStateAnnotation turns one assignment into an annotation, and
 * GetXmlReaderStateFromSettings takes the annotations of an argument that a method passes on to
 * its return value. The vulnerability checks ask whether DTD processing and one other setting are
 * both vulnerable.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    internal static class XmlParsersAnalysisUtils
    {
        /// <summary>
        /// Inclusive upper bound of the .NET Framework versions for which GetXmlReaderState adds
        /// the extra default annotations.
        /// </summary>
        private static readonly TargetFrameworkVersion VulnerableNetFrameworkVersion = TargetFrameworkVersion.Parse(TargetFrameworkType.NETFramework, "4.5.1");

        private static bool IsTargetFrameworkVulnerable(TargetFrameworkInfo projectTargetFramework)
        {
            // A null framework or any target other than .NET Framework counts as not vulnerable.
            return projectTargetFramework != null
                && projectTargetFramework.Type == TargetFrameworkType.NETFramework
                && projectTargetFramework.Version <= VulnerableNetFrameworkVersion;
        }

        private enum XmlSettingsContainingType
        {
            Unknown,
            XmlReaderSettings,
            XmlDocument,
            XmlTextReader
        }

        private static XmlSettingsContainingType GetXmlSettingsContainerType(ITypeSymbol typeSymbol)
        {
            // Any type that matches none of the three types yields Unknown.
            var result = XmlSettingsContainingType.Unknown;
            if (typeSymbol.AreTypesEqual(typeof(System.Xml.XmlReaderSettings)))
            {
                result = XmlSettingsContainingType.XmlReaderSettings;
            }
            else if (typeSymbol.AreTypesEqual(typeof(System.Xml.XmlDocument)))
            {
                result = XmlSettingsContainingType.XmlDocument;
            }
            else if (typeSymbol.AreTypesEqual(typeof(System.Xml.XmlTextReader)))
            {
                result = XmlSettingsContainingType.XmlTextReader;
            }
            return result;
        }

        public static bool IsXMLParserVulnerableToXXE(ReferenceVirtualValue xmlParserValue)
        {
            return IsXMLParserVulnerableToXXE(xmlParserValue.GetXmlReaderStateAnnotations());
        }

        public static bool IsXMLParserVulnerableToXEE(ReferenceVirtualValue xmlParserValue)
        {
            return IsXMLParserVulnerableToXEE(xmlParserValue.GetXmlReaderStateAnnotations());
        }

        /// <summary>
        /// Here XXE means a vulnerable DTD processing annotation together with a vulnerable
        /// XmlResolver annotation.
        /// </summary>
        public static bool IsXMLParserVulnerableToXXE(IEnumerable<XmlReaderStateAnnotation> xmlParserStateAnnotations)
        {
            return CheckVulnerableSettings(xmlParserStateAnnotations, XmlReaderSetting.XmlResolver);
        }

        /// <summary>
        /// Here XEE means a vulnerable DTD processing annotation together with a vulnerable
        /// MaxExternalEntitiesChars annotation.
        /// </summary>
        public static bool IsXMLParserVulnerableToXEE(IEnumerable<XmlReaderStateAnnotation> xmlParserStateAnnotations)
        {
            return CheckVulnerableSettings(xmlParserStateAnnotations, XmlReaderSetting.MaxExternalEntitiesChars);
        }

        private static bool CheckVulnerableSettings(IEnumerable<XmlReaderStateAnnotation> xmlReaderSettings, XmlReaderSetting settingToCheck)
        {
            // Only annotations with IsVulnerableState count. Example: vulnerable DTDProcessing
            // plus vulnerable XmlResolver gives true when checking XmlResolver but false when
            // checking MaxExternalEntitiesChars; an empty collection gives false.
            var correspondingStateFound = false;
            var defaultStateFound = false;
            foreach (var stateAnnotation in xmlReaderSettings)
            {
                if (stateAnnotation.IsVulnerableState)
                {
                    if (stateAnnotation.Setting == XmlReaderSetting.DTDProcessing)
                    {
                        correspondingStateFound = true;
                    }
                    else if (stateAnnotation.Setting == settingToCheck)
                    {
                        defaultStateFound = true;
                    }
                }
            }
            return correspondingStateFound && defaultStateFound;
        }

        public static IEnumerable<XmlReaderStateAnnotation> GetXmlReaderStateFromSettings(SemanticModelAdapter model,
            InvocationExpressionSyntax invocation,
            System.Func<ExpressionSyntax, ReferenceVirtualValue> refVVGetter)
        {
            var result = Enumerable.Empty<XmlReaderStateAnnotation>();
            var methodAnnotation = model.GetMethodAnnotation(invocation);
            if (methodAnnotation != null)
            {
                // Uses the first argument that the method annotation flags with
                // TransferXmlSettingsToReturnValue and that is present in the call; flagged
                // arguments beyond the call's argument count are skipped.
                for (var i = 0; i < methodAnnotation.Arguments.Count; i++)
                {
                    if (methodAnnotation.Arguments[i].TransferXmlSettingsToReturnValue
                        && invocation.ArgumentList.Arguments.Count > i)
                    {
                        var callArgument = invocation.ArgumentList.Arguments[i].Expression;
                        var argumentValue = refVVGetter(callArgument);
                        // The search ends at the first usable flagged argument, so a null value
                        // from the getter returns the empty sequence instead of trying later
                        // arguments.
                        if (argumentValue == null)
                            break;
                        result = argumentValue.GetXmlReaderStateAnnotations();
                        break;
                    }
                }
            }
            return result;
        }

        public static IDictionary<XmlReaderSetting, XmlReaderStateAnnotation> GetXmlReaderState(
            SemanticModelAdapter model,
            ObjectCreationExpressionSyntax objectCreationNode,
            ITypeSymbol objectCreationTypeSmb,
            System.Func<ExpressionSyntax, IntegerVirtualValue> intVVGetter,
            System.Func<ExpressionSyntax, BooleanVirtualValue> booleanVVGetter,
            System.Func<ExpressionSyntax, ReferenceVirtualValue> refVVGetter)
        {
            var containingType = GetXmlSettingsContainerType(objectCreationTypeSmb);

            // Other types get null rather than an empty dictionary.
            if (containingType == XmlSettingsContainingType.Unknown)
                return null;

            var annotations = new Dictionary<XmlReaderSetting, XmlReaderStateAnnotation>();

            void AddDefaultStateAnnotationIfNecessary(XmlReaderSetting setting)
            {
                // Defaults are built on the creation node with fixed flags true and false, and
                // they never replace an annotation taken from the initializer.
                if (!annotations.ContainsKey(setting))
                    annotations.Add(setting, new XmlReaderStateAnnotation(objectCreationNode, setting, true, false));
            }

            if (objectCreationNode.Initializer != null)
            {
                foreach (var expression in objectCreationNode.Initializer.Expressions)
                {
                    if (expression is AssignmentExpressionSyntax assignment)
                    {
                        var annotation = SubstituteXmlReaderStateAnnotation(assignment, model,
                            intVVGetter, booleanVVGetter, refVVGetter);
                        if (annotation != null)
                        {
                            // If the initializer assigns the same setting twice, or both
                            // DtdProcessing and ProhibitDtd (which map to one setting), the later
                            // assignment wins.
                            if (annotations.ContainsKey(annotation.Setting))
                                annotations[annotation.Setting] = annotation;
                            else
                                annotations.Add(annotation.Setting, annotation);
                        }
                    }
                }
            }

            // XmlReaderSettings gets no DTD processing default; XmlDocument and XmlTextReader get
            // one unless their initializer set it.
            if (containingType == XmlSettingsContainingType.XmlDocument || containingType == XmlSettingsContainingType.XmlTextReader)
            {
                AddDefaultStateAnnotationIfNecessary(XmlReaderSetting.DTDProcessing);
            }

            // Example: new XmlReaderSettings() in a project targeting .NET Framework 4.5 gets
            // XmlResolver and MaxExternalEntitiesChars defaults but no DTDProcessing one; when
            // targeting 4.6 it gets none.
            if (IsTargetFrameworkVulnerable(model.TFInfo))
            {
                if (containingType == XmlSettingsContainingType.XmlDocument || containingType == XmlSettingsContainingType.XmlTextReader || containingType == XmlSettingsContainingType.XmlReaderSettings)
                {
                    AddDefaultStateAnnotationIfNecessary(XmlReaderSetting.XmlResolver);
                }

                if (containingType == XmlSettingsContainingType.XmlReaderSettings)
                {
                    AddDefaultStateAnnotationIfNecessary(XmlReaderSetting.MaxExternalEntitiesChars);
                }
            }

            return annotations;
        }

        public static XmlReaderStateAnnotation SubstituteXmlReaderStateAnnotation(
            AssignmentExpressionSyntax assignment,
            SemanticModelAdapter model,
            System.Func<ExpressionSyntax, IntegerVirtualValue> intVVGetter,
            System.Func<ExpressionSyntax, BooleanVirtualValue> booleanVVGetter,
            System.Func<ExpressionSyntax, ReferenceVirtualValue> refVVGetter)
        {
            // Stays null for an assignment to something that is not a property, to a property of
            // another type, or to a property not handled below.
            XmlReaderStateAnnotation result = null;
            if (model.TryGetSymbol<IPropertySymbol>(assignment.Left, out var left))
            {
                var propertyOwnerType = GetXmlSettingsContainerType(left.ContainingType);
                switch (propertyOwnerType)
                {
                    case XmlSettingsContainingType.XmlReaderSettings:
                    case XmlSettingsContainingType.XmlTextReader:
                    case XmlSettingsContainingType.XmlDocument:
                        var propertyName = left.Name;

                        XmlReaderSetting? setting = null;
                        bool toNormalState = false;

                        if (string.Equals(propertyName, "DtdProcessing"))
                        {
                            setting = XmlReaderSetting.DTDProcessing;
                            var intVV = intVVGetter(assignment.Right);
                            // In System.Xml the constant 2 is DtdProcessing.Parse; only that
                            // constant sets the flag, while non-constant or unknown values leave
                            // it false.
                            if (intVV != null && intVV.IsConstant && intVV.GetMinBound() == 2)
                            {
                                toNormalState = true;
                            }
                        }
                        else if (string.Equals(propertyName, "ProhibitDtd"))
                        {
                            // ProhibitDtd maps to the same setting as DtdProcessing, and only a
                            // known false value sets the flag.
                            setting = XmlReaderSetting.DTDProcessing;
                            var booleanVV = booleanVVGetter(assignment.Right);
                            if (booleanVV != null && booleanVV.State == VirtualState.Set && booleanVV.Value == false)
                            {
                                toNormalState = true;
                            }
                        }
                        else if (string.Equals(propertyName, "MaxCharactersFromEntities"))
                        {
                            setting = XmlReaderSetting.MaxExternalEntitiesChars;
                            var intVV = intVVGetter(assignment.Right);
                            if (intVV != null && intVV.IsConstant)
                            {
                                // A constant zero sets the flag; in System.Xml a zero
                                // MaxCharactersFromEntities means no limit on entity expansion.
                                if (intVV.GetMinBound().IsZero)
                                {
                                    toNormalState = true;
                                }
                            }
                        }
                        else if (string.Equals(propertyName, "XmlResolver"))
                        {
                            setting = XmlReaderSetting.XmlResolver;
                            var referenceVV = refVVGetter(assignment.Right);
                            if (referenceVV != null)
                            {
                                // The flag is set only when IsNull is exactly false, so an
                                // unresolved reference value leaves it false.
                                if (referenceVV.IsNull == false)
                                {
                                    toNormalState = true;
                                }
                            }
                        }

                        if (setting.HasValue)
                        {
                            // The annotation receives toNormalState and a fixed true in the places
                            // where the default annotations pass true and false.
                            result = new XmlReaderStateAnnotation(assignment, setting.Value, toNormalState, true);
                        }

                        break;
                }
            }
            return result;
        }
    }
}
