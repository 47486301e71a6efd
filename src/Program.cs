/*
 * Shuts down running ActiSync copies in two stages: it first sends a Close command over a local
 * named pipe, then finds processes by name and kills each one that is still running. Exit code 0
 * means success or nothing found, -2 a failed kill or wait, and -1 any other exception.
 */
namespace ActiSyncCloser
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.IO.Pipes;
	using System.Linq;

	internal class Program
	{
		private class NamedPipe
		{
			public enum PipeCommand
			{
				Show = 1,
				Close
			}
			
			/// <summary>
			/// Writes the command's number as one text line, so Close is sent as "2". Returns false
			/// only when connecting times out; any other exception reaches Main's outer catch and
			/// yields -1.
			/// </summary>
			public bool SendCommand(int timeoutMS, PipeCommand command)
			{
				try
				{
					using (NamedPipeClientStream namedPipeClientStream = new NamedPipeClientStream("actisync"))
					{
						namedPipeClientStream.Connect(timeoutMS);
						using (StreamWriter streamWriter = new StreamWriter(namedPipeClientStream))
						{
							streamWriter.AutoFlush = true;
							streamWriter.WriteLine((int)command);
						}
						namedPipeClientStream.Close();
					}
					return true;
				}
				catch (TimeoutException)
				{
					Console.WriteLine("It doesn't appear that ActiSync is running an active communication pipe.");
					return false;
				}
			}
		}

		private static int Main(string[] args)
		{
			Console.WriteLine("Attempting to close ActiSync...");
			
			try
			{
				// Attempt #1
				bool closeSent = new NamedPipe().SendCommand(2000, NamedPipe.PipeCommand.Close);

				// Taken after the pipe attempt, so copies that have already exited are not listed.
				Process[] processesByName = Process.GetProcessesByName("ActiSync");
				
				if (!processesByName.Any())
				{
					Console.WriteLine("No ActiSync processes detected!");
					return 0;
				}
				
				// Attempt #2
				foreach (Process process in processesByName)
				{	
					using (process)
					{	
						// Skips this program's own process, so it never kills itself.
						if (process.Id == Process.GetCurrentProcess().Id)
						{
								continue;
						}
							
						try
						{
							// A copy that took the Close command is given time to shut down before it
							// is killed. Any failure to kill or wait ends the loop with -2, leaving later
							// copies running.
							if (closeSent && process.WaitForExit(5000))
							{
								continue;
							}
							process.Kill();
							process.WaitForExit();
						}
						catch (Exception ex)
						{
							Console.WriteLine("Unable to close open copies of ActiSync: " + ex);
							return -2;
						}
					}
				}
				Console.WriteLine("ActiSync close successful.");
				return 0;
			}
			catch (Exception ex)
			{
				Console.Write(ex.ToString());
				return -1;
			}
		}
	}
}
