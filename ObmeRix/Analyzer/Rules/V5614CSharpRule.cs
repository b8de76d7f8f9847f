/*
 * Reports XML parsers open to external entity resolution (XXE), giving the shared
 * vulnerable-parser base rule its XXE check, message acronym and utilization event.
 */
using System.Collections.Generic;
using System.Linq;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Core.VirtualValues;
using BelraVex.ObmeRix.Rules.Base;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V5614CSharpRule : VulnerableXMLParsersBaseRule
    {
        public override uint Level => 1;
        public override uint CWEId => 611;

        public override string ErrorCode => "V5614";

        protected override string VulnerabilityAcronymForMessage => "XXE";
        protected override UtilizationEventType VulnerableXMLParserType => UtilizationEventType.DataParsedViaParserVulnerableToXXE;

        /// <summary>
        /// Reports only when the shared XXE test passes and an XmlResolver setting was recorded
        /// whose assigned value is not a type declared in the analyzed source; with no recorded
        /// resolver setting, the state is not reported.
        /// </summary>
        protected override bool IsXmlReaderStateVulnerable(SemanticModelAdapter model, IEnumerable<XmlReaderStateAnnotation> xmlReaderStateInfo)
        {
            if (!XmlParsersAnalysisUtils.IsXMLParserVulnerableToXXE(xmlReaderStateInfo))
                return false;

            var xmlResolverAnnotation = xmlReaderStateInfo.FirstOrDefault(p => p.Setting == XmlReaderSetting.XmlResolver);
            if (xmlResolverAnnotation == null)
                return false;

            if (IsProjectDefinedResolver(xmlResolverAnnotation, model))
                return false;

            return true;
        }

        /// <summary>
        /// Only a resolver set by assignment is inspected; when the right side's type has a source
        /// declaration, it is treated as the project's own resolver.
        /// </summary>
        private static bool IsProjectDefinedResolver(XmlReaderStateAnnotation xmlResolverAnnotation, SemanticModelAdapter model)
        {
            var node = xmlResolverAnnotation.OriginatingNode;
            if (node is not Microsoft.CodeAnalysis.CSharp.Syntax.AssignmentExpressionSyntax assignment)
                return false;
            var right = assignment.Right;
            var type = model.GetTypeSymbol(right);
            if (type != null)
                return type.DeclaringSyntaxReferences.Length > 0;
            return false;
        }

        public override IEnumerable<string> SASTIds { get; } = new[] { AnalysisResults.GetOWASPId(5, 5, 2) };
    }
}
