/*
 * Switches which child of this object is active whenever a blocking renderer's direction, seen
 * from here in the XZ plane, passes across the direction to a tracked object on the near side. The
 * tracked object is the player unless one is assigned. Update unwraps last and current angles so
 * that a pass over the ±π seam is compared on one branch, sums the DidWeCross signs over all
 * blockers, and calls Toggle when the sum is nonzero; with useShadow set, IsInShadow must also
 * agree. Toggle steps the child index, looping, bouncing or stopping at the ends, and relinks a
 * single Node. IsInShadow is static and uses the four helpers above it, which work in degrees.
 */
using UnityEngine;

public class PortalMonolith : MonoBehaviour {
	/// <summary>
	/// Stops freezes on the last child because Update returns early there; Boomerangs reverses at
	/// both ends; Loops wraps round. Stops also reverses at child 0 when going backwards.
	/// </summary>
	public enum loopingBehavior{Loops, Boomerangs, Stops};
	public loopingBehavior behaviour;

	public GameObject masterObject;
	public Renderer[] blockingRends;
	public WssLight[] wssLights;
	/// <summary>
	/// Half-width of the tested object, about 0.707, passed to IsInShadow. There it sets the
	/// object's horizontal angular width and is added to each light's range.
	/// </summary>
	public float radius = 0.5f*Mathf.Sqrt(2);
	public float height = 0.5f*Mathf.Sqrt(2);
	public bool useShadow;
	public bool ignoreDistance;
	public bool verbose;

	private int curChild;
	private byte numChildren;
	private float previousAngleToObject;
	/// <summary>
	/// Raw angle per blocker from last frame, in radians; Update overwrites each entry with this
	/// frame's raw value before shifting its working copies.
	/// </summary>
	private float[] previousAnglesToBlockers;
	private Vector3[] previousBlockerPositions;
	/// <summary>
	/// False for a blocker that was inactive last frame, so its first active frame only records a
	/// position and skips the crossing test.
	/// </summary>
	private bool[] blockerWasEnabled;
	private const float ANGLE_NUDGE = 0.001f;

	/// <summary>
	/// Node components found under each child, indexed like the children; Toggle only relinks a
	/// child that has exactly one.
	/// </summary>
	private Node[][] nodes;

	/// <summary>
	/// Set after a bounce. Toggle then negates each step, so a crossing in the same direction as
	/// before keeps the index moving away from the end it bounced off.
	/// </summary>
	private bool invertDirection;

	/// <summary>
	/// Working copies reused every frame, holding blocker angles shifted onto the same 2π branch as
	/// the object's angle.
	/// </summary>
	private float[] tempPrevAnglesToBlockers;
	private float[] tempAnglesToBlockers;

	void Awake() {
		previousAnglesToBlockers = new float[blockingRends.Length];
		previousBlockerPositions = new Vector3[blockingRends.Length];
		tempPrevAnglesToBlockers = new float[blockingRends.Length];
		tempAnglesToBlockers = new float[blockingRends.Length];
		blockerWasEnabled = new bool[blockingRends.Length];

		numChildren = (byte)transform.childCount;
		nodes = new Node[numChildren][];
		for (byte index = 0; index < numChildren; index++) {
			nodes[index] = transform.GetChild (index).GetComponentsInChildren<Node>();
		}
	}

	void Start() {
		// An assigned masterObject wins; otherwise the player is tracked.
		if (!masterObject) {
			masterObject = Player.GetPlayer().gameObject;
		}
	}

