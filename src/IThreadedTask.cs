using System.Threading;

/// <summary>
/// A player's job that Server runs on the thread pool; DoneEvent is set when ThreadPoolWork ends.
/// </summary>
public interface IThreadedTask
{
	ManualResetEvent DoneEvent { get; }
	int ConnId { get; }
	string PlayerId { get; }
	void ThreadPoolWork(object threadContext);
}
