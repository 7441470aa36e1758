using TorlaRio.Core.Store;
using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace TorlaRio.Core.Helpers
{
	// https://linuxhandbook.com/log-levels/
	public static class LogHelper
	{
		static readonly List<string> ExFields = new List<string>
		{
			"HelpLink",
			"InnerException",
			"Message",
			"Source",
			"StackTrace",
			"TargetSite",
			"Data",
		};

		/// <summary>
		/// Creating an instance makes it the current error-info scope; disposing it clears the
		/// scope again, so only one scope is active at a time.
		/// </summary>
		class ExtraInfo : IDisposable
		{
			public ExtraInfo()
			{
				ErrorInfo = this;
				Info = new Dictionary<string, string>();
			}

			public Dictionary<string, string> Info { get; private set; }

			public void Dispose()
			{
				// Clears the static slot even when a newer scope has replaced this one.
				ErrorInfo = null;
			}

			public string ConcatInfo()
			{
				return string.Join("; ", Info.Select(x => string.Format("{0}: {1}", x.Key, x.Value)));
			}
		}


		/// <summary>
		/// Gets or sets path of the log file(Root.File).
		/// </summary>
		public static string LogFile { get; private set; }
		public static string LastError { get; private set; }


		static bool DebugLog4Net;
		static bool Verbose;

		static ILog MyLogger;
		static ExtraInfo ErrorInfo;
		static TextWriter RedirectedOut;
		static TextWriter OriginalOut;

		#region Constructor & Preparation

		private static ILog Logger
		{
			get
			{
				// Built on first use, so EnableDebugging and EnableVerbose have to be called
				// before the first log call.
				return MyLogger ?? (MyLogger = MakeLogger());
			}
		}

		public static void Reset()
		{
			var hier = (log4net.Repository.Hierarchy.Hierarchy)LogManager.GetRepository();
			hier.Root.RemoveAllAppenders();
			// https://stackoverflow.com/questions/15260022/log4net-how-to-update-remove-an-existing-appender
			// Note: This line clears only the appender which you can have YOUR OWN INSTANCE OF.
			//    To remove the reference for all data logger, you should call the method .ResetConfiguration()
			//http://logging.apache.org/log4net/release/sdk/html/M_log4net_Repository_Hierarchy_Hierarchy_ResetConfiguration.htm

			MyLogger = null;

			DebugLog4Net = Verbose = false;
			// Closes the writer MakeLogger redirected the console to in debug mode, if any,
			// and restores the original console writer.
			if (RedirectedOut != null)
			{
				Console.SetOut(OriginalOut);
				RedirectedOut.Close();
				RedirectedOut = null;
			}
		}

		public static void EnableDebugging()
		{
			if (MyLogger != null)
			{
				throw new InvalidOperationException("Cannot configure Debugging when logging has already been done");
			}

			DebugLog4Net = true;
		}

		public static void EnableVerbose()
		{
			if (MyLogger != null)
			{
				throw new InvalidOperationException("Cannot configure Verbosity when logging has already been done");
			}

			Verbose = true;
		}

		public static IDisposable UseErrorInfo()
		{
			return new ExtraInfo();
		}

		/// <summary>
		/// Ignored unless a UseErrorInfo scope is active; a repeated name overwrites the earlier
		/// value.
		/// </summary>
		public static void SetErrorInfo(string name, string val)
		{
			if (ErrorInfo != null)
			{
				ErrorInfo.Info[name] = val;
			}
		}

		public static void Error(string message)
		{
			Logger.Error(message);
		}

		public static void Error(string message, Exception ex, bool outer = true)
		{

			// Stacktrace contains All so only last one should flush / empty
			if (outer)
			{
				// Only the outermost call clears LastError; the recursive calls for inner
				// exceptions append to it, so it holds the whole exception chain.
				LastError = null;
			}

			Logger.Error(message, ex);

			// Shortens namespace prefixes in the stack text; the FSPro prefix has to be replaced
			// first because it also begins with the shorter prefix.
			var stack = (ex.StackTrace != null ? ex.StackTrace.Replace("TorlaRio.FSPro.", "FS-").Replace("TorlaRio.", "IM-") : string.Empty);

			LastError += string.Format("{1}{0}{2}{0}", Environment.NewLine, ex.Message, stack);

			var info = new List<string>();

			// Logs the properties specific to the exception type; the standard Exception members
			// in ExFields are skipped because Logger.Error already writes them.
			foreach (var p in ex.GetType().GetProperties())
			{
				if (ExFields.Contains(p.Name))
				{
					continue;
				}
				info.Add(string.Format("{0}: {1}", p.Name, p.GetValue(ex, null)));
			}

			if (ErrorInfo != null && ErrorInfo.Info.Count > 0)
			{
				info.Add(Environment.NewLine + "FS Pro Extra Info: " + ErrorInfo.ConcatInfo());
				// The extra info is attached to the first exception logged only; the scope is
				// emptied here, so inner exceptions and later errors do not get it.
				ErrorInfo = null;
			}

			if (info.Count > 0)
			{
				var inf = "Exception Extra Fields: " + string.Join("; ", info.ToArray());
				Logger.Info(Environment.NewLine + inf);
				LastError += inf + Environment.NewLine;
			}

			if (ex.InnerException != null)
			{
				Error("Inner Exception", ex.InnerException, false);
			}
		}


		public static void Timing(string message)
		{
			Logger.Info("**Timing: " + message);
		}

		/// <summary>
		/// Use for rutine changes logging (f.e. on save xml, on auto save doc, etc...).
		/// </summary>
		/// <param name="message">Message.</param>
		public static void Info(string message)
		{
			Logger.Info(message);
		}

		/// <summary>
		/// Used for details after opening debug flag.
		/// See takt Log UI
		/// </summary>
		/// <param name="message">Message.</param>
		public static void Debug(string message)
		{
			Logger.Debug(message);
		}

		/// <summary>
		/// Used for details after opening debug flag.
		/// </summary>
		/// <param name="messageFormat">Message format.</param>
		/// <param name="args">Array of arguments.</param>
		public static void Debug(string messageFormat, params object[] args)
		{
			Logger.DebugFormat(messageFormat, args);
		}

		/// <summary>
		/// Gets the log folder path.
		/// </summary>
		public static string LogFolder
		{
			get { return StoreRegistry.FolderOf(StoreLocation.Local, "Log"); }
		}

		/// <summary>
		/// Factory method for creating the logger.
		/// </summary>
		/// <returns>The logger.</returns>
		private static ILog MakeLogger()
		{
			var logFolder = LogFolder;
			// Logging all exceptions that are occuring while configuring log4net,
			// but only when (DebugLog4Net) <=> (/log:debug)
			if (DebugLog4Net)
			{
				// Plain concatenation, so LogFolder has to end with a path separator.
				var logfile = new FileInfo(logFolder + "log4net.log");
				// https://stackoverflow.com/questions/2292729/best-way-to-detect-if-file-is-being-used
				if (!logfile.Exists || !IOHelper.IsLocked(logfile))
				{
					log4net.Util.LogLog.InternalDebugging = true;
					var tw = logfile.CreateText();
					OriginalOut = Console.Out;
					Console.SetOut(tw);
					RedirectedOut = tw;
				}
			}

			string loggerName = "logger";
			var hier = (log4net.Repository.Hierarchy.Hierarchy)LogManager.GetRepository();

			// Date rolling with a static name; MinimalLock opens the file only for each write, so
			// several processes can share it.
			var appender = new RollingFileAppender
			{
				Name = loggerName,
				AppendToFile = true,
				RollingStyle = RollingFileAppender.RollingMode.Date,
				MaxSizeRollBackups = 4,
				MaximumFileSize = "100KB",
				StaticLogFileName = true,
				File = logFolder + "logging.log",
				ImmediateFlush = true,
				LockingModel = new FileAppender.MinimalLock(),
				Threshold = log4net.Core.Level.Info
			};

			var layout = new PatternLayout { ConversionPattern = "%d [%t] %-5p %m%n" };
			if (Verbose)
			{
				// Verbose mode writes to a new file named after its start time and logs down to
				// Debug level with a short stack trace.
				appender.File = logFolder + DateTime.Now.ToString("dd MMM yyyy HH-mm-ss") + ".log";
				appender.Threshold = log4net.Core.Level.Debug;
				layout.ConversionPattern += "  STACK: %stacktrace{3}%n";
			}

			LogFile = appender.File;
			layout.ActivateOptions();
			appender.Layout = layout;

			appender.ActivateOptions();
			hier.Root.AddAppender(appender);
			// Marks the repository configured so log4net accepts the appender that was added in
			// code.
			hier.Configured = true;

			return LogManager.GetLogger(loggerName);
		}



		#endregion

		#region Missing Translation Log

		public static void LogMissingTranslations(string missingtranslation)
		{
		}

		#endregion
	}
}
