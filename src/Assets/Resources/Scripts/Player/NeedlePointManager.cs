/*
 * Runs one suturing task in which needle points are stitched in the order stitchOrder gives, each
 * entry naming a stitchID. Hover events from each point's NeedlePointCollision make an "active"
 * point the NeedleSystem's current target. NeedleSystem then calls ActivateNeedlePoint, which
 * marks the point "activated" and moves on through TestStitchGoal, either to the next step or to
 * CureSymptom. UnlockSymptom must run before any point becomes active. While another manager is
 * suturing, this one is locked. Active points are raised 1000 in sorting order.
 */
using UnityEngine;
using System.Collections.Generic;

public class NeedlePointManager : MonoBehaviour {

	[HideInInspector]
	public int currentStitchOrderIndex;
	bool symptomCured;
	NeedleSystem needleSystem;
	bool isUnlocked;
	/// <summary>
	/// The most recently activated point, kept so that ActivateFallbackPoint can reopen it when an
	/// unfinished line is dropped.
	/// </summary>
	NeedlePoint fallbackNeedlePoint;


	public List<NeedlePoint> needlePoints = new List<NeedlePoint>();
	public List<int> stitchOrder = new List<int>();
	public List<PrefabPlaceholder> obstaclePlaceholders = new List<PrefabPlaceholder>();

	[HideInInspector]
	public List<GameObject> obstacles = new List<GameObject>();

	[System.Serializable]
	public class NeedlePoint {
		public GameObject pointGO;
		public int stitchID;

		[HideInInspector]
		public string status = "inactive";
		[HideInInspector]
		public NeedlePointManager needlePointManager;
		[HideInInspector]
		public NeedlePointCollision needlePointCollision;
		[HideInInspector]
		public SpineSlotFader pointSlotFader;
		[HideInInspector]
		public Spine.Unity.SkeletonAnimation pointSkel;
	}

	/// <summary>
	/// Every pointGO needs a NeedlePointCollision, which is subscribed here, plus a
	/// SkeletonAnimation and a SpineSlotFader that later steps use.
	/// </summary>
	void Awake() {
		needleSystem = GameObject.Find("needle-system").GetComponent<NeedleSystem>();
		needleSystem.OnSuturing += OnSuturingListener;
		foreach(NeedlePoint point in needlePoints) {
			point.needlePointCollision = point.pointGO.GetComponent<NeedlePointCollision>();
			point.needlePointCollision.OnHover += OnHoverListener;
			point.needlePointManager = this;
			point.pointSkel = point.pointGO.GetComponent<Spine.Unity.SkeletonAnimation>();
			point.pointSlotFader = point.pointGO.GetComponent<SpineSlotFader>();
		}
	}

	void Start() {
		for(int i = 0; i < obstaclePlaceholders.Count; i++) {
			obstacles.Add(obstaclePlaceholders[i].spawnedPrefab);
			Destroy(obstaclePlaceholders[i].gameObject);
		}
	}

	void OnDestroy() {
		foreach(NeedlePoint point in needlePoints) {
			point.needlePointCollision.OnHover -= OnHoverListener;
		}
		needleSystem.OnSuturing -= OnSuturingListener;
	}

	/// <summary>
	/// Only runs once this manager has been unlocked and before it is cured. It locks this manager
	/// while another manager's chain is running and unlocks it on "end".
	/// </summary>
	void OnSuturingListener(NeedlePointManager npm, string suturingState) {
		if(isUnlocked && symptomCured == false && npm != this) {
			if(suturingState == "start") {
				LockSymptom();
			} else if(suturingState == "end") {
				UnlockSymptom();
			}
		}
	}

	void OnHoverListener(string hoverState, GameObject go, bool lineCollision) {
		if(!symptomCured) {
			NeedlePoint point = needlePoints.Find(n => n.pointGO == go);
			if(point.status == "active" && hoverState == "enter") {
				needleSystem.currentNeedlePointManager = this;
				needleSystem.currentNeedlePoint = point;

				if(lineCollision == false) {
					HoverEffect(point);
				}
			} else if(point.status == "active" && hoverState == "exit" && needleSystem.currentNeedlePoint == point) {
				needleSystem.currentNeedlePoint = null;
			}
		}
	}

	public void HoverEffect(NeedlePoint np) {
		np.pointSkel.state.SetAnimation(0, "hover", false);
	}

	/// <summary>
	/// Activates every point whose stitchID matches the current step, so several points can share
	/// one step. Any other point still "active" is reset and lowered by 1000. For example, with
	/// stitchOrder 3,5 and index 0, the points with ID 3 become active and the index becomes 1.
	/// </summary>
	void ActivateNextPoints() {
		int pointID = stitchOrder[currentStitchOrderIndex];

		foreach(NeedlePoint point in needlePoints) {
			if(point.status != "activated") {
				if(point.stitchID == pointID) {
					point.status = "active";
					point.pointSkel.state.ClearTrack(1);
					point.pointSkel.state.SetAnimation(1, "active", false);
					point.pointGO.gameObject.GetComponent<Renderer>().sortingOrder += 1000;
				} else if(point.status != "inactive") {
					point.pointSkel.state.ClearTrack(1);
					point.pointSkel.state.SetAnimation(1, "inactive", false);
					if(point.status == "active") {
						point.pointGO.gameObject.GetComponent<Renderer>().sortingOrder -= 1000;
					}
					point.status = "inactive";
				}
			}
		}
		currentStitchOrderIndex++;
	}

