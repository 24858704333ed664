/*
 * Opens the second local questionnaire (index 1) on the default screen layer once the level-up
 * animation ends, but only when today's question count is exactly 2. The HasMediator guard keeps a
 * second QuestionaireMediator from being registered if one is already present.
 */
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class OnLevelUpAnimationEndCommand : SimpleCommand
{
    public override void Execute(INotification noti)
    {
        DataProxy dataProxy = (DataProxy)Facade.RetrieveProxy("DataProxy");
        if (dataProxy.GetTodayQuestionCount() == 2)       
        {
            if (!Facade.HasMediator("QuestionaireMediator"))
            {
                QuestionaireMediator questionaireMediator = new QuestionaireMediator();        
                Facade.RegisterMediator(questionaireMediator);
                // create view
                questionaireMediator.CreateView(UIRoot.ScreenDeafult);
                LocalQuestionnireInfo info = dataProxy.GetLocalQuestionnireInfo(1);
                questionaireMediator.Init(info.localQuestionInfos);
            }    
        }
    }

	
}
