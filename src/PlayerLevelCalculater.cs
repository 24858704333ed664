/*
 * Computes player experience: per-level exp limits from two fixed tables, exp earned per game, and
 * fractional progress-bar amounts across level-ups. GetExpLimit maps a level to its limit, and the
 * other methods call it to spread exp over the levels it spans.
 */
using UnityEngine;
public static class LevelExp{
	public const int gameLevelBase = 25;

	/// <summary>
	/// Limits for levels 1 to 15; GetExpLimit floors them, so 242.4 becomes 242.
	/// </summary>
	public static readonly float[] first15LvExp = new float[]{
		200,
		242.4f,
		285.6f,
		329.6f,
		374.4f,
		420,
		466.4f,
		513.6f,
		561.6f,
		610.4f,
		660,
		710.4f,
		761.6f,
		813.6f,
		866.4f

	};
	/// <summary>
	/// From level 16 on, these five values repeat in a cycle: level 16 gets 920, level 20 gets
	/// 1142, level 21 gets 920 again.
	/// </summary>
	public static readonly float[] after15LvExp = new float[]{
		920,
		974.4f,
		1029.6f,
		1085.6f,
		1142.4f

	};
}

public class PlayerLevelCalculater
{
	public PlayerLevelCalculater ()
	{
	}

	/// <summary>
	/// Example: level 1 (limit 200), exp 150, add 100: the total of 250 passes 200, so percentage
	/// starts at 50/200 = 0.25, remainExp becomes 50 at level 2, then 50/242 is added for about
	/// 0.457.
	/// </summary>
	public static void GetRemainExpAndLevelUp( int currentLevel, int currentExp, int expAdd, out int remainExp, out int addedLevel , out float percentage ){
		remainExp = 0;
		addedLevel = 0;
		percentage = 0;

		int levelExpLimit = GetExpLimit( currentLevel );
		remainExp = currentExp + expAdd;

		if( remainExp >= levelExpLimit ){
			percentage = ( (float)( levelExpLimit - currentExp ) / (float)levelExpLimit);
			remainExp -= levelExpLimit;
			addedLevel ++;
			levelExpLimit = GetExpLimit( currentLevel + addedLevel );

			while( remainExp >= levelExpLimit ){
				remainExp -= levelExpLimit;
				addedLevel ++;
				percentage += 1;
				levelExpLimit = GetExpLimit( currentLevel + addedLevel );
			}

			percentage += ((float)remainExp / (float)levelExpLimit);
		}
		else{
			// No level-up: the bar grows by expAdd's share of the current limit.
			percentage = ( (float)expAdd / (float)levelExpLimit);
		}
		// The 0.01 floor keeps a tiny or zero gain from giving an empty bar.
		if( percentage < 0.01f )
			percentage = 0.01f;
	}
		
	/// <summary>
	/// Rebuilds the same fill amount from the before and after exp, with currentLevel as the level
	/// reached: the first level adds what was left of it, middle levels add 1 each, and the last
	/// adds currentExp over its limit.
	/// </summary>
	public static float GetPercentage( int currentLevel , int previousExp , int currentExp , int levelAdded ){
		float percentage = 0;

		for( int i = 0 ; i < levelAdded + 1 ; i ++ ){
			int levelExpLimit = GetExpLimit( currentLevel + i - levelAdded );
			if( i == 0 ){
				if( levelAdded > 0 ){
					percentage += ( (float)( levelExpLimit - previousExp ) / (float)levelExpLimit);
				}
				else{
					percentage += ( (float)( currentExp - previousExp ) / (float)levelExpLimit);
				}
			}
			else if( i == levelAdded && i > 0 ){
				percentage += ( (float)currentExp / (float)levelExpLimit );
			}
			else{
				percentage += 1;
			}
		}

		if( percentage < 0.01f )
			percentage = 0.01f;

		return percentage;
	}

	/// <summary>
	/// Example: progressCount 2 at start level 3 gives 20 + 25 + 3 - 1 = 47; a count of 0 or below
	/// earns the same 25 as a count of 1.
	/// </summary>
	public static int GetExp( int progressCount , int progressStartLevel ){
		int exp = 0;

		if (progressCount <= 1) {
			exp = 25;
		} else if (progressCount == 2) {
			exp = 20;
		} else if (progressCount == 3) {
			exp = 15;
		} else if (progressCount > 3) {
			exp = 10;
		}

		exp += LevelExp.gameLevelBase + progressStartLevel - 1;

		return exp;
	}

	public static int GetExpLimit( int level ){
		float expLimit = 0;
		// Level 0 or below uses the level-1 limit of 200.
		if (level > 0) {
			level--;
			if (level < LevelExp.first15LvExp.Length) {
				expLimit = LevelExp.first15LvExp [level];
			} else {
				expLimit = LevelExp.after15LvExp [level % LevelExp.after15LvExp.Length ];
			}

			return Mathf.FloorToInt( expLimit );
		}
		else
			return Mathf.FloorToInt( LevelExp.first15LvExp[0]);
	}

	/// <summary>
	/// Inverts a fill amount to estimate the exp before the gain; example: level 2 (limit 242),
	/// currentExp 121, percentage 0.25 gives (0.5 - 0.25) * 242 = 60.5, floored to 60.
	/// </summary>
	public static int GetOriganExp( int currLevel , int levelAdd , int currentExp , float percentage ){
		float progressPercent = (float)currentExp / GetExpLimit (currLevel);
		if (progressPercent >= percentage)
			return Mathf.FloorToInt ((progressPercent - percentage) * GetExpLimit (currLevel));
		else {
			// Otherwise the gain crossed a level boundary; the leftover fill, stripped of whole
			// levels, is measured against the limit levelAdd levels back.
			percentage -= progressPercent;
			if (percentage > 1f)
				percentage -= Mathf.Floor (percentage);
			
			return Mathf.FloorToInt ((1f - percentage) * GetExpLimit (currLevel - levelAdd));
		}
	}

}
