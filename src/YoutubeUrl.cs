using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Microsoft.VisualBasic;

/// <summary>
/// Fetches a watch page, reads its stream map and rebuilds each stream link from its query
/// parameters; the fields hold the parameters of the entry being processed.
/// </summary>
public class YoutubeUrl
{

    #region Variables
    private string m;
    private string n;
    private string o;
    private string p;
    private string q;
    private string r;
    private string t;
    private string u;
    private string w;
    private string x;
    private string y;
    private string z;
    private string aa;
    private string ab;
    private string ac;
    private object ad;
    private string ae;
    private string af;
    private string ag;
    private string ah;
    private string ai;
    private string aj;
    private string ak;
    private string al;
    private string am;
    private string an;
    private string ao;
    private string ap;
    private string aq;
    private string ar;
    private string at;
    private string au;
    private string av;
    private string aw;

    public string url
    {
        get
        {
            return m;
        }
        set
        {
            m = value;
        }
    }
    private string title
    {
        get
        {
            return n;
        }
        set
        {
            n = value;
        }
    }
    private string v
    {
        get
        {
            return o;
        }
        set
        {
            o = value;
        }
    }
    private string firsturl
    {
        get
        {
            return p;
        }
        set
        {
            p = value;
        }
    }
    private string expire
    {
        get
        {
            return q;
        }
        set
        {
            q = value;
        }
    }
    private string ip
    {
        get
        {
            return r;
        }
        set
        {
            r = value;
        }
    }
    private string sparams
    {
        get
        {
            return t;
        }
        set
        {
            t = value;
        }
    }
    private string ipbits
    {
        get
        {
            return u;
        }
        set
        {
            u = value;
        }
    }
    private string source
    {
        get
        {
            return w;
        }
        set
        {
            w = value;
        }
    }
    private string ms
    {
        get
        {
            return x;
        }
        set
        {
            x = value;
        }
    }
    private string cp
    {
        get
        {
            return y;
        }
        set
        {
            y = value;
        }
    }
    private string key
    {
        get
        {
            return z;
        }
        set
        {
            z = value;
        }
    }
    private string upn
    {
        get
        {
            return aa;
        }
        set
        {
            aa = value;
        }
    }
    private string id
    {
        get
        {
            return ab;
        }
        set
        {
            ab = value;
        }
    }
    private string itag
    {
        get
        {
            return ac;
        }
        set
        {
            ac = value;
        }
    }
    private object sver
    {
        get
        {
            return ad;
        }
        set
        {
            ad = value;
        }
    }
    private string mt
    {
        get
        {
            return ae;
        }
        set
        {
            ae = value;
        }
    }
    private string ratebypass
    {
        get
        {
            return af;
        }
        set
        {
            af = value;
        }
    }
    private string fexp
    {
        get
        {
            return ag;
        }
        set
        {
            ag = value;
        }
    }
    private string mv
    {
        get
        {
            return ah;
        }
        set
        {
            ah = value;
        }
    }
    private string signature
    {
        get
        {
            return ai;
        }
        set
        {
            ai = value;
        }
    }
    private string gir
    {
        get
        {
            return aj;
        }
        set
        {
            aj = value;
        }
    }
    private string factor
    {
        get
        {
            return ak;
        }
        set
        {
            ak = value;
        }
    }
    private string lmt
    {
        get
        {
            return al;
        }
        set
        {
            al = value;
        }
    }
    private string burst
    {
        get
        {
            return am;
        }
        set
        {
            am = value;
        }
    }
    private string clen
    {
        get
        {
            return an;
        }
        set
        {
            an = value;
        }
    }
    private string dur
    {
        get
        {
            return ao;
        }
        set
        {
            ao = value;
        }
    }
    private string quality
    {
        get
        {
            return ap;
        }
        set
        {
            ap = value;
        }
    }
    private string Type
    {
        get
        {
            return aq;
        }
        set
        {
            aq = value;
        }
    }
    private string algorithm
    {
        get
        {
            return ar;
        }
        set
        {
            ar = value;
        }
    }
    private string fallback_host
    {
        get
        {
            return at;
        }
        set
        {
            at = value;
        }
    }
    private string s
    {
        get
        {
            return au;
        }
        set
        {
            au = value;
        }
    }
    private string gcr
    {
        get
        {
            return av;
        }
        set
        {
            av = value;
        }
    }
    private string cpn
    {
        get
        {
            return aw;
        }
        set
        {
            aw = value;
        }
    }
    #endregion
    #region Function

