// Stand-in for the maker's ErenLib and Microsoft.Bcl.Async (not served): task, set and random helpers.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ErenLib.Extensions
{
    public static class TaskEx
    {
        public static Task Run(Action a) => Task.Run(a);

        public static Task<T> Run<T>(Func<T> f) => Task.Run(f);

        public static Task Delay(int ms) => Task.Delay(ms);
    }

    public static class TaskEx2
    {
        /// <summary>Runs a long job on its own thread.</summary>
        public static Task RunLong(Action a) => Task.Factory.StartNew(a, TaskCreationOptions.LongRunning);
    }

    public static class HashSetEx
    {
        public static HashSet<T> Create<T>(this IEnumerable<T> items) => new HashSet<T>(items);
    }

    public static class RandomEx
    {
        public static readonly Random Rand = new Random();

        /// <summary>A random number in [0, 1).</summary>
        public static double Next => Rand.NextDouble();
    }
}
