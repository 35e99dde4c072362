/*
 * Context property named "Intercept" that also contributes object sinks. For each object in its
 * context, it puts an InterceptSink in front of the next sink, so calls to that object go through
 * the sink first.
 */
using System;
using System.AOP;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Activation;
using System.Runtime.Remoting.Contexts;
using System.Runtime.Remoting.Messaging;

namespace System.AOP
{
    public class InterceptProperty 
        : IContextProperty, IContributeObjectSink
    {
        #region IContextProperty members

        public string Name
        {
            // Must equal the name InterceptAttribute passes to its base and looks up, since
            // contexts find the property by this string.
            get { return "Intercept"; }
        }

        public bool IsNewContextOK(Context newCtx)
        {
            InterceptProperty interceptProperty =
                newCtx.GetProperty("Intercept") as InterceptProperty;
            if (interceptProperty == null)
                return false;
            return true;
        }

        public void Freeze(Context newContext) { }

        #endregion

        #region IContributeObjectSink members

        public IMessageSink GetObjectSink(MarshalByRefObject obj, IMessageSink nextSink)
        {
            return new InterceptSink(obj, nextSink);
        }

        #endregion
    }
}
