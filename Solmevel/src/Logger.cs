/*
 * Buffers timestamped log lines from any thread in a queue, and a single background thread writes
 * them to size-limited, rolling UTF-8 files; lines can also be raised through LogAvailable and
 * echoed to the console. Whether anything is logged, and how verbose it is, come from two static
 * settings that are read once from the application configuration and shared by every instance. The
 * exception overloads split an exception into several lines, walking inner exceptions, loader
 * exceptions and fault details, and each line goes through the single-line AddLog. Static
 * AddExceptionLog builds the same kind of text into a caller's StringBuilder. A file failure turns
 * logging off and reports to the Windows Event Log.
 */
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;



namespace Solmevel
{
    public class Logger : IDisposable
    {
        /// <summary>
        /// Shared by all instances; set from configuration and cleared by any writer thread whose
        /// file cannot be opened or written, which silences every Logger in the process.
        /// </summary>
        private static volatile bool EnableLogging;
        /// <summary>
        /// Threshold: a call is dropped when its level compares greater than this, so higher enum
        /// values are treated as more verbose.
        /// </summary>
        private readonly static LoggingLevel LoggingLevel;
        /// <summary>
        /// Recognises existing log names; group 3 holds the optional numeric suffix after the dash.
        /// </summary>
        private readonly static Regex FilePattern;

        /// <summary>
        /// Filled by AddLog on any thread and drained only by the writer thread.
        /// </summary>
        private readonly ConcurrentQueue<string> prvQueue;
        /// <summary>
        /// Auto-reset event that the writer waits on between batches; AddLog and Dispose set it.
        /// </summary>
        private EventWaitHandle prvWaitHandle;
        private Thread prvThreadWriteFile;
        private string prvFileName;
        private string prvBaseAddress;
        /// <summary>
        /// Suffix of the current file name, raised by one at each rollover.
        /// </summary>
        private int prvIndex;
        private string prvFullFileName;
        /// <summary>
        /// Size in bytes at which the writer closes the current file and starts a new one.
        /// </summary>
        private int prvFileSizeLimit;
        private bool prvContinueThread;
        private string prvPrefix;
        public event EventHandler<OnLogAvailableEventArgs> LogAvailable;


        static Logger()
        {
            // After the name it expects a four-digit year and five two-digit parts (month, day,
            // hour, minute, second), then an optional -N before .log.
            FilePattern = new Regex("^" + CommonRegex.FileName + @"_\d{4}(_\d{2}){5}(-(\d+))?\.log$");
            // The compare ignores case, so "True" or "TRUE" enable logging; a missing key leaves
            // logging off.
            EnableLogging = string.Compare(ConfigurationManager.AppSettings["EnableLogging"], "true", true) == 0;
            // An absent or unrecognised setting falls back to Level1.
            if (!Enum.TryParse(ConfigurationManager.AppSettings["LoggingLevel"], true, out LoggingLevel)) LoggingLevel = LoggingLevel.Level1;
        }

