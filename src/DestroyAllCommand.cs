/*
 * Executes by calling Facade.RemoveAllMediator, ignoring the notification's name and body.
 */
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class DestroyAllCommand : SimpleCommand, ICommand
{
    public override void Execute(INotification note)
    {
        Facade.RemoveAllMediator();
    }
}
