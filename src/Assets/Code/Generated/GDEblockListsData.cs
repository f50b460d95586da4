/*
 * Reads one block-list entry after the base load: a method name and its list of string parameters.
 */
using System.Collections.Generic;

namespace GameDataEditor
{
	public class GDEblockListsData : IGDEData
	{
		public string method;
		public List<string> parameters;

		public override void LoadFromDict(string dataKey, Dictionary<string, object> dict)
		{
			base.LoadFromDict(dataKey, dict);
			dict.TryGetString("method", out method);
			dict.TryGetStringList("parameters", out parameters);
		}
	}
}