	void Update() {
		int changeDirection = 0;

		// Once a Stops monolith reaches its last child, nothing is tracked and the stored angles
		// stop updating.
		if (curChild == numChildren-1 && behaviour == loopingBehavior.Stops) {
			return;
		}
		Vector3 playerPos = masterObject.transform.position;
		// Atan2 of the z and x offsets gives a direction in (-π, π], counterclockwise from +X; the
		// distance ignores height.
		float angleToObject = Mathf.Atan2 (playerPos.z - transform.position.z, playerPos.x - transform.position.x);
		float distObject = Vector2.Distance (new Vector2 (playerPos.x, playerPos.z), new Vector2 (transform.position.x, transform.position.z));

		float distBlocker;
		float curAngleToObject = angleToObject;
		float lastAngleToObject = previousAngleToObject;
		// Unwraps across the ±π seam by adding 2π to whichever angle is smaller. Example: last
		// 3.1, now -3.1; the gap of 6.2 exceeds π and now is smaller, so now becomes about 3.18
		// and the step is about 0.08.
		if (Mathf.Abs (angleToObject - previousAngleToObject) > Mathf.PI) {
			if (angleToObject < previousAngleToObject) {
				curAngleToObject += 2 * Mathf.PI;
			} else {
				lastAngleToObject += 2 * Mathf.PI;
			}
		}
		// The raw value is stored, so next frame's unwrapping starts again from (-π, π].
		previousAngleToObject = angleToObject;
		for (byte index = 0; index < blockingRends.Length; index++) {
			if (!blockingRends [index].gameObject.activeInHierarchy) {
				blockerWasEnabled [index] = false;
				continue;
			}

			// tempPrev starts as last frame's raw angle; the block below unwraps the pair the same
			// way as the object's angles and then stores this frame's raw angle.
			tempPrevAnglesToBlockers [index] = previousAnglesToBlockers [index];
			tempAnglesToBlockers [index] = Mathf.Atan2 (blockingRends [index].transform.position.z - transform.position.z, 
				blockingRends [index].transform.position.x - transform.position.x);
			if (Mathf.Abs (tempAnglesToBlockers [index] - previousAnglesToBlockers [index]) > Mathf.PI) {
				if (tempAnglesToBlockers [index] < previousAnglesToBlockers [index]) {
					tempPrevAnglesToBlockers [index] = previousAnglesToBlockers [index];
					previousAnglesToBlockers [index] = tempAnglesToBlockers [index];
					tempAnglesToBlockers [index] += 2 * Mathf.PI;
				} else {
					tempPrevAnglesToBlockers [index] = previousAnglesToBlockers [index] + 2 * Mathf.PI;
					previousAnglesToBlockers [index] = tempAnglesToBlockers [index];
				}
			} else {
				previousAnglesToBlockers [index] = tempAnglesToBlockers [index];
			}

			//Keeps both the angle to blocker and previous angle to blocker in the same half of the number space as the angle to object
			if (Mathf.Abs (curAngleToObject - tempAnglesToBlockers [index]) > Mathf.PI) {
				// Both angles of the pair shift together, so the blocker's own frame-to-frame
				// change is kept.
				if (tempAnglesToBlockers [index] < curAngleToObject) {
					tempAnglesToBlockers [index] += 2 * Mathf.PI;
					tempPrevAnglesToBlockers [index] += 2 * Mathf.PI;
				} else {
					tempAnglesToBlockers [index] -= 2 * Mathf.PI;
					tempPrevAnglesToBlockers [index] -= 2 * Mathf.PI;
				}
			}

			//Ensures that the angle between the cursor and the wss is never the same as the angle between the cursor and the wall.
			// Needed for super close distances in boomerang portals since the wall angle gets large a small change in the wss angle
			if (curAngleToObject == tempAnglesToBlockers [index]) {
				tempAnglesToBlockers [index] += ANGLE_NUDGE;
				previousAnglesToBlockers[index] += ANGLE_NUDGE;
			}

			// The first active frame has no valid previous position, so it only stores one; the
			// angle was already saved above for next frame.
			if (!blockerWasEnabled [index]) {
				blockerWasEnabled [index] = true;
				previousBlockerPositions [index] = blockingRends [index].transform.position;
				continue;
			}

			// A zero distance makes the distObject > distBlocker check in DidWeCross pass whenever
			// the object is away from the centre.
			if (ignoreDistance) {
				distBlocker = 0;
			} else if (blockingRends [index].transform.position == previousBlockerPositions [index]) {
				distBlocker = Vector2.Distance (new Vector2 (blockingRends [index].transform.position.x, blockingRends [index].transform.position.z),
					new Vector2 (transform.position.x, transform.position.z));
			} else {
				//Law of Sines Triangle space!
				float middleAngle = Mathf.Abs (tempAnglesToBlockers [index] - curAngleToObject) * 180 / Mathf.PI;
				float rightAngle = Vector2.Angle (new Vector2 (transform.position.x, transform.position.z) - new Vector2 (blockingRends [index].transform.position.x, blockingRends [index].transform.position.z),
					                  new Vector2 (previousBlockerPositions [index].x, previousBlockerPositions [index].z) - new Vector2 (blockingRends [index].transform.position.x, blockingRends [index].transform.position.z));
				// Triangle of this object, the blocker now, and the point where the line through
				// the blocker's last and current positions meets the direction to the tracked
				// object. middleAngle sits at this object, rightAngle at the blocker, and
				// leftAngle, at the meeting point, makes the sum 180.
				float leftAngle = 180 - rightAngle - middleAngle;
				float leftLength = Vector2.Distance (new Vector2 (transform.position.x, transform.position.z), new Vector2 (blockingRends [index].transform.position.x,
					                  blockingRends [index].transform.position.z));

				// By the law of sines, the side opposite rightAngle is the distance from here to
				// the meeting point. Example: middle 30, right 90, left 60 and leftLength 2 give
				// 2·sin90/sin60 ≈ 2.31.
				distBlocker = Mathf.Abs (leftLength * Mathf.Sin (rightAngle * Mathf.PI / 180) 
					/ Mathf.Sin (leftAngle * Mathf.PI / 180));
			}

			// lastAngleToObject is last frame's player angle and curAngleToObject is this
			// frame's, both after unwrapping.
			int crossing = DidWeCross (lastAngleToObject, curAngleToObject, tempPrevAnglesToBlockers [index], tempAnglesToBlockers [index], distObject, distBlocker);
			if (verbose)
				Debug.Log ("Did cross? "+crossing+", "+ distObject +", "+ distBlocker+", "+ignoreDistance);
			// Signs from several blockers are summed, so opposite crossings in one frame cancel,
			// and two in the same direction step two children.
			changeDirection += crossing;

			previousBlockerPositions [index] = blockingRends [index].transform.position;
		}
		if (changeDirection != 0 && !GameController.GetMonolithsDisabled()) {
			// With useShadow set, the switch also needs every light in wssLights to be blocked or
			// unusable at this position.
			if (!useShadow || IsInShadow (gameObject.transform.position, wssLights, blockingRends, true, radius, height)) {
				Toggle (changeDirection);
			}
		}
	}

