/*
 * Lets only one Progress exist at a time. The constructor sets the shared static InProgress flag,
 * throwing ObmeRixException if it is already set, and Dispose clears it.
 */
using System;
using System.Collections.Concurrent;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Resources;

namespace BelraVex.ObmeRix
{
    public sealed class Progress : IDisposable
    {
        //Флаг запуска потока прогресса

        public static volatile bool InProgress;

        public Progress()
        {
            if ( InProgress )
              throw new ObmeRixException( "Progress was already started!" );
            InProgress = true;
        }

        public void Dispose()
        {
            InProgress = false;
        }
    }
}
