/*
 * Helpers that pipe values and awaited tasks into functions and pair values into Tuples. The Let
 * overloads skip the call when an Optional or nullable is empty. Other members wrap delegates with
 * state captured per wrapper: ToSequence runs one call at a time and keeps only the newest waiting
 * arguments. ToBlockParallelInvoke drops calls made while one is running, and ToDistinctInvoke
 * skips repeated arguments. The captured flags and queues are plain locals with no locking.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace WelsaZa.Helpers
{
    public static class FunctionExtensions
    {
        public static async Task Let<T>(this Task<T> task, Action<T> action)
        {
            action(await task);
        }
        /// <summary>
        /// Only one run is active at a time. Calls arriving meanwhile overwrite a single pending
        /// slot, and the active call's loop runs that latest pair next.
        /// </summary>
        public static Func<T, T2, Task> ToSequence<T, T2>(this Func<T, T2, Task> instance)
        {
            var alreadyCalled = false;
            var pending = new Queue<Tuple<T, T2>>();
            return async (a, b) =>
            {
                // Clearing first keeps at most one pending pair: if calls with 1, 2 and 3 arrive
                // while 0 runs, only 3 runs after 0.
                pending.Clear();
                pending.Enqueue(Tuple.Create(a, b));

                if (alreadyCalled)
                {
                    // This caller's task completes at once, before its arguments run; the active
                    // call's loop picks them up.
                    return;
                }

                alreadyCalled = true;
                try
                {
                    while (pending.Count > 0)
                    {
                        var args = pending.Dequeue();
                        await instance.Invoke(args.Item1, args.Item2);
                    }
                }
                finally
                {
                    // In finally so a throwing call still lets later calls run.
                    alreadyCalled = false;
                }
            };
        } 
        /// <summary>
        /// Same one-at-a-time, latest-wins scheme as the two-argument overload, for one argument.
        /// </summary>
        public static Func<T, Task> ToSequence<T>(this Func<T, Task> instance)
        {
            var alreadyCalled = false;
            var pending = new Queue<T>();
            return async newWork =>
            {
                pending.Clear();
                pending.Enqueue(newWork);

                if (alreadyCalled)
                {
                    return;
                }

                alreadyCalled = true;
                try
                {
                    // If instance throws, the loop stops and the exception reaches the active
                    // caller. A still-queued argument stays until the next call clears it.
                    while (pending.Count > 0)
                    {
                        await instance.Invoke(pending.Dequeue());
                    }
                }
                finally
                {
                    alreadyCalled = false;
                }
            };
        }
        /// <summary>
        /// Runs f on the tuple's items only when the awaited Optional has a value; otherwise it
        /// returns an empty Optional without calling f.
        /// </summary>
        public static async Task<Optional<TR>> Let<T, T2, TR>(this Task<Optional<Tuple<T, T2>>> instance, Func<T, T2, Task<TR>> f)
        {
            var p = await instance;
            if (!p.HasValue)
            {
                return default;
            }
            // The TR result converts implicitly to a filled Optional, so even a null TR gives
            // HasValue true.
            return await f(p.Value.Item1, p.Value.Item2);
        }

        /// <summary>
        /// Builds the pair that the Tuple overloads of Let and MergeArgs take, as in
        /// a.With(b).Let((x, y) =&gt; ...).
        /// </summary>
        public static Tuple<T1, T2> With<T1, T2>(this T1 instance, T2 instance2)
        {
            return Tuple.Create(instance, instance2);
        }

        public static async Task<TR> Let<T, TR>(this Task<T> self, Func<T, TR> f) => f(await self);

        public static async Task<Optional<TR>> Let<T, TR>(this Task<Optional<T>> self, Func<T, Task<TR>> f)
        {
            var p = await self;
            return p.HasValue
                ? new Optional<TR>(await f(p.Value))
                : default;
        }

        public static async Task<TR> Let<T, TR>(this Task<T> self, Func<T, Task<TR>> f) => await f(await self);

        public static void Let<T>(this T instance, Action<T> f)
        {
            f(instance);
        }

        public static void Let<T, TR>(this Tuple<T, TR> instance, Action<T, TR> f)
        {
            f(instance.Item1, instance.Item2);
        }

        public static TR Let<T, TR>(this T instance, Func<T, TR> f)
        {
            return f(instance);
        }

        /// <summary>
        /// An empty nullable gives default(TR), which callers cannot tell apart from f returning
        /// default.
        /// </summary>
        public static TR Let<T, TR>(this T? instance, Func<T, TR> f) where T : struct
        {
            return instance.HasValue ? f(instance.Value) : default;
        }

        public static async Task<TR> Let<T, TR>(this Task<T?> task, Func<T, TR> f) where T : struct
        {
            var t = await task;

            return t.HasValue ? f(t.Value) : default;
        }

        /// <summary>
        /// A call made while an earlier one is still awaiting returns default(TR) at once without
        /// running f. Unlike ToSequence, those arguments are never run later.
        /// </summary>
        public static Func<T, Task<TR>> ToBlockParallelInvoke<T, TR>(this Func<T, Task<TR>> f)
        {
            var isRunning = false;
            return async s =>
            {
                if (isRunning)
                {
                    return default;
                }

                isRunning = true;

                try
                {
                    return await f(s);
                }
                finally
                {
                    isRunning = false;
                }
            };
        }

        /// <summary>
        /// Skips a call whose argument Equals the last accepted one. lastData starts as default, so
        /// a first call with null or 0 is skipped too.
        /// </summary>
        public static Action<T> ToDistinctInvoke<T>(this Action<T> f)
        {
            T lastData = default;

            return s =>
            {
                if (Equals(s, lastData))
                {
                    return;
                }

                lastData = s;
                f(s);
            };
        }

        /// <summary>
        /// Keeps the last count pairs and skips a call only when the queue is full and every kept
        /// pair equals the new one. With count 2, three calls with (a, 1) run, run, then skip. A
        /// count of 0 or less skips every call, since All is true on an empty queue.
        /// </summary>
        public static Action<T, TR> ToDistinctInvoke<T, TR>(this Action<T, TR> f, int count = 1)
        {
            var last = new Queue<Tuple<T, TR>>();

            return (t, r) =>
            {
                // Tuple.Equals compares items, so a freshly created pair matches an equal stored
                // one.
                if (last.Count >= count && last.All(s => s.Equals(Tuple.Create(t, r))))
                {
                    return;
                }

                last.Enqueue(Tuple.Create(t, r));

                if (last.Count > count)
                {
                    last.Dequeue();
                }

                f(t, r);
            };
        }


        /// <summary>
        /// Turns a two-argument action into one taking a Tuple; SplitArgs below does the reverse.
        /// </summary>
        public static Action<Tuple<T, TR>> MergeArgs<T, TR>(this Action<T, TR> f)
        {
            return s => { f(s.Item1, s.Item2); };
        }

        public static Action<T, TR> SplitArgs<T, TR>(this Action<Tuple<T, TR>> f)
        {
            return (a, b) => { f(Tuple.Create(a, b)); };
        }
    }
}
