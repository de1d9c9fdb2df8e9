using UnityEngine;

// Generates a steadily flowing stream consisting of 1..N coins
// Coins are sorted in time, so they generate a stream

public class CoinWaterfall {

	// Coins
	int coinsAllocated;
	float[] coinXPositions;
	float[] coinScales;
	float[] coinRotationSpeeds;
	float[] coinInitialRotations;
	float[] coinDurations;
	float[] coinDelays;
	Texture2D[] coinTexes;
	Rect area;
	
	int coinNumber = -1;

	public float coinSpawnDuration = 1.0f;
	public float coinFallDurationMin = 0.5f;
	public float coinFallDurationMax = 1.0f;

	public CoinWaterfall(Texture2D[] coinTexes, Rect area) {
		this.coinTexes = coinTexes;
		this.area = area;
	}
	
	public void SetFallDurationRange(float min, float max) {
		coinFallDurationMin = min;
		coinFallDurationMax = max;
	}
	
	public void SetSpawnDuration(float time) {
		coinSpawnDuration = time;
	}

	public void Initialize(int coinNumber) {
		this.coinNumber = coinNumber;
		// The arrays are reallocated only to grow, so smaller counts reuse the larger arrays and
		// coinNumber bounds every loop.
		if (coinNumber > coinsAllocated) {
			coinXPositions = new float[coinNumber];
			coinScales = new float[coinNumber];
			coinRotationSpeeds = new float[coinNumber];
			coinInitialRotations = new float[coinNumber];
			coinDurations = new float[coinNumber];
			coinDelays = new float[coinNumber];
			coinsAllocated = coinNumber;
		}
		for (var i = 0; i < coinNumber; i++) {
			// uniformly distributed in range
			var position = Random.Range(0f, 1.0f);
			coinXPositions[i] = position;
			// uniformly scaled with normal-ish distr
			var scale = Random.Range(0.75f, 1f);
			coinScales[i] = scale;
			// uniformly speede with normal-ish distr
			var speed = Random.Range(-1f, 1f);
			coinRotationSpeeds[i] = speed;
			// start at a random rotation
			var initialRotation = Random.Range(0f, 1f);
			coinInitialRotations[i] = initialRotation;
			// the farther up the coin is, the longer it takes to fall down completely
			var duration = Random.Range(coinFallDurationMin, coinFallDurationMax);
			coinDurations[i] = duration;
			// Index fraction in [0,1); the coins are spawned in time order in the same sequence.
			var n = (((float) i) / coinNumber);
			// now the falloff effect
			var rng = n;
			rng = (rng - 0.5f) * 2; // [0,1] -> [-1,+1]
			// The square, with its sign kept, bunches delays toward both ends of the spawn window
			// and thins them in the middle; n 0.25 gives rng 0.375.
			rng = (rng * rng) * Mathf.Sign(rng); // -1/+1 to quadratic falloff
			rng = (rng / 2) + 0.5f; // [-1,+1] -> [0,1]
			// convert that to time offset
			coinDelays[i] = rng * coinSpawnDuration;
		}
	}
	
	public void DrawWaterfall(float time, float size) {
		for (var i = 0; i < coinNumber; i++) {
			var t = coinDurations[i];
			var s = coinInitialRotations[i];
			var w = coinRotationSpeeds[i];
			var rotationOffset = s + 5*w*time;
			var delay = coinDelays[i];
			var scale = coinScales[i];
			// progress is 0 before the coin's delay and 1 after it has fallen, and in both cases
			// the coin is not drawn.
			var progress = Mathf.Clamp01((time - delay) / t);
			if (progress <= 0 || progress >= 1) {
				continue;
			}
			var scaledWidth = size*scale;
			var scaledHeight = size*scale;
			// The coin falls past yMax by its own height so it leaves the area entirely before it
			// disappears.
			var scaledYPos = Mathf.Lerp(area.yMin, area.yMax + scaledHeight, progress);
			var xPos = Mathf.Lerp(area.xMin, area.xMax, coinXPositions[i]);
			var slideIndex = Mathf.FloorToInt(coinTexes.Length * rotationOffset);
			// Repeat is taken over Length, so every texture is chosen in turn.
			slideIndex = Mathf.FloorToInt(Mathf.Repeat(slideIndex, coinTexes.Length));
			var coinTex = coinTexes[slideIndex];
			DrawCoin(coinTex, xPos, scaledYPos, scaledWidth, scaledHeight, 0);
		}
	}
	
	private void DrawCoin(Texture2D coinTex, float x, float y, float w, float h, float angleRad) {
		
		Matrix4x4 oldMatrix = GUI.matrix;
		
		float angleDeg = Mathf.Rad2Deg * angleRad;
		Vector2 origin = new Vector2(x, y);
		GUIUtility.RotateAroundPivot(angleDeg, origin);
		
		var rectCoin = new Rect(x - w/2, y - h/2, w, h);
		GUI.DrawTexture(rectCoin, coinTex);
		
		// This puts back the matrix that the rotation changed.
		GUI.matrix = oldMatrix;
	}

}
