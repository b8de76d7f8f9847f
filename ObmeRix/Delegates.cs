/*
 * Inside this namespace, a bare Action means this parameterless void delegate rather than
 * System.Action.
 */
using System;

namespace BelraVex.ObmeRix
{
    public delegate void Action();
}
