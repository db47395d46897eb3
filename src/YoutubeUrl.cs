/*
 * Scrapes a video page to build direct download links and wraps each in a YoutubeVideo. getVideos
 * runs get_Final_Url on a worker task. get_Final_Url normalizes the address, reads the video id,
 * downloads the page with GetSource, splits its stream map into entries with Get_Decoded_urls, and
 * rebuilds each entry into one link from a fixed list of query parameters plus the page title. The
 * parsed parameters live in instance fields that each entry overwrites in turn, so two calls on
 * one instance at once would mix their values. v and title keep the last call's values, which
 * getVideos copies into every video.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using Microsoft.VisualBasic;

public class YoutubeUrl
{

    #region Variables
    private string _url;
    private string _title;
    /// <summary>
    /// Holds the bare video id read from the normalized address; getVideos copies it into every
    /// YoutubeVideo, including the placeholder it returns when no link reports a size.
    /// </summary>
    private string _v;
    /// <summary>
    /// From here to _cpn, each field holds a whole "name=value" pair as returned by getParameter,
    /// ready to be joined into the link; a parameter absent from the entry is stored as "name="
    /// with an empty value.
    /// </summary>
    private string _firsturl;
    private string _expire;
    private string _ip;
    private string _sparams;
    private string _ipbits;
    private string _source;
    private string _ms;
    private string _cp;
    private string _key;
    private string _upn;
    private string _id;
    private string _itag;
    /// <summary>
    /// Typed as object, but only ever assigned the string that getParameter returns.
    /// </summary>
    private object _sver;
    private string _mt;
    private string _ratebypass;
    private string _fexp;
    private string _mv;
    private string _signature;
    private string _gir;
    private string _factor;
    private string _lmt;
    private string _burst;
    private string _clen;
    private string _dur;
    private string _quality;
    private string _type;
    private string _algorithm;
    private string _fallback_host;
    private string _s;
    private string _gcr;
    private string _cpn;

    public string url
    {
        get
        {
            return _url;
        }
        set
        {
            _url = value;
        }
    }
    private string title
    {
        get
        {
            return _title;
        }
        set
        {
            _title = value;
        }
    }
    private string v
    {
        get
        {
            return _v;
        }
        set
        {
            _v = value;
        }
    }
    private string firsturl
    {
        get
        {
            return _firsturl;
        }
        set
        {
            _firsturl = value;
        }
    }
    private string expire
    {
        get
        {
            return _expire;
        }
        set
        {
            _expire = value;
        }
    }
    private string ip
    {
        get
        {
            return _ip;
        }
        set
        {
            _ip = value;
        }
    }
    private string sparams
    {
        get
        {
            return _sparams;
        }
        set
        {
            _sparams = value;
        }
    }
    private string ipbits
    {
        get
        {
            return _ipbits;
        }
        set
        {
            _ipbits = value;
        }
    }
    private string source
    {
        get
        {
            return _source;
        }
        set
        {
            _source = value;
        }
    }
    private string ms
    {
        get
        {
            return _ms;
        }
        set
        {
            _ms = value;
        }
    }
    private string cp
    {
        get
        {
            return _cp;
        }
        set
        {
            _cp = value;
        }
    }
    private string key
    {
        get
        {
            return _key;
        }
        set
        {
            _key = value;
        }
    }
    private string upn
    {
        get
        {
            return _upn;
        }
        set
        {
            _upn = value;
        }
    }
    private string id
    {
        get
        {
            return _id;
        }
        set
        {
            _id = value;
        }
    }
    private string itag
    {
        get
        {
            return _itag;
        }
        set
        {
            _itag = value;
        }
    }
    private object sver
    {
        get
        {
            return _sver;
        }
        set
        {
            _sver = value;
        }
    }
    private string mt
    {
        get
        {
            return _mt;
        }
        set
        {
            _mt = value;
        }
    }
    private string ratebypass
    {
        get
        {
            return _ratebypass;
        }
        set
        {
            _ratebypass = value;
        }
    }
    private string fexp
    {
        get
        {
            return _fexp;
        }
        set
        {
            _fexp = value;
        }
    }
    private string mv
    {
        get
        {
            return _mv;
        }
        set
        {
            _mv = value;
        }
    }
    private string signature
    {
        get
        {
            return _signature;
        }
        set
        {
            _signature = value;
        }
    }
    private string gir
    {
        get
        {
            return _gir;
        }
        set
        {
            _gir = value;
        }
    }
    private string factor
    {
        get
        {
            return _factor;
        }
        set
        {
            _factor = value;
        }
    }
    private string lmt
    {
        get
        {
            return _lmt;
        }
        set
        {
            _lmt = value;
        }
    }
    private string burst
    {
        get
        {
            return _burst;
        }
        set
        {
            _burst = value;
        }
    }
    private string clen
    {
        get
        {
            return _clen;
        }
        set
        {
            _clen = value;
        }
    }
    private string dur
    {
        get
        {
            return _dur;
        }
        set
        {
            _dur = value;
        }
    }
    private string quality
    {
        get
        {
            return _quality;
        }
        set
        {
            _quality = value;
        }
    }
    private string Type
    {
        get
        {
            return _type;
        }
        set
        {
            _type = value;
        }
    }
    private string algorithm
    {
        get
        {
            return _algorithm;
        }
        set
        {
            _algorithm = value;
        }
    }
    private string fallback_host
    {
        get
        {
            return _fallback_host;
        }
        set
        {
            _fallback_host = value;
        }
    }
    private string s
    {
        get
        {
            return _s;
        }
        set
        {
            _s = value;
        }
    }
    private string gcr
    {
        get
        {
            return _gcr;
        }
        set
        {
            _gcr = value;
        }
    }
    private string cpn
    {
        get
        {
            return _cpn;
        }
        set
        {
            _cpn = value;
        }
    }
    #endregion
    #region Function

    /// <summary>
    /// Runs the blocking network work on a pool thread and awaits it, leaving the caller's thread
    /// free. Each pass fetches and parses the page again and probes the size of every link. A pass
    /// whose sizes add up to 0 counts as failed, and at most 20 passes are made. If every pass
    /// fails, the list is replaced by one placeholder YoutubeVideo that carries only VideoID, so
    /// the caller always gets at least one entry. Exceptions from get_Final_Url, such as the one
    /// for an empty address, come out of the await.
    /// </summary>
    public async Task<List<YoutubeVideo>> getVideos(string url)
    {
        // Shared with the lambda and never reset between passes. A pass only continues while it is
        // still 0, so when the loop breaks it holds the total of the pass that succeeded.
        long countsize = 0;
        ulong tryAgain = 0;
        List<YoutubeVideo> videos = new List<YoutubeVideo>();
        await Task.Run(() =>
        {
            // Each pass starts from an empty list, so only the entries of the last pass stay.
            while (tryAgain != 20)
            {
                videos.Clear();
                foreach (string link in get_Final_Url(url))
                {
                    YoutubeVideo video = new YoutubeVideo();
                    video.DownloadUrl = link;
                    video.VideoID = v;
                    video.VideoTitle = title;
                    // Makes one HTTP request per link to read its length and reads the format from
                    // the itag in the link; a failed request leaves VideoSize at 0 and so adds
                    // nothing to countsize.
                    video.SetAll();
                    countsize += video.VideoSize;
                    videos.Add(video);
                }
                if (countsize != 0)
                {
                    break;
                }
                tryAgain += 1;
            }
        });
        // Reached with 0 after 20 failed passes; the partial entries of the last pass are dropped
        // in favour of one entry that has only the id.
        if (countsize == 0)
        {
            var noUrl = new YoutubeVideo();
            noUrl.VideoID = v;
            videos.Clear();
            videos.Add(noUrl);
            return videos;
        }
        return videos;
    }

    private List<string> get_Final_Url(string Url)
    {
        if (string.IsNullOrEmpty(Url))
        {
            throw new Exception("Error");
        }
        List<string> urls = new List<string>();
        Url = Url.Replace("youtu.be/", "youtube.com/watch?v=").Replace("www.youtube.com", "youtube.com").Replace("youtube.com/watch#", "youtube.com/watch?").Replace("youtube.com/v/", "youtube.com/watch?v=");
        v = getParameterValue(Url, "v");
        // GetSource returns null when the download fails; that case and a page without a stream
        // map both give no entries, so the method returns an empty list.
        string YoutubePageSource = GetSource(Url);
        foreach (string entry in Get_Decoded_urls(YoutubePageSource))
        {
            // The leading "&" lets getParameterValue find the first key of the entry, because it
            // searches for "&key=".
            string response = "&" + entry;
            // getParameterValue already swallows its own failures, so each call here returns
            // "name=" plus the value, or just "name=" when the key is missing. The result replaces
            // the value left by the previous entry.
            try
            {
                firsturl = getParameter(response, "url");
            }
            catch (Exception ex)
            {
            }
            // Because the entry was URL-decoded and "?" counts as a separator, the url value's own
            // query is searchable too, so keys such as expire that sit inside it are picked up
            // here.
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
                s = getParameter(response, "s");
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
            string link = firsturl.Substring(4) + "?" + expire + "&" + ip + "&" + sparams + "&" + ipbits + "&" + source + "&" + ms + "&" + cp + "&" + key + "&" + upn + "&" + id + "&" + itag + "&" + sver + "&" + mt + "&" + ratebypass + "&" + fexp + "&" + mv + "&" + signature + "&" + gir + "&" + factor + "&" + lmt + "&" + burst + "&" + clen + "&" + dur + "&" + algorithm + "&" + quality + "&" + Type + "&" + fallback_host + "&" + s + "&" + gcr + "&" + cpn;
            // Repeats because a single Replace pass turns "&&&" into "&&", not into "&".
            while (link.Contains("&&"))
            {
                link = link.Replace("&&", "&");
            }
            // Read from the same page for every entry, so every link in one call gets the same
            // title.
            title = GetTitle(YoutubePageSource);
            // Leading and trailing separators are trimmed, and the cleaned title is appended as
            // its own parameter, URL-encoded so that an "&" in it, or in its escapes, stays in it.
            urls.Add(link.Trim('&') + "&title=" + HttpUtility.UrlEncode(title));
        }


        return urls;
    }

    #endregion
    #region Strings
    /// <summary>
    /// Returns the text after an occurrence of start, up to the next end. The occurrence is the
    /// first one at or after startIndex, or with UseLastIndexOf the last one at or before it. It
    /// returns "" when start is not found and the rest of input when end is not found; for example,
    /// ("a[b]c", "[", "]", 0) gives "b".
    /// </summary>
    private static string GetTxtBtwn(string input, string start, string end, int startIndex, bool UseLastIndexOf)
    {
        //gets the first string between two others, able to use the last iteration of the first string.
        int FirstStartChr;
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
    /// Tries three title markers in turn and takes the first that gives a non-empty text; if none
    /// matches, the result is an empty title.
    /// </summary>
    private static string GetTitle(string pageSource)
    {
        var title = GetTxtBtwn(pageSource, "'VIDEO_TITLE': '", "'", 0);
        if (string.IsNullOrEmpty(title))
        {
            title = GetTxtBtwn(pageSource, "\"title\" content=\"", "\"", 0);
        }
        if (string.IsNullOrEmpty(title))
        {
            title = GetTxtBtwn(pageSource, "&title=", "&", 0);
        }
        // Escapes quotes and angle brackets as HTML entities, turns "+" and characters such as / |
        // ? * : $ into spaces, and drops backslashes and tildes. For example, A/B: "C" becomes A B
        // &quot;C&quot;.
        title = title.Replace("\\", "").Replace("'", "&#39;").Replace("\"", "&quot;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("+", " ").Replace("\\", " ").Replace("/", " ").Replace("|", " ").Replace("$", " ").Replace("?", " ").Replace("*", " ").Replace(":", " ").Replace("~", "");
        return title;
    }
    #endregion
    #region Url
    /// <summary>
    /// Downloads the page as UTF-8 text, sending the current user's default credentials. Any
    /// failure is swallowed and null is returned, which get_Final_Url ends up treating as a page
    /// with no streams.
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

    /// <summary>
    /// Returns "Key=value" ready to be joined into a query; for a missing key the value is null,
    /// which concatenates as empty and gives "Key=".
    /// </summary>
    private string getParameter(string urldecode, string Key)
    {
        return Key + "=" + getParameterValue(urldecode, Key);
    }
    /// <summary>
    /// Takes the text after the first "&amp;Key=" up to the next "&amp;", after turning every "?"
    /// into "&amp;" so that a key right after "?" also matches; ("&amp;itag=22&amp;x=1", "itag")
    /// gives "22". When the key is absent, Split yields a single part, indexing [1] throws, and
    /// null is returned. Because "&amp;" must come before the key, a search for "s" does not match
    /// "&amp;sver=".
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
    /// <summary>
    /// Cuts the quoted value after the "url_encoded_fmt_stream_map": marker out of the page and
    /// splits it at commas into one entry per stream. Each entry becomes a plain "&amp;"-joined,
    /// URL-decoded query. Any failure returns the entries decoded so far, which is an empty list
    /// when the marker is missing.
    /// </summary>
    private List<string> Get_Decoded_urls(string source)
    {
        List<string> decodedUrls = new List<string>();
        try
        {
            string sourceUrlMap = Strings.Split(source, "\"url_encoded_fmt_stream_map\":", -1)[1];
            // Splitting on the quote character and taking part 1 keeps the text between the first
            // two quotes after the marker, which is the encoded map itself.
            sourceUrlMap = Strings.Split(sourceUrlMap, "\"", -1)[1];
            sourceUrlMap = Strings.Split(sourceUrlMap, "\"", -1)[0];
            string[] sourceList = sourceUrlMap.Split(',');
            foreach (var entry in sourceList)
            {
                var repackedUrl = entry;
                // Only the sig key is renamed, at the start of the entry or after a separator.
                repackedUrl = Regex.Replace(repackedUrl, @"(^|\\u0026)sig=", "$1signature=");
                repackedUrl = repackedUrl.Replace("\\u0026", "&");
                // Runs once the separators are real "&"; since "&" must come first, a key that
                // merely ends in s is not renamed.
                repackedUrl = repackedUrl.Replace("&s=", "&signature=");
                // Decoding comes last, so the escaped "?" and "&" inside the url value become real
                // separators that getParameterValue can split on.
                decodedUrls.Add(HttpUtility.UrlDecode(repackedUrl));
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
