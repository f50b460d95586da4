/*
 * Loads a list of dialogue names after the base load; the out argument always overwrites the
 * initial empty list.
 */
using System.Collections.Generic;

namespace GameDataEditor
{
	public class GDEdialogueTriggersData : IGDEData
	{
		public List<string> dialogues = new List<string>();

		public override void LoadFromDict(string dataKey, Dictionary<string, object> dict)
		{
			base.LoadFromDict(dataKey, dict);
			dict.TryGetStringList("dialogues", out dialogues);
		}
	}
}
