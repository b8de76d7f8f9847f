/*
 * Handler type for project-opened events, using plain EventArgs with no extra data.
 */
using System;

namespace BelraVex.ObmeRix.Analyzer.Integration
{
    public delegate void ProjectOpenedHandler(object sender, EventArgs e);
}
