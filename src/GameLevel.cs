/// <summary>
/// Plain record pairing m_id and t_name with nullable unlock and end levels.
/// </summary>
public class GameLevel
{
    public string m_id;
    public string t_name;
    public int? unlock_level;
    public string unlock_factor;
    public int? end_level;
}
