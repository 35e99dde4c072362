using System;

namespace Pelredex.InterfaceAPI
{
    /// <summary>
    /// Restricts the targets an API class can run on
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class APIRestricts : Attribute
    {
        /// <summary>
        /// limits targets this service can run on
        /// </summary>
        public APITargets Targets { get; private set; }

        /// <summary>
        /// Lists the targets that this API class is allowed to run on.
        /// </summary>
        public APIRestricts(APITargets targets)
        {
            Targets = targets;
        }
    }

    /// <summary>
    /// A service attribute specifies a named application that generates a system application-scope service
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ServiceAttribute : Attribute
    {
        /// <summary>
        /// The name of the cross-platform portable assembly
        /// </summary>
        public string Assembly { get; private set; }

        /// <summary>
        /// The name of the application
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The parameter sequence for the application
        /// </summary>
        public object[] Params { get; private set; }

        /// <summary>
        /// The parameters are stored as passed, and are null only when the caller passes null
        /// explicitly.
        /// </summary>
        public ServiceAttribute(string assembly, string name, params object[] parameters)
        {
            Assembly = assembly;
            Name = name;
            Params = parameters;
        }
    }

    /// <summary>
    /// The class is a static forwarder. All its public methods assux directly the API itself.
    /// The class hasno its own life. It must NEVER redefine any public member of the API
    /// </summary>
    public class StaticLibraryAttribute : Attribute
    {
        public StaticLibraryAttribute()
        {
        }
    }

    /// <summary>
    /// A service attribute specifies a named application that generates a system application-scope service
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class GlobalServiceAttribute : Attribute
    {
        /// <summary>
        /// The name of the cross-platform portable assembly
        /// </summary>
        public string Assembly { get; private set; }

        /// <summary>
        /// The name of the application
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The parameter sequence for the application
        /// </summary>
        public object[] Params { get; private set; }

        public GlobalServiceAttribute(string assembly, string name, params object[] parameters)
        {
            Assembly = assembly;
            Name = name;
            Params = parameters;
        }
    }
}
