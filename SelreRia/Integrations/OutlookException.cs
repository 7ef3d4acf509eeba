/*
 * Wraps captured exception data as a throwable exception whose stack trace, message, string form,
 * source and HResult replay the captured values.
 */
using System;
using WelraVia.Objects;

namespace SelreRia.Integrations
{
  internal class OutlookException : Exception
  {
    public OutlookException(OutlookExceptionData exData) : base(exData.Message)
    {
      _stackTrace = exData.StackTrace;
      // Message reads "ExType : Message", while the base constructor gets only the bare message.
      _message = exData.ExType + " : " + exData.Message;
      _toString = exData.ExToString;
      Source = exData.Source;
      HResult = exData.HResult;
    }

    public override string StackTrace => _stackTrace;
    public override string Message => _message;

    public override string ToString() => _toString;

    private readonly string _stackTrace;
    private readonly string _message;
    private readonly string _toString;
  }
}