	/// <summary>
	/// Returns ±1 when the sign of object-minus-blocker angle flipped between frames and the object
	/// is farther than distBlocker, else 0. Example: last 0.5 vs 0.4, now 0.3 vs 0.4; the product
	/// of 0.1 and -0.1 is negative, so it returns Sign(0.4 - 0.3) = +1. An exact tie gives a zero
	/// product and no crossing.
	/// </summary>
	private int DidWeCross(float prevAngleToObject, float angleToObject, float prevAngleToBlocker, float angleToBlocker, float distObject, float distBlocker) {
		//If the sign of both angle difference products match, then the cursor must have been both in front of the wall/past it in response to some angular motion
		// while also traveling towards the portal. Since intersection would be on the same side the dist check ensures that the wall is in front of the portal
		if (distObject > distBlocker && (angleToObject - angleToBlocker) * (prevAngleToObject - prevAngleToBlocker) < 0) {
			return (int)Mathf.Sign (angleToBlocker - angleToObject);
		}
		return 0;
	}

	/// <summary>
	/// Steps the active child by amount. If the old child has exactly one Node, that Node's
	/// previous and next links are handed to the new child's single Node.
	/// </summary>
	private void Toggle(int amount) {
		Node prevNode = null;
		Node nextNode = null;
		if (nodes.Length <= curChild) {
			Debug.LogError ("THIS SHOULD NEVER HAPPEN");
			Debug.Log ("Array Length " + nodes.Length + ", " + curChild);
		}
		if (nodes [curChild].Length == 1) {
			prevNode = nodes [curChild][0].GetPreviousNode();
			nextNode = nodes [curChild][0].GetNextNode();
		}

		if (invertDirection) {
			amount *= -1;
		}

		transform.GetChild (curChild).gameObject.SetActive (false);

		// At child 0 going back, Boomerangs and Stops reverse and land on -amount, so a step of -1
		// gives child 1. Loops lands on numChildren + amount, so -1 with 4 children gives 3.
		if (curChild == 0 && amount < 0) { //If another way to go
			if (behaviour == loopingBehavior.Boomerangs || behaviour == loopingBehavior.Stops) {
				invertDirection = !invertDirection;
				curChild = 0 - amount;
			} else {
				curChild = numChildren + amount;
			}
		} else if (curChild == numChildren - 1 && amount > 0) {
			if (behaviour == loopingBehavior.Boomerangs) {
				invertDirection = !invertDirection;
				curChild = numChildren - 1 - amount;
			} else {
				curChild = amount - 1;
			}
		} else {
			curChild += amount;
		}

		// Folds larger steps back into range. Example: child 1 stepped by -2 gives -1, which C#'s
		// remainder leaves negative, so 4 is added to give 3.
		curChild = curChild % nodes.Length;
		if (curChild < 0) {
			curChild += nodes.Length;
		}

		transform.GetChild (curChild).gameObject.SetActive (true);

		// The new child's Node takes over the old next link, and the old previous Node now points
		// at it. If the old child lacked exactly one Node, nextNode is null and null is set.
		if (nodes [curChild].Length == 1) {
			nodes [curChild] [0].SetNextNode (nextNode);

			if (prevNode) {
				prevNode.SetNextNode (nodes [curChild] [0]);
			}
		}
	}


