// Stand-in for TextMesh Pro (Unity can't run here): only what the project calls. Text is laid
// out on one line, one unit per visible character from x = 0; rich-text tags and line breaks
// take no room.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Rich text; <see cref="textInfo"/> lists its &lt;link="id"&gt;...&lt;/link&gt; spans.
    /// </summary>
    public abstract class TMP_Text : Graphic
    {
        [SerializeField] private string m_text = "";
        private TMP_TextInfo info;

        public virtual string text
        {
            get { return m_text; }
            set
            {
                m_text = value ?? "";
            }
        }

        public TMP_TextInfo textInfo
        {
            get
            {
                if (info?.text != m_text)
                {
                    info = Layout(m_text);
                }
                return info;
            }
        }

        private static TMP_TextInfo Layout(string s)
        {
            var links = new List<TMP_LinkInfo>();
            var link = new TMP_LinkInfo { first = -1 };
            for (int i = 0, x = 0, close; i < s.Length; i++)
            {
                if (s[i] == '<' && (close = s.IndexOf('>', i)) > 0)
                {
                    string tag = s.Substring(i + 1, close - i - 1);
                    if (tag.StartsWith("link="))
                    {
                        link = new TMP_LinkInfo { id = tag.Substring(5).Trim('"', '\''), linkText = "", first = x };
                    }
                    else if (tag == "/link" && link.first >= 0)
                    {
                        links.Add(link);
                        link.first = -1;
                    }
                    i = close;
                }
                else if (s[i] != '\n' && s[i] != '\r')
                {
                    x++;
                    if (link.first >= 0)
                    {
                        link.linkText += s[i];
                    }
                }
            }
            return new TMP_TextInfo { text = s, linkInfo = links.ToArray() };
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_TextInfo
    {
        internal string text;
        public TMP_LinkInfo[] linkInfo;
    }

    /// <summary>
    /// A link: its id and visible text, covering x from first to first + its text's length.
    /// </summary>
    public struct TMP_LinkInfo
    {
        internal string id;
        internal string linkText;
        internal int first;

        public string GetLinkID()
        {
            return id;
        }

        public string GetLinkText()
        {
            return linkText;
        }
    }

    public static class TMP_TextUtilities
    {
        /// <summary>
        /// The index of the link whose visible characters cover position.x, or -1.
        /// </summary>
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            TMP_LinkInfo[] links = text.textInfo.linkInfo;
            for (int i = 0; i < links.Length; i++)
            {
                if (position.x >= links[i].first && position.x < links[i].first + links[i].linkText.Length)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