    /// <summary>
    /// Runs the fetch on a worker thread and retries up to 20 times while every stream reports size
    /// 0.
    /// </summary>
    public async Task<System.Collections.Generic.List<YoutubeVideo>> getVideos(string url)
    {
        long countsize;
        countsize = 0;
        ulong tryAgain;
        tryAgain = 0;
        System.Collections.Generic.List<YoutubeVideo> l_v;
        l_v = new System.Collections.Generic.List<YoutubeVideo>();
        await System.Threading.Tasks.Task.Run(() =>
        {
            // Each pass starts from an empty list, so only the entries of the last pass stay.
            while (tryAgain != 20)
            {
                l_v.Clear();
                YoutubeVideo tmp;
                foreach (string i in get_Final_Url(url))
                {
                    tmp = new YoutubeVideo();
                    tmp.DownloadUrl = i;
                    tmp.VideoID = v;
                    tmp.VideoTitle = title;
                    tmp.SetAll();
                    countsize += tmp.VideoSize;
                    l_v.Add(tmp);
                }
                // A total of 0 also covers an empty stream map, so a page with no streams uses all
                // 20 attempts.
                if (countsize != 0)
                {
                    break;
                }
                tryAgain += 1;
            }
        });
        // When no attempt found any size, the list is replaced by a single entry carrying only the
        // video id.
        if (countsize == 0)
        {
            var noUrl = new YoutubeVideo();
            noUrl.VideoID = this.v;
            l_v.Clear();
            l_v.Add(noUrl);
            return l_v;
        }
        return l_v;
    }

