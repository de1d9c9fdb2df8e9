/*
 * Names three request states, declared in the order Waiting, Reading, Done.
 */
using UnityEngine;

namespace HTTP
{
	public enum RequestState {
		Waiting,
		Reading,
		Done
	}
}
