/*
 * Holds one media item's id, title and url, and converts it to and from a string-keyed dictionary
 * and JSON text. getDictionary leaves out empty fields, so parse reads them back through
 * Parser.getString.
 */
using DorreRel;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace TeltaBex
{
	[System.Serializable]
	public class Media
	{
		public string mediaId = "";
		public string title = "";
		public string url = "";

    /// <summary>
    /// parse runs first, so passing isNew replaces any parsed id with a freshly generated one.
    /// </summary>
    public Media(Dictionary<string, object> obj = null, bool isNew = false)
    {
			if (obj != null)
			{
				parse(obj);
			}

      if (isNew)
      {
        setNewMediaId();
      }
    }

    /// <summary>
    /// The copy is made by round-tripping through getDictionary and parse.
    /// </summary>
    public Media(Media media)
    {
      parse(media.getDictionary());
    }

    public void parse(Dictionary<string, object> obj)
    {
			mediaId = Parser.getString(obj, "mediaId");
			title = Parser.getString(obj, "title");
			url = Parser.getString(obj, "url");
		}

    public Dictionary<string, object> getDictionary()
    {
      Dictionary<string, object> obj = new Dictionary<string, object>();
			if (mediaId != "")
				obj.Add("mediaId", mediaId);
			if (title != "")
				obj.Add("title", title);
			if (url != "")
				obj.Add("url", url);
			return obj;
		}

    public string stringify()
    {
      return Json.Serialize(getDictionary());
    }

    public void setNewMediaId()
    {
      this.mediaId = StringUtils.generateRandomId();
    }
  }
}
