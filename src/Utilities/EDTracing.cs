using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using CloudConnector.Domain;

namespace CloudConnector.Utilities
{
    public static class EDTracing
    {
        public class QuataRenTraceListenerForTraceSource : TextWriterTraceListener
        {

            public QuataRenTraceListenerForTraceSource(string path) : base(path, "EDTrace")
            {
                var streamWriter = Writer as StreamWriter;

                if (streamWriter != null)
                {
                    streamWriter.AutoFlush = true;
                    IsCorrectlyInitialized = true;
                }
                else
                {
                    IsCorrectlyInitialized = false;
                }
            }

            public bool IsCorrectlyInitialized { get; set; }

            static private int TraceCounter = 0;
            
            /// <summary>
            /// Creates a tracing entry
            /// </summary>
            /// <param name="eventCache">Cache</param>
            /// <param name="fullPathToTraceFile">Full path to trace file</param>
            /// <param name="eventType">Event type</param>
            /// <param name="id">Id</param>
            /// <param name="message">Message</param>
            public override void TraceEvent(TraceEventCache eventCache, string fullPathToTraceFile, TraceEventType eventType, int id, string message)
            {
                StreamWriter streamWriter = Writer as StreamWriter;
                if (streamWriter != null)
                {
                    fullPathToTraceFile = ((FileStream)streamWriter.BaseStream).Name;
                }
                
                if(TraceCounter%1000 == 0 && IsTraceFileToLarge(fullPathToTraceFile))
                {
                    if (CopyFileToOldTraceFile(fullPathToTraceFile))
                    {
                        ClearCurrentTraceFile(fullPathToTraceFile);
                    }
                    TraceCounter = 0;
                }
                TraceCounter++;


                StackTrace stackTrace;
                string callerName = string.Empty;
                string callerClassName = string.Empty;

                if (Debugger.IsAttached == true)
                {
                    stackTrace = new StackTrace(true);
                    callerClassName = GetCallerClass(stackTrace);
                    callerName = GetCallerName(stackTrace);
                }
                else
                {
                    stackTrace = new StackTrace();
                }

                string trEventType = eventType == TraceEventType.Critical ? "Trace" : eventType.ToString();

                //All trace data is split with a ","
                Write(trEventType);
                Write(",");
                Write(eventCache.ThreadId);
                Write(",");
                Write(eventCache.DateTime.ToLocalTime().ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.CurrentCulture));
                Write(",");
                Write(callerClassName);
                Write(",");
                Write(callerName);
                Write(",");
                if (Debugger.IsAttached == true)
                {
                    string fileName = GetCallerFile(stackTrace);
                    Write(fileName);
                }
                Write(",");
                if (Debugger.IsAttached == true)
                {
                    string rowNumber = GetCallerRowNumber(stackTrace);
                    Write(rowNumber);
                }
                Write(",");
                Write(message);
                Write(Environment.NewLine);
            }

            private void ClearCurrentTraceFile(string fullPathToTraceFile)
            {
                try
                {
                    Writer.Close();
                    Writer = new StreamWriter(fullPathToTraceFile, false) { AutoFlush = true };
                }
                catch (Exception)
                {
                    Writer = new StreamWriter(GetUniqueTraceFileName(fullPathToTraceFile)) { AutoFlush = true };
                }
            }

            private string GetUniqueTraceFileName(string fullPathToTraceFile)
            {
                return Path.Combine(Path.GetDirectoryName(fullPathToTraceFile), string.Format("{0}_{1}", Guid.NewGuid(), Path.GetFileName(fullPathToTraceFile)));
            }

            private bool CopyFileToOldTraceFile(string fullPathToTraceFile)
            {
                try
                {
                    string oldTraceFileName = string.Format("{0}_old.txt",
                        Path.GetFileNameWithoutExtension(fullPathToTraceFile));
                    string oldTraceFullPath = Path.Combine(Path.GetDirectoryName(fullPathToTraceFile),
                        oldTraceFileName);

                    if (File.Exists(oldTraceFullPath))
                    {
                        File.Delete(oldTraceFullPath);
                    }
                    File.Copy(fullPathToTraceFile, oldTraceFullPath);
                }
                catch (Exception)
                {
                    return false;
                }
                return true;
            }

            private bool IsTraceFileToLarge(string fullPathToTraceFile)
            {
                long length = new System.IO.FileInfo(fullPathToTraceFile).Length;
                return length > 500*1000*1000;
            }


            /// <summary>
            /// Retreives the name of the method that created the trace
            /// </summary>
            /// <param name="trace">A stack trace</param>
            /// <returns>Name of the method</returns>
            private string GetCallerName(StackTrace trace)
            {
                string callerName = null;
                StackFrame callerFrame = GetCallerStackFrame(trace);

                if (callerFrame != null)
                {
                    var caller = callerFrame.GetMethod();
                    if (caller != null)
                    {
                        callerName = caller.Name;
                    }
                }

                return callerName;
            }


            /// <summary>
            /// Retreives the code-row number of the method that created the trace
            /// </summary>
            /// <param name="trace">A stack trace</param>
            /// <returns>Code-row number</returns>
            private string GetCallerRowNumber(StackTrace trace)
            {
                string rowNumber = string.Empty;
                var callerFrame = GetCallerStackFrame(trace);

                if (callerFrame != null)
                {
                    rowNumber = callerFrame.GetFileLineNumber().ToString(CultureInfo.InvariantCulture);
                }

                return rowNumber;
            }

