/*
 * Pairs a metadata name with its evaluated value; ToString quotes both, so name A and value b give
 * "A" = "b".
 */
using System;

namespace BelraVex.ObmeRix.Cpp
{
    public class ProjectMetadataItem
    {
        public string Name { get; set; }
        public string EvaluatedValue { get; set; }

        public ProjectMetadataItem(String name, String evaluatedValue)
        {
            Name = name;
            EvaluatedValue = evaluatedValue;
        }

        public override string ToString()
        {
            return "\"" + Name + "\" = \"" + EvaluatedValue + "\"";
        }
    }
}
