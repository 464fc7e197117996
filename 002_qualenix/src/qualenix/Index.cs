/*
 * Wraps a remote index object, held as RemoteItem, and exposes its records as an XML document that
 * is loaded on first use, cached under lockXmlDoc and handed out as a new xmlDocument built from
 * the cache on each read. Queries (XQuery, Search) are forwarded to the remote index; the
 * asynchronous variants pump the WinForms message loop until the background work ends. Child
 * indexes of standard, union or cascade kind are created through the remote index and wrapped in
 * new Index objects owned by this one. Server events are merged into the cached document by
 * posting delete and update edits to the main synchronization context. Requery and Reset drop
 * cached state so that it is rebuilt on the next access.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.IO;
using talriZa;
using qualenix.core;


namespace qualenix
{
    /// <summary>
    /// Библиотечный объект - индекс документов
    /// </summary>
    /// <remarks></remarks>
    public sealed class Index : QualenixItem
    {
        /// <summary>
        /// Pack names from Class.GetPacks, sorted in descending order; filled lazily by
        /// GetNearestDateByPack and cleared by Reset and Dispose so the next cascade lookup fetches
        /// a fresh list.
        /// </summary>
        private string[] _sortedPacks;

        #region Standart members

        public override ItemList Childs
        {
            get
            {
                // Built once and cached in _childs; each name from Indexes is joined to this
                // index's Name with a backslash and resolved through Class.GetIndex using this
                // index's PacketMask.
                if (_childs == null)
                {
                    _childs = new ItemList(UniqueType.Name);
                    foreach (string idx in Indexes)
                    {
                        var index = Class.GetIndex(this.Name + "\\" + idx, PacketMask);
                        _childs.Add(index);
                    }
                }
                return _childs;
            }
        }

        public override ItemType ItemType
        {
            get { return ItemType.Index; }
        }

        /// <summary>
        /// Задержка между поисками событий (в милисекундах)
        /// </summary>
        [Browsable(false)]
        public int Delay
        {
            // A value of -1 means the delay is not known locally. The first read with a remote
            // index fetches and caches it; without a remote index -1 is returned.
            get
            {
                // Если задержку = -1, то брать её из запроса удаленного сервера.
                if (_delay < 0 && RemoteIndex != null)
                {
                    _delay = RemoteIndex.Delay;
                }
                return _delay;
            }
            // Comparing against the Delay getter may itself fetch the remote value first. After a
            // change the cache is set back to -1, so the next read asks the remote session again.
            set
            {
                // Если текущие задержки совпадают или задержки запроса не существует, то выходим.
                // Запрос до клиентской сессии не дойдет.
                if (Delay == value || RemoteIndex == null)
                    return;

                // Выставляем пользовательской сессии заданную задержку, 
                // и устанавливаем задержку = -1, Для того чтобы брать актуальные значения из
                // пользовательской сессии.
                RemoteIndex.Delay = value;
                _delay = -1;
            }
        }

        public override string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        public override DataSet DataSet
        {
            // A new DataSet over this index is created on every read.
            get { return new DataSet(this, null, null); }
        }

        public override string DisplayLabel
        {
            get { return "Индекс: " + base.DisplayLabel; }
        }

        // Удаленный индекс.
        internal QUALENIXIndex RemoteIndex
        {
            // Null when there is no remote item or it is not a QUALENIXIndex; most members below
            // check for this and fall back to empty values.
            get { return RemoteItem as QUALENIXIndex; }
        }

        #endregion

        public override string Label
        {
            // For example, Name "A" with PacketMask "p*" gives "A (p*)".
            get { return string.Format("{0} ({1})", Name, PacketMask); }
            set { base.Label = value; }
        }

        [Browsable(false)]
        public override int ImageIndex
        {
            get { return Images.GetImageIndex(Icons.Index); }
        }

        protected internal override bool IsVirtual { get { return true; } }

        /// <summary>
        /// XML-документ индекса (записи индекса)
        /// </summary>
        /// <value>XML-документ</value>
        /// <remarks>Если документ не выгружен, то он запрашивается у сервера.</remarks>
        public override xmlDocument XmlDoc
        {
            get
            {
                // The lock serialises loading with Requery and NewEventsHandler, which also touch
                // _xml_doc and _root.
                lock (lockXmlDoc)
                {
                    // Loads only once. A failed load caches an empty document, so nothing is
                    // requested again until Requery clears the cache.
                    if (_xml_doc == null && RemoteIndex != null)
                    {
                        using (new Wait("Загрузка '" + Label + "'"))
                        {
                            _xml_doc = RemoteIndex.getXMLDoc(Async);

                            if (_xml_doc == null)
                            {
                                // A null reply with an empty server error is not reported; it only
                                // leads to the empty document.
                                string error = RemoteIndex.error;
                                if (!String.IsNullOrEmpty(error))
                                    Messages.showException(new QualenixException(error));

                                _xml_doc = new xmlDocument();
                            }

                            // _root is kept as the marker Requery checks to know whether anything
                            // has been loaded.
                            _root = _xml_doc.Root;
                            _xml_doc.XQueryContextItem = this.FullId;
                        }
                    }

                    // Callers receive a new xmlDocument built from the cached one instead of the
                    // cached instance.
                    return new xmlDocument(_xml_doc);
                }
            }
        }



        [Browsable(false)]
        public override xmlElement Root
        {
            get
            {
                // Reading Root goes through XmlDoc, so it can trigger the server load.
                xmlDocument doc = this.XmlDoc;
                return doc != null ? doc.Root : null;
            }
        }

        [Browsable(false)]
        public override string FullName
        {
            get { return Class.FullName + "/I:" + Name; }
        }

        [Browsable(false)]
        public override string Id
        {
            get { return Name; }
        }

        public string[] Indexes
        {
            get 
            {
                // Without a remote index there are no child index names.
                if (RemoteIndex == null)
                {
                    return new string[0];
                }

                // The remote list is copied into a plain array and then disposed when the using
                // block ends.
                using (QUALENIXStringsList list = RemoteIndex.indexes)
                {
                    if (list == null)
                    {
                        return new string[0];
                    }
                    else
                    {
                        string[] items = new string[list.Length];
                        int itemsCount = 0;
                        foreach (string idx in list)
                        {
                            items[itemsCount++] = idx;
                        }
                        return items;
                    }
                }
            }
        }        

        public override string FullId
        {
            get
            {
                // The remote index's own id is preferred; the local form, class id plus "/I:" plus
                // Name, is used only when there is no remote index, and an empty string when there
                // is also no Class.
                if (RemoteIndex != null)
                    return RemoteIndex.FullId;

                return Class == null ? String.Empty : Class.FullId + "/I:" + Name;
            }
        }

        public override string FullLabel
        {
            get { return Owner.FullLabel + "/index(" + this.Label + ")"; }
        }

        #region Server call

        [Browsable(false)]
        public string Error
        {
            get
            {
                if (RemoteItem == null)
                    return String.Empty;

                return RemoteItem.error;
            }
        }

        #endregion

        public override string ContextId
        {
            get
            {
                // Built once from the class context id and this index's ContextName, then cached.
                if (_context_id == null)
                    _context_id = this.Class.ContextId + ".i-" + this.ContextName;

                return _context_id;
            }
        }

        public XQMode XQMode
        {
            get { return this._xqMode; }
        }

        internal string Filter = "";
        /// <summary>
        /// XQuery-строка на создание индекса
        /// </summary>
        public string XQ;
        /// <summary>
        /// Маска пакетов индекса
        /// </summary>
        public string PacketMask;
        // Использовать ли события
        internal bool use_events;
        /// <summary>
        /// Асинхронная загрузка документа индекса
        /// </summary>
        public bool Async;
        // Задержка между обновлениями
        private int _delay = -1;
        // Тип xq-индекса.
        private XQMode _xqMode = XQMode.None;

        /// <summary>
        /// Constructor for child indexes created by the GetIndex* methods. The parent becomes both
        /// _parent and _owner; exceptions are shown instead of being rethrown.
        /// </summary>
        public Index(Index own, QUALENIXIndex idx, string name, string xq)
            : base(idx, own)
        {
            try
            {
                // Родительская ссылка
                XQ = xq;
                Name = name;
                _parent = own;
                RemoteItem = idx;
                _owner = own;
            }
            catch (Exception ex)
            {
                showException(ex);
            }
        }

        public Index(Index own, QUALENIXIndex idx, string name, string xq, XQMode xqMode) : this(own, idx, name, xq) 
        {
            // Runs after the four-argument constructor, so the mode overrides the default
            // XQMode.None.
            _xqMode = xqMode;
        }

        /// <summary>
        /// Constructor for a top-level index of a class: it requests the remote index for the name,
        /// query and pack mask. When the remote index rejects the query, the server error is
        /// corrected against XQ and raised.
        /// </summary>
        public Index(Class cls, string name, string pack, string xq, string user_mask)
        {
            try
            {
                Name = name;

                _owner = cls;
                PacketMask = pack;
                XQ = xq;
                RemoteItem = Class.RemoteClass.GetIndex(Name, XQ, PacketMask, user_mask);
                if (!RemoteIndex.Validate)
                {
                    string error = Utils.CorrectXQueryError(RemoteIndex.error, XQ);
                    throw new QualenixException(
                        "Ошибка при создании индекса\n" + error,
                        "(: XQuery :) " + XQ,
                        this);
                }
            }
            catch (Exception ex)
            {
                // Any failure is shown and RemoteItem is cleared, leaving an object whose
                // RemoteIndex is null and whose data members return empty values.
                showException(ex);
                RemoteItem = null;
            }
        }

        public override void Dispose()
        {
            // Does nothing while the item is still in use or has already been disposed.
            if (IsUsed() || IsDisposed)
                return;

            _sortedPacks = null;

            // Unsubscribed before base.Dispose so remote updates stop reaching this object.
            if (RemoteIndex != null)
                RemoteIndex.OnUpdate -= OnRemoteEvent;
            
            base.Dispose();
        }

        public override void Reset()
        {
            this.Reset(ResetDepth.Self, ResetGoal.All);
        }

        public override void Reset(ResetDepth depth, ResetGoal goal)
        {
            // Local caches are cleared first, then depth decides how far the reset spreads;
            // ResetDepth.Self stops here.
            Reset(goal);

            switch (depth)
            {
                case ResetDepth.Childs:
                    // Childs resets each listed child index alone, while AllChilds passes the same
                    // depth on so the reset continues down the tree.
                    using (ItemList items = new ItemList(this.Indexes))
                        foreach (Item item in items)
                            item.Reset(ResetDepth.Self, goal);
                    break;

                case ResetDepth.AllChilds:
                    using (ItemList items = new ItemList(this.Indexes))
                        foreach (Item item in items)
                            item.Reset(depth, goal);
                    break;
            }
        }

        private void Reset(ResetGoal goal)
        {
            // Only the sorted pack cache is cleared, whatever the goal.
            _sortedPacks = null;
        }

        public string Search(string filter)
        {
            // The remote search runs on a thread-pool task; its exceptions are shown and turned
            // into an empty result.
            Task<string> task = Task.Factory.StartNew(
                (object f) => // Задача, отрабатывающая во время поиска
                {
                    try
                    {
                        return RemoteIndex.Search((string)f, true);
                    }
                    catch (Exception e)
                    {
                        this.showException(e);
                        return string.Empty;
                    }
                },
                filter
            );

            // Polls every 100 ms and pumps window messages so the UI stays responsive while the
            // call blocks this method.
            while (!task.IsCompleted) // Резинка (ОЖИДАЙТЕ..
            {
                Thread.Sleep(100);
                Application.DoEvents();
            }

            return task.Result; // Результат поиска.
        }

        public bool Refresh(bool force)
        {
            // Returns false when there is no remote index; otherwise it returns what the remote
            // refresh reports.
            return RemoteIndex != null && RemoteIndex.Refresh(force);
        }

        /// <summary>
        /// Set while Requery runs, so a second call arriving during it returns at once.
        /// </summary>
        private bool lock_requery;
        public void Requery()
        {
            // Nothing to drop when the document was never loaded (_root is null).
            if (lock_requery || this._root == null)
                return;
            lock_requery = true;
            lock (lockXmlDoc)
            {
                try
                {
                    // Clearing both fields makes the next XmlDoc read reload from the server.
                    _xml_doc = null;
                    _root = null;
                }
                catch
                {
                }
            }
            lock_requery = false;
        }

        public override string ToString()
        {
            return this.DisplayLabel;
        }

        public AsyncXQ AsyncXQuery(string xq)
        {
            // Wraps the query in an AsyncXQ object bound to this index.
            return new AsyncXQ(this, xq);
        }

        public string XQuery(string xq)
        {
            return XQuery(xq, false);
        }

        public string XQuery(string xq, uint timeout_seconds)
        {
            return XQuery(xq, false, timeout_seconds);
        }

        public string XQuery(string xq, bool async)
        {
            return XQuery(xq, async, 0);
        }

        /// <summary>
        /// With async set, the query runs on a BackgroundWorker while the UI thread pumps messages
        /// every 20 ms. StopXQuery sets the cancel request flag; the DoWork handler checks it
        /// after the server call, and the worker then reports it was cancelled with an empty result. An
        /// empty reply with a nonempty server error is shown as an exception, and the result is
        /// empty.
        /// </summary>
        public string XQuery(string xq, bool async, uint timeout_seconds)
        {
            string result = string.Empty;

            if (async)
            {
                using (BackgroundWorker bw = new BackgroundWorker())
                {
                    bw.WorkerSupportsCancellation = true;
                    bw.DoWork += (sender, e) =>
                    {
                        string InnerResult;

                        try
                        {
                            // With no Host the handler returns without setting e.Result, so the
                            // completion handler stores null in result.
                            if (this.Host == null)
                            {
                                return;
                            }
                            // The query text arrives through e.Argument, which RunWorkerAsync
                            // below supplies.
                            InnerResult = RemoteIndex.XQuery((string)e.Argument, timeout_seconds);

                            if (string.IsNullOrEmpty(InnerResult))
                            {
                                InnerResult = this.Error;
                                if (!String.IsNullOrEmpty(InnerResult))
                                {
                                    throw new Exception(InnerResult);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            InnerResult = string.Empty;
                            this.showException(ex);
                        }

                        // Cancellation is checked only after the server call returns, so a stop
                        // request cannot interrupt a call in progress.
                        if (bw.CancellationPending)
                        {
                            e.Cancel = true;
                            return;
                        }

                        e.Result = InnerResult;
                    };

                    // Completion is delivered through the UI message queue, which the loop below
                    // pumps with DoEvents, so result is set by the time IsBusy turns false.
                    bw.RunWorkerCompleted += (sender, e) => { result = !e.Cancelled ? (e.Result as string) : string.Empty; };

                    bw.RunWorkerAsync(xq);

                    while (bw.IsBusy) // Резинка (Ожидайте.....)
                    {
                        Thread.Sleep(20);

                        if (stop_xq)
                        {
                            bw.CancelAsync();
                        }

                        // The flag is cleared on each pass, so one StopXQuery call leads to one
                        // CancelAsync request.
                        stop_xq = false;

                        Application.DoEvents();
                    }
                }
            }
            else
            {
                try
                {
                    // An empty reply is replaced by the server error. A nonempty error is thrown,
                    // then caught, shown and turned into an empty result; an empty error simply
                    // leaves the empty string.
                    result = RemoteIndex.XQuery(xq, timeout_seconds);
                    if (string.IsNullOrEmpty(result))
                    {
                        result = this.Error;
                        if (!String.IsNullOrEmpty(result))
                        {
                            throw new Exception(result);
                        }
                    }
                }
                catch (Exception ex)
                {
                    result = string.Empty;
                    this.showException(ex);
                }
            }

            return result;
        }

        /// <summary>
        /// Set by StopXQuery from the UI thread and read by the polling loop of the asynchronous
        /// XQuery.
        /// </summary>
        bool stop_xq;
        public void StopXQuery()
        {
            stop_xq = true;
        }

        public Index GetIndex(string name)
        {
            // Uses the pack mask "*" and an empty query.
            return GetIndex(name, "*", string.Empty);
        }

        public Index GetIndex(string name, string p, string xq)
        {
            try
            {
                // A null pack mask is sent to the server as an empty string.
                if (p == null)
                    p = string.Empty;

                QUALENIXIndex new_indx = this.RemoteIndex.GetIndex(name, xq, p);

                // Both failure checks throw into the local catch, so the caller sees a shown error
                // and a null return, never an exception.
                if (new_indx == null)
                    throw new QualenixException("Ошибка при создании индекса CHILD", "new_indx == null", this);

                if (!new_indx.Validate)
                    throw new QualenixException("Ошибка при создании индекса CHILD", new_indx.error, this);

                return new Index(this, new_indx, name, xq);
            }
            catch (Exception ex)
            {
                showException(ex);
            }

            return null;
        }

        public Index GetIndexUnion(string name, string xq)
        {
            try
            {
                // Union indexes take no pack mask; the new child gets XQMode.Union.
                QUALENIXIndex new_indx = RemoteIndex.GetIndexUnion(name, xq);

                if (new_indx == null)
                    throw new QualenixException("Ошибка при создании индекса UNION", "new_indx == null", this);

                if (!new_indx.Validate)
                    throw new QualenixException("Ошибка при создании индекса UNION", new_indx.error, this);

                return new Index(this, new_indx, name, xq, XQMode.Union);
            }
            catch (Exception ex)
            {
                showException(ex);
            }

            return null;
        }

        public Index GetIndexCascade(string name, string p, string xq)
        {
            try
            {
                if (p == null)
                    p = string.Empty;
                // A wildcard or empty mask is narrowed to one concrete pack name before the
                // cascade request is sent.
                p = GetNearestDateByPack(p);

                QUALENIXIndex new_indx = RemoteIndex.GetIndexCascade(name, xq, p);

                if (new_indx == null)
                    throw new QualenixException("Ошибка при создании индекса CASCADE", "new_indx == null", this);

                if (!new_indx.Validate)
                    throw new QualenixException("Ошибка при создании индекса CASCADE", new_indx.error, this);

                return new Index(this, new_indx, name, xq, XQMode.Cascade);
            }
            catch (Exception ex)
            {
                showException(ex);
            }

            return null;
        }

        public override object Run(Control ctrl)
        {
            // Runs the "ShowIndex" action on the given control with no arguments.
            return Run(ctrl, "ShowIndex", new object[0]);
        }

        public Index GetIndex(XQMode type, string name, string pack)
        {
            // Passes an empty query string on to the four-argument overload.
            return GetIndex(type, name, pack, string.Empty);
        }

        public Index GetIndex(XQMode type, string name, string pack, string xq)
        {
            try
            {
                switch (type)
                {
                    case XQMode.Standart:
                        return GetIndex(name, pack, xq);

                    case XQMode.Union:
                        return GetIndexUnion(name, xq);

                    case XQMode.Cascade:
                        // GetIndexCascade normalizes the pack again; a name that no longer ends in
                        // '*' passes through unchanged. Modes other than the three listed fall
                        // through to null.
                        pack = GetNearestDateByPack(pack);
                        return GetIndexCascade(name, pack, xq);
                }
            }
            catch (Exception ex) { showException(ex); }
            return null;
        }

        private string GetNearestDateByPack(string pack)
        {
            // Empty, "*" or "?" picks the greatest pack name. For example, packs {"a1","a3","a2"}
            // sort to {"a3","a2","a1"}, giving "a3".
            if (String.IsNullOrEmpty(pack) || pack == "*" || pack == "?")
            {
                if (_sortedPacks == null)
                {
                    _sortedPacks = Class.GetPacks(string.Empty);
                    // The comparer swaps its arguments to sort in descending order.
                    Array.Sort(_sortedPacks,
                        delegate(string a, string b)
                        {
                            return b.CompareTo(a);
                        }
                    );
                }
                // If the class returns no packs, indexing [0] throws; the calling GetIndex*
                // methods catch and show it, and they return null.
                pack = _sortedPacks[0];
            }
            else if (pack.EndsWith("*", StringComparison.Ordinal))
            {
                string packPattern;
                // Several ';'-separated patterns are allowed; only the greatest one after sorting
                // is used.
                string[] packs = pack.Split(';');

                if (_sortedPacks == null)
                {
                    _sortedPacks = Class.GetPacks(string.Empty);
                    Array.Sort(_sortedPacks,
                        delegate(string a, string b)
                        {
                            return b.CompareTo(a);
                        }
                    );
                }

                if (packs.Length > 1)
                {
                    Array.Sort(packs,
                        delegate(string a, string b)
                        {
                            return b.CompareTo(a);
                        }
                    );
                    // For example "a*;b*" sorts to {"b*","a*"}, so the pattern becomes "b" once
                    // its first '*' is removed.
                    packPattern = packs[0];
                    int starPos = packPattern.IndexOf('*');
                    if (starPos >= 0)
                        packPattern = packPattern.Remove(starPos, 1);
                }
                else
                {
                    // A single pattern such as "a*" becomes "a".
                    packPattern = pack.Remove(pack.IndexOf('*'), 1);
                }

                // This is a substring test, not a prefix test. For example, pattern "a" matches
                // "a3", "a2" and "ba1" but not "b1".
                string[] findedPacks = Array.FindAll(_sortedPacks,
                    delegate(string x)
                    {
                        return x.Contains(packPattern);
                    }
                );

                Array.Sort(findedPacks,
                    delegate(string a, string b)
                    {
                        return b.CompareTo(a);
                    }
                );

                // The greatest matching name is returned. When nothing matches, [0] throws, and
                // the calling GetIndex* methods catch it. Masks that do not end in '*' are
                // returned unchanged.
                pack = findedPacks[0];
            }

            return pack;
        }

        /// <summary>
        /// Characters that separate oids in event strings: space, comma, carriage return, newline
        /// and tab.
        /// </summary>
        private static readonly char[] oidsSeparators = new char[] { ' ', ',', '\r', '\n', '\t' };

        private static string СonstruсtSelectXQuery(string start, string oids, string end)
        {
            // Quotes each oid found in the string, joins them with commas and places the list
            // between start and end. For example, start "f((", oids "a b" and end "))" give
            // "f(('a','b'))".
            if (string.IsNullOrEmpty(oids))
                return string.Empty;

            // В одном запросе передаем не больше 15 oid-ов.
            int count = (oids.Length > 15) ? 1 + (oids.Length - 15)/16 : 1;
            // count only estimates the builder's capacity (for example 47 characters of oids gives
            // count 3); the builder grows if the estimate is short.
            StringBuilder sb = new StringBuilder(start.Length + 17 + (count - 1)*18 + end.Length);

            sb.Append(start);
            bool prependComma = false;
            foreach (string s in oids.Split(oidsSeparators))
            {
                if (!string.IsNullOrEmpty(s))
                {
                    if (prependComma)
                        sb.Append(',');
                    else
                        prependComma = true;
                    sb.Append('\'');
                    sb.Append(s);
                    sb.Append('\'');
                }
            }

            // Returns an empty string when every token was empty, for example for oids ", \n".
            // Callers then skip the query.
            if (!prependComma)
                return string.Empty;

            sb.Append(end);

            return sb.ToString();
        }

        internal void NewEventsHandler(ServerEventClass server_event)
        {
            // The early checks run under the document lock. Events are ignored after disposal,
            // before the document is first loaded, or when use_events is off.
            lock (lockXmlDoc)
                if (IsDisposed || _xml_doc == null || !use_events)
                    return;

            foreach (var pair in server_event.EventMap)
            {
                UpdStructure upd_struct = pair.Value;
                string packName = pair.Key.p;
                string cid = pair.Key.cid;
                string bid = pair.Key.bid;

                // If the event key lacks either cid or bid, both are taken from the event's source
                // class and its base.
                if (string.IsNullOrEmpty(cid) || string.IsNullOrEmpty(bid))
                {
                    cid = server_event.SourceClass.Id;
                    bid = server_event.SourceClass.Base.Id;
                }

                // Only events for packs matching this index's mask are applied.
                if (Utils.PackMackCompare(PacketMask, packName))
                {
                    if (!string.IsNullOrEmpty(upd_struct.del))
                    {
                        // Deletions are queued on the main synchronization context, passing the
                        // deleted oid string as the callback state.
                        Utils.MainSynchronizationContext.Post(
                            (sender) =>
                            {
                                // Finds the group element for this class, base and pack. The pack
                                // is read from packPath when present, otherwise from pack.
                                string xpath = 
                                    "*[@cid='" + cid + "' " +
                                    "and @bid='" + bid + "' " +
                                    "and qualenix:first((@packPath,@pack))='" + packName + "']";

                                xmlDocument _doc = this.XmlDoc;

                                xmlElement xEl = _doc.SelectSingleNode(xpath) as xmlElement;
                                if (xEl != null && !xEl.IsNull)
                                {
                                    using (new UpdateObject(_doc))
                                    {
                                        // Builds qualenix:select(*, 'oid', ('a','b')), which picks the
                                        // child records whose oid is in the deleted list.
                                        string xq = СonstruсtSelectXQuery(
                                            @"qualenix:select(*, 'oid', (",
                                            sender as string,
                                            @"))"
                                            );

                                        if (!string.IsNullOrEmpty(xq))
                                        {
                                            // Removes the records of the group whose oid is in the
                                            // deleted list.
                                            xEl.RemoveNodes(xq);
                                        }
                                    }
                                }
                            },
                            upd_struct.del
                            );
                    }

                    // Created and updated oids are merged, since both are handled by fetching the
                    // current records and merging them in.
                    IEnumerable<string> xmlIDList = upd_struct.cre.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Concat(
                                        upd_struct.upd.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));

                    string xids = string.Join(" ", xmlIDList);

                    if (!string.IsNullOrEmpty(xids))
                    {
                        // Wraps the selected records in an X element so the reply has a single
                        // root.
                        string xq = СonstruсtSelectXQuery(
                            @"element X{ qualenix:select(*/*, 'oid', (",
                            xids,
                            @")) }"
                            );

                        string xmlResult;

                        if (!string.IsNullOrEmpty(xq))
                        {
                            // Only the last path segment of the event pack is compared with the
                            // mask. For example "x\p1" gives "p1".
                            string pName = Path.GetFileName(packName);
                            if (this.PacketMask != pName)
                            {
                                // For another pack, a separate remote index for that pack is
                                // requested and queried. For this index's own pack, the
                                // synchronous XQuery overload is used.
                                QUALENIXIndex remIdx = Class.RemoteClass.GetIndex(Name, XQ, pName, Class.IsAdmin);

                                xmlResult = remIdx != null ? remIdx.XQuery(xq) : string.Empty;
                            }
                            else
                            {
                                xmlResult = XQuery(xq);
                            }
                        }
                        else
                        {
                            xmlResult = null;
                        }

                        // Nothing is posted when the query was skipped or the reply is empty.
                        if (!string.IsNullOrEmpty(xmlResult))
                        {
                            Utils.MainSynchronizationContext.Post(
                                (sender) =>
                                {
                                    string xpath =
                                        "*[@cid='" + cid + "' " +
                                        "and @bid='" + bid + "' " +
                                        "and qualenix:first((@packPath,@pack))='" + packName + "']";

                                    xmlDocument _doc = this.XmlDoc;

                                    xmlElement xEl = _doc.SelectSingleNode(xpath) as xmlElement;
                                    // A missing group element is created as an "x" child carrying
                                    // cid, bid and the full pack name, so later events can find it
                                    // with the same xpath.
                                    if (xEl == null)
                                    {
                                        using (new UpdateObject(_doc))
                                        {
                                            xEl = _doc.CreateChildElement("x");

                                            if (xEl == null)
                                                return;

                                            xEl.SetAttribute("cid", cid);
                                            xEl.SetAttribute("bid", bid);
                                            xEl.SetAttribute("pack", packName);
                                        }
                                    }

                                    // The reply posted as the callback state is parsed. Every
                                    // element carrying an oid anywhere in it is handed to
                                    // UpdateChildObjects.
                                    using (xmlDocument doc = new xmlDocument((string)sender))
                                        if (doc.Root != null && doc.Root.HasChildNodes)
                                        {
                                            xmlNodeList nl = doc.Root.SelectNodes("//*[@oid]");

                                            using (new UpdateObject(_doc))
                                                xEl.UpdateChildObjects(nl);
                                        }
                                },
                                xmlResult
                                );
                        }
                    }
                }
            }

            // Raised once after all entries are processed; the posted document edits may run later
            // on the main context.
            this.FireOnChange();
        }

        private void bw_search_DoWork(object sender, DoWorkEventArgs e)
        {
            // Handler that runs the remote search for the filter passed as the worker argument.
            e.Result = RemoteIndex.Search((string)e.Argument, true);
        }

        private void bw_search_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Errors are shown; otherwise filter_result receives the search text, or an empty
            // string when the work was cancelled.
            if (e.Error != null)
            {
                this.showException(e.Error);
            }
            else
            {
                filter_result = !e.Cancelled ? e.Result.ToString() : string.Empty;
            }
        }

        /// <summary>
        /// Written only by bw_search_RunWorkerCompleted.
        /// </summary>
        private string filter_result;
    }
}