            /// <summary>
            /// Retreives the classname that created the trace
            /// </summary>
            /// <param name="trace">A stack trace</param>
            /// <returns>Classname</returns>
            private string GetCallerClass(StackTrace trace)
            {
                string callerClassName = null;
                StackFrame callerFrame = GetCallerStackFrame(trace);

                if (callerFrame != null)
                {
                    var caller = callerFrame.GetMethod();
                    if (caller != null)
                    {
                        if (caller.DeclaringType != null)
                        {
                            callerClassName = caller.DeclaringType.Name;
                        }
                    }
                }

                return callerClassName;
            }

            /// <summary>
            /// Retreives the filename that created the trace
            /// </summary>
            /// <param name="trace">A stack trace</param>
            /// <returns>Filename</returns>
            private string GetCallerFile(StackTrace trace)
            {
                string fileName = string.Empty;
                var callerFrame = GetCallerStackFrame(trace);

                if (callerFrame != null)
                {
                    fileName = callerFrame.GetFileName();
                }

                return fileName;
            }

            private StackFrame GetCallerStackFrame(StackTrace trace)
            {
                StackFrame callerFrame = null;
                for (int i = 3; i > 0; i--)
                {
                    if (trace.GetFrame(i) != null)
                    {
                        callerFrame = trace.GetFrame(i);
                        break;
                    }
                }

                return callerFrame;
            }

            protected override void Dispose(bool disposing)
            {
                Flush();
                base.Dispose(disposing);
            }

        }

        private static TraceSource traceSource;
        private static string currentPath = null;
        private static TracingLevel currentLevel = null;
        private static string lastTraceFileName;

        #region Public Methods
        /// <summary>
        /// This function modifies the tracing parameters, causing the application to
        /// stop to listen for a specific log file and start to listen again with the new parameters.
        /// </summary>
        private static void ModifyTracingParameters(string path, TracingLevel info)
        {
            if (traceSource != null)
            {
                if (currentPath == path && info != currentLevel)
                {
                    //Modify
                    traceSource.Switch = new SourceSwitch("QuataRenSwitch", info.Level);
                    return;
                }
            }

            if (info != currentLevel || currentPath != path)
            {
                // We only need to modify if the parameters have changed.

                // First close the previous traceSource if it exists
                if (traceSource != null)
                {
                    traceSource.Close();
                }

                // Create the new trace-listener

                var trace = new QuataRenTraceListenerForTraceSource(path);
                if (trace.IsCorrectlyInitialized == true)
                {
                    // Create the new traceSource & add the trace-listener
                    currentLevel = info;
                    currentPath = path;
                    traceSource = new TraceSource(path);

                    traceSource.Listeners.Add(trace);

                    // Add the settings
                    traceSource.Switch = new SourceSwitch("QuataRenSwitch", info.Level);
                }
                else
                {
                    traceSource = null;
                }
            }
        }

        /// <summary>
        /// Method to trace an event
        /// </summary>
        /// <param name="eventLevel">Event type</param>
        /// <param name="toTrace">Message to trace</param>
        /// <param name="args">Arguments</param>
        private static void TraceEvent(TracingLevel eventLevel, object toTrace, params object[] args)
        {
            try
            {
                try
                {
                    Trace.WriteLine(string.Format("{0}, {1}, {2}", eventLevel,Thread.CurrentThread.ManagedThreadId, string.Format(toTrace.ToString(), args)));
                }
                catch (FormatException)
                {
                    // The trace source below falls back to the raw message
                }
                if(traceSource != null)
                {
                    try
                    {
                        traceSource.TraceEvent(eventLevel.TraceEventType, 1, string.Format(toTrace.ToString(), args)); ;
                    }
                    catch (FormatException)
                    {
                        try
                        {
                            traceSource.TraceEvent(eventLevel.TraceEventType, 1, toTrace.ToString() ); ;
                        }
                        catch (Exception )
                        {
                        }
                    }
                    catch (Exception)
                    {
                        // Error occured
                    }
                }
            }
            catch(Exception)
            {
                // Error occured
            }
        }

        /// <summary>
        /// Create a trace entry with a message and optional parameters
        /// </summary>
        /// <param name="message">The message</param>
        /// <param name="args">The arguments of the message</param>
        public static void TraceInformation(string message, params object[] args)
        {
            TraceEvent(TracingLevel.Information, message, args);
        }

        /// <summary>
        /// Create a trace entry with a message and optional parameters
        /// </summary>
        /// <param name="message">The message</param>
        /// <param name="args">The arguments of the message</param>
        public static void TraceWarning(string message, params object[] args)
        {
            TraceEvent(TracingLevel.Warning, message, args);
        }

        /// <summary>
        /// Create a trace entry with a message and optional parameters
        /// </summary>
        /// <param name="message">The message</param>
        /// <param name="args">The arguments of the message</param>
        public static void TraceError(string message, params object[] args)
        {
            TraceEvent(TracingLevel.Error, message, args);
        }


        /// <summary>
        /// Sets the tracing for the application
        /// </summary>
        /// <param name="traceFileName">File name to trace to</param>
        public static void SetTracing(string traceFileName,string traceFolder)
        {
            try
            {
                if (traceFileName != null)
                {
                    lastTraceFileName = traceFileName;
                }
                else if (lastTraceFileName != null)
                {
                    traceFileName = lastTraceFileName;
                }
                else
                {
                    traceFileName = "UnkownBecauseTraceFileNameNotSet.txt";
                }
                string tracingFolder = traceFolder;
                tracingFolder = tracingFolder.Trim();
                tracingFolder = tracingFolder.Replace(' ', '_');
                if (tracingFolder.EndsWith("\\") == false)
                {
                    tracingFolder = tracingFolder + "\\";
                }
                var traceLevel = TracingLevel.Information;

                var pathAndFile = tracingFolder + traceFileName;
                
                ModifyTracingParameters(pathAndFile, traceLevel);
            }
            catch (Exception)
            {
                // ingore any errors because tracing should not crash the apllication. 
            }
        }
        #endregion

    }
}
