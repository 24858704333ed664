/*
 * Holds the editor-assigned references to one HUD layout's view components. HUD reads the ones its
 * layout type needs, toggles this object's GameObject and looks for an Animator on it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameCommonUI
{
    [System.Serializable]
    public class HUDType : MonoBehaviour
    {
        public QuestionTimerView questionTimerView;
        public QuestionCounterView questionCounterView;
        public StarProgressView starProgressView;
        public ScoreView scoreView;
        public ScoreBonusView scoreBonusView;
        public HUDButtonView pauseButtonView;
        public ComboView comboView;
        public HintsView hintsView;
        public LifeView lifeView;

        public HUDButtonView skipButtonView;

        public Text goalText;
    }
}
