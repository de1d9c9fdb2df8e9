/*
 * Counts down an interval on each _update and calls the selector with the timer itself when the
 * count reaches zero. _update returns true once a one-shot timer has fired.
 */
using System;
using UnityEngine;

namespace ui
{
	public class Timer
	{
		private float _interval = 0.0f;		
		/// <summary>
		/// Setting interval also restarts the countdown.
		/// </summary>
		public float interval { get{ return _interval; } set{ _interval=value; _count=value; } }		
		public Selector selector;
		public System.Object target;
		public bool repeat;
		public System.Object userInfo;
		
		// private
		public float _count = 0F;
		
		public Timer ()
		{
		}
		
		public static Timer scheduledTimerWithTimeInterval(float interval, System.Object target, Selector selector, System.Object userInfo, bool repeat)
		{
			Timer t = Unity.createTimer ();
			t.interval = interval;
			t.selector = selector;
			t.target = target;
			t.repeat = repeat;
			t.userInfo = userInfo;
			return t;
		}
		
		public bool _update(float dt)
		{
			if(_count<0 && !repeat) {
				return true;
			}
			 
			_count-=dt;
			
			if(_count<=0)
			{				
				selector.call( this );
				
				if(repeat)
				{
					// Carries the overshoot forward: with interval 1 and _count at -0.2, the next
					// period starts at 0.8.
					_count=(interval + _count); // subtract the "extra" time.
				}
				else
				{
					return true;
				}
			} 
			return false;
		}		
	}
}
