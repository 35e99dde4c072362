using System;
using Pelredex.Subcore;
using Pelredex.Graphics;

namespace Pelredex.InterfaceAPI
{
    /// <summary>
    /// A generic API class. It can be inherited by an API class several times. Each time the set of subscribers becomes individual.
    /// Nevertheless, several inheritance can refer to one and the same inhreited class. In the case the set of subscribers becomes common.
    /// In the latter situation the class insatnces share a common state.
    /// </summary>
    public abstract class BaseAPI
    {
        public string Name { get; private set; }
        public MApp App { get; private set; }

        /// <summary>
        /// THe property has to be referenced when a protected message handler is implemented
        /// </summary>
        protected PelredexInterface subscribeInterface { get; private set; }

        public bool IsClosed { get { return subscribeInterface.IsClosed; } }

        /// <summary>
        /// Constructs an instance of BaseAPI by its name
        ///</summary>
        protected BaseAPI(MApp app, string name)
        {
            Name = name;
            App = app;
            if(name != null)
            {
                subscribeInterface = PelredexInterface.SubscribeInterface(app, name);
                subscribeInterface.InternalClosed += subscribeInterface_Closed;
            }
        }

        /// <summary>
        /// When the interface reports an internal close while it is not yet marked closed, it is
        /// closed and a fresh subscription is made under the same name. An explicit Close marks it
        /// closed and so stops this resubscription.
        /// </summary>
        void subscribeInterface_Closed(object arg1, EventArgs<int> arg2)
        {
            if(Name != null && !subscribeInterface.IsClosed)
            {
                subscribeInterface.Close();
                subscribeInterface = PelredexInterface.SubscribeInterface(App, Name);
                subscribeInterface.InternalClosed += subscribeInterface_Closed;
            }
        }

        /// <summary>
        /// Closes the api and removes all the subscrubers
        /// </summary>
        public void Close()
        {
            subscribeInterface.Close();
        }
    }
}
