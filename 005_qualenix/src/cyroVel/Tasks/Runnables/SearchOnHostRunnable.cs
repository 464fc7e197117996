/*
 * SourceList raises OnAdd for each item added through its own Add or Insert. SearchOnHostRunnable
 * processes one host per next call: it parses an online host's ConfigXML, rates each element whose
 * attributes match the pattern, sorts the resulting Source entries and appends them to the shared
 * list under its lock. next returns false until resume sets canNext, and after interrupt it keeps
 * returning false.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using qualenix;

namespace cyroVel.Tasks.Runnables {
    /// <summary>
    /// Add and Insert hide the List methods instead of overriding them. Calls made through a
    /// List&lt;CLASS&gt; reference, or through AddRange, don't raise OnAdd.
    /// </summary>
    public class SourceList<CLASS> : List<CLASS> {
        public delegate void OnAddDelegate(CLASS source);
        public event OnAddDelegate OnAdd;

        public SourceList() : base() { }

        public new void Add(CLASS source) {
            base.Add(source);
            OnAddDelegate handler = OnAdd;
            if (handler != null) {
                handler(source);
            }
        }
        public new void Insert(int index, CLASS source) {
            base.Insert(index, source);
            OnAddDelegate handler = OnAdd;
            if (handler != null) {
                handler(source);
            }
        }
    }

    public class SearchOnHostRunnable : cyroVel.TaskManaging.AsyncTaskManager.IRunnable {

        /// <summary>
        /// Other code may read this list, so process adds each item while holding a lock on the
        /// list.
        /// </summary>
        private SourceList<Source> _sharedSourceList = null;
        public SourceList<Source> SharedSourceList {
            get {
                return _sharedSourceList;
            }
        }

        private ItemList _hosts = null;
        private String _pattern = null;

        public SearchOnHostRunnable(SourceList<Source> sharedSourceList, ItemList hosts, String pattern) {
            _sharedSourceList = sharedSourceList;
            _hosts = hosts;
            _pattern = pattern;
        }

        /// <summary>
        /// volatile because next reads it without taking stateLock.
        /// </summary>
        private volatile bool canNext = false;
        private bool interrupted = false;
        private readonly object stateLock = new object();
        private int iteration = 0;

        /// <summary>
        /// Restarts from the first host. Once interrupt has run, canNext stays false.
        /// </summary>
        public void resume() {
            lock (stateLock) {
                canNext = !interrupted;
                iteration = 0;
            }
        }

        private class AttrComparerType {
            public String Name { get; private set; }
            public bool Strong { get; private set; }

            public AttrComparerType(String Name, bool Strong) {
                this.Name = Name;
                this.Strong = Strong;
            }
        }

        /// <summary>
        /// The attributes are tried in this order, and the first one that matches sets the rating.
        /// The step is 0.9/3 = 0.3, so l gives 1.0, n gives 0.7 and i gives 0.4. Strong means a
        /// substring test; the others use nearCompare with a threshold of 0.85.
        /// </summary>
        private static AttrComparerType[] ATTR_COMPARER_TYPES = new AttrComparerType[]{
            new AttrComparerType("l", false),
            new AttrComparerType("n", false),
            new AttrComparerType("i", true)
        };

        /// <summary>
        /// Depth-first and pre-order: proc runs on every element, including the root, before that
        /// element's children.
        /// </summary>
        private static List<Source> findSources(List<Source> dest, xmlElement node, String pattern, Func<xmlElement, String, Source> proc) {
            Source source = proc(node, pattern);
            if (source != null) dest.Add(source);
            foreach (xmlElement element in node.ChildElements) {
                findSources(dest, element, pattern, proc);
            }
            return dest;
        }
        
        private static List<Source> findSources(xmlDocument doc, String pattern, Func<xmlElement, String, Source> proc) {
            if (doc.Root == null) return new List<Source>();
            return findSources(new List<Source>(), doc.Root, pattern, proc);
        }

        private static xmlNode getAttribute(xmlElement element, String name) {
            // Matches names without regard to case and returns the first attribute that matches.
            foreach (xmlNode node in element.Attributes) {
                if (node.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase)) { return node; }
            }
            return null;
        }

        private static String getAttributeValue(xmlElement element, String name, String defaultValue) {
            xmlNode node = getAttribute(element, name);
            return node != null ? node.Value : defaultValue;
        }
        
        private void process(Host host, String pattern) {
            // Null or offline hosts and an empty pattern produce nothing.
            if ((host == null) || !host.OnLine || String.IsNullOrEmpty(pattern)) return;

            Utils.SupposeItemIdResult result = Utils.SupposeItemId(pattern);
            if (result != Utils.SupposeItemIdResult.Error) {
                // When the pattern parses as an item id, only the part after the last '/' or ':'
                // is kept, so "/a:1/b:2" becomes "2". A trailing separator, or one at position 0,
                // leaves the pattern unchanged.
                int index = Math.Max(pattern.LastIndexOf('/'), pattern.LastIndexOf(':'));
                if ((index > 0) && (index + 1 < pattern.Length)) pattern = pattern.Substring(index + 1);
            }

            using (xmlDocument doc = new xmlDocument(host.ConfigXML)) {
                List<Source> sources = findSources(doc, pattern, (n, p) => {
                    float rating;
                    float nextRating = 1f;
                    foreach (AttrComparerType attr in ATTR_COMPARER_TYPES) {
                        rating = nextRating;
                        nextRating = rating - 0.9f/ATTR_COMPARER_TYPES.Length;
                        xmlNode attrNode = getAttribute(n, attr.Name);
                        if (attrNode != null) {
                            if (attr.Strong) {
                                if (attrNode.Value.IndexOf(p, StringComparison.CurrentCultureIgnoreCase) < 0) continue;
                            }
                            else {
                                if (!Utils.nearCompare(attrNode.Value, p, 0.85f)) continue;
                            }

                            String attrId = "";
                            // Walks up from the matched element and prepends "/name:i" for each
                            // level, so b with i=2 under a with i=1 gives "/a:1/b:2". The walk
                            // stops at the first ancestor without an i attribute, or at the
                            // topmost node, which has no parent.
                            for (xmlNode parent = n; parent != null ? parent.ParentNode != null : false; parent = parent.ParentNode) {
                                xmlNode attrIndex = getAttribute(parent as xmlElement, "i");
                                if (attrIndex == null) break;
                                attrId = "/" + parent.Name + ":" + attrIndex.Value + attrId;
                            }
                            return new Source(attrId, null, rating);
                        }
                    }
                    return null;
                });
                // Sorting uses Source's own comparison.
                sources.Sort();
                foreach (Source source in sources) {
                    // OnAdd handlers run while this lock is held. Sleep(0) yields the thread
                    // between items.
                    lock (_sharedSourceList) {
                        _sharedSourceList.Add(source);
                    }
                    Thread.Sleep(0);
                }
            }
        }

        /// <summary>
        /// Processes one host per call and returns false when not resumed, after an interrupt, or
        /// once every host has been processed.
        /// </summary>
        public bool next() {
            if (!canNext) return false;
            if (iteration >= _hosts.Count) return false;

            process(_hosts[iteration] as Host, _pattern);

            iteration++;
            return true;
        }

        public void dispose() {
        }

        /// <summary>
        /// Sets the flags under stateLock so a concurrent resume can't clear them.
        /// </summary>
        public void interrupt() {
            lock (stateLock) {
                interrupted = true;
                canNext = false;
            }
        }
    }
}
