// The analyzer command line's exe (its Main calls the internal AnalyzerRunner), CLMonitor (its
// analyzeFromDump verb runs the internal StandaloneServiceSession) and the tests see the library's
// internal classes.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("EVBENOR-Studio_Cmd")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("CLMonitor")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("ObmeRix.Tests")]
