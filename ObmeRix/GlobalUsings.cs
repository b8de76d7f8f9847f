// The report enums (AnalyzerType, RetiredMark, ...) are read both through the reports-library
// namespace and, in most files, beside the CommonTypes they belong with; one global using lets both
// kinds of file see the one definition.
global using EvbenorReportsLibrary.AnalyzerReport.Enums;
