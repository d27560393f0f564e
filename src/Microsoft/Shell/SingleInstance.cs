namespace Microsoft.Shell
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.IO.Pipes;
	using System.Threading;
	using System.Windows;
	using Telritor.Helpers;

	/// <summary>
	/// Keeps one instance of the application per user. The first instance holds a named mutex and
	/// listens on a named pipe; a later one sends its command line through the pipe, and the first
	/// hands it to SignalExternalCommandLineArgs on its dispatcher.
	/// </summary>
	public static class SingleInstance<TApplication> where TApplication : Application, ISingleInstanceApp
	{
		private static readonly List<Mutex> mTakenMutexes = new List<Mutex>();
		private static NamedPipeServerStream mPipeServer;
		private static bool mIsListening;
		private static string mChannelName;

		/// <summary>
		/// True for the first instance. A later one passes its arguments to the first and gets
		/// false.
		/// </summary>
		public static bool InitializeAsFirstInstance(string uniqueName)
		{
			string applicationIdentifier = uniqueName + Environment.UserName;
			mChannelName = applicationIdentifier + ":SingleInstanceIPCChannel";
			if (TakeMutex(applicationIdentifier))
			{
				StartListening();
				return true;
			}

			SignalFirstInstance(Environment.GetCommandLineArgs());
			return false;
		}

		/// <summary>
		/// True when another process already holds the name. When none does, this process takes
		/// the name until Cleanup.
		/// </summary>
		public static bool CheckIfInstanceRunning(string uniqueName)
		{
			return !TakeMutex(uniqueName + Environment.UserName);
		}

		/// <summary>
		/// Releases every name taken and stops listening.
		/// </summary>
		public static void Cleanup()
		{
			lock (mTakenMutexes)
			{
				foreach (Mutex mutex in mTakenMutexes)
				{
					mutex.Dispose();
				}
				mTakenMutexes.Clear();
			}
			mIsListening = false;
			NamedPipeServerStream pipeServer = Interlocked.Exchange(ref mPipeServer, null);
			if (pipeServer != null)
			{
				pipeServer.Dispose();
			}
		}

		private static bool TakeMutex(string name)
		{
			bool isCreatedNew;
			Mutex mutex = new Mutex(true, name, out isCreatedNew);
			if (!isCreatedNew)
			{
				mutex.Dispose();
				return false;
			}
			lock (mTakenMutexes)
			{
				mTakenMutexes.Add(mutex);
			}
			return true;
		}

		private static void StartListening()
		{
			mIsListening = true;
			Thread listener = new Thread(() =>
			{
				while (mIsListening)
				{
					try
					{
						mPipeServer = new NamedPipeServerStream(mChannelName, PipeDirection.In);
						mPipeServer.WaitForConnection();
						List<string> args = new List<string>();
						using (StreamReader reader = new StreamReader(mPipeServer))
						{
							string line;
							while ((line = reader.ReadLine()) != null)
							{
								args.Add(line);
							}
						}
						Application application = Application.Current;
						if (application != null)
						{
							application.Dispatcher.BeginInvoke(new Action(() => ((TApplication)application).SignalExternalCommandLineArgs(args)));
						}
					}
					catch (Exception ex)
					{
						// Cleanup disposes the pipe, which ends the wait with an exception.
						if (mIsListening)
						{
							InstallerLog.WriteToLogFile("SingleInstance listener : " + ex, InstallerLog.LogFileName);
						}
					}
				}
			});
			listener.IsBackground = true;
			listener.Start();
		}

		private static void SignalFirstInstance(IList<string> args)
		{
			try
			{
				using (NamedPipeClientStream client = new NamedPipeClientStream(".", mChannelName, PipeDirection.Out))
				{
					client.Connect(5000);
					using (StreamWriter writer = new StreamWriter(client))
					{
						foreach (string arg in args)
						{
							writer.WriteLine(arg);
						}
					}
				}
			}
			catch (Exception ex)
			{
				InstallerLog.WriteToLogFile("SignalFirstInstance : " + ex, InstallerLog.LogFileName);
			}
		}
	}
}
