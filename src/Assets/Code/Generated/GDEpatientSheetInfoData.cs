/*
 * Loads four string lists for patient sheets after the base load: female first names, male first
 * names, last names and occupations, each under a key equal to its field name.
 */
using System.Collections.Generic;

namespace GameDataEditor
{
	public class GDEpatientSheetInfoData : IGDEData
	{
		public List<string> firstnames_female;
		public List<string> firstnames_male;
		public List<string> lastnames;
		public List<string> occupations;

		public override void LoadFromDict(string dataKey, Dictionary<string, object> dict)
		{
			base.LoadFromDict(dataKey, dict);
			dict.TryGetStringList("firstnames_female", out firstnames_female);
			dict.TryGetStringList("firstnames_male", out firstnames_male);
			dict.TryGetStringList("lastnames", out lastnames);
			dict.TryGetStringList("occupations", out occupations);
		}
	}
}
