/*
 * Average scope BPI values for one age group, with lookup by scope name.
 */
using System.Collections.Generic;

public class GlobalAvgScopeBpiInAgeRange
{
    public string age_group;
    public List<ScopeBPI> scope_bpi;

    /// <summary>
    /// Returns the first exact name match or null; scope_bpi must not be null.
    /// </summary>
    public ScopeBPI GetScopeBPIByName(string name)
    {
        for (int i = 0; i < scope_bpi.Count; i++)
        {
            if (scope_bpi[i].name == name)
                return scope_bpi[i];
        }
        return null;
    }
}
