/*
 * Lets interception processors be written as delegates and attached by attribute.
 * LambdaPreProcessor and LambdaPostProcessor wrap Action delegates behind the processor
 * interfaces. PreProcessAttribute and PostProcessAttribute each hold one processor, built by
 * reflection from a type or supplied by a subclass through the protected constructor. The
 * attributes only carry their processors and never run them; AllowMultiple lets one member stack
 * several.
 */
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting;
using System;

namespace System.AOP
{
    #region Class LambdaPreProcessor
    /// <summary>
    /// A pre-processor based on an Action delegate
    /// </summary>
    public class LambdaPreProcessor : IPreProcessor
    {
        readonly Action<MarshalByRefObject, IMethodCallMessage> _preProcess;
        public LambdaPreProcessor(Action<MarshalByRefObject, IMethodCallMessage> p)
        {
            _preProcess = p;
        }
        public void Process(MarshalByRefObject obj, ref IMethodCallMessage msg)
        {
            // The interface passes the message by ref, but the delegate only gets its value, so a
            // lambda can inspect the call but cannot replace the message.
            _preProcess(obj, msg);
        }
    }
    #endregion
    #region Class LambdaPostProcessor
    /// <summary>
    /// A post-processor based on an Action delegate
    /// </summary>
    public class LambdaPostProcessor : IPostProcessor
    {
        readonly Action<MarshalByRefObject, IMethodCallMessage, IMethodReturnMessage> _postProcess;
        public LambdaPostProcessor(Action<MarshalByRefObject, IMethodCallMessage, IMethodReturnMessage> p)
        {
            _postProcess = p;
        }
        public void Process(MarshalByRefObject obj, IMethodCallMessage callMsg, ref IMethodReturnMessage retMsg)
        {
            // As with the pre-processor, the delegate sees the return message but cannot swap it
            // for a different one.
            _postProcess(obj, callMsg, retMsg);
        }
    }
    #endregion
    #region Class PreprocessAttribute
    /// <summary>
	/// Specifies that the specified method or property should be
	/// pre-processed before the method or the property body will execute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method |
                    AttributeTargets.Property |
                    AttributeTargets.Constructor,
                    AllowMultiple = true)]
    public class PreProcessAttribute : Attribute
    {
        public PreProcessAttribute(Type preProcessorType)
        {
            // Activator.CreateInstance needs a public parameterless constructor; a type that
            // builds but does not implement IPreProcessor yields null from the as-cast and is
            // rejected. Each attribute instance gets its own processor object.
            Processor = Activator.CreateInstance(preProcessorType) as IPreProcessor;
            if (Processor == null)
                throw new ArgumentException(string.Format("The type '{0}' does not implement interface IPreProcessor",
                                            preProcessorType.Name));
        }

        /// <summary>
        /// Protected, so subclasses can pass a ready processor such as a LambdaPreProcessor and
        /// skip reflection.
        /// </summary>
        protected PreProcessAttribute(IPreProcessor p)
        {
            Processor = p;
        }

        public IPreProcessor Processor { get; private set; }
    }
    #endregion
    #region Class PostprocessAttribute
    /// <summary>
	/// Specifies that the specified method or property should be
	/// post-processed before the result is returned to caller.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = true)]
    public class PostProcessAttribute : Attribute
    {
        /// <summary>
        /// Unlike PreProcessAttribute, this attribute cannot target constructors; the protected
        /// form lets subclasses supply a ready processor.
        /// </summary>
        protected PostProcessAttribute(IPostProcessor p)
        {
            Processor = p;
        }
        public PostProcessAttribute(Type postProcessorType)
        {
            // Same reflection rules as PreProcessAttribute: a public parameterless constructor is
            // required, and types that are not IPostProcessor are rejected.
            Processor = Activator.CreateInstance(postProcessorType) as IPostProcessor;
            if (Processor == null)
                throw new ArgumentException(string.Format("The type '{0}' does not implement interface IPostProcessor",
                                            postProcessorType.Name));
        }
        public IPostProcessor Processor { get; private set; }
    }
    #endregion
}
