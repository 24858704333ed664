namespace l003_sailboat
{
    /// <summary>
    /// The game played as a training: the normal game with GameNormalEngineBase's training part
    /// (mini progress bar, training result, next / continue / finish and the app's hand-offs).
    /// </summary>
    public class GameEngineTraining : GameEngineNormal
    {
        protected override bool isTraining
        {
            get { return true; }
        }
    }
}
