/*
 * Checks UnityThreading's worker thread and Dispatcher tasks, and CookieJar. An
 * EnumeratableActionThread must step its iterator to the end on another thread. A Task dispatched
 * from a worker runs when ProcessTasks is pumped and hands its result back, and a throwing task
 * ends unsucceeded. CookieJar must split Set-Cookie headers and replace cookies by name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Base;
using UnityThreading;
using Xunit;

namespace Tests
{
	public class ThreadingTests
	{
		[Fact]
		public void ActionThreadRunsToItsEndOnItsOwnThread()
		{
			int caller = Environment.CurrentManagedThreadId, ranOn = caller, steps = 0;
			var done = new ManualResetEventSlim();
			IEnumerator Work(ThreadBase thread)
			{
				for (; steps < 3; steps++) yield return null;
				ranOn = Environment.CurrentManagedThreadId;
				done.Set();
			}
			// Constructing the thread is enough to start it. The 30-second wait bounds a hang.
			new EnumeratableActionThread(Work);
			Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
			Assert.Equal(3, steps);
			Assert.NotEqual(caller, ranOn);
		}

		[Fact]
		public void TaskExecutedByTheDispatcherGivesItsResultToAWaitingThread()
		{
			Dispatcher main = Dispatcher.Current;
			var task = new Task<int>(() => 6 * 7);
			int waited = 0;
			var worker = new Thread(() => { main.Dispatch(task); waited = task.Wait<int>(); });
			worker.Start();
			while (!task.HasEnded) main.ProcessTasks();
			worker.Join();
			Assert.Equal(42, waited);
			Assert.Equal(42, task.Result);
			Assert.True(task.IsSucceeded);
			// The stored int is not converted, so asking for a long throws.
			Assert.Throws<InvalidCastException>(() => task.Wait<long>());
		}

		[Fact]
		public void ThrowingTaskEndsNotSucceededAndGivesTheDefault()
		{
			var task = new Task<int>(() => throw new InvalidOperationException());
			Dispatcher.Current.Dispatch(task);
			Dispatcher.Current.ProcessTasks();
			Assert.True(task.HasEnded);
			Assert.False(task.IsSucceeded);
			// A failed task gives the caller's default from WaitForSeconds and leaves Result at
			// default(int).
			Assert.Equal(-1, task.WaitForSeconds<int>(1, -1));
			Assert.Equal(0, task.Result);
			var plain = new UnityThreading.Task(() => { });
			Dispatcher.Current.Dispatch(plain);
			Dispatcher.Current.ProcessTasks();
			// A task without a result also yields the given default.
			Assert.Equal(5, plain.WaitForSeconds<int>(1, 5));
		}

		[Fact]
		public void CookieJarParsesSetCookieAndReplacesByName()
		{
			// The comma inside the expires value does not split cookies. HttpOnly has no value, so
			// it maps to an empty string.
			List<Dictionary<string, string>> cookies = CookieJar.ParseSetCookie(
				"a=1; path=/x, b=2; expires=Wed, 09 Jun 2021 10:18:14 GMT; domain=.example.org; HttpOnly");
			Assert.Equal(2, cookies.Count);
			Assert.Equal(new Dictionary<string, string> { { "a", "1" }, { "path", "/x" } }, cookies[0]);
			Assert.Equal("Wed, 09 Jun 2021 10:18:14 GMT", cookies[1]["expires"]);
			Assert.Equal(".example.org", cookies[1]["domain"]);
			Assert.Equal("", cookies[1]["HttpOnly"]);

			var log = new List<string>();
			Action<string> sink = UnityEngine.Debug.Sink;
			// Debug.Sink is swapped to capture messages and is put back in finally, even if
			// AddCookie throws.
			UnityEngine.Debug.Sink = log.Add;
			try
			{
				CookieJar.Clear();
				foreach (var cookie in cookies) CookieJar.AddCookie(cookie);
				CookieJar.AddCookie(new Dictionary<string, string> { { "a", "3" } });
			}
			finally { UnityEngine.Debug.Sink = sink; }
			// a keeps its place ahead of b with its new value. Attributes such as path and domain
			// stay out of the cookie string.
			Assert.Equal("a=3; b=2; ", CookieJar.GetAsCookieString());
			Assert.Equal("Cookie jar : Adding cookie : a -> 3", log[2]);
			CookieJar.Clear();
		}

		[Fact]
		public void ADateOrQuotedValueThatEndsASetCookieOrAnEqualsSignInAValueIsKept()
		{
			List<Dictionary<string, string>> cookies = new[] { "sid=abc123; path=/; expires=Wed, 09 Jun 2027 10:18:14 GMT", "token=\"a b\"",
				"id=7; expires=Wed, 09 Jun 2027 10:18:14 GMT, lang=sv", "key=YWI=; path=/" }.SelectMany(CookieJar.ParseSetCookie).ToList();
			Assert.Equal("Wed, 09 Jun 2027 10:18:14 GMT", cookies[0]["expires"]);
			Assert.Equal(new Dictionary<string, string> { { "id", "7" }, { "expires", "Wed, 09 Jun 2027 10:18:14 GMT" } }, cookies[2]);
			Assert.Equal(new Dictionary<string, string> { { "key", "YWI=" }, { "path", "/" } }, cookies[4]);
			CookieJar.Clear();
			cookies.ForEach(CookieJar.AddCookie);
			// The quotes around token's value are dropped in the cookie string.
			Assert.Equal("sid=abc123; token=a b; id=7; lang=sv; key=YWI=; ", CookieJar.GetAsCookieString());
			CookieJar.Clear();
		}
	}
}
