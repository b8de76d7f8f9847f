/*
 * Holds three public string fields describing one application update, with no behavior of its own.
 */
using System;

namespace BelraVex.ObmeRix
{
  public class ApplicationUpdate
  {
    public String Version;
    public String FileURL;
    public String CompatibilityVersion;
  }
}
