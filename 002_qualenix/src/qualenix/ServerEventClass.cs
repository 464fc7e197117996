/*
 * Holds an event-mapping XML document for a source class and turns it lazily into a dictionary.
 * The dictionary maps each source key (n, p, cid, bid) to the create, update and delete targets
 * read from child elements C, U and D. The map is built on first access and then reused.
 */
using System.Collections.Generic;
using telveTor;

namespace qualenix
{
    public class ServerEventClass
    {
        private Class _cls;
        private xmlDocument Doc;
        public Class SourceClass { get { return _cls; } }
        private Dictionary<SourceStructure, UpdStructure> _event_map;
        internal Dictionary<SourceStructure, UpdStructure> EventMap
        {
            get
            {
                // If the document has no root, this returns null, and building is tried again on
                // the next access.
                if (_event_map == null)
                {
                    xmlElement world = Doc.Root;
                    if (world != null)
                    {
                        _event_map = new Dictionary<SourceStructure, UpdStructure>();
                        // Reads every P element anywhere in the document. Each target comes from
                        // the o attribute of the matching child, through an XPath string()
                        // expression.
                        foreach(xmlElement p in world.SelectNodes("//P"))
                        {
                            UpdStructure upd = new UpdStructure();
                            upd.cre = p.XQuery("string(C/@o)");
                            upd.upd = p.XQuery("string(U/@o)");
                            upd.del = p.XQuery("string(D/@o)");
                            SourceStructure s = new SourceStructure();
                            s.n = p.GetAttribute("n");
                            s.p = p.GetAttribute("p");
                            // When p is absent or empty, it defaults to n.
                            if(string.IsNullOrEmpty(s.p))
                                s.p = s.n;
                            s.cid = p.GetAttribute("cid");
                            s.bid = p.GetAttribute("bid");
                            // Dictionary.Add throws if a key equal to an earlier entry appears.
                            // Equality is decided by SourceStructure.
                            _event_map.Add(s, upd);
                        }
                    }
                }
                return _event_map;
            }
        }
        public ServerEventClass(xmlDocument doc, Class cls) 
        {
            _cls = cls;
            Doc = doc;
        }
    }
}
