/*
 * Client-side state: version, nullable access times, current member, last training record, level
 * result and pop-up markers.
 */
using System;

public class LocalData
{
    public string version;

    public DateTime? lastServerAccessTime;

    public DateTime? lastLocalAccessTime;

    public MemberCard currentMember { get; set; }

    public TrainingGameRecord lastTrainingGameRecord;

    public PlayerLevelResultVO playerLevelResultVO;

    public DateTime? lastHasNotEditMemberInfoDateTime;

    public DateTime? lastHasNotReadPleaseLinkAccountDateTime;

    public bool hasReadProExpriedPopUp;

    public DateTime? lastHasReadRestorePurcharePopUp;

    /// <summary>
    /// Starts at -1 until assigned.
    /// </summary>
    public int uiProgress = -1;
}
