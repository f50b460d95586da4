using UnityEngine;
using System.Collections.Generic;
using HutongGames.PlayMaker;

public class FSMPreprocessor : MonoBehaviour 
{
	public List<FSMToPreprocessList> fsmList = new List<FSMToPreprocessList> ();
	
	void Start () 
	{
		PreprocessFMSList ();
	}
	
	void PreprocessFMSList ()
	{
		foreach (FSMToPreprocessList FSMLists in fsmList)
		{
			foreach (PlayMakerFSM playMakerFSMs in FSMLists.fsmList)
			{
				playMakerFSMs.Preprocess ();
			}
		}
	}
}