        /// <summary>
        /// Appends obj's ToString, then each readable, non-indexed public instance property as
        /// name: value, recursing into reference-type values with the same builder. Value types,
        /// strings and StringBuilders are appended directly, and null as &lt;NULL&gt;. Only the
        /// outermost call, the one that found the builder empty, returns the text; nested calls
        /// return an empty string and rely on the shared builder.
        /// </summary>
        private static string GetObjectDetail(object obj,StringBuilder sb=null)
        {
            var obj_type = obj.GetType();
            var properties = obj_type.GetProperties(BindingFlags.Instance | BindingFlags.Public);
            if (sb == null)
                sb = new StringBuilder();

            var isToplevel = sb.Length == 0;
            sb.Append(obj).Append(": ");
            foreach(var property in properties.Where(n=>n.CanRead && n.GetIndexParameters().Length == 0))
            {
                var value = property.GetValue(obj,null);
                sb.Append(property.Name).Append(": ");
                if (value == null)
                    sb.Append("<NULL>");
                else if(property.PropertyType.IsValueType || value is string || value is StringBuilder)
                    sb.Append(value);
                else if(value!=null)
                    GetObjectDetail(value, sb);
            }
            return(isToplevel?sb.ToString(): "");
        }
        /// <summary>
        /// Picks the file to continue: among names in baseAddress that start with fileName and
        /// match FilePattern, the one with the highest dash suffix wins, and a name with no suffix
        /// counts as 0. With app_…-0.log and app_…-2.log present, prvIndex becomes 2 and writing
        /// appends to the -2 file. With no match, a new name stamped with the current time and -0
        /// is used. The writer thread is started, but no file is opened until the first line
        /// arrives.
        /// </summary>
        public Logger(string fileName, string baseAddress)
        {
            // The default limit is one byte under 1 MiB (1048575).
            prvFileSizeLimit = 1048576 - 1;
            this.prvBaseAddress = baseAddress;
            this.prvFileName = fileName;
            // Only the part after the last backslash is kept, so the names can be matched against
            // the anchored FilePattern.
            var files = Directory.GetFiles(prvBaseAddress,fileName+"*.log").Select(n=>n.Substring(n.LastIndexOf('\\')+1)).ToList();
            
            if (files.Count> 0)
            {
                
                var lst = files.Select(n => FilePattern.Match(n)).Where(n => n.Success).Select(n => new { Value = n.Value, index = n.Groups[3].Success ? int.Parse(n.Groups[3].Value) : 0 });
                if (lst.Count()>0)
                {
                    prvIndex = lst.Max(n => n.index);
                    // When several names share the highest index, the first one listed is used.
                    var entry = lst.First(n => n.index == prvIndex);
                    // Rebuilds the full path from the base, any directory part of fileName, and
                    // the matched name.
                    prvFullFileName = baseAddress + fileName.Substring(0,fileName.LastIndexOf('\\')+1) + entry.Value;
                }
                else
                {
                    prvFullFileName = prvBaseAddress + fileName + DateTime.Now.ToString("_yyyy_MM_dd_HH_mm_ss") + "-0.log";
                }
            }
            else
            {
                prvFullFileName = prvBaseAddress + fileName + DateTime.Now.ToString("_yyyy_MM_dd_HH_mm_ss") + "-0.log";
            }

            WriteToFile = true;
            prvContinueThread = true;
            prvQueue = new ConcurrentQueue<string>();
            // Created signaled, so the writer's first WaitOne returns at once.
            prvWaitHandle = new EventWaitHandle(true, EventResetMode.AutoReset);
            prvThreadWriteFile = new Thread(ThreadFunctionWriteToFileFromQueue);
            // A background thread does not keep the process alive, so lines still queued at exit
            // may go unwritten.
            prvThreadWriteFile.IsBackground = true;
            prvThreadWriteFile.Start();
        }

        /// <summary>
        /// With no arguments, the file name is the AppDomain friendly name and the folder is its
        /// base directory.
        /// </summary>
        public Logger() : this(AppDomain.CurrentDomain.FriendlyName) { }
        public Logger(string fileName) : this(fileName, AppDomain.CurrentDomain.BaseDirectory) { }


        public void UnwireUnhandledExceptions()
        {
            AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
        }

        /// <summary>
        /// Subscribes to the AppDomain's unhandled-exception event so crashes are logged at Level1;
        /// calling this twice subscribes twice.
        /// </summary>
        public void WireUnhandledExceptions()
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }

