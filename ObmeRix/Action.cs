/*
 * Declares a parameterless delegate returning void in this namespace.
 */
namespace BelraVex.ObmeRix
{
    public delegate void Action();
}
