using System;

namespace BelraVex.ObmeRix
{
  // AnalysisGroupCategoryAttribute is used to group properties in categories
  // in settings panel
  [AttributeUsage(AttributeTargets.Property)]
  public sealed class AnalysisGroupCategoryAttribute : Attribute
  {
    /// <summary>
    /// "Default" applies only until the constructor runs, and the constructor always overwrites it,
    /// so a null category stays null.
    /// </summary>
    private String _categoryName = "Default";

    public AnalysisGroupCategoryAttribute(String category)
    {
      _categoryName = category;
    }

    public String CategoryName 
    { 
      get
      {
        return _categoryName;
      }
    }
  }
}