	//inOut is how to get the number back out
	private static void GetObjAngles (Vector2 lightPos, Vector2 cornerA, Vector2 cornerB, Vector2 cornerC, Vector2 cornerD, float[] inOut) {
		// Each corner's bearing from the light in degrees: Vector2.Angle from +Y lies in 0 to 180
		// and is negated when the corner has larger x. inOut receives the min and max as the
		// range's start and end.
		float aAngle = Vector2.Angle (cornerA - lightPos, Vector2.up);
		if (cornerA.x > lightPos.x) {
			aAngle = -aAngle;
		}

		float bAngle = Vector2.Angle (cornerB - lightPos, Vector2.up);
		if (cornerB.x > lightPos.x) {
			bAngle = -bAngle;
		}

		float cAngle = Vector2.Angle (cornerC - lightPos, Vector2.up);
		if (cornerC.x > lightPos.x) {
			cAngle = -cAngle;
		}

		float dAngle = Vector2.Angle (cornerD - lightPos, Vector2.up);
		if (cornerD.x > lightPos.x) {
			dAngle = -dAngle;
		}

		inOut [0] = Mathf.Min (aAngle, Mathf.Min (bAngle, Mathf.Min (cAngle, dAngle)));
		inOut [1] = Mathf.Max (aAngle, Mathf.Max (bAngle, Mathf.Max (cAngle, dAngle)));

		// A spread over 180 means the corners straddle the ±180 seam, so negative bearings move up
		// by 360 and the end comes back down. Example: 170 and -170 become 170 and 190, stored as
		// [170, -170]; a start above its end marks a wrapped range.
		if (inOut [1] - inOut [0] > 180) {
			//If the min is less than 0, it is really greater than 0
			if (aAngle < 0) {
				aAngle += 360;
			}
			if (bAngle < 0) {
				bAngle += 360;
			}
			if (cAngle < 0) {
				cAngle += 360;
			}
			if (dAngle < 0) {
				dAngle += 360;
			}
			inOut [0] = Mathf.Min (aAngle, Mathf.Min (bAngle, Mathf.Min (cAngle, dAngle)));
			inOut [1] = Mathf.Max (aAngle, Mathf.Max (bAngle, Mathf.Max (cAngle, dAngle))) - 360;
		}
	}

	/// <summary>
	/// True when coveredRange lies strictly inside coveringRange, with equal edges not counting;
	/// both ranges use GetObjAngles' start-above-end form for wrapping.
	/// </summary>
	private static bool RangeCovers(float[] coveringRange, float[] coveredRange) {
		//Check for wraparounds
		if (coveringRange [0] > coveringRange [1] && coveredRange [0] < coveredRange [1]) {
			return (coveringRange [0] - 360 < coveredRange [0] && coveringRange [1] > coveredRange [1]) || 
			(coveringRange [0] < coveredRange [0] && coveringRange [1] + 360 > coveredRange [1]);
		} else if (coveringRange [0] < coveringRange [1] && coveredRange [0] > coveredRange [1]) {
			return false;
		}

		return coveringRange [0] < coveredRange [0] && coveringRange [1] > coveredRange [1];
	}

