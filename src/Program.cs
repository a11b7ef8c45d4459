/*
 * Starts the server by passing the command-line arguments to Entry.Start.
 */
namespace ET
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			Entry.Start(args);
		}
	}
}
