/*
 * Holds a URL and a list of strings that are shared together.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShareCookies {
    public string url;
    public List<string> data;
}
