/*
 * Loads the info strings stored under the key "info", after the base load.
 */
using System.Collections.Generic;

namespace GameDataEditor
{
	public class GDEpatientAttributesData : IGDEData
	{
		public List<string> info;

		public override void LoadFromDict(string dataKey, Dictionary<string, object> dict)
		{
			base.LoadFromDict(dataKey, dict);
			dict.TryGetStringList("info", out info);
		}
	}
}
