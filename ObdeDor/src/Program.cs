/*
 * Runs ObdeDorService under the Windows service control manager.
 */
using System.ServiceProcess;

namespace ObdeDor
{
	internal static class Program
	{
		private static void Main()
		{
			ServiceBase.Run(new ObdeDorService());
		}
	}
}
