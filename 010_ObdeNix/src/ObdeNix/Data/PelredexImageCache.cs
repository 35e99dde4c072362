using System;
using System.Collections.Generic;
using System.Linq;

namespace ObdeNix.Data
{
    // PelredexImageCache uses LRU to keep reasonable number of objects in memory
    internal class PelredexImageCache
    {
        /// <summary>
        /// Each cached image is stored with the frame counter of its last use, which is compared
        /// against _lastHistoryTime during eviction.
        /// </summary>
        private Dictionary<uint, Wrapper> _cachedObjects = new Dictionary<uint, Wrapper>();
        /// <summary>
        /// One list of touched ids per frame, in frame order; an id can appear in several lists,
        /// and only the list matching its current timestamp may evict it.
        /// </summary>
        private Queue<List<uint>> _history = new Queue<List<uint>>();
        private List<uint> _currentList;
        private const int maxCachedObjects = 20;
        private int _currentTime = 0;
        private int _lastHistoryTime = 1;

        // This methods tries to evict as many elemtns as possible to satisfy maximum elements constraint.
        // All elements that were added are marked as currently used
        public IList<uint> AddObjects(IList<PelredexImageDescr> list, HashSet<uint> requestedImages)
        {
            // Starts a new frame; ids added or read through the indexer during this frame get this
            // timestamp.
            ++_currentTime;

            _currentList = new List<uint>();
            foreach(var t in list)
            {
                _currentList.Add(t.ImageId);
                // Re-adding an existing id replaces its entry and refreshes its timestamp, so its
                // older history entries no longer match.
                _cachedObjects[t.ImageId] = new Wrapper(t, _currentTime); 
            }

            _history.Enqueue(_currentList);

            List<uint> currentList = new List<uint>();

            // update history
            while(_lastHistoryTime < _currentTime && _cachedObjects.Count > maxCachedObjects)
            {
                List<uint> currentTimestampElems = _history.Dequeue();
                foreach(var e in currentTimestampElems)
                {
                    // ensure that the element wasn't touched recently and is not rendered right now, remove it
                    if (_cachedObjects[e].timestamp == _lastHistoryTime && !requestedImages.Contains(e) )
                    {
                        _cachedObjects.Remove(e);
                        currentList.Add(e);
                    }
                }

                // Frames are consumed in order, so _lastHistoryTime always names the frame of the
                // list just dequeued.
                _lastHistoryTime++;
            }

            // Returns the ids removed, so the caller can release them; this is empty when the
            // cache is within its limit.
            return currentList;
        }

        public PelredexImageDescr this[uint index]
        {
            get
            {
                Wrapper wrapper = _cachedObjects[index];
                // Records each id at most once per frame in the current history list. It needs
                // AddObjects to have run, or _currentList is null.
                if(wrapper.timestamp != _currentTime) // add to the list of used objects
                {
                    wrapper.timestamp = _currentTime;
                    _currentList.Add(wrapper.image.ImageId);
                    // Wrapper is a struct, so the changed copy must be written back.
                    _cachedObjects[index] = wrapper; // update timestamp
                }
                return wrapper.image;
            }
        }

        public bool Contains(uint index)
        {
            return _cachedObjects.ContainsKey(index);
        }

        // Wrapper is needed because we cannot modify elements of dictionary having getter for it
        private struct Wrapper
        {
            public PelredexImageDescr image;
            public int timestamp;

            public Wrapper(PelredexImageDescr image, int timestamp)
            {
                this.image = image;
                this.timestamp = timestamp;
            }
        }
    }
}
