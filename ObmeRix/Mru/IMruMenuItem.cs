/*
 * Describes a menu entry that pairs a file name with its display text.
 */
namespace BelraVex.ObmeRix.Mru
{
    public interface IMruMenuItem
    {
        string Filename { get; set; }
        string Text { get; set; }
    }
}
