/*
 * Holds prebuilt WaitForSeconds objects that coroutines can yield repeatedly instead of allocating
 * a new one each time. Each name gives the delay in milliseconds, so Wait0330 waits 0.33 s.
 */
using UnityEngine;

public static class WaitConst
{
    public static readonly WaitForSeconds Wait1000 = new WaitForSeconds(1f);
    public static readonly WaitForSeconds Wait0330 = new WaitForSeconds(0.33f);
    /// <summary>
    /// The name reads as 0.0417 s, about one twenty-fourth of a second.
    /// </summary>
    public static readonly WaitForSeconds Wait00417 = new WaitForSeconds(0.041666664f);
    public static readonly WaitForSeconds Wait0500 = new WaitForSeconds(0.5f);
    /// <summary>
    /// About one sixth of a second.
    /// </summary>
    public static readonly WaitForSeconds Wait0167 = new WaitForSeconds(0.1666666f);
    public static readonly WaitForSeconds Wait0200 = new WaitForSeconds(0.2f);
    public static readonly WaitForSeconds Wait4000 = new WaitForSeconds(4f);
    public static readonly WaitForSeconds Wait1150 = new WaitForSeconds(1.15f);
    public static readonly WaitForSeconds Wait2500 = new WaitForSeconds(2.5f);
    public static readonly WaitForSeconds Wait1500 = new WaitForSeconds(1.5f);
    public static readonly WaitForSeconds Wait0783 = new WaitForSeconds(0.783f);
    public static readonly WaitForSeconds Wait0261 = new WaitForSeconds(0.261f);
    public static readonly WaitForSeconds Wait1645 = new WaitForSeconds(1.645f);
}
