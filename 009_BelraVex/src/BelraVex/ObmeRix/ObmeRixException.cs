/*
 * Serializable exception with message and inner-exception constructors. Progress throws it when a
 * second instance is started. The protected constructor lets an instance be rebuilt from
 * SerializationInfo.
 */
using System;
using System.Runtime.Serialization;

namespace BelraVex.ObmeRix
{
  [Serializable]
  public class ObmeRixException : Exception
  {
    protected ObmeRixException(
      SerializationInfo info,
      StreamingContext context ) : base( info, context ) {}

    public ObmeRixException( string Message )
      : base( Message ) {}

    public ObmeRixException( string Message, Exception innerException )
      : base( Message, innerException ) {}
  }
}
