/*
 * Holds PlayMakerFSM components for FSMPreprocessor to preprocess on Start.
 */
using UnityEngine;
using System.Collections.Generic;

public class FSMToPreprocessList : MonoBehaviour
{
	public List<PlayMakerFSM> fsmList = new List< PlayMakerFSM > ();
}
