/*
 * Runs the needle tool each frame while the left button is held. Obstacles touching the tip are
 * damaged first; otherwise the current needle point is stitched. Stitching builds a chain of
 * NeedleLines, each made of a transparent trigger line (cLine) and a textured visual line (vLine),
 * stretched from a start point to the tip until the next point is used. Releasing the button, or
 * NeedleLineCollision, drops the unfinished line and asks the current manager to fall back.
 * OnSuturing raises "start" and "end" to every manager.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Vectrosity;

public class NeedleSystem : MonoBehaviour {
	public Texture lineTex;
	public GameObject needleTip;
	public NeedlePointManager.NeedlePoint currentNeedlePoint;
	public NeedlePointManager currentNeedlePointManager;

	WunderTool wunderTool;
	bool lineHasStarted;
	public Canvas vCanvas;

	public NeedleTipCollision needleTipCollision;

	[HideInInspector]
	public static NeedleSystem instance;
	public float lineWidthModifier;
	/// <summary>
	/// Set when a chain begins to lineWidthModifier times a tenth of the screen width; for example,
	/// 0.05 on a 1920 px screen gives 9.6.
	/// </summary>
	float lineWidth;

	public delegate void OnSuturingEvent(NeedlePointManager npm, string suturingState);
	public event OnSuturingEvent OnSuturing;

	public class NeedleLine {
		public VectorLine cLine;
		public VectorLine vLine;
		public GameObject startPoint;
		public GameObject endPoint;
		public int finalSortingOrder;

		/// <summary>
		/// Set to false once a finished segment's cLine is destroyed, so that UpdateLineGeometry
		/// only moves its vLine.
		/// </summary>
		public bool cLineExists = true;
	}

	public List<NeedleLine> needleLines = new List<NeedleLine>();

	void Awake() {
		instance = this;
	}

	void Start () {
		wunderTool = WunderTool.instance;
	}
	
	void Update () {
		if(wunderTool.toolIsActive && wunderTool.currentTool == "needle") {
			if(Input.GetMouseButton(0)) {

				// If near obstacle
				if(needleTipCollision.obsList.Count != 0) {

					// Deal Damage
					List<int> deleteList = new List<int>();
					for(int i = 0; i < needleTipCollision.obsList.Count; i++) {
						if(needleTipCollision.obsList[i] != null && needleTipCollision.obsList[i].gameObject != null) {
							needleTipCollision.obsList[i].DealDamage();
						} else {
							deleteList.Add(i);
						}
					}
					deleteList.Reverse();
					foreach(int deleteIndex in deleteList) {
						if(needleTipCollision.obsList.Count > deleteIndex)
							needleTipCollision.obsList.RemoveAt(deleteIndex);
					}
					wunderTool.wundertoolSkel.state.SetAnimation(10, "needle-idle", false);
				}
				// If not near obstacle
				else {
					// currentNeedlePoint is cleared after use, so holding the button stitches each
					// hovered point only once.
					if(currentNeedlePoint != null && currentNeedlePoint.status == "active") {
						ActivateNeedlePoint();
					} else {
						wunderTool.wundertoolSkel.state.SetAnimation(10, "needle-idle", false);
					}
				}
			}

			// Only the open line that follows the tip is dropped; finished segments stay.
			if(lineHasStarted && Input.GetMouseButtonUp(0)) {
				DestroyUnfinishedLine();
			}
		}
		if(needleLines.Count > 0) {
			UpdateLineGeometry();
		}
	}

	/// <summary>
	/// Works on the last NeedleLine, the one attached to the tip, so it expects at least one line.
	/// Unpausing first lets the points used in this chain detect the tip again.
	/// </summary>
	void DestroyUnfinishedLine() {
		UnpauseNeedlePoints();
		VectorLine clineObject = needleLines[needleLines.Count-1].cLine;
		VectorLine vlineObject = needleLines[needleLines.Count-1].vLine;
		if(clineObject != null) clineObject.points2.Clear();
		if(vlineObject != null) vlineObject.points2.Clear();

		VectorLine.Destroy(ref needleLines[needleLines.Count-1].cLine);
		VectorLine.Destroy(ref needleLines[needleLines.Count-1].vLine);
		
		needleLines.RemoveAt(needleLines.Count-1);

		if(currentNeedlePointManager != null) {
			currentNeedlePointManager.ActivateFallbackPoint();
		}
		lineHasStarted = false;
	}

	/// <summary>
	/// Points used in the current chain stay paused, with their entered flag cleared, until the
	/// open line is dropped.
	/// </summary>
	readonly List<NeedlePointCollision> pausedPointsList = new List<NeedlePointCollision>();
	void PauseNeedlePoint(NeedlePointCollision npc) {
		npc.needleTipHasEntered = false;
		npc.isPaused = true;
		pausedPointsList.Add(npc);
	}

	void UnpauseNeedlePoints() {
		foreach(NeedlePointCollision npc in pausedPointsList) {
			npc.isPaused = false;
		}
		pausedPointsList.Clear();
	}

	/// <summary>
	/// Both lines start from the tip's screen position and the start point's transform position.
	/// UpdateLineGeometry overwrites both with screen positions each frame. The collider line is
	/// tagged "needleLine" and is given a zero-gravity Rigidbody2D and a NeedleLineCollision.
	/// </summary>
	void NewLine(GameObject startPoint) {
		NeedleLine newLine = new NeedleLine();

		VectorLine colliderLine = new VectorLine("cLine", new List<Vector2>(), lineWidth, LineType.Continuous, Joins.Weld);
		VectorLine visualLine = new VectorLine("vLine", new List<Vector2>(), lineTex, lineWidth, LineType.Continuous, Joins.Weld);

		colliderLine.color = Color.clear;
		colliderLine.rectTransform.tag = "needleLine";
		Rigidbody2D lineRB = colliderLine.rectTransform.gameObject.AddComponent<Rigidbody2D>();
		lineRB.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
		lineRB.gravityScale = 0f;
		colliderLine.rectTransform.gameObject.AddComponent<NeedleLineCollision>();
		colliderLine.collider = true;
		colliderLine.trigger = true;

		// Visual Line
        visualLine.SetCanvas(vCanvas);
        visualLine.rectTransform.localScale = Vector3.one;
        visualLine.rectTransform.localPosition = new Vector3(visualLine.rectTransform.localPosition.x - AspectUtility.xOffset,
            visualLine.rectTransform.localPosition.y - AspectUtility.yOffset, visualLine.rectTransform.localPosition.z);

		colliderLine.points2.Add(Camera.main.WorldToScreenPoint(needleTip.transform.position));
		colliderLine.points2.Add(startPoint.transform.position);

		visualLine.points2.Add(Camera.main.WorldToScreenPoint(needleTip.transform.position));
		visualLine.points2.Add(startPoint.transform.position);

		newLine.startPoint = startPoint;
		newLine.endPoint = needleTip;
		newLine.cLine = colliderLine;
		newLine.vLine = visualLine;

		// The point is still raised by 1000 while active, so a base order of 5 gives 1005 here and
		// a final order of 6, which is one above the point.
		newLine.finalSortingOrder = currentNeedlePoint.pointGO.GetComponent<Renderer>().sortingOrder + 1 - 1000;

		needleLines.Add(newLine);
		lineHasStarted = true;
	}

	public void NeedleLineCollision(ObstacleScript obs) {
		DestroyUnfinishedLine();
		obs.DealDamage();
	}

	public void PatientDeath() {
		if (needleLines.Count > 0) {
			DestroyUnfinishedLine();
			FadeAllLines();
		}
	}

	/// <summary>
	/// The first use in a chain raises "start" and opens a line. Each later use ends the open line
	/// at this point: the line turns gray, gets its own sorting Canvas and loses its collider line,
	/// and a new line starts from the same point. The manager is then told, which advances its
	/// order.
	/// </summary>
	public void ActivateNeedlePoint() {
        // Play audio
        DarkTonic.MasterAudio.MasterAudio.PlaySound("needle-use");

        // Pause the needlepoint in question
        PauseNeedlePoint(currentNeedlePoint.needlePointCollision);

        if (wunderTool.toolIsActive && wunderTool.currentTool == "needle") {
            wunderTool.wundertoolSkel.state.SetAnimation(10, "use-needle", false);
        }

		if(lineHasStarted == false) {
			if(OnSuturing != null) OnSuturing(currentNeedlePointManager, "start");
			lineWidth = lineWidthModifier * ((float) Screen.width / 10f);
			NewLine(currentNeedlePoint.pointGO);
		} else {
			needleLines[needleLines.Count-1].endPoint = currentNeedlePoint.pointGO;
			needleLines[needleLines.Count-1].vLine.SetColor(Color.gray);


			// Set visual line sorting order
			Canvas lineCanvas = needleLines[needleLines.Count-1].vLine.rectTransform.gameObject.AddComponent<Canvas>();
			lineCanvas.overrideSorting = true;
			lineCanvas.sortingLayerName = "patients-front";
			lineCanvas.sortingOrder = needleLines[needleLines.Count-1].finalSortingOrder;

			// Create new line
			VectorLine.Destroy(ref needleLines[needleLines.Count-1].cLine);
			needleLines[needleLines.Count-1].cLineExists = false;
			NewLine(currentNeedlePoint.pointGO);
		}

		if(currentNeedlePointManager != null) {
			currentNeedlePointManager.ActivateNeedlePoint(currentNeedlePoint);
		}
		currentNeedlePoint = null;
	}

	/// <summary>
	/// Every line follows its endpoints each frame. An open line's endPoint is the needleTip, so it
	/// tracks the cursor.
	/// </summary>
	void UpdateLineGeometry() {
		// Update line geometry
		for(int i = 0; i < needleLines.Count; i++) {
			if(needleLines[i].cLineExists) {
				needleLines[i].cLine.points2[0] = Camera.main.WorldToScreenPoint(needleLines[i].startPoint.transform.position);
				needleLines[i].cLine.points2[1] = Camera.main.WorldToScreenPoint(needleLines[i].endPoint.transform.position);
				needleLines[i].cLine.Draw();
			}
			needleLines[i].vLine.points2[0] = Camera.main.WorldToScreenPoint(needleLines[i].startPoint.transform.position);
			needleLines[i].vLine.points2[1] = Camera.main.WorldToScreenPoint(needleLines[i].endPoint.transform.position);

			needleLines[i].vLine.Draw();
		}
	}

	/// <summary>
	/// Restarts the fade by name, so a second call replaces the running fade instead of adding
	/// another.
	/// </summary>
	public void FadeAllLines() {
		StopCoroutine("FadeLinesRoutine");
		StartCoroutine("FadeLinesRoutine");
	}

	/// <summary>
	/// Raises "end" without touching the lines; ActivateFallbackPoint uses it when its order
	/// restarts.
	/// </summary>
	public void SuturingEnded() {
		if(OnSuturing != null) OnSuturing(currentNeedlePointManager, "end");
	}

	/// <summary>
	/// Alpha drops by 0.04 per step, which takes about 25 waits. After that, all lines are
	/// destroyed, the list is emptied, the chain is reset and "end" is raised.
	/// </summary>
	IEnumerator FadeLinesRoutine() {
        float newAlpha = 1f;
		while(newAlpha > 0f) {
			newAlpha -= 0.04f;
			for(int i = 0; i < needleLines.Count; i++) {
				
				
				Color curColor = needleLines[i].vLine.GetColor(0);
				curColor.a = newAlpha;
				needleLines[i].vLine.SetColor(curColor);
			}
			yield return new WaitForSeconds(0.01f);
		}

		for(int i = 0; i < needleLines.Count; i++) {
			VectorLine.Destroy(ref needleLines[i].cLine);
			VectorLine.Destroy(ref needleLines[i].vLine);
		}

		needleLines.Clear();
		lineHasStarted = false;
		if(OnSuturing != null) OnSuturing(currentNeedlePointManager, "end");
	}
}