	/// <summary>
	/// Merges the ranges flagged in useRange into inOut, which is cleared first. Each range widens
	/// every stored range it overlaps. A range that overlaps none is added itself, not as a copy,
	/// so the caller's arrays change in place.
	/// </summary>
	private static void CombineRanges(float[][] ranges, System.Collections.Generic.List<float[]> inOut, bool[] useRange) {
		inOut.Clear ();
		for (int rangeNum = 0; rangeNum < ranges.Length; rangeNum++) {
			if (!useRange [rangeNum]) {
				continue;
			}

			bool combined = false;
			for (int i = 0; i < inOut.Count; i++) {
				if (ranges [rangeNum] [0] > ranges [rangeNum] [1]) {
					ranges [rangeNum] [1] += 360;
				}
				if (inOut [i] [0] > inOut [i] [1]) {
					inOut [i] [1] += 360;
				}

				// If one range sits more than 180 above the other, the lower one moves up by 360
				// so both lie on the same turn.
				if (ranges [rangeNum] [0] - 180 > inOut[i][0] || ranges[rangeNum][1] - 180 > inOut[i][1]) {
					inOut [i] [0] += 360;
					inOut [i] [1] += 360;
				} else if (inOut [i] [0] - 180 > ranges [rangeNum] [0] || inOut[i][1] - 180 > ranges[rangeNum][1]) {
					ranges [rangeNum] [0] += 360;
					ranges [rangeNum] [1] += 360;
				}

				// Strict overlap test, so ranges that only touch stay apart. Example: stored [10,
				// 40] and new [30, 60] become [10, 60].
				if (ranges [rangeNum] [0] < inOut [i] [1] && inOut [i] [0] < ranges [rangeNum] [1]) {
					inOut [i] [0] = Mathf.Min (inOut [i] [0], ranges [rangeNum] [0]);
					inOut [i] [1] = Mathf.Max (inOut [i] [1], ranges [rangeNum] [1]);
					combined = true;
				}
				// Shifted or not, merged or not, the stored range goes back into ±180.
				if (inOut [i] [0] > 180) {
					inOut [i] [0] -= 360;
				}
				if (inOut [i] [1] > 180) {
					inOut [i] [1] -= 360;
				}
			}
			if (!combined) {
				if (ranges [rangeNum] [0] > 180) {
					ranges [rangeNum] [0] -= 360;
				}
				if (ranges [rangeNum] [1] > 180) {
					ranges [rangeNum] [1] -= 360;
				}
				inOut.Add (ranges [rangeNum]);
			}
		}
	}

	/// <summary>
	/// Vertical test: the blocker's top and bottom, seen from the light's height at
	/// blockerDistance, must strictly enclose the object's top and bottom seen at objDistance.
	/// </summary>
	private static bool BlocksHeight(float lightHeight, float blockerDistance, float blockerTop, float blockerBottom, float objDistance, float objTop, float objBottom) {
		float blockerAngleTop = Mathf.Atan2 (blockerTop - lightHeight, blockerDistance);
		float blockerAngleBottom = Mathf.Atan2 (blockerBottom - lightHeight, blockerDistance);
		float objAngleTop = Mathf.Atan2 (objTop - lightHeight, objDistance);
		float objAngleBottom = Mathf.Atan2 (objBottom - lightHeight, objDistance);

		return blockerAngleTop > objAngleTop && blockerAngleBottom < objAngleBottom;
	}

