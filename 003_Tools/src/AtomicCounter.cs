/*
 * Counts up and down with Interlocked so that several threads can share one integer without a
 * lock.
 */
namespace Tools;

public class AtomicCounter
{
    private int _counter;

    public int Increment() => Interlocked.Increment(ref _counter);

    public int Increment(int value) => Interlocked.Add(ref _counter, value);

    public int Decrement() => Interlocked.Decrement(ref _counter);

    public int Decrement(int value) => Interlocked.Add(ref _counter, -value);

    public int Value => _counter;
}
