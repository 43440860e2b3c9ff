// Stand-in for the Branch deep-link SDK: initSession hands the host's deep link (Branch.StandInDeepLink) to the callback, parsed into a universal object and link properties.
using System;
using System.Collections.Generic;

public static class Branch
{
    public delegate void BranchCallbackWithBranchUniversalObject(BranchUniversalObject universalObject, BranchLinkProperties linkProperties, string error);

    public static string StandInDeepLink;

    private static bool debug;

    public static void setDebug()
    {
        debug = true;
    }

    public static void initSession(BranchCallbackWithBranchUniversalObject callback)
    {
        var universalObject = new BranchUniversalObject();
        var linkProperties = new BranchLinkProperties();
        if (!string.IsNullOrEmpty(StandInDeepLink))
        {
            string link = StandInDeepLink.Split('#')[0];
            int query = link.IndexOf('?');
            if (query >= 0)
            {
                foreach (string pair in link.Substring(query + 1).Split('&', StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] parts = pair.Split('=', 2);
                    string key = Unescape(parts[0]);
                    string value = parts.Length > 1 ? Unescape(parts[1]) : string.Empty;
                    linkProperties.controlParams[key] = value;
                    universalObject.metadata.GetCustomMetadata()[key] = value;
                }
            }
            universalObject.metadata.GetCustomMetadata()["~referring_link"] = StandInDeepLink;
            linkProperties.controlParams.TryGetValue("$canonical_identifier", out universalObject.canonicalIdentifier);
        }
        if (debug)
            Console.WriteLine("[Branch] session: " + (StandInDeepLink ?? "no link"));
        callback(universalObject, linkProperties, null);
    }

    private static string Unescape(string text)
    {
        return Uri.UnescapeDataString(text.Replace('+', ' '));
    }
}

// Stand-in for the Branch SDK's settings asset.
public class BranchData
{
    public static BranchData Instance { get; } = new BranchData();

    public bool simulateFreshInstalls;
}

// Stand-in for the Branch SDK's universal object: the content a link points to.
public class BranchUniversalObject
{
    public string canonicalIdentifier;
    public BranchContentMetadata metadata = new BranchContentMetadata();
}

// Stand-in for the Branch SDK's content metadata: the link's custom key/value pairs.
public class BranchContentMetadata
{
    private readonly Dictionary<string, string> customMetadata = new Dictionary<string, string>();

    public Dictionary<string, string> GetCustomMetadata()
    {
        return customMetadata;
    }
}

// Stand-in for the Branch SDK's link properties: the link's control parameters.
public class BranchLinkProperties
{
    public Dictionary<string, string> controlParams = new Dictionary<string, string>();
}
