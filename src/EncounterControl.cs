/*
 * On Awake, collects the encounter events, finding and sorting all scene events by location when
 * none are assigned. It then gives each event that has no links a successor list of every other
 * active, enabled event far enough away, split into spider and snake lists. With debugPositions,
 * events are first chained in order, each to the next. Any creature already on an event is
 * removed.
 */
using UnityEngine;
using System;

public class EncounterControl : MonoBehaviour
{
	public float filterMinDistance = 0f;
	public bool debug;

	public SnakeEvent[] events;

	public bool debugPositions;

	private void Awake()
	{
		Initialize();
	}

	public void Initialize()
	{
		DetectEvents();
		TryAssignLinks();
	}

	private void TryAssignLinks()
	{
		if(debugPositions)
			TryAssignDebugLinks();
		
		foreach(SnakeEvent e in events)
			TryAssignLinks(e);
	}

	private void TryAssignLinks(SnakeEvent e)
	{
		// Runs before the link checks, so every creature is removed even when its event already
		// has links.
		if(e.snake != null)
			e.snake.Remove();

		if(e.snakeLinks.Length > 0)
			return;

		if(e.spiderLinks.Length > 0)
			return;
		
		if(debug)
			Debug.Log("Establishing links for: " + e);

		var spiderLinks = new System.Collections.Generic.List<SnakeEvent>();
		var snakeLinks = new System.Collections.Generic.List<SnakeEvent>();
		
		foreach(SnakeEvent edge in events)
		{
			if(edge == e)
				continue;
			
			if(IsValidSuccessor(e, edge) == false)
				continue;
			
			if(debug)
				Debug.Log("Event " + edge + " has been added to " + e);
			
			if(edge.isSpiderEvent)
				spiderLinks.Add(edge);
			else
				snakeLinks.Add(edge);
		}
		
		e.snakeLinks = snakeLinks.ToArray();
		e.spiderLinks = spiderLinks.ToArray();
	}

	private void TryAssignDebugLinks()
	{
		for(int i = 0; i < events.Length; i++)
		{
			SnakeEvent e1 = events[i];

			// Returns rather than continues: the first event that already has links ends the whole
			// pass.
			if(e1.snakeLinks.Length > 0)
				return;
			
			if(e1.spiderLinks.Length > 0)
				return;
			
			if(debug)
				Debug.Log("Establishing debug links for: " + e1);

			// The modulo wraps the last event back to the first.
			SnakeEvent e2 = events[(i + 1) % events.Length];
			
			if(e2.isSpiderEvent)
				e1.spiderLinks = new SnakeEvent[]{ e2 };
			else
				e1.snakeLinks = new SnakeEvent[]{ e2 };
		}
	}

	private void DetectEvents()
	{
		if(events.Length > 0)
			return;
	
		events = FindObjectsOfType(typeof(SnakeEvent)) as SnakeEvent[];
		// Ascending by location, which the debug chain follows.
		Array.Sort(events, (e1, e2) => e1.location.CompareTo(e2.location));
		
		if(debug)
			Debug.Log("Event found: " + events.Length);

	}

	public bool IsValidSuccessor(SnakeEvent e1, SnakeEvent e2)
    {
        if (!e2.gameObject.active)
            return false;

        if (!e2.enabled)
            return false;

		// Location is taken as a position on a loop of length 1, measured the short way round: 0.1
		// and 0.9 are 0.2 apart; with the default minimum of 0, distance never rejects an event.
		float diff = Mathf.Abs(e1.location - e2.location);
		float curveDistance = diff > 0.5f ? 1 - diff : diff;

		if(curveDistance < filterMinDistance)
			return false;

		return true;
    }
}