	/// <summary>
	/// Returns true when no light reaches the object. A light is skipped if it is inactive or
	/// farther than its range plus radius. Otherwise it must be blocked, by one blocker alone or by
	/// merged ranges. With no usable light, the result is true.
	/// </summary>
	static public bool IsInShadow(Vector3 position, WssLight[] lights, Renderer[] blockingRends, bool doHeight = true, float radius = 0.7f, float height = 0.7f) {
		Bounds[] blockingBounds = new Bounds[blockingRends.Length];
		float[][] blockerAngles = new float[blockingRends.Length][];
		bool[] blockerBlocks = new bool[blockingRends.Length];
		for (byte i = 0; i < blockingRends.Length; i++) {
			blockingBounds [i] = blockingRends [i].bounds;
			blockerAngles [i] = new float[2];
		}
		float[] objRange = new float[2];
		System.Collections.Generic.List<float[]> combinedRanges = new System.Collections.Generic.List<float[]> ();

		for (byte lightIndex = 0; lightIndex < lights.Length; lightIndex++) {
			float lightDist = Vector3.Distance(lights[lightIndex].transform.position, position);
			if (!lights [lightIndex].isActiveAndEnabled || lightDist > lights [lightIndex].range + radius) {
				continue;
			}

			// Angular width in degrees from Atan2 of radius over the horizontal distance; the
			// range spans half of it on either side of the centre bearing. Example: radius 0.7 at
			// distance 0.7 gives 45, so centre ±22.5.
			float objAngle = Mathf.Atan2(radius, Vector2.Distance(new Vector2(lights[lightIndex].transform.position.x, lights[lightIndex].transform.position.z), 
				new Vector2(position.x, position.z))) * 180 / Mathf.PI;
			float objMiddleAngle = Vector2.Angle (new Vector2(position.x - lights[lightIndex].transform.position.x, position.z - lights[lightIndex].transform.position.z), 
				Vector3.up);
			if (position.x > lights[lightIndex].transform.position.x) {
				objMiddleAngle = -objMiddleAngle;
			}
			objRange[0] = objMiddleAngle - objAngle/2;
			if (objRange [0] <= -180) {
				objRange [0] += 360;
			}
			objRange[1] = objMiddleAngle + objAngle/2;
			if (objRange [1] > 180) {
				objRange [1] -= 360;
			}

			bool lightBlocked = false;
			for (byte blockerIndex = 0; blockerIndex < blockingRends.Length; blockerIndex++) {
				float blockerDistance = Vector3.Distance(lights[lightIndex].transform.position, blockingRends[blockerIndex].transform.position);
				// A blocker farther from the light than the object cannot shade it; its flag is
				// cleared so CombineRanges skips it.
				if (blockerDistance > lightDist) {
					blockerBlocks[blockerIndex] = false;
					continue;
				}

				GetObjAngles (new Vector2(lights[lightIndex].transform.position.x, lights[lightIndex].transform.position.z),
					new Vector2 (blockingBounds [blockerIndex].center.x + blockingBounds [blockerIndex].size.x / 2,
						blockingBounds [blockerIndex].center.z + blockingBounds [blockerIndex].size.z / 2),
					new Vector2 (blockingBounds [blockerIndex].center.x - blockingBounds [blockerIndex].size.x / 2,
						blockingBounds [blockerIndex].center.z + blockingBounds [blockerIndex].size.z / 2),
					new Vector2 (blockingBounds [blockerIndex].center.x + blockingBounds [blockerIndex].size.x / 2,
						blockingBounds [blockerIndex].center.z - blockingBounds [blockerIndex].size.z / 2),
					new Vector2 (blockingBounds [blockerIndex].center.x - blockingBounds [blockerIndex].size.x / 2,
						blockingBounds [blockerIndex].center.z - blockingBounds [blockerIndex].size.z / 2), blockerAngles [blockerIndex]);
				blockerBlocks[blockerIndex] = !doHeight;
				if (doHeight) {
					blockerBlocks [blockerIndex] = BlocksHeight (lights [lightIndex].transform.position.y, blockerDistance, blockingBounds [blockerIndex].center.y + blockingBounds [blockerIndex].size.y / 2,
						blockingBounds [blockerIndex].center.y - blockingBounds [blockerIndex].size.y / 2, lightDist, position.y + height, position.y - height);
				}

				// One blocker covering both horizontally and vertically settles this light.
				if (RangeCovers (blockerAngles [blockerIndex], objRange) && blockerBlocks [blockerIndex]) {
					lightBlocked = true;
					break;
				}
			}

			// Otherwise the near blockers' ranges are merged, since several side by side may cover
			// the object together. Every flag was set for this light because the loop ran to its
			// end.
			if (!lightBlocked) {
				CombineRanges (blockerAngles, combinedRanges, blockerBlocks);
				for (byte rangeIndex = 0; rangeIndex < combinedRanges.Count; rangeIndex++) {
					if (RangeCovers (combinedRanges [rangeIndex], objRange)) {
						lightBlocked = true;
						break;
					}
				}
			}

			//We've got a working light!
			if (!lightBlocked) {
				return false;
			}
		}

		return true;
	}
}
