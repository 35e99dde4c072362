using System.Collections.Generic;
using System.Linq;

namespace ObdeNix.Data
{
    /// <summary>
    /// Represents command from the list of commands in display list
    /// </summary>
    public class PelredexCommand
    {
        /// <summary>
        /// Set only at construction; a command's code never changes.
        /// </summary>
        public PelredexCode Code { get; private set; }

        public int ChildrenCount
        {
            get
            {
                return _children.Count;
            }
        }

        public PelredexCommand(PelredexCode code)
        {
            Code = code;
        }

        public void AddField(string name, object value)
        {
            // Dictionary.Add throws on a duplicate name, so each field can be set only once per
            // command.
            _fields.Add(name, value);
        }

        /// <summary>
        /// Returns field from command by its name
        /// </summary>
        /// <param name="name">Name of requested field</param>
        /// <returns>null if isn't exist</returns>
        public object GetFieldByName(string name)
        {
            object value;

            if (_fields.TryGetValue(name, out value))
            {
                return value;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Children keep insertion order, which is also the order of enumeration.
        /// </summary>
        public virtual void AddChild(PelredexCommand child)
        {
            _children.Add(child);
        }

        /// <summary>
        /// This is not IEnumerable, but foreach still works on it through the public GetEnumerator
        /// pattern.
        /// </summary>
        public virtual IEnumerator<PelredexCommand> GetEnumerator()
        {
            return _children.GetEnumerator();
        }


        private Dictionary<string, object> _fields = new Dictionary<string, object>();
        private List<PelredexCommand> _children = new List<PelredexCommand>();
    }

    /// <summary>
    /// Represents PelredexCommand that gives client a set of images it must be aware of before evaluating next commands
    /// </summary>
    internal class PelredexImages : PelredexCommand
    {
        /// <summary>
        /// Always carries the KCmdImages code.
        /// </summary>
        public PelredexImages()
            : base(PelredexCode.KCmdImages)
        { }

        /// <summary>
        /// Both lists are returned by reference; callers add to them directly or through Add and
        /// AddCacheable.
        /// </summary>
        public List<PelredexImageDescr> Images
        {
            get
            {
                return _images;
            }
        }

        public List<PelredexImageDescr> CacheableImages
        {
            get
            {
                return _cacheableImages;
            }
        }

        public void Add(PelredexImageDescr descr)
        {
            _images.Add(descr);
        }

        /// <summary>
        /// Nothing here checks that descr is also in Images; keeping the subset relation is up to
        /// the caller.
        /// </summary>
        public void AddCacheable(PelredexImageDescr descr)
        {
            _cacheableImages.Add(descr);
        }

        private List<PelredexImageDescr> _images = new List<PelredexImageDescr>();

        // This is part of the images that can be cached on render thread.
        //  This list is a subset of _images but has different semantics.
        private List<PelredexImageDescr> _cacheableImages = new List<PelredexImageDescr>();
    }
}