	/// <summary>
	/// Undoes the last stitch after a line is dropped. The fallback point becomes active again so
	/// the chain can restart from it. Every other active point goes inactive, and the index steps
	/// back by one.
	/// </summary>
	public void ActivateFallbackPoint() {
		if(fallbackNeedlePoint != null) {
			// The index is 2 exactly when only the first step is stitched: UnlockSymptom leaves it
			// at 1 and that stitch raises it to 2. In that case the order restarts from
			// stitchOrder[0] and "end" is raised.
			if(currentStitchOrderIndex == 2) {
				fallbackNeedlePoint.status = "inactive";
				fallbackNeedlePoint = null;
				currentStitchOrderIndex = 0;
				ActivateNextPoints();
				needleSystem.SuturingEnded();
				return;
			}

			foreach(NeedlePoint point in needlePoints) {
				if(point.status != "activated" && point.status != "inactive") {
					if(point.status == "active") {
						point.pointGO.gameObject.GetComponent<Renderer>().sortingOrder -= 1000;
					}
					point.status = "inactive";
					point.pointSkel.state.SetAnimation(1, "inactive", false);
				}
			}

			fallbackNeedlePoint.status = "active";
			fallbackNeedlePoint.pointSkel.state.ClearTrack(1);
			fallbackNeedlePoint.pointSkel.state.SetAnimation(1, "active", false);
			fallbackNeedlePoint.pointGO.gameObject.GetComponent<Renderer>().sortingOrder += 1000;

			fallbackNeedlePoint = null;
			currentStitchOrderIndex--;
		}
	}

	/// <summary>
	/// The point is lowered by 1000 because it was raised while active, and it becomes the fallback
	/// before the order advances.
	/// </summary>
	public void ActivateNeedlePoint(NeedlePoint point) {
		int index = needlePoints.FindIndex(n => n == point);
		NeedlePoint activatedPoint = needlePoints.Find(n => n == point);

		activatedPoint.status = "activated";
		activatedPoint.pointSkel.state.SetAnimation(1, "activated", false);
		activatedPoint.pointGO.gameObject.GetComponent<Renderer>().sortingOrder -= 1000;
		fallbackNeedlePoint = activatedPoint;
		needlePoints[index] = activatedPoint;

		TestStitchGoal();
	}

	/// <summary>
	/// Cures the task once every entry of stitchOrder has been opened; otherwise it opens the next
	/// step.
	/// </summary>
	public void TestStitchGoal() {
		if(currentStitchOrderIndex == stitchOrder.Count) {
			CureSymptom();
		} else {
			ActivateNextPoints();
		}
	}

	/// <summary>
	/// Re-enables and fades in every point, and restarts the order from its first step each time.
	/// </summary>
	public void UnlockSymptom() {
		isUnlocked = true;
		foreach(NeedlePoint point in needlePoints) {
			point.pointGO.GetComponent<Collider2D>().enabled = true;
			point.pointSlotFader.FadeIn(2.5f, 0f, "point");
		}
		currentStitchOrderIndex = 0;
		ActivateNextPoints();
	}

	public void LockSymptom() {
		foreach(NeedlePoint point in needlePoints) {
			point.pointGO.GetComponent<Collider2D>().enabled = false;
			point.pointSlotFader.FadeOut(2.5f, 0f, "point");
		}
	}

	/// <summary>
	/// Fades all lines, sends "sutured" to the "object-manager" FSM on this object, disables every
	/// point's collider, cures each obstacle, then clears the manager held by NeedleSystem.
	/// </summary>
	void CureSymptom() {
		needleSystem.FadeAllLines();

		// FSM
		PlayMakerFSM fsm = PlayMakerFSM.FindFsmOnGameObject(gameObject, "object-manager");
		fsm.SendEvent("sutured");
		symptomCured = true;

		foreach(NeedlePoint point in needlePoints) {
			point.pointGO.GetComponent<Collider2D>().enabled = false;
		}

		foreach(GameObject obs in obstacles) {
			obs.GetComponent<ObstacleScript>().CureObstacle();
		}
		
		FadeNeedlePoints("out");
		needleSystem.currentNeedlePointManager = null;
    }

    void FadeNeedlePoints(string direction) {
        foreach (NeedlePoint point in needlePoints) {
            if (direction == "in") {
				point.pointSlotFader.FadeIn(3.5f, 0f, "point");
            } else if(direction == "out") {
				point.pointSlotFader.FadeOut(3.5f, 0f, "point");
			}
        }
    }
}
