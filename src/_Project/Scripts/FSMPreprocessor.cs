/*
 * On Start, calls Preprocess on every PlayMakerFSM held by each FSMToPreprocessList in fsmList, in
 * list order.
 */
using UnityEngine;
using System.Collections.Generic;
using HutongGames.PlayMaker;

public class FSMPreprocessor : MonoBehaviour 
{
	public List<FSMToPreprocessList> fsmList = new List<FSMToPreprocessList> ();
	
	void Start () 
	{
		PreprocessFSMList ();
	}
	
	void PreprocessFSMList ()
	{
		foreach (FSMToPreprocessList fsmToPreprocessList in fsmList)
		{
			foreach (PlayMakerFSM fsm in fsmToPreprocessList.fsmList)
			{
				fsm.Preprocess ();
			}
		}
	}
}
