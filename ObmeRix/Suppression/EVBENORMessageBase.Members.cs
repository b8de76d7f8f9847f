namespace BelraVex.ObmeRix.Suppression
{
	using System;
	using System.Data;
	using System.IO;
	using System.Threading;

	public abstract partial class EVBENORMessageBase
	{
		public abstract partial class SuppressFileLoader
		{
			/// <summary>
			/// Reads the suppress file; a file held by another process is read once more after
			/// 100 ms. The error of a failed read is handed back instead of thrown.
			/// </summary>
			private DataSet TryReadSuppressFile(string suppressFilePath, out Exception exception)
			{
				exception = null;
				try
				{
					try
					{
						return ReadSuppressFile(suppressFilePath);
					}
					catch (IOException)
					{
						Thread.Sleep(100);
						return ReadSuppressFile(suppressFilePath);
					}
				}
				catch (Exception exc)
				{
					exception = exc;
					return null;
				}
			}
		}
	}
}