        /// <summary>
        /// Exceptions go through the multi-line overload; any other thrown object is dumped with
        /// GetObjectDetail.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if(e.ExceptionObject is Exception)
            {
                AddLog("Application Domain Unhandled Error", e.ExceptionObject as Exception);
            }
            else
            {
                if (e.ExceptionObject == null)
                    AddLog("Application Domain Unhandled Error (ExceptionObject is null)");
                else
                    AddLog(string.Format("Application Domain Unhandled Error {0}", GetObjectDetail(e.ExceptionObject)));
            }
        }

        /// <summary>
        /// Same layout as the Exception overload, for a fault's ExceptionDetail, following its
        /// InnerException chain; the Type line shows the runtime type of the detail object itself.
        /// </summary>
        private void AddLog(string log, ExceptionDetail ee, LoggingLevel loggingLevel = LoggingLevel.Level1)
        {
            if (!EnableLogging) return;
            if (loggingLevel > LoggingLevel) return;

            AddLog(log, loggingLevel);

            AddLog("\tType: " + ee.GetType().ToString(), loggingLevel);

            AddLog("\tMessage: " + ee.Message, loggingLevel);
            AddLog("\tTrace: " + ee.StackTrace, loggingLevel);

            if (ee.InnerException != null)
            {
                AddLog("\tInner Exception", ee.InnerException, loggingLevel);
            }
        }
        /// <summary>
        /// Writes a header, then type, message and stack trace as separate tab-indented lines, then
        /// the inner exception chain. Next, each loader exception of a ReflectionTypeLoadException
        /// is logged with its index, and the Detail of a FaultException&lt;T&gt; is logged as an
        /// exception, as an ExceptionDetail, or as just its type name.
        /// </summary>
        public void AddLog(string log, Exception ee, LoggingLevel loggingLevel = LoggingLevel.Level1)
        {
            if (!EnableLogging) return;
            if (loggingLevel > LoggingLevel) return;

            AddLog(log, loggingLevel);

            AddLog("\tType: " + ee.GetType().ToString(), loggingLevel);

            AddLog("\tMessage: " + ee.Message, loggingLevel);
            AddLog("\tTrace: " + ee.StackTrace, loggingLevel);
            if (ee.InnerException != null)
            {
                AddLog("\tInner Exception", ee.InnerException, loggingLevel);
            }

            var type = ee.GetType();

            // This is an exact type test, so subclasses are not matched here.
            if (type == typeof(ReflectionTypeLoadException))
            {
                var loaderExceptions = ((ReflectionTypeLoadException)ee).LoaderExceptions;

                if (loaderExceptions != null)
                {
                    for (var i = 0; i < loaderExceptions.Length; i++)
                    {
                        AddLog("\tLoader Exception ["+i.ToString()+"]", loaderExceptions[i], loggingLevel);
                    }
                }
                return;
            }

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(FaultException<>))
            {
                // Detail is read through reflection because T is not known here.
                var property = type.GetProperty("Detail");

                var value = property.GetValue(ee, null);

                if (value is Exception)
                {
                    AddLog("\tDetail", property.GetValue(ee, null) as Exception, loggingLevel);
                }
                else
                if (value is ExceptionDetail)
                {
                    AddLog("\tException Detail:", value as ExceptionDetail, loggingLevel);
                }
                else
                {
                    AddLog("\tDetail Type: " + value.GetType().ToString(), loggingLevel);
                }
                return;
            }


        }

        /// <summary>
        /// Every line passes through here: it is filtered by the global switch and level, prefixed,
        /// stamped with the local time to the second, and sent to up to three targets. Failures in
        /// one target are swallowed, so they never reach the caller or stop the other targets.
        /// </summary>
        public void AddLog(string log, LoggingLevel loggingLevel = LoggingLevel.Level1)
        {
            if (!EnableLogging) return;

            if (loggingLevel > LoggingLevel) return;

            // prvPrefix already ends with a colon when set; for example, Prefix "db" turns
            // "started" into "db:started".
            log = prvPrefix + log;

            try
            {
                // Copied to a local so that an unsubscribe on another thread between the check and
                // the call cannot make it null.
                var handler = LogAvailable;
                if(handler!=null)
                    handler(this, new OnLogAvailableEventArgs( DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ": " + log + "\r\n",loggingLevel));
            }catch
            {
            }

            // The line is only queued here; the writer thread does the file I/O.
            if (WriteToFile)
                try
                {
                    prvQueue.Enqueue(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ": " + log + "\r\n");
                    // Set leaves the auto-reset handle signaled whether or not it already was, so
                    // the writer wakes for this line.
                    prvWaitHandle.Set();
                }
                catch
                {
                }

            if (WriteToStandardOutput)
                try
                {
                    Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ": " + log);
                }
                catch
                {

                }
        }

        /// <summary>
        /// Loops until Dispose: it drains the queue, opens the current file in append mode when
        /// needed, writes and flushes each line, and rolls to a new file once the size limit is
        /// reached. After each batch the file is closed, so it is not held open between bursts. Any
        /// open or write failure turns logging off for every instance, reports to the Event Log and
        /// ends the thread.
        /// </summary>
        private void ThreadFunctionWriteToFileFromQueue()
        {
            string buffer;
            StreamWriter sw = null;

            do
            {
                var flush = false;
                while (prvQueue.TryDequeue(out buffer))
                {
                    if (sw == null)
                    {
                        // The counter is tested before it is decremented, so an IOException is
                        // retried three times, 100 ms apart, making four attempts in all before
                        // giving up.
                        int counter = 3;
                        while (true)
                            try
                            {
                                sw = new StreamWriter(prvFullFileName, true, Encoding.UTF8);
                                break;
                            }
                            catch (IOException ee)
                            {
                                if (counter-- == 0)
                                {
                                    EnableLogging = false;
                                    AddEventLog(string.Format("Solmevel.Logger Exception: {0}",ee.Message));
                                    return;
                                }
                                Thread.Sleep(100);
                            }
                            catch (Exception ee)
                            {
                                EnableLogging = false;
                                AddEventLog(string.Format("Solmevel.Logger Exception: {0}", ee.Message));
                                return;
                            }
                    }
                    try
                    {
                        sw.Write(buffer);
                        // Flushed, so the stream's length below counts this line.
                        sw.Flush();
                    }
                    catch (Exception ee)
                    {
                        EnableLogging = false;
                        AddEventLog(string.Format("Solmevel.Logger Exception: {0}", ee.Message));
                        try { sw.Dispose(); } catch { }
                        return;
                    }
                    // Checked after the write, so a file can pass the limit by one line. With the
                    // default 1048575, a line that takes the length from 1048570 to 1048600
                    // triggers rollover, and the next line opens a name with the next index and a
                    // fresh timestamp.
                    if (sw.BaseStream.Length >= prvFileSizeLimit)
                    {
                        sw.Flush();
                        sw.Close();
                        prvIndex += 1;
                        prvFullFileName = prvBaseAddress + prvFileName +DateTime.Now.ToString("_yyyy_MM_dd_HH_mm_ss") + "-" + prvIndex.ToString() + ".log";
                        sw = null;
                        // The file is already closed, so the end-of-batch close has nothing left
                        // to do.
                        flush = false;
                    }
                    else
                    {
                        flush = true;
                    }
                }
                // Closes the file once the queue runs dry.
                if (flush)
                {
                    sw.Flush();
                    sw.Close();
                    sw = null;
                }

                // Checked only after draining, so lines queued before Dispose are still written.
                if (!prvContinueThread) break;
                prvWaitHandle.WaitOne();
            } while (true);
        }

        /// <summary>
        /// Does not wait for the writer; it only asks it to finish its current drain and exit.
        /// </summary>
        public void Dispose()
        {
            prvContinueThread = false;
            prvWaitHandle.Set();
        }

        public int FileSizeLimit
        {
            get { return prvFileSizeLimit; }
            set
            {
                // Rejects 2048 and anything below it.
                if (value <= 2048) throw new ArgumentException("value must be greater than 2048");
                prvFileSizeLimit = value;
            }
        }

        public bool WriteToStandardOutput { get; set; }
        public bool WriteToFile { get; set; }
        /// <summary>
        /// Write-only; null or empty clears the prefix.
        /// </summary>
        public string Prefix { set { prvPrefix = string.IsNullOrEmpty(value) ? "" : value + ":"; } }


        /// <summary>
        /// Builds the same multi-line text as AddLog(Exception) into the caller's buffer, without
        /// checking the logging switch or level and without touching the queue. Unlike AddLog, a
        /// fault detail that is not an exception is appended as its value after a "\tDetail: "
        /// line.
        /// </summary>
        public static void AddExceptionLog(StringBuilder buffer, string message, Exception ee)
        {
            buffer.AppendLine(message)
                .Append("Type: ").AppendLine(ee.GetType().ToString())
                .Append("Message: ").AppendLine(ee.Message)
                .Append("Trace: ").AppendLine(ee.StackTrace);
            if (ee.InnerException != null)
            {
                AddExceptionLog(buffer,"\tInner Exception", ee.InnerException);
            }

            var type = ee.GetType();

            if (type == typeof(ReflectionTypeLoadException))
            {
                var loaderExceptions = ((ReflectionTypeLoadException)ee).LoaderExceptions;

                if (loaderExceptions != null)
                {
                    for (var i = 0; i < loaderExceptions.Length; i++)
                    {
                        AddExceptionLog(buffer, "\tLoader Exception [" + i.ToString() + "]", loaderExceptions[i]);
                    }
                }
                return;
            }

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(FaultException<>))
            {
                var property = type.GetProperty("Detail");

                var value = property.GetValue(ee, null);

                if (value is Exception)
                {
                    AddExceptionLog(buffer,"\tDetail", property.GetValue(ee, null) as Exception);
                }
                else
                if (value is ExceptionDetail)
                {
                    AddExceptionLog(buffer,"\tException Detail:", value as ExceptionDetail);
                }
                else
                {
                    buffer.AppendLine("\tDetail: ").Append(value);
                }
            }   
        }

        /// <summary>
        /// ExceptionDetail counterpart, following the InnerException chain.
        /// </summary>
        private static void AddExceptionLog(StringBuilder buffer, string message, ExceptionDetail ee)
        {
            buffer.AppendLine(message)
               .Append("Type: ").AppendLine(ee.GetType().ToString())
               .Append("Message: ").AppendLine(ee.Message)
               .Append("Trace: ").AppendLine(ee.StackTrace);
            if (ee.InnerException != null)
            {
                AddExceptionLog(buffer,"\tInner Exception", ee.InnerException);
            }
        }
        /// <summary>
        /// Registers the AppDomain friendly name as a source under the SolmevelLogger log if it is
        /// not registered yet, then writes an error entry; any failure is swallowed.
        /// </summary>
        private static void AddEventLog(string log)
        {
            try
            {
                if (!EventLog.SourceExists(AppDomain.CurrentDomain.FriendlyName))
                    EventLog.CreateEventSource(AppDomain.CurrentDomain.FriendlyName, "SolmevelLogger");
                
                using (var el = new EventLog())
                {
                    el.Source = AppDomain.CurrentDomain.FriendlyName;
                    el.WriteEntry(log, EventLogEntryType.Error);
                }
            }
            catch
            {

            }
        }
    }
}
