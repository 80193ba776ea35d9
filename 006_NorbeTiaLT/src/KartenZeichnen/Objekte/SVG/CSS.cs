using SkiaSharp;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;

namespace NorbeTiaLT.KartenZeichnen.Objekte.SVG {
    /// <summary>
    /// Stylesheat Handler
    /// </summary>
    public class CSS {
        /// <summary>
        /// Styles
        /// </summary>
        SortedDictionary<string, string> Styles = new SortedDictionary<string, string>();

        /// <summary>
        /// Styletype
        /// </summary>
        eStyleType Type = eStyleType.Inline;

        /// <summary>
        /// Name
        /// </summary>
        string Name;

        /// <summary>
        /// Parses the style
        /// </summary>
        /// <param name="value"></param>
        public static CSS Parse(string value)
        {
            var result = new CSS();
            // A selector is recognised only when text comes before "{". A string that starts with
            // "{" is treated as a body only, and one without braces as inline declarations.
            if (value.IndexOf("{") > 0)
            {
                //Name
                switch (value[0])
                {
                    // The "." or "#" prefix sets the type and is removed, so Name holds the bare
                    // name.
                    case '.':
                        result.Type = eStyleType.Class;
                        value = value.Remove(0, 1);
                        break;
                    case '#':
                        result.Type = eStyleType.ID;
                        value = value.Remove(0, 1);
                        break;
                    default:
                        result.Type = eStyleType.Element;
                        break;
                }
                // The name is everything before "{". It is not trimmed, so "a {" gives the name "a
                // ".
                result.Name = value.Substring(0, value.IndexOf("{"));
                value = value.Remove(0, value.IndexOf("{"));
            }

            //value
            if (value.IndexOf("{") == 0)
            {
                // Braces are removed only at the ends of the string.
                value = value.TrimStart('{');
                value = value.TrimEnd('}');
            }

            // Only parts with exactly one colon are kept, so a value containing a colon is
            // dropped. Keys are trimmed ("a; fill: red" stores "fill"), values are not (" red"),
            // and a later duplicate key overwrites an earlier one.
            foreach (var v in value.Split(';'))
            {
                var val = v.Split(':');
                if (val.Length == 2)
                    if (!result.Styles.TryAdd(val[0].Trim(), val[1]))
                        result.Styles[val[0].Trim()] = val[1];
            }
            return result;
        }

        /// <summary>
        /// Try to parse an style
        /// </summary>
        /// <param name="style"></param>
        /// <param name="css"></param>
        /// <returns></returns>
        public static bool TryParse(XElement style, out Dictionary<string, CSS> css)
        {
            try
            {
                css = new Dictionary<string, CSS>();
                if (style.Name.LocalName.ToLower() == "style")
                {
                    // The text is split at "}" and the brace is added back to each part, so Parse
                    // receives "name{...}". A repeated selector makes Add throw, which ends up
                    // returning false with css set to null.
                    foreach (var css_Elements in style.Value.Split('}'))
                    {
                        if (!string.IsNullOrWhiteSpace(css_Elements))
                        {
                            string tmp = css_Elements.Trim() + "}";
                            CSS csstmp = Parse(tmp);
                            css.Add(csstmp.GetCSSKey(), csstmp);
                        }
                    }
                    return true;
                }
                else
                {
                    //Check for inline styles
                    var attr = style.Attributes().Where(x => x.Name.LocalName.ToLower() == "style").FirstOrDefault();
                    if (attr != null)
                    {
                        // Inline styles are stored under the fixed key "INLINE".
                        css.Add("INLINE", Parse(attr.Value));
                        return true;
                    }
                }

            }
            catch (Exception)
            {
            }
            css = null;
            return false;
        }

