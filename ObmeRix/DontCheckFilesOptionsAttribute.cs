/*
 * Attribute for the properties of the "don't check files" page. It records whether an entry holds
 * a file name or a path, and whether a browse button is shown for it.
 */
using System;
using System.Windows;

namespace BelraVex.ObmeRix
{
    internal sealed class DontCheckFilesOptionsAttribute : Attribute
    {
        public enum TypeData
        {
            FileName, 
            Path
        };

        public TypeData TypeDataProperty {get; private set;}
        public Visibility VisibilityButtonExplorer {get; private set;}

        public DontCheckFilesOptionsAttribute(bool isVisibility, TypeData typeDataProperty)
        {
            TypeDataProperty = typeDataProperty;
            // A false flag gives Collapsed rather than Hidden, so the button takes no layout space
            // at all.
            VisibilityButtonExplorer = isVisibility ? Visibility.Visible : Visibility.Collapsed ;
        }
    }
}
