/*
 * An empty base type with two subclasses, one carrying a message string and one a GameSetting.
 */
using UnityEngine;

public class BaseClickContent 
{

}

public class MessageClickContent : BaseClickContent
{
    public string message;
}

public class GameSettingContent : BaseClickContent
{
    public GameSetting gameSetting;
}
