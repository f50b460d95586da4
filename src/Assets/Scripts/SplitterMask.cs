using UnityEngine;
using Destructible2D;

public class SplitterMask : MonoBehaviour {

	public D2dSorter splitter;
	
	void Start () {
		// One below the splitter's order, so the mask draws just beneath it.
		GetComponent <SpriteRenderer>().sortingOrder = splitter.SortingOrder -1;
	}
	

}
