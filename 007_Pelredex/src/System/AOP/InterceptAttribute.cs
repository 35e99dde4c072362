/*
 * Context attribute that places instances of marked context-bound classes in a context carrying an
 * InterceptProperty under the name "Intercept". The caller's context is accepted only if it
 * already has that property. Otherwise the runtime makes a new context, and
 * GetPropertiesForNewContext adds a fresh InterceptProperty to it.
 */
using System.Runtime.Remoting.Contexts;
using System.Runtime.Remoting.Activation;

namespace System.AOP
{
    [AttributeUsage(AttributeTargets.Class)]
    public class InterceptAttribute : ContextAttribute
    {
        public InterceptAttribute()
            : base("Intercept")
        {
        }

        public override void Freeze(Context newContext)
        {
        }

        public override void GetPropertiesForNewContext(IConstructionCallMessage ctorMsg)
        {
            ctorMsg.ContextProperties.Add(new InterceptProperty());
        }

        public override bool IsContextOK(Context ctx, IConstructionCallMessage ctorMsg)
        {
            // The lookup name must match InterceptProperty.Name, or no context would ever pass
            // this check.
            InterceptProperty interceptProperty = ctx.GetProperty("Intercept") as InterceptProperty;
            if (interceptProperty == null)
                return false;
            return true;
        }

        public override bool IsNewContextOK(Context newCtx)
        {
            InterceptProperty interceptProperty = newCtx.GetProperty("Intercept") as InterceptProperty;
            if (interceptProperty == null)
                return false;
            return true;
        }
    }
}