    /// <summary>
    /// Throws on an empty link. The link is rewritten to the youtube.com/watch?v= form before the v
    /// parameter is read, so short and embed links give the same id.
    /// </summary>
    private System.Collections.Generic.List<string> get_Final_Url(string Url)
    {
        if (string.IsNullOrEmpty(Url))
        {
            throw new Exception("Error");
        }
        System.Collections.Generic.List<string> urls = new System.Collections.Generic.List<string>();
        Url = Url.Replace("youtu.be/", "youtube.com/watch?v=").Replace("www.youtube.com", "youtube.com").Replace("youtube.com/watch#", "youtube.com/watch?").Replace("youtube.com/v/", "youtube.com/watch?v=");
        v = getParameterValue(Url, "v");
        string YoutubePageSource = GetSource(Url);
        // Parameters are read one entry at a time into fields, which getVideos then reads, so v
        // and title reflect the last call.
        foreach (string i in Get_Decoded_urls(YoutubePageSource))
        {
            string s = null;
            // A leading "&" lets getParameterValue find a key that stands first in the entry,
            // since it splits on "&key=".
            string response = "&" + i;
            try
            {
                // getParameterValue returns null when the key is absent, so a missing parameter
                // becomes "key=" rather than an exception.
                firsturl = getParameter(response, "url");
            }
            catch (Exception ex)
            {
            }
            try
            {
                expire = getParameter(response, "expire");
            }
            catch (Exception ex)
            {
            }
            try
            {
                ip = getParameter(response, "ip");
            }
            catch (Exception ex)
            {
            }
            try
            {
                sparams = getParameter(response, "sparams");
            }
            catch (Exception ex)
            {
            }
            try
            {
                ipbits = getParameter(response, "ipbits");
            }
            catch (Exception ex)
            {
            }
            try
            {
                source = getParameter(response, "source");
            }
            catch (Exception ex)
            {
            }
            try
            {
                ms = getParameter(response, "ms");
            }
            catch (Exception ex)
            {
            }
            try
            {
                cp = getParameter(response, "cp");
            }
            catch (Exception ex)
            {
            }
            try
            {
                key = getParameter(response, "key");
            }
            catch (Exception ex)
            {
            }
            try
            {
                upn = getParameter(response, "upn");
            }
            catch (Exception ex)
            {
            }
            try
            {
                id = getParameter(response, "id");
            }
            catch (Exception ex)
            {
            }
            try
            {
                itag = getParameter(response, "itag");
            }
            catch (Exception ex)
            {
            }
            try
            {
                sver = getParameter(response, "sver");
            }
            catch (Exception ex)
            {
            }
            try
            {
                mt = getParameter(response, "mt");
            }
            catch (Exception ex)
            {
            }
            try
            {
                ratebypass = getParameter(response, "ratebypass");
            }
            catch (Exception ex)
            {
            }
            try
            {
                fexp = getParameter(response, "fexp");
            }
            catch (Exception ex)
            {
            }
            try
            {
                mv = getParameter(response, "mv");
            }
            catch (Exception ex)
            {
            }
            try
            {
                signature = getParameter(response, "signature");
            }
            catch (Exception ex)
            {
            }
            try
            {
                gir = getParameter(response, "gir");
            }
            catch (Exception ex)
            {
            }
            try
            {
                factor = getParameter(response, "factor");
            }
            catch (Exception ex)
            {
            }
            try
            {
                lmt = getParameter(response, "lmt");
            }
            catch (Exception ex)
            {
            }
            try
            {
                burst = getParameter(response, "burst");
            }
            catch (Exception ex)
            {
            }
            try
            {
                clen = getParameter(response, "clen");
            }
            catch (Exception ex)
            {
            }
            try
            {
                dur = getParameter(response, "dur");
            }
            catch (Exception ex)
            {
            }
            try
            {
                quality = getParameter(response, "quality");
            }
            catch (Exception ex)
            {
            }
            try
            {
                algorithm = getParameter(response, "algorithm");
            }
            catch (Exception ex)
            {
            }
            try
            {
                Type = getParameter(response, "type");
            }
            catch (Exception ex)
            {
            }
            try
            {
                fallback_host = getParameter(response, "fallback_host");
            }
            catch (Exception ex)
            {
            }
            try
            {
                // this.s is the field for the "s" parameter; the local s declared above is the
                // rebuilt link.
                this.s = getParameter(response, "s");
            }
            catch (Exception ex)
            {
            }
            try
            {
                gcr = getParameter(response, "gcr");
            }
            catch (Exception ex)
            {
            }
            try
            {
                cpn = getParameter(response, "cpn");
            }
            catch (Exception ex)
            {
            }
            string st = null;
            // Substring(4) strips the "url=" prefix added by getParameter. Each part is
            // "key=value", or "key=" when the parameter is absent.
            s = firsturl.Substring(4) + "?" + expire + "&" + ip + "&" + sparams + "&" + ipbits + "&" + source + "&" + ms + "&" + cp + "&" + key + "&" + upn + "&" + id + "&" + itag + "&" + sver + "&" + mt + "&" + ratebypass + "&" + fexp + "&" + mv + "&" + signature + "&" + gir + "&" + factor + "&" + lmt + "&" + burst + "&" + clen + "&" + dur + "&" + algorithm + "&" + quality + "&" + Type + "&" + fallback_host + "&" + this.s + "&" + gcr + "&" + cpn + st;
            // Doubled separators are collapsed repeatedly, because one Replace pass turns "&&&"
            // into "&&".
            while (s.Contains("&&"))
            {
                s = s.Replace("&&", "&");
            }
            title = GetTitle(YoutubePageSource);
            // Leading and trailing separators are trimmed, and the cleaned title is appended as
            // its own parameter, URL-encoded so that an "&" in it, or in its escapes, stays in it.
            urls.Add(s.Trim('&') + "&title=" + System.Web.HttpUtility.UrlEncode(title));
        }


        return urls;
    }

