using System;
using System.CodeDom;
using System.Windows.Controls;

namespace NORVOTRO.Util
{
   /// <summary>
   /// One shared instance, reached only through GetTraceSupport because the constructor is private.
   /// </summary>
   public class TraceSupport : IDisposable
    {
        private static TraceSupport _singleton = null;
        private readonly System.IO.TextWriter _traceWriter = null;
        /// <summary>
        /// Every public member checks this before touching _traceWriter, because the writer stays
        /// null when the instance was built with tracing off.
        /// </summary>
        static bool TraceAvailable;

        /// <summary>
        /// Constructor for the trace support class.
        /// </summary>
        private TraceSupport()
        {
        	// With tracing off, no banner is written and _traceWriter is left null.
        	if (!TraceAvailable)
        		return;
        	
            _traceWriter = System.Console.Out;
            
            // The timestamp uses a three-letter month name and a 24-hour clock.
            _traceWriter.WriteLine("\n=============================\nTrace Started {0}", 
                                   MSC.VC.Common.VCInit.VCSession().HostDateTime.ToString("yyyy-MMM-dd HH:mm"));
            
            _traceWriter.WriteLine("=============================\n");
        }

        /// <summary>
        /// Get a handle to the common trace support class.
        /// </summary>
        /// <returns></returns>
        public static TraceSupport GetTraceSupport()
        {
            // If we haven't got the singleton object, get one.
            if (_singleton == null)
                _singleton = new TraceSupport();

            // Return a handle to the singleton instance.
            return _singleton;
        }

        /// <summary>
        /// Destructor for the trace support class.
        /// </summary>
        ~TraceSupport()
        {
            // Passes false so the finalizer never touches the writer, which may already be
            // finalized.
            Dispose(false);
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) below.
            Dispose(true);
            // After an explicit Dispose the finalizer has nothing left to do, so it is skipped.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose the trace support class
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
        	if (disposing) 
        	{
        		if (!TraceAvailable)
        			return;
        		
                // The writer is the process's console output, which is not ours to close: it is
                // flushed, and the next GetTraceSupport makes a new instance.
                _traceWriter.Flush();
                _singleton = null;
            }
        }

        /// <summary>
        /// Write a message to the trace file.
        /// </summary>
        /// <param name="text">The text to write.</param>
        public void Write(string text)
        {
        	if (!TraceAvailable)
        		return;
        	
            _traceWriter.Write(text);
            // Flushing after every write makes trace text appear immediately, even if the process
            // ends abruptly.
            _traceWriter.Flush();
        }

        /// <summary>
        /// Write a message to the trace file.
        /// </summary>
        /// <param name="text">The text to write.</param>
        /// <param name="values">Values</param>
        public void Write(string text, params object[] values)
        {
        	if (!TraceAvailable)
        		return;
        	
            // text is a composite format string, and a placeholder with no matching value throws
            // FormatException.
            _traceWriter.Write(text, values);
            _traceWriter.Flush();
        }

        /// <summary>
        /// Write a message and a new line to the trace file.
        /// </summary>
        /// <param name="text">The text to write.</param>
        public void WriteLine(string text)
        {
        	if (!TraceAvailable)
        		return;
        	
            _traceWriter.WriteLine(text);
            _traceWriter.Flush();
        }

        /// <summary>
        /// Write a message to the trace file.
        /// </summary>
        /// <param name="text">The text to write.</param>
        /// <param name="values">Values</param>
        public void WriteLine(string text, params object[] values)
        {
        	if (!TraceAvailable)
        		return;
        	
            _traceWriter.WriteLine(text, values);
            _traceWriter.Flush();
        }

        /// <summary>
        /// Write the structure of a ToolBar
        /// </summary>
        /// <param name="ctl">The control to dump the structure of.</param>
        /// <param name="indent">The indent.</param>
        public void ShowControlStructure(Control ctl, int indent)
        {
        	if (!TraceAvailable)
        		return;
        	
        	string ident = "|   ".Repeat(indent);

        	// A null control produces a trace line at the current indent instead of an exception.
        	if (ctl == null)
        	{
                _traceWriter.WriteLine("{0}null Control passed ToolBar ShowControlStructure", ident);
            }
        }
     }
}
