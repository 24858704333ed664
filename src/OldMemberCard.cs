/*
 * Older member record: member, tutorial progress lists by key, one target.
 */
using System.Collections.Generic;

public class OldMemberCard
{
    public Member member;
    public Dictionary<string, List<int>> tutorialProgress;
    public OldTrainingTarget trainingTarget;
}
