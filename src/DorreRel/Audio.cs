/*
 * Holds one audio URL and converts it to and from a string-keyed dictionary or JSON text. The copy
 * constructor rebuilds from the other object's getDictionary output, so it copies exactly what
 * that dictionary carries.
 */
using System.Collections.Generic;

namespace DorreRel
{
    public class Audio
    {
        public string url = "";

        public Audio(Dictionary<string, object> obj = null)
        {
            if (obj != null)
            {
                parse(obj);
            }
        }

        public Audio(Audio audio)
        {
            parse(audio.getDictionary());
        }

        public void parse(Dictionary<string, object> obj)
        {
            this.url = Parser.getString(obj, "url");
        }

        public Dictionary<string, object> getDictionary()
        {
            var obj = new Dictionary<string, object>();
            // An empty url is left out of the dictionary rather than written as an empty value.
            if (url != "") obj.Add("url", url);
            return obj;
        }

        public string stringify()
        {
            return Json.Serialize(getDictionary());
        }
    }
}
