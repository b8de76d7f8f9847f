/*
 * Marks a property with the name of the category it belongs to. The attribute can only be applied
 * to properties.
 */
using System;

namespace BelraVex.ObmeRix
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class AnalysisGroupCategoryAttribute : Attribute
    {
        private string _categoryName = "Default";
       
        public AnalysisGroupCategoryAttribute(string category)
        {
            // Whatever is passed is stored, null included, and it replaces the "Default"
            // initializer value.
            _categoryName = category;
        }

        public string CategoryName => _categoryName;
    }
}
