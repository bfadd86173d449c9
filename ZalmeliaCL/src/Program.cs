/*
 * Hands the command-line arguments to ZalmeliaCLStartup.ZalmeliaCLMain and returns its result as
 * the process exit code.
 */
using System;
using RalbeVel;

namespace ZalmeliaCL {
	class Program {
		[STAThread]
		static int Main(string[] args) {
			return ZalmeliaCLStartup.ZalmeliaCLMain(args);
		}
	}
}
