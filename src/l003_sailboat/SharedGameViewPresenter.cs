/*
 * Presenter whose Init does nothing beyond calling the base Init.
 */
namespace l003_sailboat
{
    public class SharedGameViewPresenter : GameViewPresenterBase
    {
        public void Init()
        {
            base.Init();
        }
    }
}
