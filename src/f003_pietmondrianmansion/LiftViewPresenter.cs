/*
 * Forwards text and light-switch calls to a single LiftView. ResetLift clears the text and plays
 * the lights-off animation, which also makes LightsOn return false.
 */
using UnityEngine;

namespace f003_pietmondrianmansion {
public class LiftViewPresenter : GameViewPresenterBase {
    public LiftView lift;

    public void SetText(string _text, Color _color) {
        lift.SetText(_text, _color);
    }

    public bool LightsOn() {
        return lift.lightsOn;
    }

    public void LightsOnAnim() {
        lift.LightsOnAnim();
    }

    public void LightsOffAnim() {
        lift.LightsOffAnim();
    }

    public void SetEmptyText() {
        lift.SetEmptyText();
    }

    public void ResetLift() {
        SetEmptyText();
        LightsOffAnim();
    }
}

}
