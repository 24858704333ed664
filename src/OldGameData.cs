/*
 * Shape of an older save: one untyped list per game, with property names matching the 22 t_name
 * values used in MemberCard.CreateReadyServerGameInfo, plus the member and questionnaire data.
 */
using System.Collections.Generic;
using PelraVio;

public class OldGameData
{
    public List<object> v001_pairing { get; set; }

    public List<object> m006_memorycard { get; set; }

    public List<object> e002_ice { get; set; }

    public List<object> l002_antonym { get; set; }

    public List<object> a003_conveyorbelt { get; set; }

    public List<object> f003_pietmondrianmansion { get; set; }

    public List<object> m010_hiking { get; set; }



    public List<object> a009_insect { get; set; }

    public List<object> v006_set { get; set; }

    public List<object> e008_fromsmalltobig { get; set; }

    public List<object> l003_sailboat { get; set; }

    public List<object> m013_clickbyorder { get; set; }

    public List<object> m014_sushimi { get; set; }

    public List<object> m015_correctcolor { get; set; }

    public List<object> v009_cantseeme { get; set; }

    public List<object> f008_colorshape { get; set; }

    public List<object> f009_darumaotoshi { get; set; }

    public List<object> v011_mostcolor { get; set; }

    public List<object> e012_otherhalf { get; set; }

    public List<object> a013_dropcard { get; set; }

    public List<object> m017_embroidery { get; set; }
    public List<object> a016_quickeye { get; set; }

    /// <summary>
    /// Member data in its older form, with tutorial progress and a single training target.
    /// </summary>
    public OldMemberCard currentMember;
    /// <summary>
    /// Questionnaire entries are kept untyped, like the per-game lists.
    /// </summary>
    public List<object> Questionnaires;
}
