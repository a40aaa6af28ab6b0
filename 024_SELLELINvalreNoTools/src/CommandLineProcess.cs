/*
 * Runs a console command as a child process, either directly or by typing it into the shell named
 * by COMSPEC, and reports its life cycle and output through events. The command, arguments and
 * shell flag are set through properties or a Start overload, which raise CmdLineChanged. DoStart
 * launches the process with all three standard streams redirected, raises Started, then starts a
 * background reader thread that raises OutputLine for each line, stdout first and stderr after
 * stdout ends. On exit, the Process callback waits for the reader thread before raising Exited, so
 * output events come first. Abort kills the process (in shell mode, a guessed child of the shell)
 * and Close releases it once stopped.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32.SafeHandles;

namespace SELLELIN.valreNo.Tools
{
	public class CommandLineProcess
	{
		/// <summary>
		/// Sentinel values returned by the wrapper properties and carried by event args when the
		/// underlying Process member cannot be read, for instance before start or after Close.
		/// </summary>
		public readonly static int		UndefinedCodeValue = Int32.MinValue;
		public readonly static DateTime	UndefinedTimeValue = DateTime.MinValue;
		public readonly static IntPtr	UndefinedHandleValue = IntPtr.Zero;

		/// <summary>
		/// Tags each OutputLine event with the redirected stream its text was read from.
		/// </summary>
		public enum OutputType
		{
			None = 0,
			StdOut,
			StdErr
		}

		public delegate void StartedEventHandler(object sender, StartedEventArgs e);
		public delegate void ExitedEventHandler(object sender, ExitedEventArgs e);
		public delegate void AbortedEventHandler(object sender, AbortedEventArgs e);
		public delegate void CmdLineChangedEventHandler(object sender, CmdLineChangedEventArgs e);
		public delegate void ClosedEventHandler(object sender, ClosedEventArgs e);
		public delegate void OutputLineEventHandler(object sender, OutputLineEventArgs e);

		public event StartedEventHandler		Started;
		public event ExitedEventHandler			Exited;
		public event AbortedEventHandler		Aborted;
		public event CmdLineChangedEventHandler	CmdLineChanged;
		public event ClosedEventHandler			Closed;
		public event OutputLineEventHandler		OutputLine;

		protected string		m_strCommand;
		protected string		m_strArguments;
		protected bool			m_bUseComSpec;

		protected System.Diagnostics.Process	m_proc                  = new System.Diagnostics.Process();

		protected Thread						m_threadRec             = null;
		protected byte[]                        m_buffer                = new byte[0x400];
		/// <summary>
		/// Encoding used to reinterpret each output line; null means lines are passed on as the
		/// stream decoded them. Set from DefaultOutputCodepage in Init and changed through
		/// OutputCodepage.
		/// </summary>
		protected Encoding                      m_encOutput             = null;

		/// <summary>
		/// Set before the reader thread starts in shell mode and cleared by that thread once the
		/// echoed echo off line is seen; while set, stdout lines are discarded.
		/// </summary>
		private bool					m_bBlockDosOutput       = false;

		/// <summary>
		/// Written to the shell's input around the command line; the reader also matches output
		/// lines against them to filter the shell's echo.
		/// </summary>
		protected const string          m_cstrEchoOff           = "echo off";
		protected const string          m_cstrExit              = "exit";

		public class OutputLineEventArgs : EventArgs 
		{
			public readonly OutputType OutputType;
			public readonly string     Text;

			public OutputLineEventArgs(OutputType type, string text)
			{
				OutputType = type;
				Text = text;
			}
			public OutputLineEventArgs(OutputType type)
			{
				OutputType = type;
				Text = null;
			}
		}

		public class CmdLineChangedEventArgs : EventArgs
		{
			public readonly string Text;
			public readonly bool   UseComSpec;

			public CmdLineChangedEventArgs()          { Text = null; UseComSpec = false; }
			public CmdLineChangedEventArgs(string text) { Text = text; UseComSpec = false; }
			public CmdLineChangedEventArgs(string text, bool useComSpec) { Text = text; UseComSpec = useComSpec; }
		}

		public class StartedEventArgs : EventArgs
		{
			public readonly DateTime StartTime;

			/// <summary>
			/// Parameterless constructors fill the fields with the class's Undefined sentinels.
			/// </summary>
			public StartedEventArgs()     	{ StartTime = CommandLineProcess.UndefinedTimeValue; }
			public StartedEventArgs(DateTime time) { StartTime = time; }
		}

		public class AbortedEventArgs : EventArgs
		{
			public readonly DateTime AbortTime;

			public AbortedEventArgs()     	{ AbortTime = CommandLineProcess.UndefinedTimeValue; }
			public AbortedEventArgs(DateTime time) { AbortTime = time; }
		}

		public class ClosedEventArgs : EventArgs
		{
			public readonly DateTime CloseTime;

			public ClosedEventArgs()     	{ CloseTime = CommandLineProcess.UndefinedTimeValue; }
			public ClosedEventArgs(DateTime time) { CloseTime = time; }
		}

		public class ExitedEventArgs : EventArgs
		{
			public readonly int      ExitCode;
			public readonly DateTime ExitTime;

			public ExitedEventArgs()     	       	{ ExitCode = CommandLineProcess.UndefinedCodeValue; ExitTime = CommandLineProcess.UndefinedTimeValue; }
			public ExitedEventArgs(int code, DateTime time) { ExitCode = code; ExitTime = time; }
			public ExitedEventArgs(int code) 	       	{ ExitCode = code; ExitTime = CommandLineProcess.UndefinedTimeValue; }
			public ExitedEventArgs(DateTime time) 	 	{ ExitCode = CommandLineProcess.UndefinedCodeValue; ExitTime = time; }
		}


		/// <summary>
		/// Every constructor calls Init first, so the Process is configured and its exit handler
		/// attached before any property is set.
		/// </summary>
		public CommandLineProcess()
		{
			Init();
		}
		public CommandLineProcess(string command)
		{
			Init(); Command = command;
		}
		public CommandLineProcess(string command, string arguments)
		{
			Init(); Command = command; Arguments = arguments;
		}
		public CommandLineProcess(string command, string arguments, bool useComSpec)
		{
			Init(); Command = command; Arguments = arguments; UseComSpec = useComSpec;
		}

		public string Command
		{
			get { return m_strCommand; }
			set
			{
				// Ignored while the process runs. A value that differs from the current one only
				// by case or surrounding whitespace is also ignored, so arguments and shell flag
				// survive: with Command "ping" and Arguments "-n 1", setting "PING " changes
				// nothing. Otherwise the trimmed value (null for blank) is stored.
				if (IsRunning)	return;

				if (value == m_strCommand)	return;
				if (m_strCommand == null && value != null && value.Trim() == "") return; 
				if (value != null && m_strCommand != null && value.Trim().ToUpper() == m_strCommand.Trim().ToUpper()) return;

				if (value == null) m_strCommand = null;
				else if (value.Trim().Length > 0) m_strCommand = value.Trim();
				else m_strCommand = null;

				// A new command discards the previous arguments and shell choice, so Command must
				// be set before Arguments and UseComSpec.
				m_strArguments = null;
				m_bUseComSpec = false;

				RaiseCmdLineChangedEvent();
			}
		}

		public string Arguments
		{
			get { return m_strArguments; }
			set
			{
				// Arguments can only be set once a command exists and the process is stopped; the
				// same trimmed, case-insensitive comparison as Command suppresses no-op changes
				// and their CmdLineChanged event.
				if (IsRunning) return;
				if (Command == null) return;

				if (value == m_strArguments) return;
				if (m_strArguments == null && value != null && value.Trim() == "") return; 
				if (value != null && m_strArguments != null && value.Trim().ToUpper() == m_strArguments.Trim().ToUpper()) return;

				if (value == null) m_strArguments = null;
				else if (value.Trim().Length > 0) m_strArguments = value.Trim();
				else m_strArguments = null;

				RaiseCmdLineChangedEvent();
			}
		}

		public bool UseComSpec
		{
			get { return m_bUseComSpec; }
			set
			{
				// Requires a command and a stopped process; CmdLineChanged is raised only on an
				// actual change.
				if (IsRunning)	return;
				if (Command == null) return;
				if (value == m_bUseComSpec) return;

				m_bUseComSpec = value;

				RaiseCmdLineChangedEvent();
			}
		}

		public string CommandLine
		{
			get
			{
				// Joins command and arguments with one space, e.g. "ping" and "-n 1" give "ping -n
				// 1"; in shell mode this is the text typed into the shell.
				if (Command == null) return null;

				string strCmdLine = null;
				if (Arguments == null) strCmdLine = Command;
				else strCmdLine = Command + " " + Arguments;

				return strCmdLine;
			}
		}

		public int OutputCodepage
		{
			get
			{
				// -1 means no re-decoding encoding is set.
				if (m_encOutput == null)
					return -1;
				else
					return m_encOutput.CodePage;
			}
			set
			{
				if (IsRunning)	return;

				// A negative value clears the encoding; a code page GetEncoding rejects leaves the
				// current encoding unchanged.
				if (value < 0)
				{
					if (m_encOutput == null) return;
					m_encOutput = null;
					return;
				}

				Encoding encOutput;
				try                  { encOutput = Encoding.GetEncoding(value); }
				catch                { return; }
				if    (encOutput == null)	return;
				else m_encOutput = encOutput;
			}
		}
		/// <summary>
		/// The OEM code page of the current culture; a derived class can return a negative value so
		/// Init leaves m_encOutput null.
		/// </summary>
		public virtual int DefaultOutputCodepage
		{
			get { return CultureInfo.CurrentCulture.TextInfo.OEMCodePage; }
		}

		public string ProcessName
		{
			get
			{
				string strValue;
				try          { strValue = m_proc.ProcessName; }
				catch (Exception)      	{ return null; }
				return strValue;
			}
		}

		public bool IsRunning
		{
			// Before Start, HasExited reports false here, but Id also throws and yields 0, so an
			// unstarted or closed process counts as not running.
			get { return !this.HasExited && this.Id != 0; }
		}

		public bool HasExited
		{
			get { try { return m_proc.HasExited; } catch (Exception) { return false; } }
		}

		public DateTime StartTime
		{
			get
			{
				DateTime dtValue;
				try          { dtValue = m_proc.StartTime; }
				catch (Exception)      	{ return UndefinedTimeValue; }
				return dtValue;
			}
		}

		public DateTime ExitTime
		{
			get
			{
				DateTime dtValue;
				try          { dtValue = m_proc.ExitTime; }
				catch (Exception)      	{ return UndefinedTimeValue; }
				return dtValue;
			}
		}

		public int Id
		{
			get
			{
				int iValue;
				try          { iValue = m_proc.Id; }
				catch (Exception)      	{ return 0; }
				return iValue;
			}
		}

		public int ExitCode
		{
			get
			{
				int iValue;
				try          { iValue = m_proc.ExitCode; }
				catch (Exception) 	{ return UndefinedCodeValue; }
				return iValue;
			}
		}

		public IntPtr Handle
		{
			get
			{
				IntPtr hValue;
				try          { hValue = m_proc.Handle; }
				catch (Exception) 	{ return UndefinedHandleValue; }
				return hValue;
			}
		}


		/// <summary>
		/// Every Start overload refuses while running and returns false when no command is set or
		/// launch fails.
		/// </summary>
		public bool Start()
		{
			if (IsRunning)	return false;
			if (Command == null)	return false;

			return DoStart();
		}

		public bool Start(string command)
		{
			if (IsRunning)	return false;

			// Goes through the Command setter, so the command is trimmed and arguments and shell
			// flag reset, unless it matches the old one ignoring case and whitespace; then old
			// arguments are kept, e.g. after "ping" with "-n 1", Start("PING") runs "ping -n 1".
			this.Command = command;
			if (Command == null) 	return false;

			return DoStart();
		}

		public bool Start(string command, bool useComSpec)
		{
			if (IsRunning)	return false;

			if (command == null || command.Trim() == "") { this.Command = null; return false; }

			// These overloads bypass the setters: the command is stored untrimmed, arguments as
			// given, and CmdLineChanged is raised even if nothing changed.
			m_strCommand = command;
			m_strArguments = null;
			m_bUseComSpec = useComSpec;
			RaiseCmdLineChangedEvent();

			return DoStart();
		}

		public bool Start(string command, string arguments)
		{
			if (IsRunning)	return false;

			if (command == null || command.Trim() == "") { this.Command = null; return false; }

			m_strCommand = command;
			m_strArguments = arguments;
			m_bUseComSpec = false;
			RaiseCmdLineChangedEvent();

			return DoStart();
		}

		public bool Start(string command, string arguments, bool useComSpec)
		{
			if (IsRunning)	return false;

			if (command == null || command.Trim() == "") { this.Command = null; return false; }

			m_strCommand = command;
			m_strArguments = arguments;
			m_bUseComSpec = useComSpec;
			RaiseCmdLineChangedEvent();

			return DoStart();
		}

		public bool Abort()
		{
			try
			{
				// In shell mode m_proc is the shell, so the command's own process is sought: a
				// single process named exactly like the command is killed whatever its start time;
				// with none, processes started after the shell whose names begin with the command
				// and are longer are candidates; with several, those started after the shell. The
				// earliest candidate is killed, or the shell if none qualifies.
				if (m_bUseComSpec)
				{
					System.Diagnostics.Process[] PP = System.Diagnostics.Process.GetProcessesByName(m_strCommand);
					int                          L  = PP.GetLength(0);
					System.Diagnostics.Process   P1 = null;
					int                          L1 = m_strCommand.Length;
					if (L == 1) P1 = PP[0];
					else if (L == 0)
					{
						foreach (System.Diagnostics.Process P2 in System.Diagnostics.Process.GetProcesses())
						{
							// A process whose start time cannot be read (a system process or
							// another user's) is skipped, as the shell's child is never one.
							DateTime dtStart;
							try          { dtStart = P2.StartTime; }
							catch        { continue; }
							if (dtStart > m_proc.StartTime)
							{
								if (P2.ProcessName.Length <= L1) continue;
								if (P2.ProcessName.Substring(0, L1) != m_strCommand) continue;

								// The first candidate seeds the comparison; a later one replaces
								// it only if it started earlier.
								if (P1 == null) P1 = P2;
								if (dtStart < P1.StartTime) P1 = P2;
							}
						}
					}
					else
					{
						foreach (System.Diagnostics.Process P2 in PP)
						{
							DateTime dtStart;
							try          { dtStart = P2.StartTime; }
							catch        { continue; }
							if (dtStart > m_proc.StartTime)
							{
								if (P1 == null) P1 = P2;
								if (dtStart < P1.StartTime) P1 = P2;
							}
						}
					}

					if (P1 != null) P1.Kill();
					else         	m_proc.Kill();
				}
				else
					m_proc.Kill();
			}
			catch
			{
				// Any exception from the lookup or Kill returns false, and Aborted is not raised.
				return false;
			}

			RaiseAbortedEvent(DateTime.Now);

			return true;
		}

		public bool Close()
		{
			// Only a stopped process with a readable handle is closed; afterwards Id and Handle
			// fall back to their sentinels.
			if (IsRunning)            return false;
			if (Handle == UndefinedHandleValue) return false;

			try                       { m_proc.Close(); }
			catch                     { return false; }

			RaiseClosedEvent(DateTime.Now);

			return true;
		}


		public override string ToString()
		{
			return "SELLELIN.valreNo.Tools.CommandLineProcess";
		}

		protected virtual void Init()
		{
			// Redirecting the streams needs UseShellExecute false; stdin is redirected so shell
			// mode can type the command into the shell.
			m_proc.StartInfo.RedirectStandardInput = true;
			m_proc.StartInfo.RedirectStandardOutput = true;
			m_proc.StartInfo.RedirectStandardError = true;
			m_proc.StartInfo.CreateNoWindow = true;
			m_proc.StartInfo.ErrorDialog = false;
			m_proc.StartInfo.UseShellExecute = false;
			// Without EnableRaisingEvents the Process exit callback, which raises this class's
			// Exited event, would not fire.
			m_proc.EnableRaisingEvents = true;
			m_proc.Exited += new System.EventHandler(this.OnProcessExited);

			if (DefaultOutputCodepage >= 0)
			{
				try       { m_encOutput = Encoding.GetEncoding(this.DefaultOutputCodepage); }
				catch     { m_encOutput = null; }
			}
			else
				m_encOutput = null;
		}

		protected virtual bool DoStart()
		{
			if (CommandLine == null) return false;

			try
			{
				// In shell mode the shell is started with no arguments and the command line is
				// written to its input after launch; otherwise command and arguments go straight
				// to the new process.
				if (m_bUseComSpec)
					m_proc.StartInfo.FileName = Environment.GetEnvironmentVariable("COMSPEC");
				else
				{
					m_proc.StartInfo.FileName = m_strCommand;
					m_proc.StartInfo.Arguments = m_strArguments;
				}

				if (!m_proc.Start())  return false;

				// Started carries the start time, or UndefinedTimeValue if unreadable. Recording
				// starts before the shell input is written, so the reader is already consuming
				// output.
				RaiseStartedEvent(this.StartTime);
				StartOutputRecording();

				if (m_bUseComSpec)
				{
					// echo off stops the shell echoing later commands, the command line runs, and
					// exit ends the shell so the process, and with it the Exited event, completes.
					m_proc.StandardInput.WriteLine(m_cstrEchoOff);
					m_proc.StandardInput.WriteLine(CommandLine);
					m_proc.StandardInput.WriteLine(m_cstrExit);
				}

			}
			catch
			{
				return false;
			}

			return true;
		}

		protected virtual bool StartOutputRecording()
		{
			try
			{
				m_threadRec = new Thread(new ThreadStart(ReadProcessOutput));
				m_threadRec.Name = "CommandLineProcessListener";
				// The filter flag is set before the thread starts, so the first line it reads is
				// already filtered.
				if (m_bUseComSpec) m_bBlockDosOutput = true;
				m_threadRec.Start();
				return true;
			}
			catch
			{
				m_threadRec = null;
				return false;
			}
		}

		protected virtual void StopOutputRecording()
		{
			if (m_threadRec == null)  return;

			// Called after the reader has been joined in OnProcessExited; the field is cleared in
			// any case so a later start creates a fresh thread.
			try             { m_threadRec.Abort(); }
			catch           { }
			finally          	{ m_threadRec = null; }
		}

		protected virtual void ReadProcessOutput()
		{
			// m_threadRec is assigned before the thread starts, so this check passes for threads
			// started by StartOutputRecording.
			if (m_threadRec == null) return;

			// With no OutputLine handler, output is read to its end and dropped, so the child
			// never blocks on a full pipe.
			if (OutputLine == null)
			{
				try
				{
					Task<string> taskErr = m_proc.StandardError.ReadToEndAsync();
					m_proc.StandardOutput.ReadToEnd();
					taskErr.Wait();
				}
				catch
				{
				}
			}
			else
			{
				string str;
				// Standard error is drained meanwhile, so a child filling it cannot block while
				// standard output is read.
				Task<string> taskErr = m_proc.StandardError.ReadToEndAsync();

				try
				{
					while ((str = m_proc.StandardOutput.ReadLine()) != null)
					{
						if (m_bUseComSpec)
						{
							if (m_bBlockDosOutput)
							{
								// With the shell, everything up to and including the echoed
								// echo off command is dropped, which hides the shell banner and
								// prompt; the first line ending in it switches the filter off, as
								// the command line that follows is no longer echoed.
								if (!str.EndsWith(m_cstrEchoOff)) continue;
								m_bBlockDosOutput = false;
								continue;
							}
							else
							{
								// After echo off, a line reading exactly exit is taken as the
								// shell's echo of the exit command and dropped.
								if (str == m_cstrExit) continue;
							}
						}

						// With an encoding set, the line is turned back into bytes with the
						// stream's own encoding and those bytes are decoded with m_encOutput.
						if (m_encOutput != null)
						{
							m_buffer = m_proc.StandardOutput.CurrentEncoding.GetBytes(str);
							this.RaiseOutputLineEvent(OutputType.StdOut, m_encOutput.GetString(m_buffer));
						}
						else
							this.RaiseOutputLineEvent(OutputType.StdOut, str);
					}
				}
				catch 
				{
				}

				try
				{
					// Standard error is delivered only after standard output has ended, from the
					// text the background task collected, so its lines follow all stdout lines
					// rather than interleaving.
					System.IO.StringReader readerErr = new System.IO.StringReader(taskErr.Result);
					while((str = readerErr.ReadLine()) != null)
					{
						if (m_encOutput != null)
						{
							m_buffer = m_proc.StandardError.CurrentEncoding.GetBytes(str);
							this.RaiseOutputLineEvent(OutputType.StdErr, m_encOutput.GetString(m_buffer));
						}
						else
							this.RaiseOutputLineEvent(OutputType.StdErr, str);
					}
				}
				catch 
				{
				}

			}
		}


		/// <summary>
		/// Each Raise method invokes its event only when a handler is attached, on the calling
		/// thread: OutputLine handlers run on the reader thread, Exited handlers on the Process
		/// callback thread.
		/// </summary>
		protected void RaiseAbortedEvent()
		{
			if (Aborted != null) Aborted.Invoke(this, new AbortedEventArgs());
		}
		protected void RaiseAbortedEvent(DateTime time)
		{
			if (Aborted != null) Aborted.Invoke(this, new AbortedEventArgs(time));
		}

		protected void RaiseOutputLineEvent(OutputType type)
		{
			if (this.OutputLine != null) OutputLine.Invoke(this, new OutputLineEventArgs(type));
		}
		protected void RaiseOutputLineEvent(OutputType type, string text)
		{
			if (this.OutputLine != null) OutputLine.Invoke(this, new OutputLineEventArgs(type, text));
		}

		protected void RaiseClosedEvent()
		{
			if (Closed != null) Closed.Invoke(this, new ClosedEventArgs());
		}
		protected void RaiseClosedEvent(DateTime time)
		{
			if (Closed != null) Closed.Invoke(this, new ClosedEventArgs(time));
		}

		protected void RaiseStartedEvent()
		{
			if (Started != null) Started.Invoke(this, new StartedEventArgs());
		}
		protected void RaiseStartedEvent(DateTime time)
		{
			if (Started != null) Started.Invoke(this, new StartedEventArgs(time));
		}

		protected void RaiseExitedEvent()
		{
			if (Exited != null) Exited.Invoke(this, new ExitedEventArgs());
		}
		protected void RaiseExitedEvent(int code, DateTime time)
		{
			if (Exited != null) Exited.Invoke(this, new ExitedEventArgs(code, time));
		}

		/// <summary>
		/// Carries the current CommandLine and shell flag; null text means no command is set.
		/// </summary>
		protected void RaiseCmdLineChangedEvent()
		{
			if (CmdLineChanged != null) CmdLineChanged.Invoke(this, new CmdLineChangedEventArgs(this.CommandLine, this.UseComSpec));
		}

		/// <summary>
		/// Exit time and code are read together; if either throws, Exited is raised with the
		/// sentinel values instead.
		/// </summary>
		protected void OnProcessExited(object sender, System.EventArgs e)
		{
			int      iExitCode = CommandLineProcess.UndefinedCodeValue;
			DateTime dtExitTime = CommandLineProcess.UndefinedTimeValue;
			bool     bMissing = true;

			try
			{
				dtExitTime = m_proc.ExitTime;
				iExitCode = m_proc.ExitCode;
				bMissing = false;
			}
			catch
			{
				bMissing = true;
			}
			finally
			{
				// The reader thread is awaited on exit, so lines still buffered after the child ends are
				// delivered before Exited is raised.
				if (m_threadRec != null && m_threadRec != Thread.CurrentThread) m_threadRec.Join();
				StopOutputRecording();

				if (bMissing) RaiseExitedEvent();
				else          RaiseExitedEvent(iExitCode, dtExitTime);
			}
		}
	}
}
