/*
 * A command with only an empty constructor; it inherits SimpleCommand's Execute unchanged.
 */
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class DynamicCommand : SimpleCommand, ICommand
{
    public DynamicCommand()
    {
    }
}
