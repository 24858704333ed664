using UnityEngine;


/// <summary>
/// Per-category server versions. A null value means no version is held, and a newer server value
/// triggers a refresh.
/// </summary>
public class DataVersions
{
    public int? member_infos;//會員資料
    public int? settings;//使用者設定
    public int? game_records;//遊玩結果
    public int? tut_progress; // 教學關卡
    public int? statistics;     // 統計資訊
    public int? game_levels;    // 關卡
}
