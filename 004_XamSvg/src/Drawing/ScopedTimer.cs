/*
 * Times a scope for trace logging: the constructor starts a stopwatch, and Dispose stops it and
 * logs the serial, name and elapsed milliseconds, so wrapping code in a using block times it.
 */
using System;
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using XamSvg.Shared;
using XamSvg.Shared.Cross;

namespace Drawing
{
	/// <summary>A nested trace entry ILogger wrapper</summary>
	internal sealed class ScopedTimer : IDisposable
	{
		private readonly int _serial = _serialNumberGenerator++;
		// A serial number generator, to detect nested indentations.
		private static int _serialNumberGenerator = 1;

		private readonly string _scopeName;
		private readonly ILogger _log = Config.NativeLogger;
		private readonly Stopwatch _stopwatch = new Stopwatch();

		public ScopedTimer(string name)
		{
			_scopeName = name;
			_stopwatch.Start();
		}

		public void Dispose()
		{
			_stopwatch.Stop();
			// Nothing is logged when NativeLogger was null at construction.
			_log?.LogTrace("TraceScope {Serial} - {Name} exited after {ms}ms", _serial, _scopeName, _stopwatch.ElapsedMilliseconds);
		}
	}
}
