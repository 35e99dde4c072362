/*
 * Intercepts synchronous remoting calls on one object so that processors named by attributes on
 * the called method run around the call. Pre-processors see the call message and may replace it
 * before it is forwarded down the sink chain. Post-processors see the call and may replace the
 * return message before it goes back. Messages that are not method calls, and all asynchronous
 * calls, pass through unchanged.
 */
using System.Runtime.Remoting.Messaging;

namespace System.AOP
{
    public interface IPreProcessor
    {
        void Process(MarshalByRefObject obj, ref IMethodCallMessage msg);
    }

    public interface IPostProcessor
    {
        void Process(MarshalByRefObject obj, IMethodCallMessage callMsg, ref IMethodReturnMessage retMsg);
    }

    /// <summary>
    /// Runs the PreProcess attributes of the called method before the call and its PostProcess
    /// attributes after it.
    /// </summary>
    public class InterceptSink : IMessageSink
    {
        private readonly MarshalByRefObject _obj;
        private readonly IMessageSink _nextSink;

        public InterceptSink(MarshalByRefObject obj, IMessageSink nextSink)
        {
            _obj = obj;
            _nextSink = nextSink;
        }

        public IMessageSink NextSink
        {
            get { return _nextSink; }
        }

        public IMessage SyncProcessMessage(IMessage msg)
        {
            IMethodCallMessage callMsg = msg as IMethodCallMessage;
            if (callMsg == null)
                return _nextSink.SyncProcessMessage(msg);

            // Inherited attributes count too. The message is passed by ref, so a processor that
            // replaces it changes what later processors and the forwarded call see.
            foreach (PreProcessAttribute attr in callMsg.MethodBase.GetCustomAttributes(typeof(PreProcessAttribute), true))
                attr.Processor.Process(_obj, ref callMsg);

            // The post-processors below run only if this call returns; an exception thrown down
            // the chain skips them.
            IMethodReturnMessage retMsg = (IMethodReturnMessage)_nextSink.SyncProcessMessage(callMsg);

            foreach (PostProcessAttribute attr in callMsg.MethodBase.GetCustomAttributes(typeof(PostProcessAttribute), true))
                attr.Processor.Process(_obj, callMsg, ref retMsg);

            return retMsg;
        }

        public IMessageCtrl AsyncProcessMessage(IMessage msg, IMessageSink replySink)
        {
            return _nextSink.AsyncProcessMessage(msg, replySink);
        }
    }
}
