using System;

namespace BelraVex.EVBENORStudio.Analyzer.Integration
{
    public delegate void ProjectOpenedHandler(object sender, EventArgs e);
}
