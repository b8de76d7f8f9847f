/*
 * Holds one metadata name with its evaluated value; ToString quotes both, so Opt and O2 print as
 * "Opt" = "O2".
 */
namespace BelraVex.ObmeRix.Cpp
{
    public class ProjectMetadataItem
    {
        public string Name { get; set; }
        public string EvaluatedValue { get; set; }

        public ProjectMetadataItem(string name, string evaluatedValue)
        {
            Name = name;
            EvaluatedValue = evaluatedValue;
        }

        public override string ToString()
        {
            return $"\"{Name}\" = \"{EvaluatedValue}\"";
        }
    }
}
