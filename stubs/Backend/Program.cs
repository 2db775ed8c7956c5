// Stand-in for the game's backend server (not in the first commit): starts the Backend on 127.0.0.1 and runs its loop.
// Usage: dotnet run --project stubs/Backend [-- --servers "127.0.0.1:7800(FreeRoam),7802(Race)"]
using System;
using System.Collections.Concurrent;
using System.Threading;

static class Program
{
	static void Main(string[] args)
	{
		var loop = new LoopContext();
		SynchronizationContext.SetSynchronizationContext(loop);

		string servers = null;
		for (int i = 0; i + 1 < args.Length; i++)
			if (args[i] == "--servers")
				servers = args[i + 1];

		var backend = new Backend(servers);
		Console.WriteLine("backend: listening on 127.0.0.1:" + RequestUDP.ip_Mirror.Port + " and 127.0.0.1:" + RequestUDP.ip_MainServer.Port
			+ ", game servers: " + backend.servers.Describe());

		while (true)
		{
			backend.Update();
			loop.Pump();
			Thread.Sleep(5);
		}
	}
}

// The loop's one thread as the place where awaits come back (as Unity's main thread is for the game's code):
// continuations are queued and run by Pump, so the backend's state is only touched from the loop.
class LoopContext : SynchronizationContext
{
	readonly ConcurrentQueue<(SendOrPostCallback call, object state)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

	public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));

	internal void Pump()
	{
		int n = queue.Count;
		while (n-- > 0 && queue.TryDequeue(out var item))
			item.call(item.state);
	}
}
