/*
 * Reports XML parsers open to recursive entity expansion (XEE) through the shared
 * vulnerable-parser base rule, which this class configures with its error code, message acronym
 * and utilization event.
 */
using System.Collections.Generic;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Core.VirtualValues;
using BelraVex.ObmeRix.Rules.Base;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    /// <summary>
    /// MITRE rule CWE-776: Improper Restriction of Recursive Entity References in DTDs ('XML Bomb')
    /// </summary>
    public class V5615CSharpRule: VulnerableXMLParsersBaseRule
    {
        public override uint Level => 1;

        public override uint CWEId => 776;

        public override string ErrorCode => "V5615";

        protected override string VulnerabilityAcronymForMessage => "XEE";

        protected override UtilizationEventType VulnerableXMLParserType => UtilizationEventType.DataParsedViaParserVulnerableToXEE;

        /// <summary>
        /// Unlike the XXE rule, no resolver check follows; the shared XEE test alone decides.
        /// </summary>
        protected override bool IsXmlReaderStateVulnerable(SemanticModelAdapter model, IEnumerable<XmlReaderStateAnnotation> xmlReaderStateInfo)
        {
            return XmlParsersAnalysisUtils.IsXMLParserVulnerableToXEE(xmlReaderStateInfo);
        }

        /// <summary>
        /// No SAST identifiers are attached.
        /// </summary>
        public override IEnumerable<string> SASTIds { get; } = new string[0];
    }
}