    #endregion
    #region Strings
    /// <summary>
    /// Returns "" when start is missing, and everything after start when end is missing.
    /// </summary>
    private static string GetTxtBtwn(string input, string start, string end, int startIndex, bool UseLastIndexOf)
    {
        //gets the first string between two others, able to use the last iteration of the first string.
        int FirstStartChr = default(int);
        if (UseLastIndexOf == true)
        {
            FirstStartChr = input.LastIndexOf(start, startIndex);
        }
        else
        {
            FirstStartChr = input.IndexOf(start, startIndex);
        }
        if (FirstStartChr == -1)
        {
            return "";
        }
        else
        {
            FirstStartChr += start.Length;
            int FirstEndChr = input.IndexOf(end, FirstStartChr);
            if (FirstEndChr == -1)
            {
                return input.Substring(FirstStartChr);
            }
            else
                return input.Substring(FirstStartChr, (FirstEndChr - FirstStartChr));
        }
    }
    private static string GetTxtBtwn(string input, string start, string end, int startIndex)
    {//overload of above, UseLastIndexOf defaulted to false
        return GetTxtBtwn(input, start, end, startIndex, false);
    }
    /// <summary>
    /// Tries three page patterns in turn, then escapes quotes and angle brackets and blanks out
    /// characters not allowed in file names.
    /// </summary>
    private static string GetTitle(string RssDoc)
    {
        var title = GetTxtBtwn(RssDoc, "'VIDEO_TITLE': '", "'", 0);
        if (string.IsNullOrEmpty(title))
        {
            title = GetTxtBtwn(RssDoc, "\"title\" content=\"", "\"", 0);
        }
        if (string.IsNullOrEmpty(title))
        {
            title = GetTxtBtwn(RssDoc, "&title=", "&", 0);
        }
        title = title.Replace("\\", "").Replace("'", "&#39;").Replace("\"", "&quot;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("+", " ").Replace("\\", " ").Replace("/", " ").Replace("|", " ").Replace("$", " ").Replace("?", " ").Replace("*", " ").Replace(":", " ").Replace("~", "");
        return title;
    }
    #endregion
    #region Url
    /// <summary>
    /// Returns null on any download failure; Get_Decoded_urls then yields an empty list, so the
    /// caller sees no streams rather than an error.
    /// </summary>
    private string GetSource(string Url)
    {
        string s = null;
        using (WebClient w = new WebClient())
        {
            w.UseDefaultCredentials = true;
            w.Encoding = Encoding.UTF8;
            try
            {
                s = w.DownloadString(Url);
            }
            catch
            {
            }
        }
        return s;
    }
    #endregion
    #region Youtube Url

    private string getParameter(string urldecode, string Key)
    {
        return Key + "=" + getParameterValue(urldecode, Key);
    }
    /// <summary>
    /// '?' is treated as '&amp;' so the first query parameter can be found too. Returns null when
    /// the key is absent, because index [1] throws and is caught.
    /// </summary>
    private string getParameterValue(string urldecode, string Key)
    {
        string parameter = null;
        try
        {
            urldecode = urldecode.Replace("?", "&");
            parameter = Strings.Split(urldecode, "&" + Key + "=", -1)[1];
            parameter = Strings.Split(parameter, "&")[0];
        }
        catch
        {
        }
        return parameter;
    }
    private System.Collections.Generic.List<string> Get_Decoded_urls(string source)
    {
        System.Collections.Generic.List<string> decodedUrls = new System.Collections.Generic.List<string>();
        try
        {
            string sourceUrlMap = Strings.Split(source, "\"url_encoded_fmt_stream_map\":", -1)[1];
            sourceUrlMap = Strings.Split(sourceUrlMap, "\"", -1)[1];
            sourceUrlMap = Strings.Split(sourceUrlMap, "\"", -1)[0];
            string[] sourceList = sourceUrlMap.Split(',');
            foreach (var i in sourceList)
            {
                string val = i;
                var repackedUrl = val;
                // Only the sig key is renamed, at the start of the entry or after a separator.
                repackedUrl = System.Text.RegularExpressions.Regex.Replace(repackedUrl, @"(^|\\u0026)sig=", "$1signature=");
                repackedUrl = repackedUrl.Replace("\\u0026", "&");
                repackedUrl = repackedUrl.Replace("&s=", "&signature=");
                decodedUrls.Add(System.Web.HttpUtility.UrlDecode(repackedUrl));
            }
            return decodedUrls;
        }
        catch (Exception ex)
        {
            return decodedUrls;
        }
    }
    #endregion
}
