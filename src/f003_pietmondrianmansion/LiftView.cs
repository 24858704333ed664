/*
 * Shows the lift's word text and drives two animators. The animator on this object plays the show
 * and wrong triggers, and switchAnim plays the light switch, whose state is mirrored in lightsOn.
 * Awake fetches the animator and starts with the lights reported off.
 */
using UnityEngine;
using UnityEngine.UI;

namespace f003_pietmondrianmansion {
public class LiftView : GameViewBase {

    Animator anim;
    [SerializeField]
    Animator switchAnim;
    public Text text;
    public Color textColor;

    bool _lightsOn;
    public bool lightsOn {
        get {
            return _lightsOn;
        }
    }

    public ParticleSystem changeColorParticle;

    /// <summary>
    /// Fires the show trigger before replacing the text and its color.
    /// </summary>
    public void SetText(string _text, Color _color) {
        ChangeWordAnim();
        text.text = _text;
        text.color = _color;
    }

    public void LightsOffAnim() {
        _lightsOn = false;
        switchAnim.SetTrigger("lightOff");
    }

    public void LightsOnAnim() {
        _lightsOn = true;
        switchAnim.SetTrigger("lightOn");
    }

    public void SetEmptyText() {
        text.text = string.Empty;
    }

    public void WordWrongAnim() {
        anim.SetTrigger("wrong");
    }

    public void ChangeWordAnim() {
        anim.SetTrigger("show");
    }



    void Update() {

    }

    void Awake() {
        _lightsOn = false;
        anim = GetComponent<Animator>();
    }

}
}
