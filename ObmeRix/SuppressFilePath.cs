using System.Collections.Generic;
using System.Linq;

namespace BelraVex.ObmeRix
{
  public class SuppressFilePath : System.IEquatable<SuppressFilePath>
  {
    /// <summary>
    /// Paths of the projects suppress file part
    /// </summary>
    public IEnumerable<string> AssociatedProjectsNames { get; private set; }


    /// <summary>
    /// Path of the suppress file
    /// </summary>
    public string SuppressFileLocation { get; private set; }


    /// <summary>
    /// Setting up SuppressFilePath fields
    /// </summary>
    /// <param name="suppressPath">Path of the suppress file</param>
    /// <param name="projectsNames">Paths of the projects suppress file part</param>
    public SuppressFilePath(string suppressPath, IEnumerable<string> projectsNames)
    {
      AssociatedProjectsNames = projectsNames;
      SuppressFileLocation = suppressPath;
    }


    /// <summary>
    /// Setting up suppressFile without associated projects
    /// </summary>
    /// <param name="suppressFilePath">Suppress file path</param>
    public SuppressFilePath(string suppressFilePath)
    {
      // An empty sequence rather than null, so callers can enumerate the projects without a null
      // check.
      AssociatedProjectsNames = Enumerable.Empty<string>();
      SuppressFileLocation = suppressFilePath;
    }

    public bool Equals(SuppressFilePath other)
    {
      // Equality looks only at the location, ignoring case, so two entries with different project
      // lists still count as the same suppress file.
      return other != null && string.Equals(SuppressFileLocation, other.SuppressFileLocation, System.StringComparison.InvariantCultureIgnoreCase);
    }

    public override int GetHashCode()
    {
      // Uses the same case-insensitive comparison as Equals, so equal entries hash alike in sets
      // and dictionaries. A null location throws here.
      return System.StringComparer.InvariantCultureIgnoreCase.GetHashCode(SuppressFileLocation);
    }
  }
}
