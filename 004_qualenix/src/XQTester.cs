/*
 * Runs an XQuery string against a small sample XML document on a background worker. StartAsync
 * starts timing, then hands the query to the worker. DoWork checks the argument and compiles the
 * query to catch errors, then runs it. Either the query result or the caught exception is stored
 * in e.Result. The sample document is built once, shared across runs and released on Dispose.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

using qualenix.XQTesting;

namespace qualenix
{
    internal class XQTester : XQTesterBase
    {
        xmlDocument testDoc = null;
        /// <summary>
        /// Built on first access and reused afterwards, so its date attribute keeps the time of the
        /// first build.
        /// </summary>
        public xmlDocument TestDoc
        {
            get
            {
                if (testDoc != null) return testDoc;

                string xml = string.Format(@"<OBJECT oid='123456789123456' date='{0:s}' name='Test'>
    <T1 a1='v1.1' b1='v1.2' c1='v1.3'>
        <t11/>
        <t12/>
    </T1>
    <T2 a2='v2.1' b2='v2.2' c2='v2.3'>
        <t21/>
        <t22/>
    </T2>
</OBJECT>", DateTime.Now);

                testDoc = new xmlDocument(xml);
                return testDoc;
            }
        }
 
        protected override void Dispose(bool disposing)
	    {
            base.Dispose(true);
            
            // The document is released only when disposing is true.
            if (disposing && testDoc != null)
            {
                testDoc.Dispose();
                testDoc = null;
            }
	    }
        public void StartAsync(string xquery)
        {
            StartTimeCounting();

            bw.RunWorkerAsync(xquery);
        }

        protected override void DoWork(object sender, DoWorkEventArgs e)
        {
            // A missing or non-string argument cancels the run without setting a result.
            if (sender == null || e.Argument==null || !(e.Argument is string))
            {
                e.Cancel = true;
                return;
            }

            object result;
            try
            {
                string xquery = (string)e.Argument;
                // An empty query yields an exception object as the result instead of being thrown.
                if (xquery.Length == 0)
                    result = new EmptyQueryException();
                else
                {
                    XQueryCompiled xqc = XQueryCompiled.CreateForXquery(xquery);
                    
                    if (xqc == null)
                        throw new Exception("xqCompiled == null");
                    
                    // Compile errors are raised before TestDoc is read, so a bad query never
                    // builds the document.
                    if (!string.IsNullOrEmpty(xqc.Error))
                        throw new QueryErrorException(xqc.Error);

                    result = TestDoc.XQuery(xquery, 30u);
                }
            }
            catch (Exception exc)
            {
                // Failures become the result value instead of propagating out of the worker.
                result = exc;
            }
            e.Result = result;
        }
    }
}
