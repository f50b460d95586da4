// Stand-in for TextMesh Pro: text components that hold their values (nothing is drawn) and give the characters
// of their text as shown (rich-text tags removed), the input field and the dropdown.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { Left, Center, Right }

    public struct TMP_CharacterInfo { public char character; }

    public class TMP_TextInfo
    {
        public int characterCount;
        public TMP_CharacterInfo[] characterInfo;
    }

    public abstract class TMP_Text : Graphic
    {
        [SerializeField] string m_text = "";
        public float fontSize = 36f;
        public int maxVisibleCharacters = 99999;
        public TextAlignmentOptions alignment;
        public Vector4 margin;
        TMP_TextInfo info;
        string infoText;

        public string text { get { return m_text; } set { m_text = value; if (!string.IsNullOrEmpty(value)) Engine.Trace("[text] " + name + ": " + value); } }

        public TMP_TextInfo textInfo
        {
            get
            {
                // Rebuilt from the text whenever it is read, so it is current without
                // ForceMeshUpdate; in TextMesh Pro it updates only when the mesh is generated.
                if (info != null && infoText == m_text) return info;
                infoText = m_text;
                string shown = Regex.Replace(m_text ?? "", "</?[A-Za-z][^<>]*>", m => m.Value == "<br>" ? "\n" : "");
                info = new TMP_TextInfo { characterCount = shown.Length, characterInfo = new TMP_CharacterInfo[shown.Length] };
                for (int i = 0; i < shown.Length; i++) info.characterInfo[i].character = shown[i];
                return info;
            }
        }
    }

    public class TextMeshPro : TMP_Text { }
    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Behaviour { public string text = ""; }

    public class TMP_Dropdown : Behaviour
    {
        [Serializable] public class OptionData { public string text; }

        public List<OptionData> options = new List<OptionData>();
        [SerializeField] int m_Value;
        [SerializeField] TMP_Text m_CaptionText;

        /// <summary>
        /// Clamped as in TextMesh Pro, but no onValueChanged event is raised here.
        /// </summary>
        public int value { get { return m_Value; } set { m_Value = Math.Max(0, Math.Min(value, options.Count - 1)); Refresh(); } }

        // The label showing the selected option (a child "Label", made when first needed).
        public TMP_Text captionText
        {
            get
            {
                if (m_CaptionText == null)
                {
                    var label = new GameObject("Label");
                    label.transform.SetParent(transform, false);
                    m_CaptionText = label.AddComponent<TextMeshProUGUI>();
                }
                return m_CaptionText;
            }
        }

        public void AddOptions(List<string> texts)
        {
            foreach (string t in texts) options.Add(new OptionData { text = t });
            Refresh();
        }

        public void ClearOptions() { options.Clear(); m_Value = 0; Refresh(); }

        void Refresh() { captionText.text = m_Value < options.Count ? options[m_Value].text : ""; }
    }
}
