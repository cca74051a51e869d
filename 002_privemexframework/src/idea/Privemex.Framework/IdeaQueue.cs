/*
 * Wraps a BlockingCollection: Dequeue blocks until an item arrives or the token is cancelled, and
 * once adding is completed and the queue is empty, Take throws.
 */
namespace Privemex.Framework
{
	public class IdeaQueue<T>
	{
		private System.Collections.Concurrent.BlockingCollection<T> _queue;

		/// <summary>
		/// A capacity of zero or below means unbounded; a positive capacity makes Enqueue block
		/// while the queue is full.
		/// </summary>
		public IdeaQueue(int boundedCapacity = -1) => _queue = boundedCapacity > 0 ? new System.Collections.Concurrent.BlockingCollection<T>(boundedCapacity) : new System.Collections.Concurrent.BlockingCollection<T>();

		public void Enqueue(T item) => _queue.Add(item);

		public T Dequeue(System.Threading.CancellationToken cancellationToken = default) => _queue.Take(cancellationToken);

		public void CompleteAdding() => _queue.CompleteAdding();

		public bool TryDequeue(out T item, int timeout = -1) => _queue.TryTake(out item, timeout);
	}
}