        /// <summary>
        /// Try Get Value
        /// </summary>
        /// <param name="Key"></param>
        /// <param name="Value"></param>
        public bool TryGetValue(string Key, out string Value)
        {
            // A unit suffix is removed without converting the number, e.g. "12px" gives "12" and
            // "50%" gives "50".
            if(Styles.TryGetValue(Key, out Value))
            {
                //bereinige value
                string tmp = Value.Trim();
                //cm/em/ex/in/mm/pc/pt/px
                //rem/vh/vmax/vmin/vw
                if (tmp.EndsWith("cm")) tmp = tmp.Substring(0, tmp.Length - 2);
                if (tmp.EndsWith("mm")) tmp = tmp.Substring(0, tmp.Length - 2);
                if (tmp.EndsWith("in")) tmp = tmp.Substring(0, tmp.Length - 2);
                if (tmp.EndsWith("px")) tmp = tmp.Substring(0, tmp.Length - 2);
                if (tmp.EndsWith("pt")) tmp = tmp.Substring(0, tmp.Length - 2);
                if (tmp.EndsWith("pc")) tmp = tmp.Substring(0, tmp.Length - 2);
                if (tmp.EndsWith("em")) tmp = tmp.Substring(0, tmp.Length - 2);
                if (tmp.EndsWith("ex")) tmp = tmp.Substring(0, tmp.Length - 2);
                if (tmp.EndsWith("ch")) tmp = tmp.Substring(0, tmp.Length - 2);
                if (tmp.EndsWith("rem")) tmp = tmp.Substring(0, tmp.Length - 3);
                if (tmp.EndsWith("vw")) tmp = tmp.Substring(0, tmp.Length - 2);
                if (tmp.EndsWith("vh")) tmp = tmp.Substring(0, tmp.Length - 2);
                if (tmp.EndsWith("vmin")) tmp = tmp.Substring(0, tmp.Length - 4);
                if (tmp.EndsWith("vmax")) tmp = tmp.Substring(0, tmp.Length - 4);
                if (tmp.EndsWith("%")) tmp = tmp.Substring(0, tmp.Length - 1);
                Value = tmp.Trim();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Merge
        /// </summary>
        /// <param name="Style"></param>
        public CSS Merge(CSS Style)
        {
            // The result gets a copy of this instance's styles, so this instance stays unchanged.
            // Type and Name keep their defaults.
            var CSS = new CSS();
            CSS.Styles = new SortedDictionary<string, string>(Styles);
            //Overwrite existing styles
            foreach(var style in Style.Styles)
                if (!CSS.Styles.TryAdd(style.Key, style.Value))
                    CSS.Styles[style.Key] = style.Value;
            return CSS;
        }

        /// <summary>
        /// Returns the string
        /// </summary>
        /// <returns></returns>
        public override string ToString() => ToString(Type);

        /// <summary>
        /// Returns the string
        /// </summary>
        public string ToString(eStyleType RetType)
        {
            StringBuilder result = new StringBuilder();
            result.Append(GetCSSKey(RetType));
            // Inline output has no key and no braces: "fill:red;".
            if (RetType != eStyleType.Inline) result.Append("{");
            foreach (var style in Styles) result.Append(style.Key + ":" + style.Value + ";");
            if (RetType != eStyleType.Inline) result.Append("}");
            return result.ToString();
        }

        /// <summary>
        /// Returns the key
        /// </summary>
        /// <returns></returns>
        public string GetCSSKey() => GetCSSKey(Type);

        /// <summary>
        /// Returns the key
        /// </summary>
        /// <param name="RetType"></param>
        /// <returns></returns>
        public string GetCSSKey(eStyleType RetType)
        {
            // The Inline type yields an empty key.
            string result = "";
            switch (RetType)
            {
                case eStyleType.ID:
                    result = "#" + Name; break;
                case eStyleType.Class:
                    result = "." + Name; break;
                case eStyleType.Element:
                    result = Name; break;
            }
            return result;
        }

        /// <summary>
        /// Returns the string for a given key
        /// </summary>
        /// <param name="Key"></param>
        /// <returns></returns>
        public string GetKeyValueString(string Key) {
            if (TryGetValue(Key, out string Value))
                return Key + ": " + Value + ";";
            // A missing key is written as "inherit".
            return Key + ": inherit;";
        }
    }
}
