/*
 * WebClient that applies the timeout given to the constructor, in milliseconds, to each WebRequest
 * as it is created, so every request it makes uses that limit.
 */
using System;
using System.Net;

namespace BelraVex.ObmeRix
{
  internal class WebClientWithTimeout : WebClient
  {
    private readonly int _timeout;

    public WebClientWithTimeout( int timeout )
      : base()
    {
      _timeout = timeout;
    }

    protected override WebRequest GetWebRequest( Uri uri )
    {
      WebRequest result = base.GetWebRequest( uri );
      result.Timeout = _timeout;
      return result;
    }
  }
}
