/*
 * Runs a task's lifecycle: start, stop, join, suspend, resume, query its thread state and read the
 * last exception.
 */
using System;
using System.Threading;

namespace PelteRel
{
	public interface IZalmeliaTask
	{
		void Start();
		void Stop(bool localCall);
		bool Join(int timeout);
		void Join();
		void Suspend(bool localCall);
		void Resume(bool localCall);
		ThreadState GetState();
		Exception LastException { get; }
	}
}
