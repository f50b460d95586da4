/*
 * Loads a list of block names stored under the key "blockList", after the base load.
 */
using System.Collections.Generic;

namespace GameDataEditor
{
	public class GDErecipeListsData : IGDEData
	{
		public List<string> blockList;

		public override void LoadFromDict(string dataKey, Dictionary<string, object> dict)
		{
			base.LoadFromDict(dataKey, dict);
			dict.TryGetStringList("blockList", out blockList);
		}
	}
}
